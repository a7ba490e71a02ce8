using System;
using UnityEngine;

/// <summary>
/// <para>LogicalParent is used to defined position of hand inside tutorial.</para>
/// <para>Usually intended to preform transition between UI Slots and moving out of renendered viewport.</para>
/// </summary>
[Serializable]
public class LogicalParent
{

    /// <summary>
    /// UI Canvas container for sources.
    /// <para>Usually on which this tutorial hand is rendered.</para>
    /// </summary>
    [SerializeField]
    private RectTransform container;

    /// <summary>
    /// Transition source container/destination.
    /// <para>UI Canvas RectTransform.</para>
    /// </summary>
    [SerializeField]
    private Transform transform;

    /// <summary>
    /// Position offset.
    /// <para>Default is Vector3.zero</para>
    /// </summary>
    [SerializeField]
    private Vector3 offset;

    /// <summary>
    /// Cached/Saved current source position.
    /// <para>The interpolated value.</para>
    /// </summary>
    [SerializeField]
    private Vector3 currentPosition;

    /// <summary>
    /// Constructor to define Logical Parent class.
    /// </summary>
    /// <param name="container">Target container to be used in a Logical Parent</param>
    /// <param name="transform">Any source that should be used as destination.</param>
    public LogicalParent(RectTransform container, Transform transform)
    {
        Container = container;
        Transform = transform;
        Offset = Vector3.zero;

        currentPosition = this;
    }

    /// <summary>
    /// Constructor to define Logical Parent class.
    /// <para>This constructor ensures your calculations and that this class also accounts on object position offset.</para>
    /// </summary>
    /// <param name="container">Target container to be used in a Logical Parent</param>
    /// <param name="transform">Any source that should be used as destination.</param>
    /// <param name="offset"></param>
    public LogicalParent(RectTransform container, Transform transform, Vector3 offset)
    {
        Container = container;
        Transform = transform;
        Offset = offset;

        currentPosition = this;
    }

    /// <summary>
    /// Input container.
    /// </summary>
    public RectTransform Container { get { return container; } private set { container = value; } }

    /// <summary>
    /// Transformable class.
    /// <para>Any transfromable object/Game Object.</para>
    /// </summary>
    public Transform Transform { get { return transform; } private set { transform = value; } }

    /// <summary>
    /// Position offset added to the calculated position.
    /// </summary>
    public Vector3 Offset { get { return offset; } private set { offset = value; } }

    public static implicit operator Vector2(LogicalParent instance)
    {
        try
        {
            return CalculatePosition(instance.Container, instance.Transform) + instance.Offset;
        }
        catch (Exception)
        {
            return instance.currentPosition;
        }
    }

    public static implicit operator Vector3(LogicalParent instance)
    {
        try
        {
            return CalculatePosition(instance.Container, instance.Transform) + instance.Offset;
        }
        catch (Exception)
        {
            return instance.currentPosition;
        }
    }

    public static implicit operator Transform(LogicalParent instance)
    {
        return instance.Transform;
    }

    private static Vector3 CalculatePosition(RectTransform container, Transform t)
    {
        Vector2 result = t.position;

        if (t is RectTransform)
        {
            var source = t.GetComponentInPredecessors<Canvas>();

            if (source == null)
                source = t.GetComponent<Canvas>();

            if (source == null)
                throw new NullReferenceException("Unable to find root canvas! " + t);

            if (source.renderMode == RenderMode.WorldSpace)
            {
                RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    container,
                    RectTransformUtility.WorldToScreenPoint(Camera.main, t.position),
                    null,
                    out result);
            }
            else
                RectTransformUtility.ScreenPointToLocalPointInRectangle(container, t.position, null, out result);
        }
        else
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                container,
                RectTransformUtility.WorldToScreenPoint(Camera.main, t.position),
                null,
                out result);
        }

        return result;
    }
}

/*
 * Shared camera tuning values: aspect-ratio references, zoom force, field-of-view limits,
 * screen-edge zones for edge panning, drag speeds, a cast step limit and a reference layout size.
 */
using System;
using UnityEngine;

public static class CameraConstants
{
    public const float Ratio_16_9 = 0.5625f;
    /// <summary>
    /// The spread between portrait 16:9 (0.5625) and 3:4 (0.75), which is 0.1875.
    /// </summary>
    public static readonly float MaximumRatioDifference = Math.Abs(Ratio_16_9 - 0.75f);

    public const float ZoomForce = 0.6f;

    public const float FocalZoomedIn = 62f;
    public const float FocalZoomedOut = 85f;

    /// <summary>
    /// Read from Screen once, when the class is first used; a 1080-pixel-wide screen gives a left
    /// edge zone ending at 270 and a right zone starting at 810.
    /// </summary>
    public static readonly float SpeedEdgeLeft = Screen.width * 0.25f;
    public static readonly float SpeedEdgeRight = Screen.width - SpeedEdgeLeft;
    public static readonly float SpeedEdgeUpper = Screen.height * 0.25f;
    public static readonly float SpeedEdgeBottom = Screen.height - SpeedEdgeUpper;
    public const float SpeedZoomedOut = 0.6f;
    public const float SpeedZoomedIn = 1f;

    public const int CastStepMax = 256;

    public const float CreationWidth = 342f;
    public const float CreationHeight = 456f;
}

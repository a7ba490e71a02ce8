/// <summary>
/// Easing curve kinds, numbered by declaration order with Linear as 0.
/// </summary>
public enum EasingTypes
{
    Linear,
    Sine,
    Quadratic,
    Cubic,
    Quart,
    Quint,
    Exponential,
    Circular,
    Back,
    Elastic,
    Bounce
}

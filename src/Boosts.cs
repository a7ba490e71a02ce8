/// <summary>
/// Boost kinds, numbered by declaration order from 0.
/// </summary>
public enum Boosts
{
    Time,
    Money,
    PowerPin,
    AutoPin
}

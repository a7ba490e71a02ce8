/// <summary>
/// Tints of slot backgrounds and fill bars. Yellow (0) marks something to collect, LightBlue (2) something in progress.
/// </summary>
public enum Tints
{
    Yellow,
    Green,
    LightBlue,
    DarkBlue,
    Grey
}

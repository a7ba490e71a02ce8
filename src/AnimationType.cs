/*
 * Lists the three animation types used by material animations.
 */
namespace 
    Alvario.Packages.MaterialAnimations
{
    public enum AnimationType
    {
        Loop,
        Ping,
        Once
    }
}

/*
 * An activity pin whose collection takes "VideoPinValue" seconds off the process (the reward of a
 * watched video).
 */
namespace PelnoLor.Hospital.UI
{
    public class VideoPin : ActivityPin
    {
    }
}

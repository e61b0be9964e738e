// Replaces BGC.Audio.AudioChannel: the ear(s) a sound is presented to.
namespace BGC.Audio
{
    public enum AudioChannel
    {
        Left = 0,
        Right,
        Both
    }
}

// Replaces BGC.Audio.Windowing: the window shapes streams are faded with.
namespace BGC.Audio
{
    public static class Windowing
    {
        public enum Function
        {
            Hann
        }
    }
}

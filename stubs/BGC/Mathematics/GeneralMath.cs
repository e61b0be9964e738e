// Replaces BGC.Mathematics.GeneralMath: interpolation and clamping.
namespace BGC.Mathematics
{
    public static class GeneralMath
    {
        public static double Lerp(double initial, double final, double t) => initial + (final - initial) * t;

        public static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);
    }
}

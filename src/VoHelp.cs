/*
 * Small numeric helpers: unclamped interpolation and its inverse, a smoothstep ease, and thousands
 * separators for display.
 */
namespace Galnefen
{
  public static class VoHelp
  {
    /// <summary>Where value lies between a and b, as a fraction that is not clamped.</summary>
    public static float Delerp(float a, float b, float value)
    {
      return (value - a) / (b - a);
    }

    public static float FreeLerp(float a, float b, float t)
    {
      return a + (b - a) * t;
    }

    public static float Smooth(float t)
    {
      return t * t * (3f - 2f * t);
    }

    public static string AddCommas(this int value)
    {
      return value.ToString("#,0", System.Globalization.CultureInfo.InvariantCulture);
    }
  }
}

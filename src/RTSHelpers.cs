/*
 * Two small numeric helpers: a float clamp to min and max, and the larger of two doubles.
 */
namespace RTS
{
	public static class MathHelper
	{
		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}
	}

	public static class GameUtilities
	{
		public static double Max(double a, double b)
		{
			return a > b ? a : b;
		}
	}
}

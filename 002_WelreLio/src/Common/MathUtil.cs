/*
 * Small float helpers: a sine easing curve, and the minimum and maximum of four values.
 */
using System;

namespace WelreLio.Common
{
	public static class MathUtil
	{
		public const float Pi = (float)Math.PI;

		public static float EaseInOutSine(double t)
		{
			// Computes (1 - cos(πt)) / 2, so t=0 gives 0, t=0.5 gives 0.5 and t=1 gives 1.
			return (float)((0.0 - Math.Cos(t * Math.PI)) * 0.5 + 0.5);
		}

		public static float Min4(float a, float b, float c, float d)
		{
			return Math.Min(a, Math.Min(b, Math.Min(c, d)));
		}

		public static float Max4(float a, float b, float c, float d)
		{
			return Math.Max(a, Math.Max(b, Math.Max(c, d)));
		}
	}
}

/*
 * Supplies a sine ease-in-out curve plus four-argument float minimum and maximum helpers.
 */
using System;
namespace WelreLio._xxx__xxx__xx__x__x_lorlerix
{
    /// <summary>
    /// Easing function and min/max helpers.
    /// </summary>
    public static class Easing
    {
        public static float EaseInOutSine(double t)
        {
            // Maps t in 0..1 onto 0..1 along a cosine. t=0 gives -1*0.5+0.5=0, t=0.5 gives 0.5,
            // and t=1 gives 1. Values outside 0..1 keep oscillating.
            return (float)((-Math.Cos(t * Math.PI)) * 0.5 + 0.5);
        }

        public static float Min(float a, float b, float c, float d)
        {
            return Math.Min(a, Math.Min(b, Math.Min(c, d)));
        }

        public static float Max(float a, float b, float c, float d)
        {
            return Math.Max(a, Math.Max(b, Math.Max(c, d)));
        }

        public const float Pi = 3.1415927f;
    }
}

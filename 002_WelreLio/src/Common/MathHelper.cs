/*
 * Small float helpers: a Pi constant, a cosine ease curve, and the minimum or maximum of four
 * values through nested Math calls.
 */
using System;

namespace WelreLio.Common
{
    public static class MathHelper
{
    public const float Pi = 3.1415927f;

    public static float CosineEase(double progress)
    {
        // Maps progress 0 to 0, 0.5 to 0.5 and 1 to 1, with a flat slope at both ends.
        return (float)(-Math.Cos(progress * Math.PI) * 0.5 + 0.5);
    }

    public static float Min(float first, float second, float third, float fourth)
    {
        return Math.Min(first, Math.Min(second, Math.Min(third, fourth)));
    }

    public static float Max(float first, float second, float third, float fourth)
    {
        return Math.Max(first, Math.Max(second, Math.Max(third, fourth)));
    }
}
}

/*
 * Maps a normalized time t to eased progress along one of several curves picked by EasingTypes, as
 * an ease-in, ease-out or ease-in-out shape. Each public method clamps t at both ends before
 * choosing its curve. The in-out variants split t at 0.5, run the in-curve on the first half and
 * the out-curve on the second, and scale each half to meet at 0.5. Bounce curves in all three
 * methods reuse GetBounceAmount, which is the ease-out bounce.
 */
using UnityEngine;

public static class Easings
{
    /// <summary>
    /// Equals 2.75 squared, the coefficient in GetBounceAmount, so the first bounce segment reaches
    /// exactly 1 at t = 1/2.75; changing one value without the other breaks the joins between
    /// segments.
    /// </summary>
    static readonly float baseFactor = 7.5625f;

    public static float EaseIn(float relativeTime, EasingTypes type, float overshoot = 1.70158f, float period = 0.3f)
    {
        // Clamping makes every curve start at exactly 0 and end at exactly 1; Exponential, for
        // instance, would otherwise give 2^-10 ≈ 0.00098 just above t = 0.
        if (relativeTime <= 0) return 0f;
        if (relativeTime >= 1) return 1;

        switch (type)
        {
            case EasingTypes.Linear:
                return relativeTime;
            case EasingTypes.Sine:
                // Example: t = 0.5 gives 1 - cos(π/4) ≈ 0.293.
                return -1 * Mathf.Cos(relativeTime / 2 * Mathf.PI) + 1;
            case EasingTypes.Quadratic:
                return Mathf.Pow(relativeTime, 2);
            case EasingTypes.Cubic:
                return Mathf.Pow(relativeTime, 3);
            case EasingTypes.Quart:
                return Mathf.Pow(relativeTime, 4);
            case EasingTypes.Quint:
                return Mathf.Pow(relativeTime, 5);
            case EasingTypes.Exponential:
                return Mathf.Pow(2, 10 * (relativeTime - 1));
            case EasingTypes.Circular:
                return -1 * (Mathf.Sqrt(1 - Mathf.Pow(relativeTime, 2)) - 1);
            case EasingTypes.Back:
                // Dips below zero early on: t = 0.2 gives 0.04 × (2.70158 × 0.2 - 1.70158) ≈
                // -0.046, so callers must accept results outside [0, 1].
                return Mathf.Pow(relativeTime, 2) * ((overshoot + 1) * relativeTime - overshoot);
            case EasingTypes.Elastic:
                // At t = 1 the sine argument is -π/2, so the result is 1 and meets the clamped
                // end; period sets the oscillation length.
                return -1 * Mathf.Pow(2, 10 * (relativeTime - 1)) * Mathf.Sin((relativeTime - 1 - period / 4) * Mathf.PI * 2 / period);
            case EasingTypes.Bounce:
                // Mirrors the ease-out bounce in both time and value, so the bounces happen at the
                // start.
                return 1 - GetBounceAmount(1 - relativeTime);
        }

        // Reached only for a type that no case matches, which always yields 0.
        return 0f;
    }

    public static float EaseOut(float relativeTime, EasingTypes type, float overshoot = 1.70158f, float period = 0.3f)
    {
        if (relativeTime <= 0) return 0f;
        if (relativeTime >= 1) return 1;

        switch (type)
        {
            case EasingTypes.Linear:
                return relativeTime;
            case EasingTypes.Sine:
                return Mathf.Sin(relativeTime / 2 * Mathf.PI);
            case EasingTypes.Quadratic:
                // Same as t(2 - t); t = 0.5 gives 0.75.
                return -1 * relativeTime * (relativeTime - 2);
            case EasingTypes.Cubic:
                return Mathf.Pow(relativeTime - 1, 3) + 1;
            case EasingTypes.Quart:
                return -1 * (Mathf.Pow(relativeTime - 1, 4) - 1);
            case EasingTypes.Quint:
                return Mathf.Pow(relativeTime - 1, 5) + 1;
            case EasingTypes.Exponential:
                return -Mathf.Pow(2, -10 * relativeTime) + 1;
            case EasingTypes.Circular:
                return Mathf.Sqrt(1 - Mathf.Pow(relativeTime - 1, 2));
            case EasingTypes.Back:
                // Overshoots above 1 before settling, mirroring the Back dip in EaseIn.
                return Mathf.Pow(relativeTime - 1, 2) * ((overshoot + 1) * (relativeTime - 1) + overshoot) + 1;
            case EasingTypes.Elastic:
                return Mathf.Pow(2, -10 * relativeTime) * Mathf.Sin((relativeTime - period / 4) * Mathf.PI * 2 / period) + 1;
            case EasingTypes.Bounce:
                return GetBounceAmount(relativeTime);
        }

        return 0f;
    }

    public static float EaseInOut(float relativeTime, EasingTypes type, float overshoot = 1.70158f, float period = 0.3f)
    {
        if (relativeTime <= 0) return 0f;
        if (relativeTime >= 1) return 1;

        switch (type)
        {
            case EasingTypes.Linear:
                return relativeTime;
            case EasingTypes.Sine:
                return -0.5f * (Mathf.Cos(relativeTime * Mathf.PI) - 1);
            case EasingTypes.Quadratic:
                // Doubling maps the first half to [0, 1), eased in and halved, and the second half
                // to [1, 2), mirrored and offset; t = 0.25 gives 0.125 and t = 0.75 gives 0.875.
                relativeTime *= 2;
                if (relativeTime < 1)
                    return 0.5f * Mathf.Pow(relativeTime, 2);
                else
                    return -0.5f * ((relativeTime - 1) * (relativeTime - 3) - 1);
            case EasingTypes.Cubic:
                relativeTime *= 2;
                if (relativeTime < 1)
                    return 0.5f * Mathf.Pow(relativeTime, 3);
                else
                    return 0.5f * (Mathf.Pow(relativeTime - 2, 3) + 2);
            case EasingTypes.Quart:
                relativeTime *= 2;
                if (relativeTime < 1)
                    return 0.5f * Mathf.Pow(relativeTime, 4);
                else
                    return -0.5f * (Mathf.Pow(relativeTime - 2, 4) - 2);
            case EasingTypes.Quint:
                relativeTime *= 2;
                if (relativeTime < 1)
                    return 0.5f * Mathf.Pow(relativeTime, 5);
                else
                    return 0.5f * (Mathf.Pow(relativeTime - 2, 5) + 2);
            case EasingTypes.Exponential:
                relativeTime *= 2;
                if (relativeTime < 1)
                    return 0.5f * Mathf.Pow(2, 10 * (relativeTime - 1));
                else
                    return 0.5f * (-1 * Mathf.Pow(2, -10 * (relativeTime - 1)) + 2);
            case EasingTypes.Circular:
                relativeTime *= 2;
                if (relativeTime < 1)
                    return -0.5f * (Mathf.Sqrt(1 - Mathf.Pow(relativeTime, 2)) - 1);
                else
                    return 0.5f * (Mathf.Sqrt(1 - Mathf.Pow(relativeTime - 2, 2)) + 1);
            case EasingTypes.Back:
                relativeTime *= 2;
                if (relativeTime < 1)
                    return Mathf.Pow(relativeTime, 2) * ((overshoot + 1) * relativeTime - overshoot) / 2;
                else
                    return Mathf.Pow(relativeTime - 2, 2) * ((overshoot + 1) * (relativeTime - 2) + overshoot) / 2 + 1;
            case EasingTypes.Elastic:
                relativeTime *= 2;
                // Shifts t to [-1, 1), so the sign of relativeTime picks the half instead of a
                // comparison with 1.
                relativeTime--;
                if (relativeTime < 0)
                    return -0.5f * Mathf.Pow(2, 10 * relativeTime) * Mathf.Sin((relativeTime - period / 4) * Mathf.PI * 2 / period);
                else
                    return Mathf.Pow(2, -10 * relativeTime) * Mathf.Sin((relativeTime - period / 4) * Mathf.PI * 2 / period) * 0.5f + 1;
            case EasingTypes.Bounce:
                // Each half compresses a full bounce into half the time and half the value range,
                // joining at 0.5.
                if (relativeTime < 0.5f)
                    return (1 - GetBounceAmount(1 - relativeTime * 2)) * 0.5f;
                else return 0.5f * (GetBounceAmount(relativeTime * 2 - 1) + 1);
        }

        return 0f;
    }

    /// <summary>
    /// Four parabolas of curvature baseFactor, split at 1/2.75, 2/2.75 and 2.5/2.75; each later one
    /// has its low point at 0.75, 0.9375 and 0.984375 and reaches 1 at its edges, e.g. at t =
    /// 2/2.75 the second gives 0.25 + 0.75 = 1.
    /// </summary>
    static float GetBounceAmount(float relativeTime)
    {
        float coefficient = 2.75f;

        if (relativeTime < 1 / coefficient)
        {
            return baseFactor * Mathf.Pow(relativeTime, 2);
        }
        else if (relativeTime < 2 / coefficient)
        {
            relativeTime -= 1.5f / coefficient;
            return baseFactor * Mathf.Pow(relativeTime, 2) + 0.75f;
        }
        else if (relativeTime < 2.5f / coefficient)
        {
            relativeTime -= 2.25f / coefficient;
            return baseFactor * Mathf.Pow(relativeTime, 2) + 0.9375f;
        }

        // Last segment: at t = 1 the offset is 0.125/2.75, giving 0.015625 + 0.984375 = 1.
        relativeTime -= 2.625f / coefficient;
        return baseFactor * Mathf.Pow(relativeTime, 2) + 0.984375f;
    }
}

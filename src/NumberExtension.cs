/*
 * Turns numbers into display strings for the game: durations in several lengths, percentages and
 * space-grouped currency amounts. It also converts between currencies at a fixed factor of 60 and
 * rounds floats to a given number of decimal places. Every duration formatter splits whole seconds
 * into days, hours, minutes and seconds. The float and double overloads truncate to int before
 * delegating. ToGameTimeExtended gets its unit words from LanguageLoader by key, with singular
 * keys for a count of 1. The currency formatters reuse one static stack, which is cleared at the
 * start of each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Language;
using UnityEngine;

// ReSharper disable once CheckNamespace
public static class NumberExtension {
    /// <summary>
    /// Scratch buffer shared by both ToCurrency overloads. Its contents only matter within a single
    /// call.
    /// </summary>
    private static readonly Stack<string> stack = new Stack<string>();

    /// <summary>
    /// Days wrap at 365, so whole years are dropped. For example, 90061 gives "1d 1h 1m 1s". Zero
    /// units are omitted, so 3600 gives "1h", and 0 gives "0s".
    /// </summary>
    public static string ToGameTime(this int seconds) {
        int s = seconds % 60;
        int m = (seconds / 60) % 60;
        int h = (seconds / 3600) % 24;
        int d = (seconds / 86400) % 365;
        string result = string.Empty;
        result += d != 0 ? $"{d}d " : string.Empty;
        result += h != 0 ? $"{h}h " : string.Empty;
        result += m != 0 ? $"{m}m " : string.Empty;
        result += s != 0 ? $"{s}s " : string.Empty;
        result = result.Trim();
        if (string.IsNullOrEmpty(result)) {
            return "0s";
        }

        return result;
    }

    /// <summary>
    /// Same split as ToGameTime, but with translated unit words in singular or plural form. Zero
    /// seconds still uses the plural seconds key.
    /// </summary>
    public static string ToGameTimeExtended(this int seconds) {
        int s = seconds % 60;
        int m = (seconds / 60) % 60;
        int h = (seconds / 3600) % 24;
        int d = (seconds / 86400) % 365;
        string result = string.Empty;
        if (d != 0) {
            result += $"{d} {LanguageLoader.Instance.GetTranslation(d == 1 ? "time_Day" : "time_Days")} ";
        }

        if (h != 0) {
            result += $"{h} {LanguageLoader.Instance.GetTranslation(h == 1 ? "time_Hour" : "time_Hours")} ";
        }

        if (m != 0) {
            result += $"{m} {LanguageLoader.Instance.GetTranslation(m == 1 ? "time_Minute" : "time_Minutes")} ";
        }

        if (s != 0) {
            result += $"{s} {LanguageLoader.Instance.GetTranslation(s == 1 ? "time_Second" : "time_Seconds")} ";
        }

        result = result.Trim();
        if (string.IsNullOrEmpty(result)) {
            return $"0 {LanguageLoader.Instance.GetTranslation("time_Seconds")}";
        }

        return result;
    }

    public static string ToGameTimeExtended(this float seconds) {
        return ToGameTimeExtended((int) seconds);
    }

    public static string ToGameTimeExtended(this double seconds) {
        return ToGameTimeExtended((int) seconds);
    }

    /// <summary>
    /// Hours are not wrapped at 24, and seconds are ignored. For example, 5400 gives 1 + 30/60 =
    /// 1.5, shown as "1.5 h". The value -1 is a sentinel that yields "...", and anything under six
    /// minutes gives "&lt; 0.1 h".
    /// </summary>
    public static string ToGameTimeShortened(this int seconds) {
        int s = seconds % 60;
        int m = (seconds / 60) % 60;
        int h = seconds / 3600;
        List<string> units = new List<string>();

        float number = h + (m / 60f);
        if (seconds == -1) {
            return "...";
        }

        if (number < 0.1) {
            return "< 0.1 h";
        }

        units.Add(number.Round(1) + " h");
        string result = string.Empty;
        for (int i = 0; i < Math.Min(units.Count, 2); i++) {
            result += units[i];
        }

        result = result.Trim();
        if (string.IsNullOrEmpty(result)) {
            return $"...";
        }

        return result;
    }

    /// <summary>
    /// Shows only the largest nonzero unit, with a trailing space. For example, 3700 gives "1h ",
    /// even though 1m 40s remain.
    /// </summary>
    public static string ToGameTimeShortest(this int seconds) {
        int s = seconds % 60;
        int m = (seconds / 60) % 60;
        int h = (seconds / 3600) % 24;
        int d = (seconds / 86400) % 365;
        List<string> units = new List<string>();

        if (d != 0) {
            return $"{d}d ";
        }

        if (h != 0) {
            return $"{h}h ";
        }

        if (m != 0) {
            return $"{m}m ";
        }

        if (s != 0) {
            return $"{s}s ";
        }

        return "0s";
    }

    public static string ToPercent(this float value, int digits = 0) {
        return Math.Round(value, digits) + "%";
    }

    public static string ToGameTime(this float seconds) {
        return ToGameTime((int) seconds);
    }

    public static string ToGameTime(this double seconds) {
        return ToGameTime((int) seconds);
    }

    public static string ToGameTimeShortened(this float seconds) {
        return ToGameTimeShortened((int) seconds);
    }

    public static string ToGameTimeShortened(this double seconds) {
        return ToGameTimeShortened((int) seconds);
    }

    public static string ToGameTimeShortest(this float seconds) {
        return ToGameTimeShortest((int) seconds);
    }

    public static string ToGameTimeShortest(this double seconds) {
        return ToGameTimeShortest((int) seconds);
    }

    /// <summary>
    /// Digits are pushed in reverse with a space before each group of three, and the stack pops
    /// them back in order. For example, 1234567 reverses to "7654321", pushes " 765 432 1", and
    /// reads out as "1 234 567" after Trim.
    /// </summary>
    public static string ToCurrency(this int value) {
        stack.Clear();
        char[] initial = value.ToString().Reverse().ToArray();
        for (int i = 0; i < initial.Length; i++) {
            if (i % 3 == 0) {
                stack.Push(" ");
            }

            stack.Push(initial[i].ToString());
        }

        return string.Join(string.Empty, stack.ToArray()).Trim();
    }

    public static string ToCurrency(this float value) {
        // The value is rounded to the nearest int first, so fractions never appear in the output.
        int number = Mathf.RoundToInt(value);
        stack.Clear();
        char[] initial = number.ToString().Reverse().ToArray();
        for (int i = 0; i < initial.Length; i++) {
            if (i % 3 == 0) {
                stack.Push(" ");
            }

            stack.Push(initial[i].ToString());
        }

        return string.Join(string.Empty, stack.ToArray()).Trim();
    }

    /// <summary>
    /// Multiplies by 60 when the target is SoftCurrency. Any other target divides by 60 and floors,
    /// so 150 converts to 2.
    /// </summary>
    public static int ConvertTo(this int value, Currencies currency) {
        if (currency == Currencies.SoftCurrency) {
            return value * 60;
        }

        return (int) Math.Floor(value / 60f);
    }

    public static float ConvertTo(this float value, Currencies currency) {
        if (currency == Currencies.SoftCurrency) {
            return value * 60;
        }

        return (float) Math.Floor(value / 60f);
    }

    public static double ConvertTo(this double value, Currencies currency) {
        if (currency == Currencies.SoftCurrency) {
            return value * 60;
        }

        return Math.Floor(value / 60f);
    }


    /// <summary>
    /// Scales by 10^digits, rounds, then scales back. For example, 3.14159 with 2 digits gives
    /// 314.159, then 314, then 3.14.
    /// </summary>
    public static float Round(this float value, int digits) {
        float mult = Mathf.Pow(10.0f, digits);
        return Mathf.Round(value * mult) / mult;
    }
}

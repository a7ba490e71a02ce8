/*
 * Parses strings into Unity colours, enum values and currencies, and reformats identifiers.
 * ParseColor first checks the code against a regex, then pads it with an opaque alpha, then reads
 * hex pairs into a static four-slot buffer. That buffer is overwritten on every call. The currency
 * parser first tries the enum names, then falls back to fixed short codes.
 */
using PelnoLor.Prototype;
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

// ReSharper disable once CheckNamespace
public static class StringExtension {
    private static readonly float[] currentColorValues = new float[4];

    /// <summary>
    /// "#F80" becomes "F80F", and each digit is doubled to give FF, 88, 00 and FF, so the result is
    /// (1, 0.533, 0, 1). Six-digit codes get the alpha "FF", and eight-digit codes are read as RGBA
    /// pairs.
    /// </summary>
    public static Color ParseColor(this string color) {
        if (!color.IsValidColorCode()) {
            throw new ColorExtensionException($"Unable to parse color code! {color}");
        }

        string code = color.Replace("#", string.Empty);
        if (code.Length == 3) {
            code += "F"; //add alpha
        }
        else if (code.Length == 6) {
            code += "FF";
        }

        int colVal;
        if (code.Length == 4) {
            for (int i = 0; i < code.Length; i++) {
                int.TryParse(string.Empty + code[i] + code[i], NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                             out colVal);
                currentColorValues[i] = colVal / 255f;
            }
        }
        else if (code.Length == 8) {
            for (int i = 0; i < code.Length - 1; i += 2) {
                int.TryParse(string.Empty + code[i] + code[i + 1],
                             NumberStyles.HexNumber,
                             CultureInfo.InvariantCulture,
                             out colVal);
                currentColorValues[i / 2] = colVal / 255f;
            }
        }
        else {
            throw new ColorExtensionException($"Unable to parse color code! {code}");
        }

        return new Color(currentColorValues[0], currentColorValues[1], currentColorValues[2], currentColorValues[3]);
    }

    /// <summary>
    /// The first character and any character after an underscore are uppercased, and the underscore
    /// itself is dropped. For example, "time_days" becomes "TimeDays". A trailing underscore is
    /// kept, since it has no following character.
    /// </summary>
    public static string FromUnderscoreToCamelCase(this string unformatted) {
        if (string.IsNullOrEmpty(unformatted)) {
            return string.Empty;
        }

        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < unformatted.Length; i++) {
            if (i == 0) {
                sb.Append(char.ToUpper(unformatted[i]));
            }
            else if (unformatted[i] == '_' && i < unformatted.Length - 1) {
                sb.Append(char.ToUpper(unformatted[++i]));
            }
            else {
                sb.Append(unformatted[i]);
            }
        }

        return sb.ToString().Trim();
    }

    private static readonly Regex colorCodeMatcher =
        new Regex("^#([A-Fa-f0-9]{8}|[A-Fa-f0-9]{6}|[A-Fa-f0-9]{4}|[A-Fa-f0-9]{3})$");

    private static bool IsValidColorCode(this string code) {
        return colorCodeMatcher.IsMatch(code);
    }

    /// <summary>
    /// Compares the input against each enum member's name, lowercasing both sides when
    /// caseSensitive is false. Throws ArgumentException if no member matches.
    /// </summary>
    public static T ToEnum<T>(this string name, bool caseSensitive = false) where T : struct, IConvertible {
        Type enumType = typeof(T);
        if (!enumType.IsEnum) {
            throw new ArgumentException("Type<T> must be an enumeration!");
        }

        string enumName = caseSensitive ? name : name.ToLower();
        foreach (T value in Enum.GetValues(enumType)) {
            if (caseSensitive && enumName.Equals(value.ToString())) {
                return value;
            }

            if (!caseSensitive && enumName.Equals(value.ToString().ToLower())) {
                return value;
            }
        }

        throw new ArgumentException($@"Unable to find a value for {name} in {enumType}");
    }

    /// <summary>
    /// Also lowercases the rest, so "hELLO" becomes "Hello". An empty string throws from First.
    /// </summary>
    public static string FirstToUpper(this string value) {
        char c = value.First();
        return c.ToString().ToUpper() + value.ToLower().Substring(1);
    }

    /// <summary>
    /// If the enum lookup throws, the short codes sc, hc, xp and book are matched
    /// case-insensitively. Any other input throws ArgumentException.
    /// </summary>
    public static Currencies ToCurrency(this string value) {
        try {
            return EnumExtension.FindEnumValue<Currencies>(typeof(Currencies), value, false);
        }
        catch (Exception) {
            switch (value.ToLower()) {
                case "sc":
                    return Currencies.SoftCurrency;
                case "hc":
                    return Currencies.HardCurrency;
                case "xp":
                    return Currencies.Experience;
                case "book":
                    return Currencies.Books;
            }

            throw new ArgumentException("unable to find currency for type! " + value);
        }
    }

    class ColorExtensionException : Exception {
        public ColorExtensionException(string message) : base(message) {
        }
    }
}

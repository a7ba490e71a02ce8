/*
 * Finds an enum value by name, with exact or ignore-case ordinal matching.
 */
using System;
using System.Linq;

// ReSharper disable once CheckNamespace
public static class EnumExtension {
    public static T FindEnumValue<T>(this Type enumType, string name, bool caseSensitive = true) {
        StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        // Matching against the declared names keeps Enum.Parse from taking numbers or comma lists.
        // If several names match, the first one wins.
        string found = Enum.GetNames(enumType).FirstOrDefault(n => string.Equals(n, name, comparison));
        if (found == null) {
            throw new ArgumentException($@"Unable to find a value for {name} in {enumType}");
        }

        return (T) Enum.Parse(enumType, found);
    }
}

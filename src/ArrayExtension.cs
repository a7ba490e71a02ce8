using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
public static class ArrayExtension {
    public static bool IsEmpty<T>(this IEnumerable<T> source) {
        return !source.Any();
    }

    public static T Random<T>(this IEnumerable<T> source) {
        T[] items = source.ToArray();
        return items.ElementAtOrDefault(UnityEngine.Random.Range(0, items.Length));
    }

    public static T[] Copy<T>(this T[] source) {
        return (T[]) source.Clone();
    }
}

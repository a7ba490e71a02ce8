/*
 * LINQ and Unity random helpers for sequences, arrays and lists.
 */
using System.Collections.Generic;
using System.Linq;

// ReSharper disable once CheckNamespace
public static class ArrayExtension {
    public static bool IsEmpty<T>(this IEnumerable<T> source) {
        return !source.Any();
    }

    public static T Random<T>(this IEnumerable<T> source) {
        T[] items = source.ToArray();
        // An empty source gives Range(0, 0), which yields 0, so ElementAtOrDefault returns
        // default(T).
        return items.ElementAtOrDefault(UnityEngine.Random.Range(0, items.Length));
    }

    public static T[] Copy<T>(this T[] source) {
        return (T[]) source.Clone();
    }

    public static void Shuffle<T>(this IList<T> list) {
        for (int i = list.Count - 1; i > 0; i--) {
            // Integer Range excludes i + 1, so j spans 0..i and an item may stay put.
            int j = UnityEngine.Random.Range(0, i + 1);
            T item = list[i];
            list[i] = list[j];
            list[j] = item;
        }
    }
}

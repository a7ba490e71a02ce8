/*
 * Helpers for walking and editing a Unity transform hierarchy: finding an ancestor by depth,
 * searching ancestors by name, destroying all children, and casting to RectTransform.
 */
using UnityEngine;

// ReSharper disable once CheckNamespace

public static class TransformExtension {
    /// <summary>
    /// Level 0 returns t itself, and 2 returns its grandparent. Returns null once the hierarchy
    /// runs out before reaching the requested level.
    /// </summary>
    public static Transform GetParent(this Transform t, int level) {
        if (level == 0) {
            return t;
        }

        if (t.parent == null) {
            return null;
        }

        return t.parent.GetParent(level - 1);
    }

    public static bool HasParent(this Transform t, string name, bool caseSensetive = true) {
        // The search starts at t itself, so a transform whose own name matches returns true.
        Transform curParent = t;
        if (!caseSensetive) {
            name = name.ToLower();
        }

        while (curParent != null) {
            if (caseSensetive) {
                if (curParent.name.Equals(name)) {
                    return true;
                }
            }
            else {
                if (curParent.name.ToLower().Equals(name)) {
                    return true;
                }
            }

            curParent = curParent.parent;
        }

        return false;
    }

    /// <summary>
    /// Object.Destroy is deferred until the end of the frame, so the children are still present
    /// right after this call. Returns t for chaining.
    /// </summary>
    public static Transform Clear(this Transform t) {
        Transform result = t;
        foreach (Transform child in result) {
            Object.Destroy(child.gameObject);
        }

        return result;
    }

    /// <summary>
    /// Returns null when t is not a RectTransform.
    /// </summary>
    public static RectTransform AsRectTransform(this Transform t) {
        return t as RectTransform;
    }
}

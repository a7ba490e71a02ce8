using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

// ReSharper disable once CheckNamespace
public static class EventSystemExtension {
    private static readonly List<RaycastResult> results = new List<RaycastResult>();

    /// <summary>
    /// True if the pointer (mouse or first touch) is over an element of the user interface.
    /// </summary>
    public static bool IsPointerOverAnUserInterfaceInstance(this EventSystem eventSystem) {
        if (eventSystem == null) {
            return false;
        }

        PointerEventData data = new PointerEventData(eventSystem) { position = Input.mousePosition };
        eventSystem.RaycastAll(data, results);
        return results.Count > 0;
    }
}

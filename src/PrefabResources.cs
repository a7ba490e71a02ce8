/*
 * Loads prefabs from the Resources folder by path ("Staff/Nurse", "Prefabs/Hospital", ...) and room
 * prefabs by room id, and keeps each loaded prefab for later calls. A path without a prefab gives
 * null; the callers decide whether that is an error.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabResources
{
    private const string roomPath = "Prefabs/Rooms/";

    private static PrefabResources unique;

    private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

    private PrefabResources()
    {
    }

    public static PrefabResources Instance
    {
        get
        {
            if (unique == null)
            {
                unique = new PrefabResources();
            }
            return unique;
        }
    }

    public GameObject Get(string path)
    {
        GameObject prefab;
        if (!prefabs.TryGetValue(path, out prefab) || prefab == null)
        {
            prefab = Resources.Load<GameObject>(path);
            if (prefab != null)
            {
                prefabs[path] = prefab;
            }
        }

        return prefab;
    }

    /// <summary>
    /// The prefab of a room with both sides ("room_left" and "room_right" children), e.g.
    /// GetRoom("general_medical_practice") or GetRoom("placeholder").
    /// </summary>
    public GameObject GetRoom(string id)
    {
        return Get(roomPath + id);
    }
}

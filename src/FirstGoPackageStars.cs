/*
 * Scatters between six and ten sparkle images as children of this RectTransform when it wakes
 * without children, then spins each one by one degree per frame; it also runs in edit mode.
 */
#region

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#endregion

[ExecuteInEditMode]
public class FirstGoPackageStars : MonoBehaviour
{
    [SerializeField] private float minSize = 12f;
    [SerializeField] private float maxSize = 26f;
    [SerializeField] private Sprite sparkle;

    private List<RectTransform> items;


    private FirstGoPackageStars()
    {
        items = new List<RectTransform>();
    }


    private void Awake()
    {
        // Existing children mean the stars were already made, so none are added a second time.
        if (transform.childCount > 0) return;

        Rect rect = (transform as RectTransform).rect;

        // The int overload excludes its upper bound, so this gives 6 to 10 stars.
        int count = UnityEngine.Random.Range(6, 11);
        for (int i = 0; i < count; i++)
        {
            GameObject go = new GameObject("img_Star(" + i + ")");
            go.transform.SetParent(transform);
            go.transform.localScale = Vector3.one;
            RectTransform rt = go.AddComponent<RectTransform>();
            // Each offset spans half the rect in each direction; a width of 200 gives an x between
            // -100 and 100.
            rt.anchoredPosition = new Vector2(
                (UnityEngine.Random.Range(0f, 1f) - 0.5f) * rect.width,
                (UnityEngine.Random.Range(0f, 1f) - 0.5f) * rect.height);
            rt.sizeDelta = Vector2.one * UnityEngine.Random.Range(minSize, maxSize);

            Image img = go.AddComponent<Image>();
            img.sprite = sparkle;

            items.Add(rt);
        }
    }

    private void Update()
    {
        // Drops stars destroyed elsewhere before rotating the rest.
        items.RemoveAll(i => i == null);
        items.ForEach(r => r.transform.Rotate(0, 0, 1));
    }
}

/*
 * Keeps an ordered set of child UI items and lines them up left to right, resizing its own width
 * to the sum of their widths. Add, Remove and Clear change the set and then raise
 * OnContentChanged, which Awake subscribes to the layout pass, so every change re-lays out all
 * items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PelnoLor.UI
{
	/// <summary>
	/// This class represents a list with variable number of visible elements.
	/// Elements are automatically sorted from left to right.
	/// </summary>
	public class HorizontalList : UIItem
	{
		public ModificationDelegate OnContentChanged;

		/// <summary>
		/// Order in this list is the left-to-right order on screen, and Add ignores an item already
		/// present.
		/// </summary>
		private readonly List<UIItem> items = new List<UIItem>();

		protected override sealed void Awake()
		{
			base.Awake();

			OnContentChanged += ReplaceItems;
			// Replace the items right away
			ReplaceItems(this);
		}

		public void Add(UIItem item)
		{
			if (!items.Contains(item))
			{
				items.Add(item);

				item.transform.SetParent(transform, false);

				if (OnContentChanged != null) { OnContentChanged(this); }
			}
		}

		public void Remove(UIItem item)
		{
			if (items.Contains(item))
			{
				items.Remove(item);

				UnityEngine.GameObject.Destroy(item.gameObject);

				if (OnContentChanged != null) { OnContentChanged(this); }
			}
		}

		public void Clear()
		{
			if (items.Count > 0)
			{
				foreach (UIItem item in items)
				{
					GameObject.DestroyImmediate(item.gameObject);
				}

				items.Clear();

				if (OnContentChanged != null) { OnContentChanged(this); }
			}
		}

		private void ReplaceItems(UIItem trigger)
		{
			if (items.Count > 0)
			{
				float currentWidth = 0f;
				float currentOffset = 0f;

				for (int i = 0; i < items.Count; i++)
				{
					UIItem item = items[i];

					// Each centre sits half its width past the previous right edge: widths 40 and
					// 60 give centres at 20 and 70 and a list width of 100.
					currentWidth += item.Width / 2f;

					// Each item's y is set to minus half its own height.
					item.Position = new Vector2(currentWidth, -item.Height / 2f);

					currentWidth += item.Width / 2f;

					currentOffset += item.Width;
				}

				// Set the width of this particular list
				Transform.sizeDelta = new Vector2(currentOffset, Height);
			}
			else
			{
				// Set its width to 0
				Transform.sizeDelta = new Vector2(0f, Height);
			}
		}
	}
}

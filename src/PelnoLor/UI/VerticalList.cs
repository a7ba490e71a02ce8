/*
 * Stacks child UI items top to bottom, sizes its height to their sum, and can scroll itself so
 * that a chosen item is shown and marked focused. Add, Remove and Clear raise OnContentChanged,
 * which Awake subscribes to the layout pass. That pass re-centres the list's anchors and pivot and
 * forces a canvas update. DoctorUIItem entries are measured with GetRealHeight plus 25 instead of
 * Height.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
	/// <summary>
	/// This class represents a list with variable number of visible elements.
	/// Elements are automatically sorted from top to bottom.
	/// </summary>
	public class VerticalList : UIItem
	{
		public ModificationDelegate OnContentChanged;

		private readonly List<UIItem> items = new List<UIItem>();

		public int Count
		{
			get
			{
				return this.items.Count;
			}
		}

		protected override sealed void Awake()
		{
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
					GameObject.Destroy(item.gameObject);
				}

				items.Clear();

				if (OnContentChanged != null) { OnContentChanged(this); }
			}
		}

		private void ReplaceItems(UIItem trigger)
		{
			if (items.Count > 0)
			{
				// Layout starts 10 units down, but totalHeight does not include that margin.
				float currentOffset = 10;
				float totalHeight = 0f;

				for (int i = 0; i < items.Count; i++)
				{
					UIItem item = items[i];
					float itemHeight = item.Height;

					if(item is DoctorUIItem)
					{
						itemHeight = (item as DoctorUIItem).GetRealHeight() + 25f;
					}

					if (items.Count >= 1)
					{
						currentOffset += itemHeight / 2f;
					}

					// Heights 50 and 80 give centres at -35 and -100 and a total height of 130.
					item.Position = new Vector2(0f, -currentOffset);

					currentOffset += itemHeight / 2f;

					totalHeight += itemHeight;
				}

				Transform.sizeDelta = new Vector2(Width, totalHeight);

				// Anchors and pivot are set to the centre on every layout, so the Position set
				// next is taken from the centre.
				Transform.anchorMin = Vector2.one * 0.5f;
				Transform.anchorMax = Vector2.one * 0.5f;
				Transform.pivot = Vector2.one * 0.5f;
				Position = new Vector2(5f, -Height / 2f);
			}
			else
			{
				// An empty list keeps its width and drops to zero height, and its anchors and
				// position are left unchanged.
				Transform.sizeDelta = new Vector2(Width, 0f);
			}

			// Refresh the canvases immediately
			Canvas.ForceUpdateCanvases();
		}

		/// <summary>
		/// This function locks the scrollview on the specified item, in this case it also handles the scrolling.
		/// </summary>
		public void SnapToItem(UIItem item)
		{
			if (!items.Contains(item)) { return; }
			if (item.IsFocused) { return; }

			int index = items.IndexOf(item);
			// The scroll target comes from the item's share of the index range: index 2 of 8 gives
			// 0.25 - 0.5 = -0.25, so the offset is -0.25 times the list height.
			float positionRatio = (float)index / (float)items.Count;

			positionRatio -= 0.5f;

			float offset = positionRatio * Height;


			if(item is DoctorUIItem)
			{
				// Doctor entries use their world-space y instead of the index-based offset.
				offset = item.transform.position.y;
			}
			else
			{
				offset += item.Height * 0.5f;

				// This runs only when an ancestor has an Image named img_BackgroundAnimated; it
				// shows that object and enables this item's Animator.
				if (item.GetComponentInAnchestorsByName<Image>("img_BackgroundAnimated") != null)
				{
					item.GetComponentInAnchestorsByName<Image>("img_BackgroundAnimated").gameObject.SetActive(true);
					item.GetComponent<Animator>().enabled = true;
				}
			}


			// Set the new position
			Position = new Vector2(5, offset);

			// Reset all items
			items.ForEach(i => { i.IsFocused = false; });
			// Finally, focus the desired item
			item.IsFocused = true;
		}
	}
}

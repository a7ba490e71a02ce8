/*
 * Represents one floor of a hospital with at most one room on each side. The floor is driven by a
 * HospitalDataLevel whose create and reset events Setup subscribes to. Setup names the floor,
 * stacks it by its data index and moves the roof above every level. OnAddLeft and OnAddRight
 * replace that side's placeholder with the room prefab, hide the opposite half of its model, and
 * place it by its widest mesh. They then add a placeholder on the other side if that side is free.
 * An edit level is a spare floor with placeholders on both sides, shown only when no level has a
 * free spot.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PelnoLor.Exception;
using PelnoLor.Hospital.Data;
using PelnoLor.Prototype;

namespace PelnoLor.Hospital
{
	public class HospitalLevel : MonoBehaviour
	{
		private static readonly Dictionary<string, GameObject> placeHolders = new Dictionary<string, GameObject>();

		private HospitalRoom left;
		private HospitalRoom right;

		public HospitalRoom Left
		{
			get { return left; }
			// Every assignment, including null from a reset, also appends the value to
			// Hospital.Rooms.
			private set
			{
				left = value;
				Hospital.Rooms.Add(value);
			}
		}

		public HospitalRoom Right
		{
			get { return right; }
			private set
			{
				right = value;
				Hospital.Rooms.Add(value);
			}
		}

		public bool HasFreeSpot
		{
			get { return Right == null || Left == null; }
		}

		private static Vector3 leftRoomOrigin;
		private static Vector3 rightRoomOrigin;

		public Hospital Hospital { get; private set;	}
		private GameObject faccade;
		public static float Width = 0;
		public static float Height = 0;

	    public GameObject Faccade
		{
			get
			{
				// The facade mesh is looked up by name once and cached; the getter throws if no
				// mesh with that name is found.
				if (faccade == null)
				{
					foreach (var meshFilter in this.GetComponentsInAnchestors<MeshFilter>())
					{
						if (meshFilter.name == "building_front_floor")
						{
							faccade = meshFilter.gameObject;
							break;
						}
					}

					if (faccade == null)
					{
						throw new HospitalException("Unable to find faccade! " + this);
					}
				}
				return faccade;
			}
		}

		private const float horizontalOffset = 1.00878f;

		public bool IsFull
		{
			get { return !(Data.Left.IsEmpty || Data.Right.IsEmpty); }
		}

		public bool IsEditable
		{
			get { return name == "HospitalLevel - Edit"; }
		}

		public HospitalDataLevel Data { get; set; }

		private static void SetRoomPoints(Vector3 left, Vector3 right)
		{
			leftRoomOrigin = left;
			rightRoomOrigin = right;
		}

		private void SetEditable(bool editMode)
		{
			// The incoming mode is replaced: the edit level shows only when every level is full,
			// whatever mode was raised. Showing it lifts the roof one level height.
			editMode = Hospital.Levels.Where(l=>l.HasFreeSpot).FirstOrDefault() == null;
			this.gameObject.SetActive(editMode);
			if (editMode)
			{
				Hospital.Roof.transform.localPosition += new Vector3(0, Height, 0);
				Hospital.Roof.ReplaceNonPlayerCharacters();
			}
		}

		internal void SetupAsEditLevel(int index)
		{
			name = "HospitalLevel - Edit";
			
			// The edit floor goes one above the given index. For example, index 2 with Height 3
			// adds 9 on the y axis.
			transform.localPosition += new Vector3(0, Height * (index + 1), 0);
			HospitalController.Instance.OnModeChanged += SetEditable;
			Hospital = GetComponentInParent<Hospital>();
			if (Data == null)
			{
				// An index of -1 marks edit-level data that is not tied to a real floor.
				Data = new HospitalDataLevel(-1);
			}

			// The temporary placeholder copy only supplies the widest mesh, which sizes both side
			// placeholders; then it is destroyed.
			var placeholder = Instantiate(GetPlaceHolderPrefab("left"));
			Mesh left = placeholder.GetComponentsInChildren<MeshFilter>(true).Select(v => v.sharedMesh).ToArray().FindWidest();
			AddLeftPlaceHolder(left);
			AddRightPlaceHolder(left);
			Destroy(placeholder);
		}


		public void Setup(HospitalDataLevel datalevel)
		{
			Data = datalevel;
			Data.OnCreateLeft += OnAddLeft;
			Data.OnCreateRight += OnAddRight;
			Data.OnResetLeft += OnResetLeft;
			Data.OnResetRight += OnResetRight;

			name = "HospitalLevel-" + datalevel.Index;
			Hospital = GetComponentInParent<Hospital>();

			transform.localPosition += new Vector3(0, Height * Data.Index, 0);

			// The roof sits at Height times the current level count minus a fixed offset. For
			// example, 3 levels of height 4 put it at 11.85967.
			Hospital.Roof.transform.localPosition = new Vector3(0, Height * Hospital.Levels.Count - 0.14033f, 0);

			Hospital.Roof.ReplaceNonPlayerCharacters();
		}

		public void OnAddLeft(HospitalDataRoom data)
		{
			if (data.IsEmpty)
			{
				return;
			}

			string roomID = data.RoomId;
			// A room is built only for a known prototype id on an empty side. Otherwise the method
			// throws, reporting an occupied side before an unknown id.
			if (Prototypes.Instance.Contains(roomID) && Left == null)
			{
				foreach (var comp in GetComponentsInChildren<HospitalRoom>())
				{
					if (comp.name.Equals("Placeholder(left)"))
					{
						Hospital.Placeholders.Remove(comp);
						Destroy(comp.gameObject);
					}
				}

				var prefab = PrefabResources.Instance.GetRoom(roomID);
				var room = Instantiate(prefab);
				room.GetComponentInAnchestorsByName<Transform>("room_right").gameObject.SetActive(false);
				room.transform.SetParent(transform, false);

				Left = room.GetComponent<HospitalRoom>();
				Left.Setup(data);

				Mesh biggest = room.GetComponentsInChildren<MeshFilter>(true).Select(v => v.mesh).ToArray().FindWidest();

				// A widest mesh narrower than 1 unit is scaled by 100: width 0.08 gives 8, while
				// width 4 stays 4. With Width 10, a width of 4 centers the room at 5 - 2 - 1.00878
				// = 1.99122, on the positive-x side.
				float leftOffset = (biggest.bounds.size.x * (biggest.bounds.size.x < 1 ? 100 : 1));
				room.transform.localPosition = new Vector3(Width / 2f - leftOffset / 2f - horizontalOffset, 0, 0);
				// The opposite placeholder is added only while that side has neither a room nor
				// data.
				if (!IsFull && Right == null)
				{
					AddRightPlaceHolder(biggest);
				}
			}
			else
			{
				if (Left != null)
				{
					throw new HospitalException(name + " has already a left room!");
				}
				else
				{
					throw new HospitalException("Invalid entry ID! " + roomID);
				}
			}
		}

		public void OnAddRight(HospitalDataRoom data)
		{
			if (data.IsEmpty)
			{
				return;
			}

			string roomID = data.RoomId;
			if (Prototypes.Instance.Contains(roomID) && Right == null)
			{
				foreach (var comp in GetComponentsInChildren<HospitalRoom>())
				{
					if (comp.name.Equals("Placeholder(right)"))
					{
						Hospital.Placeholders.Remove(comp);
						Destroy(comp.gameObject);
					}
				}

				var prefab = PrefabResources.Instance.GetRoom(roomID);
				var room = Instantiate(prefab);
				room.GetComponentInAnchestorsByName<Transform>("room_left").gameObject.SetActive(false);
				room.transform.SetParent(transform, false);

				Right = room.GetComponent<HospitalRoom>();
				Right.Setup(data);
				

				Mesh biggest = room.GetComponentsInChildren<MeshFilter>(true).Select(v => v.mesh).ToArray().FindWidest();

				float rightOffset = (biggest.bounds.size.x * (biggest.bounds.size.x < 1 ? 100 : 1));
				// This mirrors the left placement onto the negative-x side: with Width 10 and a
				// room width of 4, x is -1.99122.
				room.transform.localPosition = new Vector3(-Width / 2f + rightOffset / 2f + horizontalOffset, 0, 0);

				if (!IsFull && Left == null)
				{
					AddLeftPlaceHolder(biggest);
				}
			}
			else
			{
				if (Right != null)
				{
					throw new HospitalException(name + " has already a right room!");
				}
				else
				{
					throw new HospitalException("Invalid entry ID! " + roomID);
				}
			}
		}

		public void OnResetLeft(HospitalDataRoom data)
		{
			Left = null;
		}

		public void OnResetRight(HospitalDataRoom data)
		{
			Right = null;
		}

		public void AddRightPlaceHolder(Mesh biggest)
		{
			var room = Instantiate(PrefabResources.Instance.GetRoom("placeholder"));
			room.GetComponentInAnchestorsByName<Transform>("room_left").gameObject.SetActive(false);
			room.transform.SetParent(transform, false);
			room.name = "Placeholder(right)";

			// The empty side data receives a generated id from the side and level index before the
			// placeholder room is set up from it.
			Data.Right.SetId(string.Empty, "right", GlobalConstants.GenerateUniqueId("right", Data.Index));
			room.GetComponent<HospitalRoom>().SetupEmpty(Data.Right);
			Hospital.Placeholders.Add(room.GetComponent<HospitalRoom>());

			float rightOffset = (biggest.bounds.size.x * (biggest.bounds.size.x < 1 ? 100 : 1));
			room.transform.localPosition = new Vector3(-Width / 2f + rightOffset / 2f + horizontalOffset, 0, 0);
		}

		public void AddLeftPlaceHolder(Mesh biggest)
		{
			var room = Instantiate(PrefabResources.Instance.GetRoom("placeholder"));
			room.GetComponentInAnchestorsByName<Transform>("room_right").gameObject.SetActive(false);
			room.transform.SetParent(transform, false);
			room.name = "Placeholder(left)";

			Data.Left.SetId(string.Empty, "left", GlobalConstants.GenerateUniqueId("left", Data.Index));
			room.GetComponent<HospitalRoom>().SetupEmpty(Data.Left);
			Hospital.Placeholders.Add(room.GetComponent<HospitalRoom>());

			float leftOffset = (biggest.bounds.size.x * (biggest.bounds.size.x < 1 ? 100 : 1));
			room.transform.localPosition = new Vector3(Width / 2f - leftOffset / 2f - horizontalOffset, 0, 0);
		}

		/// <summary>
		/// Caches one prefab per side key. Both keys resolve to the same "placeholder" room prefab.
		/// </summary>
		public static GameObject GetPlaceHolderPrefab(string side)
		{
			GameObject prefab;
			if (!placeHolders.TryGetValue(side, out prefab))
			{
				prefab = PrefabResources.Instance.GetRoom("placeholder");
				placeHolders.Add(side, prefab);
			}

			return prefab;
		}
	}
}

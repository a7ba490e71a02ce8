using System;
using Newtonsoft.Json;
using UnityEngine;

namespace PelnoLor.Prototype
{
	/// <summary>
	/// Base prototype to derive from.
	/// </summary>
	[Serializable]
	public class BasePrototype : IPrototype
	{
		[SerializeField]
		private string id;
		[SerializeField]
		private string type;
        [SerializeField]
        private string name;

		public string Id
		{
			get { return id.ToLower(); }
		}

		public string Type
		{
			get { return type; }
		}

        /// <summary>
        /// Name of prototype - transalation key for names is (type)_(id), eg. room_medicine_room
        /// </summary>
        /// <value>The name.</value>
		public string Name
		{		
			get 
			{
				if (string.IsNullOrEmpty (name))
				{					
					string prefix = string.Empty;
					if (GetType () == typeof (Medicine) && !Id.StartsWith ("med_"))
					{
						prefix = "med_";
					}
					if (GetType () == typeof (Room))
					{
						prefix = "room_";
					}
					if (GetType () == typeof (Disease))
					{
						prefix = "dis_";
					}
					name = prefix + Id;
				}
				return name;
			}
		}

		/// <summary>
		/// Override to make debugging be more sane.
		/// </summary>
		public override string ToString()
		{
			return GetType().Name + "(" + Id + ")";
		}
	}
}

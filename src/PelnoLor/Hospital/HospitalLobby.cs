/*
 * Lobby room that toggles the hospital facade on click and raises a static TimerExpired event on a
 * saved reset schedule. Awake hooks the game pre-tick. About once per unit of tick time, the lobby
 * reads the stored next-reset moment; once that moment has passed, it stores now plus
 * LobbyResetTime seconds and raises the event.
 */
using System;
using PelnoLor.Core;
using PelnoLor.Exception;
using PelnoLor.Prototype;
using UnityEngine;

namespace PelnoLor.Hospital
{
	public class HospitalLobby : HospitalRoom
	{
		public delegate void HospitalLobbyCallback();
		
		public static event HospitalLobbyCallback TimerExpired;

		public Hospital Hospital { get; set; }
		
		private GameObject faccade;
		private float resetTime
		{
			get { return Prototype.Constants.Instance.Get("LobbyResetTime"); }
		}

		public GameObject Faccade
		{
			get
			{
				if (faccade == null)
				{
					foreach (var meshFilter in this.GetComponentsInAnchestors<MeshFilter>())
					{
						if (meshFilter.name == "building_front_lobby")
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
		
		protected override void Awake()
		{
			base.Awake();
			GameController.PreTick += OnPreTick;
		}

		/// <summary>
		/// While the facade is visible, a click only hides it; the normal room click runs once the
		/// facade is hidden.
		/// </summary>
		public override void OnClick(Vector3 pos)
		{
			if (Hospital.IsFaccedeVisible)
			{
				Hospital.HideFaccade();
			}
			else
			{
				base.OnClick(pos);
			}
		}

		private float timer;

		public void SetData(PelnoLor.Hospital.Data.HospitalDataRoom data)
		{
			Data = data;
		}

		private void OnPreTick(float deltaTime)
		{
			timer -= deltaTime;
			if (timer < 0)
			{
				// Adding 1 instead of setting it keeps the overshoot, so checks stay evenly
				// spaced. For example, a timer of 0.1 with a delta of 0.3 becomes -0.2, then 0.8.
				timer++;

				// The saved value holds the next reset moment, not the last one, as the comparison
				// below shows.
				string lastResetStr = SaveHandler.Module.Get("LastLobbyReset", DateTime.UtcNow.AddSeconds(resetTime).ToString());
                DateTime lastReset = DateTime.Parse(lastResetStr);

				if (DateTime.Compare(DateTime.UtcNow, lastReset) >= 0)
				{
					SaveHandler.Module.Set("LastLobbyReset", DateTime.UtcNow.AddSeconds(resetTime).ToString());

					if (TimerExpired != null)
					{
						TimerExpired();
					}
				}
			}
		}
	}
}

/*
 * Animates the placeholder overlay of an empty room slot in response to build and assign modes. In
 * build mode the overlay pulses between two colours every frame. When assignment ends, the overlay
 * is shown again only if the selected patient's disease needs a room type not yet built. Awake
 * looks up the overlay, add icon and new-content hint by name and hooks the static mode events,
 * which OnDestroy unhooks.
 */
using System.Linq;
using NonPlayerCharacter;
using PelnoLor.Prototype;
using PelnoLor.Hospital.Data;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.Hospital.UI
{
    public class RoomPlaceholder: PelnoLor.UI.UIItem
    {
		private static readonly Color lightblueColor =
			new Color32(118, 227, 233, 255);

		private static readonly Color enabledColor =
		    new Color(1.0f, 1.0f, 1.0f, 0.75f);
		private static readonly Color disabledColor =
			new Color(0f, 0f, 0f, 0.8f);
        
        private Image overlay;
        private Image icon;
	    private bool isEnabled;
	    private Color desiredColor;
		private GameObject hint;

	    protected override void Awake()
        {
            base.Awake();

            if (this.overlay == null)
            {
                this.overlay = this.GetComponentInAnchestorsByName<UnityEngine.UI.Image>("panel_PatientFit");
            }
            if (this.icon == null)
            {
                this.icon = this.GetComponentInAnchestorsByName<UnityEngine.UI.Image>("img_Add");
            }

            this.overlay.gameObject.SetActive(false);

	        hint = this.GetComponentInAnchestorsByName<RectTransform>("panel_NewContent").gameObject;
			// The hint reflects whether the player had unlocked new content at the moment the
			// placeholder woke.
			SetHint(GameController.Instance.Player.UnlockedNewContent);
		
            HospitalRoom.Assign.Enabled += this.HideIcon;
			HospitalRoom.Assign.Disabled += this.ShowIcon;
			HospitalRoom.Assign.Aborted += this.ShowIcon;
			HospitalRoom.Build.Enabled += this.OnEnabled;
            HospitalRoom.Build.Disabled += this.OnDisabled;
            HospitalRoom.Build.Aborted += this.OnDisabled;
        }

	    /// <summary>
	    /// Returns true only when the assignment selection is a patient and no room in the hospital
	    /// has the room id that the patient's disease requires.
	    /// </summary>
	    private bool CheckRoom()
	    {
		    if (!(HospitalRoom.Assign.Selected is PatientData))
			    return false;

		    var rooms = HospitalController.Instance.AllRooms.Where(r => r.Data.RoomId == (HospitalRoom.Assign.Selected as PatientData).Disease.Room);
		    var existingRoom = rooms.FirstOrDefault() != null;
		    return !existingRoom;
	    }

		public void SetHint( bool active ) {
			hint.SetActive(active);
		}

        private void OnDestroy()
        {
            HospitalRoom.Assign.Enabled -= this.HideIcon;
            HospitalRoom.Assign.Disabled -= this.ShowIcon;
            HospitalRoom.Assign.Aborted -= this.ShowIcon;
            HospitalRoom.Build.Enabled -= this.OnEnabled;
            HospitalRoom.Build.Disabled -= this.OnDisabled;
            HospitalRoom.Build.Aborted -= this.OnDisabled;
        }

        private void ShowIcon()
        {
            this.icon.gameObject.SetActive(true);

            // check for patient fit
            var fit = CheckRoom();
            this.isEnabled = fit;
            this.overlay.color = enabledColor;
            this.overlay.gameObject.SetActive(fit);
        }

        /// <summary>
        /// During assignment the add icon and the overlay are hidden, and the pulse stops.
        /// </summary>
        private void HideIcon()
        {
            var active = false;
            this.icon.gameObject.SetActive(active);

            this.isEnabled = active;
            this.overlay.color = enabledColor;
            this.overlay.gameObject.SetActive(active);
        }

	    private void OnEnabled()
	    {
		    // Skipped once an empty room has already been selected in build mode, so the overlay
		    // is not enabled again.
		    if (HospitalRoom.Build.AlreadySelectedAnEmptyRoom)
		    {
			    return;
		    }

			this.isEnabled = true;

		    this.overlay.gameObject.SetActive(true);
		    this.desiredColor = lightblueColor;
		    this.overlay.color = enabledColor;
	    }

	    private void OnDisabled()
	    {
		    this.isEnabled = false;
		    this.overlay.gameObject.SetActive(false);
	    }

	    private void Update()
	    {
		    if (!this.isEnabled)
		    {
			    return;
		    }

		    // Unity's Color equality is approximate, so after enough 0.2 lerps the target counts
		    // as reached and is swapped. This makes the overlay pulse between lightblueColor and
		    // enabledColor.
		    if (this.overlay.color == this.desiredColor)
		    {
			    this.desiredColor = this.desiredColor.Equals(enabledColor)
				    ? lightblueColor
				    : enabledColor;
		    }

		    // Lerps by a fixed fraction per frame, so the pulse speed follows the frame rate.
		    this.overlay.color = Color.Lerp(this.overlay.color, this.desiredColor, 0.2f);
	    }

    }
}

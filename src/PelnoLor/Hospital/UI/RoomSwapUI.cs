/*
 * Per-room selector overlay for swapping rooms. Awake finds the icon, the background and the
 * select button by name and subscribes to HospitalRoom.Swap events. Enabled opens each overlay in
 * a reset, unselected state and Disabled hides it; Selected re-enables the buttons, and
 * FinishedSelection greys out every button except the selected or last clicked one. Setup binds
 * the overlay to a room, places the room's icon and tracks the room's Swapped event to move the
 * icon when the room changes side. A click asks HospitalRoom.Swap.SelectRoom whether the room is
 * accepted and shows the answer with colour, sprite and sound.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.Hospital.UI
{
    // Showing room swaps selectable things
    public class RoomSwapUI : PelnoLor.UI.UIItem, PelnoLor.UI.IOpenClose
    {
        private static Color forbiddenColor = new Color(0, 0, 0, 0.75f);
        private static Color selectedColor = new Color(0.24f, 0.5f, 0.48f, 1);
        private static Color standardColor = new Color(1, 1, 1, 0.75f);

        /// <summary>
        /// Loaded by the first Awake that finds them null, then shared by every instance.
        /// </summary>
        private static Sprite selectedSprite;
        private static Sprite standardSprite;

        #region Properties

        public bool IsOpen { get; private set; }
        public HospitalRoom Parent { get; private set; }
        #endregion

        private bool hasBeenSetup = false;

        private Image roomIcon;

        private Image coloredBackground;

        private bool isSelected = false;

        /// <summary>
        /// The last instance clicked, shared by all instances so that DisableButton leaves that one
        /// untouched.
        /// </summary>
        private static RoomSwapUI current;

        protected override void Awake()
        {
            base.Awake();

            this.roomIcon = this.GetComponentInAnchestorsByName<Image>("img_RoomIcon");
            this.coloredBackground = this.GetComponentInAnchestorsByName<Image>("img_SelectedColor");

            this.GetComponentInAnchestorsByName<Button>("btn_Select").onClick.AddListener(this.OnClickedSelect);

            if(selectedSprite == null)
            {
                selectedSprite = SpriteResources.Instance.GetFromPath("Art/Buttons/btn_SquareBigGreenPressed");
            }

            if (standardSprite == null)
            {
                standardSprite = SpriteResources.Instance.GetFromPath("Art/Buttons/btn_SquareBigGreenDefault");
            }

            HospitalRoom.Swap.Enabled += this.Open;
            HospitalRoom.Swap.Disabled += this.Close;
            HospitalRoom.Swap.FinishedSelection += this.DisableButton;
            HospitalRoom.Swap.Selected += this.EnableButton;
        }

        private void OnDestroy()
        {
            HospitalRoom.Swap.Enabled -= this.Open;
            HospitalRoom.Swap.Disabled -= this.Close;
            HospitalRoom.Swap.FinishedSelection -= this.DisableButton;
            HospitalRoom.Swap.Selected -= this.EnableButton;
            if (this.Parent != null)
            {
                this.Parent.Swapped -= this.OnSwapped;
            }
        }

        public void Open()
        {
            this.GetComponent<CanvasGroup>().blocksRaycasts = true;
            // Opening also resets any earlier selection: the background, the button sprite and
            // isSelected return to their standard state.
            this.GetComponent<CanvasGroup>().alpha = 1;
            this.coloredBackground.color = standardColor;
            this.GetComponentInAnchestorsByName<Image>("btn_Select").sprite = standardSprite;
            this.isSelected = false;
            this.IsOpen = true;
        }

        public void Close()
        {
            this.GetComponent<CanvasGroup>().blocksRaycasts = false;
            this.GetComponent<CanvasGroup>().alpha = 0;
            this.IsOpen = false;
        }

        private void EnableButton()
        {
            this.GetComponentInAnchestorsByName<Button>("btn_Select").interactable = true;
            this.GetComponentInAnchestorsByName<Image>("btn_Select").color = new Color(1,1,1,1);
        }

        private void DisableButton()
        {
            // if it is the selected one, don't alter it!
            if((!this.isSelected) && current != this)
            {
                this.GetComponentInAnchestorsByName<Button>("btn_Select").interactable = false;
                this.GetComponentInAnchestorsByName<Image>("btn_Select").color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            }
        }

        private bool isFlipped = false;

        public void Setup(HospitalRoom room)
        {
            // Parent and the icon are set only on the first call; later calls just rebind Swapped
            // and close the overlay.
            if (this.hasBeenSetup == false)
            {
                Parent = room;

                if (this.Parent.Data.IsLobby)
                {
                    // Lobby rooms lose their icon and return before hasBeenSetup is set, Swapped
                    // is subscribed or Close runs.
                    Destroy(this.roomIcon.gameObject);
                    return;
                }
                if (room.Data.IsLobby == false && room.Data.IsEmpty == false)
                {
                    this.roomIcon.sprite = SpriteResources.Instance.GetFromPath("Art/RoomIcons/icon_" + room.Entry.Id);
                    // Left-side rooms move the icon to x 70; OnSwapped moves it back to x 6 when
                    // the room is on the right.
                    if (room.Data.IsLeft)
                    {
                        this.roomIcon.GetComponent<RectTransform>().anchoredPosition = new Vector3(70, -6);
                        this.isFlipped = true;
                    }
                }

                this.hasBeenSetup = true;
            }

            // Unsubscribing first stops repeated Setup calls from adding OnSwapped more than once.
            this.Parent.Swapped -= this.OnSwapped;
            this.Parent.Swapped += this.OnSwapped;

            this.Close();
        }

        private void OnSwapped(HospitalRoom trigger)
        {
            if (Parent != trigger) return;

            // isFlipped records the current icon placement, so the icon moves only when the side
            // really changes: x 70 for left, x 6 for right.
            if (this.Parent.Data.IsLeft && this.isFlipped == false)
            {
                this.roomIcon.GetComponent<RectTransform>().anchoredPosition = new Vector3(70, -6);
                this.isFlipped = true;
            }
            else if (Parent.Data.IsLeft == false && this.isFlipped == true)
            {
                this.roomIcon.GetComponent<RectTransform>().anchoredPosition = new Vector3(6, -6);
                this.isFlipped = false;
            }
        }
            
        public void OnClickedSelect()
        {
            // current is set even when the selection fails, so DisableButton skips this instance
            // until another one is clicked.
            current = this;
            // The result of SelectRoom decides the visuals; a refused room resets to the standard
            // look and plays the failure sound.
            this.isSelected = HospitalRoom.Swap.SelectRoom(this.Parent);
            if (this.isSelected)
            {
                this.coloredBackground.color = selectedColor;
                this.GetComponentInAnchestorsByName<Image>("btn_Select").sprite = selectedSprite;
                SoundManager.Instance.InvokeSoundMultiple(SoundManager.Sounds.PatientFit);
            }
            else
            {
                this.coloredBackground.color = standardColor;
                this.GetComponentInAnchestorsByName<Image>("btn_Select").sprite = standardSprite;
                SoundManager.Instance.InvokeSoundMultiple(SoundManager.Sounds.PatientDoesntFit);
            }
        }
    }

}

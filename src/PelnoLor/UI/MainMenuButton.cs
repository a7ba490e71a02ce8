/*
 * Toggles the main menu from one HUD button and routes the menu's sub-buttons. Open and Close swap
 * the button sprite, play a sound and have the HUD expand or shrink the MainMenuPanel.
 * OnButtonPress opens the dialog mapped to the pressed button name, or toggles room swap mode for
 * the build button, and then closes the menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class MainMenuButton : HUDItem
    {
        /// <summary>
        /// Keys are the sub-button names passed to OnButtonPress, and values are dialog names
        /// looked up in DialogContainer.
        /// </summary>
        private readonly Dictionary<string, string> commandDialogMap = new Dictionary<string, string>()
        {
            { "btn_Doctors", "dialog_Doctors" },
            { "btn_Rooms", "dialog_BuildRooms" },
            { "btn_Inventory", "dialog_Inventory" },
            { "btn_MedicineShop", "dialog_MedShop" },
            { "btn_Career", "dialog_Career" },
            { "btn_Settings", "dialog_Settings" }
        };

        bool opened;

        public override void Initialize()
        {
            // An exception thrown before IsInitialized is set is swallowed and leaves it false, so
            // a later Initialize call tries the setup again.
            if (!IsInitialized)
            {
                try
                {
                    Button button = GetComponent<Button>();
                    button.onClick.AddListener(OpenOrClose);
                    IsOpen = false;
                    opened = IsOpen;

                    IsInitialized = true;

                    // Any dialog opening closes the menu, so the menu and a dialog are never left
                    // open together.
                    Dialog.Opened += (dialog) => Close();
                }
                catch (System.Exception) { }
            }
        }
        void OpenOrClose()
        {
            if (IsOpen)
            {
                Close();
            }
            else
            {
                // The menu will not open while a dialog is open, but it can always be closed.
                if (DialogContainer.Instance.GetOpenedDialog())
                    return;

                Open();
            }
        }

        public override void Open()
        {
            if (IsOpen)
                return;

            SoundManager.Instance.InvokeSound(SoundManager.Sounds.SubMenuIn);
            // The button's pressed sprite marks the open state, and its disabled sprite the closed
            // state.
            GetComponent<Image>().sprite = GetComponent<Button>().spriteState.pressedSprite;
            GetComponentInPredecessors<HUD>().Expand();

            IsOpen = true;
            opened = IsOpen;
        }
        public override void Close()
        {
            if (!IsOpen)
                return;

            SoundManager.Instance.InvokeSound(SoundManager.Sounds.SubMenuOut);
            GetComponent<Image>().sprite = GetComponent<Button>().spriteState.disabledSprite;
            GetComponentInPredecessors<HUD>().Shrink();

            IsOpen = false;
            opened = IsOpen;
        }

        public void OnButtonPress(string buttonName)
        {

            if (buttonName == "btn_Build") // If the build button is pressed, we do not want to open a dialog, instead it enables build mode
            {
                if (Hospital.HospitalRoom.Swap.IsEnabled)
                    Hospital.HospitalRoom.Swap.Disable();

                else
                    Hospital.HospitalRoom.Swap.Enable();

            }
            else
            {

                //Get the dialog name by the button that was pressed
                string dialogName = string.Empty;
                // An unknown name logs an error and returns before the final Close, so the menu
                // stays open.
                if (!commandDialogMap.TryGetValue(buttonName, out dialogName))
                {
                    Debug.LogError("Unhandled button! " + buttonName);
                    return;
                }

                Dialog dialog = DialogContainer.Instance.Get(dialogName);
                dialog.Open();

                // The doctors dialog always opens on the Assign tab and the medicine shop on its
                // first tab, whatever tab was active before.
                if (dialog is DoctorsDialog)
                    (dialog as DoctorsDialog).SetActiveTab(DoctorTabTypes.Assign);
                else if (dialog is MedShopDialog)
                {
                    (dialog as MedShopDialog).SetTab(0);
                }
            }

            Close(); //close the main menu panel
        }
    }
}

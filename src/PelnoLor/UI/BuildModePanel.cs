/*
 * Shows the build-mode panel with the price and icon of the room prototype currently selected for
 * building, following the HospitalRoom.Build Enabled, Disabled and Aborted events. Its end button
 * resets the controller's build state and leaves build mode.
 */
using System;
using PelnoLor.Hospital;
using PelnoLor.Prototype;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class BuildModePanel : HUDItem
    {
        public BuildModePanel()
        {

        }
        
        public override void Initialize()
        {
            if(!IsInitialized)
            {
                try
                {
                    // The end button is wired before the events; if it is missing, the exception
                    // skips the rest and IsInitialized stays false.
                    GetComponentInAnchestorsByName<Button>("btn_AssignEnd").onClick.AddListener(EndAssignMode);

                    HospitalRoom.Build.Enabled         += OnEnabled;
                    HospitalRoom.Build.Disabled        += OnDisabled;
                    // Aborted hides the panel just as Disabled does.
                    HospitalRoom.Build.Aborted         += OnDisabled;                    
                    
                    gameObject.SetActive(false);
                    IsOpen = false;
                    IsInitialized = true;
                }
                catch(System.Exception) {}
            }
        }

        private void EndAssignMode()
        {
            // The controller's build state is reset before build mode is disabled.
            HospitalController.Instance.ResetBuildMode();
            HospitalRoom.Build.Disable();
        }

        private void OnEnabled()
        {
            // Once an empty room has already been selected, a repeated Enabled event leaves the
            // panel as it is.
            if(HospitalRoom.Build.AlreadySelectedAnEmptyRoom)
            {
                return;
            }
            gameObject.SetActive(true);
            Setup(Prototypes.Instance.GetSelectedRoom());
        }

        private void OnDisabled()
        {
            gameObject.SetActive(false);
        }

        private void Setup(Room room)
        {
            GetComponentInAnchestorsByName<Text>("txt_ModePrice").text              = room.Price.ToString();
            GetComponentInAnchestorsByName<Image>("img_RoomIcon").sprite            = SpriteResources.Instance.GetRoomIcon(room.Id);
        }

        public void OnDestroy()
        {
            HospitalRoom.Build.Enabled         -= OnEnabled;
            HospitalRoom.Build.Disabled        -= OnDisabled;
            HospitalRoom.Build.Aborted         -= OnDisabled;
        }
        
    }
}

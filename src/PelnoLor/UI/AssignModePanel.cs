/*
 * Drives the assign-mode info panel that lists where the selected patient or doctor can go.
 * Initialize subscribes to the HospitalRoom.Assign Enabled, Disabled and Aborted events. On
 * Enabled, the panel checks whether the selection is DoctorData or PatientData and shows itself
 * only if its own object name matches that kind, then fills the header, avatar and a row of room
 * icons. Each icon is instantiated from one of two prefabs, kept in items and destroyed again by
 * ClearItems when assign mode ends. Patient icons for a room with a free spot become buttons that
 * call QuickAssign, which re-enables assign mode for the stored patient and clicks that room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Hospital;
using PelnoLor.Prototype;
using NonPlayerCharacter;
using NonPlayerCharacter.Doctors;
using Offers;

using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.UI
{
    public class AssignModePanel : HUDItem
    {
        private GameObject                  itemsPanel;
        private GameObject                  itemPrefab;
        private GameObject                  buttonItemPrefab;
        /// <summary>
        /// Every instantiated icon is stored here so ClearItems can destroy it; SetSpacing reads
        /// its count.
        /// </summary>
        private List<GameObject>            items = new List<GameObject>();
        /// <summary>
        /// Patient last passed to the patient Setup; QuickAssign re-enables assign mode with it.
        /// The doctor Setup leaves it unchanged.
        /// </summary>
        private PatientData                 data;
        
        public AssignModePanel()
        {

        }
        
        public override void Initialize()
        {
            // Guard so that repeated calls do not add the event handlers and the button listener a
            // second time.
            if(!IsInitialized)
            {
                // Exceptions are swallowed; IsInitialized is set only as the last step, so it
                // stays false if any step throws.
                try
                {
                    HospitalRoom.Assign.Enabled         += OnAssignEnabled;
                    HospitalRoom.Assign.Disabled        += OnAssignDisabled;
                    // Aborted is handled like Disabled: both clear the icons and hide the panel.
                    HospitalRoom.Assign.Aborted         += OnAssignDisabled;

                    itemsPanel                          = GetComponentInAnchestorsByName<HorizontalLayoutGroup>("panel_RoomIcons").gameObject;
                    // Prefabs are loaded from resources only when the fields are not already set.
                    if(itemPrefab == null)
                    {
                        itemPrefab                      = PrefabResources.Instance.Get("Prefabs/UI/HUD/AssignMode/panel_AssignRoomItem");
                    }

                    if(buttonItemPrefab == null)
                    {
                        buttonItemPrefab                = PrefabResources.Instance.Get("Prefabs/UI/HUD/AssignMode/panel_AssignRoomButton");
                    }


                    // The patient end button is looked up first, with the doctor end button as
                    // fallback, so the same class serves either panel; if neither exists, no
                    // listener is added.
                    Button completeButton               = null;
                    if(GetComponentInAnchestorsByName<Button>("btn_AssignPatientEnd"))
                    {
                        completeButton                  = GetComponentInAnchestorsByName<Button>("btn_AssignPatientEnd");
                    }
                    else if(GetComponentInAnchestorsByName<Button>("btn_AssignDoctorEnd"))
                    {
                        completeButton                  = GetComponentInAnchestorsByName<Button>("btn_AssignDoctorEnd");
                    }

                    if(completeButton != null)
                        completeButton.onClick.AddListener(EndAssignMode);


                    // The panel starts hidden and is shown only from OnAssignEnabled.
                    gameObject.SetActive(false);
                    IsOpen                              = false;
                    IsInitialized                       = true;
                }
                catch(System.Exception) {}
            }
        }

        /// <summary>
        /// Rebuilds the patient view from scratch: old icons are destroyed first, then icons are
        /// added in a fixed order (treatment, waiting, observation, intensive care, special
        /// treatment). That is their order in the row, because each one is appended as the last
        /// child of itemsPanel.
        /// </summary>
        public void Setup(PatientData data)
        {
            ClearItems();
            this.data                       = data;
            
            SetName(data.Name);

            // True when at least one room of the disease's type exists at all, built or not; in
            // that case the "choose room" text shows, otherwise the "build room" prompt shows.
            bool needsRoomForTreatment      = SetTreatmentRoom(data);
            GetComponentInAnchestorsByName<Text>("txt_ChooseRoom").gameObject.SetActive(needsRoomForTreatment);
            GetComponentInAnchestorsByName<Text>("txt_BuildRoom").gameObject.SetActive(!needsRoomForTreatment);

            SetWaitingRoom(data);
            SetObservationRoom(data);
            SetInvestiveCareUnit(data);
            SetSpecialTreatment(data);
        }  

        /// <summary>
        /// Doctor view: one icon per specification plus a general icon, then spacing tuned to the
        /// icon count. It adds to items without clearing them; clearing happens in
        /// OnAssignDisabled.
        /// </summary>
        private void Setup(DoctorData data)
        {
            SetName(data.Name);
            
            SetSpecificationRooms(data);
            SetGeneralRoom();
            SetSpacing();
            
            // With no buffered NPC the assign panel shows; with one, the price panel shows
            // instead.
            GetComponentInAnchestorsByName<RectTransform>("panel_Assign").gameObject.SetActive(NPCController.Instance.Buffer == null);
            GetComponentInAnchestorsByName<RectTransform>("panel_Price").gameObject.SetActive(NPCController.Instance.Buffer != null);
            // The price is filled in only when the buffered NPC is the parent of the selected
            // doctor data.
            if(NPCController.Instance.Buffer != null && NPCController.Instance.Buffer.Equals(HospitalRoom.Assign.Selected.Parent))
            {
                GetComponentInAnchestorsByName<RectTransform>("panel_Price").gameObject.SetActive(true);
                IEnumerable<IOffer> offers      = OfferController.Instance.GetOfferForReward(HospitalRoom.Assign.Selected);
                // Only the first offer is shown. With none, the method returns and the price text
                // keeps whatever it held before.
                IOffer offer                    = offers.FirstOrDefault();
                if(offer == null)
                {
                    return;
                }
                GetComponentInAnchestorsByName<Text>("txt_Price").text                  = offer.Price.Value.ToString();
                // Soft currency shows the gold icon; any other currency shows the diamond icon.
                GetComponentInAnchestorsByName<Image>("img_CurrencyIcon").sprite        = SpriteResources.Instance.Get(offer.Currency == Currencies.SoftCurrency ? Sprites.UiCurrencyGold : Sprites.UiCurrencyDiamond);
            }
        }

        /// <summary>
        /// Clickable variant, used for patient icons built from buttonItemPrefab. It sets the icon
        /// and availability and, when available, wires the click to QuickAssign for the given room;
        /// an unavailable item is dimmed to half alpha instead and gets no listener.
        /// </summary>
        private void SetupItem(GameObject item, Sprite spr, HospitalRoom room, bool isAvailable = true)
        {
            item.transform.SetParent(itemsPanel.transform, false);
            item.GetComponentInAnchestorsByName<Image>("img_RoomIcon").sprite       = spr;
            item.GetComponentInAnchestorsByName<Image>("img_NotAvailable").gameObject.SetActive(!isAvailable);
             
            if(!isAvailable)
            {
                item.GetComponentInAnchestorsByName<CanvasGroup>("img_Background").alpha = 0.5f;
            }
            else
            {
                item.GetComponent<Button>().onClick.AddListener(() =>
                {
                    QuickAssign(room);
                });
            }
        }        
     
        /// <summary>
        /// Display-only variant: it applies the same icon and dimming but adds no click listener,
        /// so the doctor icons and the plain patient icons do nothing when clicked.
        /// </summary>
        private void SetupItem(GameObject item, Sprite spr, bool isAvailable = true)
        {
            item.transform.SetParent(itemsPanel.transform, false);
            item.GetComponentInAnchestorsByName<Image>("img_RoomIcon").sprite       = spr;
            item.GetComponentInAnchestorsByName<Image>("img_NotAvailable").gameObject.SetActive(!isAvailable);
             
            if(!isAvailable)
            {
                item.GetComponentInAnchestorsByName<CanvasGroup>("img_Background").alpha = 0.5f;
            }
        }

        /// <summary>
        /// Assign mode is enabled with the stored patient first, so that the simulated room click
        /// happens while assign mode is active for that patient.
        /// </summary>
        private void QuickAssign(HospitalRoom room)
        {
            HospitalRoom.Assign.Enable(data);
            room.OnClick(room.transform.position);
        }
        
        /// <summary>
        /// Adds the specification level badge on top of the plain item; an unavailable item also
        /// has the badge dimmed to 0.5.
        /// </summary>
        private void SetupSpecificationItem(GameObject item, Sprite spr, int level = 0, bool isAvailable = true)
        {
            SetupItem(item, spr, isAvailable);
            item.GetComponentInAnchestorsByName<RectTransform>("panel_SpecificationLevel").gameObject.SetActive(true);
            item.GetComponentInAnchestorsByName<Text>("txt_SpecificationLevel").text    = level.ToString();

            if(!isAvailable)
            {
                item.GetComponentInAnchestorsByName<CanvasGroup>("panel_SpecificationLevel").alpha = 0.5f;
            }
        } 
        
        private void EndAssignMode()
        {
            HospitalRoom.Assign.Disable(false);
        }

        /// <summary>
        /// Unity's Destroy removes the objects later, but the list is emptied at once, so new icons
        /// start from a count of zero.
        /// </summary>
        private void ClearItems()
        {
            foreach(GameObject i in items)
            {
                Destroy(i);
            }
            items.Clear();
        }

        private void OnAssignEnabled()
        {
            // Captured before any SetActive call, so the slide-in sound plays only when the panel
            // goes from hidden to shown, not when it refreshes while already visible.
            bool wasHidden                      = !isActiveAndEnabled;
            // Runs before the name check, so even a panel that then returns updates its avatar.
            SetAvatar();
            if(HospitalRoom.Assign.Selected is DoctorData)
            {
                // The doctor and patient panels both use this class and receive the same event.
                // Each panel ignores a selection of the other kind by comparing its object name,
                // and a mismatch returns before the sound.
                if(!transform.name.Equals("panel_AssignDoctor"))
                {
                    return;
                }
                gameObject.SetActive(true);
                Setup(HospitalRoom.Assign.Selected as DoctorData);
            }
            else if(HospitalRoom.Assign.Selected is PatientData)
            {
                if(!transform.name.Equals("panel_AssignPatient"))
                {
                    return;
                }
                gameObject.SetActive(true);
                Setup(HospitalRoom.Assign.Selected as PatientData);
            }
            if(wasHidden)
            {
                SoundManager.Instance.InvokeSound(SoundManager.Sounds.NPCInfoPanelIn, 0f, false);
            }
        }

        /// <summary>
        /// Shared handler for both Disabled and Aborted.
        /// </summary>
        private void OnAssignDisabled()
        {
            ClearItems();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Removes the handlers so the Assign events stop calling into this destroyed panel.
        /// </summary>
        public void OnDestroy()
        {
            HospitalRoom.Assign.Enabled         -= OnAssignEnabled;
            HospitalRoom.Assign.Disabled        -= OnAssignDisabled;
            HospitalRoom.Assign.Aborted         -= OnAssignDisabled;
        }
        
        private void SetAvatar()
        {
            GetComponentInAnchestorsByName<Image>("img_NPCAvatar").sprite               = SpriteResources.Instance.GetAvatar(HospitalRoom.Assign.Selected);
        } 
        
        /// <summary>
        /// Scans all rooms of the disease's room type. A room is a target only if it has a free
        /// spot for the patient, is built and is unlocked; when several qualify, the last one in
        /// AllRooms wins. Example: with two matching rooms, the first full and the second free,
        /// treatment is the second room and hasFreeSpot is true.
        /// </summary>
        private bool SetTreatmentRoom(PatientData data)
        {
            bool foundRoom          = false;
            bool hasFreeSpot        = false;

            Sprite icon             = SpriteResources.Instance.GetRoomIcon(data.Disease.Room);

            HospitalRoom treatment  = null;
            foreach (HospitalRoom room in HospitalController.Instance.AllRooms.Where(r => r.Data.RoomId == data.Disease.Room)) 
            {
                foundRoom           = true;

                if(room.Holder.HasFreeSpot(data) && room.Data.Builded && room.Data.Unlocked)
                {
                    hasFreeSpot     = true;  
                    treatment       = room;
                }
            }

            // A free spot alone is not enough: the active room must also accept this patient for
            // the disease's room type.
            bool fitsInto           = HospitalController.Instance.Active.CheckRoomNPCFitsTo(data.Disease.Room, data) && hasFreeSpot;

            GameObject item;
            // A clickable icon needs a target room, a fit and the saved RecievedFirstPaymentItem
            // flag; otherwise a display-only icon is shown, dimmed when fitsInto is false.
            if(treatment != null && fitsInto && SaveHandler.Module.Get<bool>("RecievedFirstPaymentItem", false))
            {
                item                = Instantiate(buttonItemPrefab);
                SetupItem(item, icon, treatment, fitsInto);
            }
            else
            {
                item                = Instantiate(itemPrefab);
                SetupItem(item, icon, fitsInto);
            }

            // Unlike the other room setters, this icon is added even when no room of the type
            // exists.
            items.Add(item);
            // The sound follows hasFreeSpot only, not fitsInto.
            SoundManager.Instance.InvokeSound(hasFreeSpot ? SoundManager.Sounds.PatientFit : SoundManager.Sounds.PatientDoesntFit, 0f, false);

            // Returns whether the room type exists, not whether the patient fits.
            return foundRoom;
        }

        /// <summary>
        /// Same scan pattern for waiting rooms; if no waiting room exists at all, no icon is added.
        /// </summary>
        private void SetWaitingRoom(PatientData data)
        {
            bool foundRoom          = false;
            bool hasFreeSpot        = false;

            HospitalRoom waiting    = null;
            foreach (HospitalRoom room in HospitalController.Instance.AllRooms.Where(r => r.Data.IsWaiting))
            {
                foundRoom           = true;
                if(room.Holder.HasFreeSpot(data) && room.Data.Builded && room.Data.Unlocked)
                {
                    waiting         = room;
                    hasFreeSpot     = true;
                }
            }

            if(!foundRoom)
            {
                return;
            }

            Sprite icon             = SpriteResources.Instance.GetFromPath("Art/RoomIcons/icon_waiting");

            GameObject item;
            // A patient already in a waiting room gets a non-clickable icon, even if another
            // waiting room has space.
            if(data.Parent.CurrentRoom.Data.IsWaiting || waiting == null || !hasFreeSpot)
            {
                item                = Instantiate(itemPrefab);
                SetupItem(item, icon, hasFreeSpot);
            }
            else if(SaveHandler.Module.Get<bool>("RecievedFirstPaymentItem", false))
            {
                item                = Instantiate(buttonItemPrefab);
                SetupItem(item, icon, waiting, hasFreeSpot);
            }
            else    
            {
                item                = Instantiate(itemPrefab);
                SetupItem(item, icon, hasFreeSpot);
            }

            items.Add(item);
        }

        /// <summary>
        /// Same scan pattern for observation rooms; if none exists, no icon is added.
        /// </summary>
        private void SetObservationRoom(PatientData data)
        {
            bool foundRoom          = false;
            bool hasFreeSpot        = false;

            HospitalRoom observation= null;
            foreach (HospitalRoom room in HospitalController.Instance.AllRooms.Where(r => r.Data.IsObservation))
            {
                foundRoom           = true;
                if(room.Holder.HasFreeSpot(data) && room.Data.Builded && room.Data.Unlocked)
                {
                    observation     = room;
                    hasFreeSpot     = true;
                }
            }

            if(!foundRoom)
            {
                return;
            }

            Sprite icon             = SpriteResources.Instance.GetFromPath("Art/RoomIcons/icon_observation");

            GameObject item;
            // An already observed patient gets a display-only icon, even when a room is free.
            if(data.AlreadyObserved || observation == null || !hasFreeSpot)
            {
                item                = Instantiate(itemPrefab);
                SetupItem(item, icon, hasFreeSpot);
            }
            else if(SaveHandler.Module.Get<bool>("RecievedFirstPaymentItem", false))
            {
                item                = Instantiate(buttonItemPrefab);
                SetupItem(item, icon, observation, hasFreeSpot);
            }
            else    
            {
                item                = Instantiate(itemPrefab);
                SetupItem(item, icon, hasFreeSpot);
            }
            
            items.Add(item);
        }

        /// <summary>
        /// The intensive care scan checks only the free spot and built state, not Unlocked.
        /// </summary>
        private void SetInvestiveCareUnit(PatientData data)
        {
            bool foundRoom          = false;
            bool hasFreeSpot        = false;

            HospitalRoom icu        = null;
            foreach (HospitalRoom room in HospitalController.Instance.AllRooms.Where(r => r.Data.IsIntensiveCareUnit))
            {
                foundRoom           = true;
                if(room.Holder.HasFreeSpot(data) && room.Data.Builded)
                {
                    icu             = room;
                    hasFreeSpot     = true;
                }
            }

            if(!foundRoom)
            {
                return;
            }

            Sprite icon             = SpriteResources.Instance.GetFromPath("Art/RoomIcons/icon_investive_care_unit");

            GameObject item;
            if(icu != null && hasFreeSpot && SaveHandler.Module.Get<bool>("RecievedFirstPaymentItem", false))
            {
                item                = Instantiate(buttonItemPrefab);
                SetupItem(item, icon, icu, hasFreeSpot);
            }
            else
            {
                item                = Instantiate(itemPrefab);
                SetupItem(item, icon, hasFreeSpot);
            }
            
            items.Add(item);
        }

        /// <summary>
        /// Special treatment rooms that are resting are skipped; Unlocked is not checked here.
        /// </summary>
        private void SetSpecialTreatment(PatientData data)
        {
            bool foundRoom          = false;
            bool hasFreeSpot        = false;

            HospitalRoom special    = null;
            foreach (HospitalRoom room in HospitalController.Instance.AllRooms.Where(r => r.Data.IsSpecialTreatment))
            {
                foundRoom           = true;
                if(room.Holder.HasFreeSpot(data) && room.Data.Builded  && !room.Data.IsResting)
                {
                    special         = room;
                    hasFreeSpot     = true;
                }
            }

            if(!foundRoom)
            {
                return;
            }

            Sprite icon             = SpriteResources.Instance.GetFromPath("Art/RoomIcons/icon_investigation");

            GameObject item;
            if(special != null && hasFreeSpot && SaveHandler.Module.Get<bool>("RecievedFirstPaymentItem", false))
            {
                item                = Instantiate(buttonItemPrefab);
                SetupItem(item, icon, special, hasFreeSpot);
            }
            else
            {
                item                = Instantiate(itemPrefab);
                SetupItem(item, icon, hasFreeSpot);
            }
            
            items.Add(item);
        }
        
        /// <summary>
        /// Experience fills the XP text; soft or hard currency fills the gold text and loads the
        /// sprite named after the currency value. Other currencies are ignored, and a later reward
        /// of the same kind overwrites an earlier one.
        /// </summary>
        private void SetReward(params Price[] rewards)
        {
            RectTransform rewardRect                 = GetComponentInAnchestorsByName<RectTransform>("panel_Rewards");
            
            foreach(Price reward in rewards)
            {
                if(reward.Currency == Currencies.Experience)
                {
                    rewardRect.GetComponentInAnchestorsByName<Text>("txt_RewardXP").text        = reward.Value.ToCurrency();
                }

                else if(reward.Currency == Currencies.SoftCurrency || reward.Currency == Currencies.HardCurrency)
                {
                    rewardRect.GetComponentInAnchestorsByName<Text>("txt_RewardGold").text      = reward.Value.ToCurrency();
                    rewardRect.GetComponentInAnchestorsByName<Image>("img_RewardGold").sprite   = SpriteResources.Instance.Get(reward.Currency.ToString());
                }
            }
            
        }
        
        private void SetName(string name)
        {
            GetComponentInAnchestorsByName<Text>("txt_Header").text                 = name;
        }

        /// <summary>
        /// One icon per specification, with the icon path built from the specification type name.
        /// Availability comes from whether the doctor fits a room of that type in the active
        /// hospital.
        /// </summary>
        private void SetSpecificationRooms(DoctorData data)
        {
            foreach(Specification specification in data.Specifications)
            {
                GameObject item                     = Instantiate(itemPrefab);
                Sprite icon                         = SpriteResources.Instance.GetFromPath("Art/RoomIcons/icon_" + specification.Type);
                SetupSpecificationItem(item, icon, specification.Level, HospitalController.Instance.Active.CheckRoomNPCFitsTo(specification.Type, data));
                // The fill shows NormalizedLevel divided by MaxLevel.
                item.GetComponentInAnchestorsByName<Image>("img_FillIcon").fillAmount       = specification.NormalizedLevel / specification.MaxLevel;
                items.Add(item);
            }
        }

        private void SetGeneralRoom()
        {
            // The general icon is always available and never clickable.
            GameObject item                         = Instantiate(itemPrefab);
            Sprite icon                             = SpriteResources.Instance.GetFromPath("Art/icn_TabCuration");
            SetupItem(item, icon);
            items.Add(item);
        }

        /// <summary>
        /// Spacing tightens as more icons are shown: 2 icons give 35, 3 give 15, and any other
        /// count gives 0.
        /// </summary>
        private void SetSpacing()
        {
            float spacing                           = 0f;
            if(items.Count == 2)
            {
                spacing                             = 35f;
            }
            else if(items.Count == 3)
            {
                spacing                             = 15f;
            }
            GetComponentInAnchestorsByName<HorizontalLayoutGroup>("panel_RoomIcons").spacing = spacing;
        }
    }
}

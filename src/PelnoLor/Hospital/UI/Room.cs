/*
 * Drives the UI item for one hospital room: Setup binds it to a HospitalRoom, shows build progress
 * through a child RoomBuildOverview and adds panels suited to the room's type. The one-time part
 * of Setup is guarded by hasBeenSetup; the second part runs on every call and picks panels from
 * the room's data flags. When the build finishes, DestroyOverview drops the build handlers,
 * activates the patient, doctor or break panels and removes the overview. While the static swap
 * mode is on, the item is hidden through its CanvasGroup, and a swap of its own room mirrors it to
 * the room's side and replaces its assign panel. Setup must run before any build, focus or swap
 * event arrives, because the handlers dereference Parent and Overview.
 */
using UnityEngine.UI;
using UnityEngine;
using PelnoLor.UI;
using PelnoLor.Hospital.Data;

namespace PelnoLor.Hospital.UI
{
    public sealed class Room : UIItem, IOpenClose
    {
        /// <summary>
        /// Set at the end of the first Setup, so later calls do not subscribe the build, focus and
        /// swap handlers again, which would make each of them fire more than once.
        /// </summary>
        private bool hasBeenSetup;

        public bool IsOpen { get; private set; }
        public HospitalRoom Parent { get; private set; }
        public RoomBuildOverview Overview { get; private set; }

        private Image roomIcon;
        private RoomDetails details;
        private CabinetMedicines cabinet;
        /// <summary>
        /// True while a 180 degree Y rotation is applied for a left-side room; OnSwapped checks it
        /// so that the rotation is applied or undone only once per side change.
        /// </summary>
        private bool isFlipped;

        protected override void Awake()
        {
            base.Awake();

            // Looked up by object name; Setup and the show and hide helpers dereference it without
            // a null check.
            roomIcon = this.GetComponentInAnchestorsByName<Image>("img_RoomIcon");

            PrefabHolder holder = GetComponent<PrefabHolder>();
            if (holder != null)
            {
                holder.Initialize();
            }
            // Added only when absent, so the object keeps a single ProcessListenersHolder.
            if (GetComponent<ProcessListenersHolder>() == null)
            {
                gameObject.AddComponent<ProcessListenersHolder>();
            }
            

            // Swap is reached through the type, so these subscriptions would outlive this object
            // unless OnDestroy removes them; turning swap mode on hides the item and turning it
            // off shows it again.
            HospitalRoom.Swap.Enabled += Disable;
            HospitalRoom.Swap.Disabled += Enable;
        }

        private void OnDestroy()
        {
            HospitalRoom.Swap.Enabled -= Disable;
            HospitalRoom.Swap.Disabled -= Enable;
        }

        private void Enable()
        {
            // Only opacity changes; the GameObject stays active, so its scripts and event handlers
            // keep running while it is hidden.
            this.GetComponent<CanvasGroup>().alpha = 1;
        }

        private void Disable()
        {
            this.GetComponent<CanvasGroup>().alpha = 0;
        }

        private void ShowRoomIcon()
        {
            // A lobby's icon is destroyed in Setup, so the lobby check keeps these helpers away
            // from the destroyed object.
            if (!Parent.Data.IsLobby)
            {
                roomIcon.gameObject.SetActive(true);
            }
        }

        private void HideRoomIcon()
        {
            if (!Parent.Data.IsLobby)
            {
                roomIcon.gameObject.SetActive(false);
            }
        }

        public void Setup(HospitalRoom room)
        {
            if (!hasBeenSetup)
            {
                Parent = room;

                if (!Parent.Data.IsLobby)
                {
                    // Both focus events go to the same handler, which reads room.HasFocus to
                    // choose between Open and Close.
                    Parent.Focused += Focused;
                    Parent.LostFocus += Focused;
                    ShowRoomIcon();
                } else
                {
                    // Lobbies never show a room icon, so it is removed instead of hidden.
                    Destroy(roomIcon.gameObject);
                }
                
                Overview = GetComponentInChildren<RoomBuildOverview>();
                Overview.AddSkipTime(room);
                // A room that is already built shows the ready state right away rather than
                // waiting for BuildReady.
                if (Parent.Data.Builded)
                {
                    Overview.Clear();
                }
                
                // These three are removed again in DestroyOverview; for a room that is already
                // built and unlocked, that happens further down in this same call.
                room.Data.BuildChanged += OnBuildChanged;
                room.Data.BuildReady += OnBuildReady;
                room.Data.BuildFinished += OnBuildFinished;

                details = GetComponentInChildren<RoomDetails>();
                details.Setup(room);

                RoomPatient patient = GetComponentInChildren<RoomPatient>();
                if (patient != null)
                {
                    patient.Setup(room);
                }
                
                cabinet = GetComponentInChildren<CabinetMedicines>();
                // Waiting, lobby, observation and break rooms lose the medicine cabinet; any other
                // room type sets it up only if its prefab contains one.
                if (room.Data.IsWaiting || room.Data.IsLobby || room.Data.IsObservation || room.Data.IsBreak)
                {
                    Destroy(cabinet.gameObject);
                    cabinet = null;
                } else if (cabinet != null)
                {
                    cabinet.Setup(room);
                }
                

                //Ingame icon Set Start
                if (!room.Data.IsLobby && !room.Data.IsEmpty)
                {
                    // The sprite path comes from the entry id; for example, an id of 3 loads
                    // Art/RoomIcons/icon_3.
                    roomIcon.sprite = SpriteResources.Instance.GetFromPath("Art/RoomIcons/icon_" + room.Entry.Id);
                    //Flip icon that is left
                    if (room.Data.IsLeft)
                    {
                        // A 180 degree turn about Y mirrors the icon horizontally for rooms on the
                        // left side.
                        roomIcon.transform.Rotate(new Vector3(0, 180, 0));
                        isFlipped = true;
                    }
                }
                //End

                Parent.Swapped += OnSwapped;

                hasBeenSetup = true;
            }

            // DestroyOverview is the same teardown that BuildFinished triggers, applied here to
            // rooms whose build is already complete.
            if (room.Data.Builded && room.Data.Unlocked)
            {
                DestroyOverview(room.Data);
            }

            // In Unity UI, later siblings draw on top; the icon is moved after the details so it
            // renders above them.
            details.Close();
            details.transform.SetAsLastSibling();
            roomIcon.transform.SetAsLastSibling();

            if (room.Data.IsLobby)
            {
                // A lobby has no details panel; it gets the two button prefabs instead.
                Destroy(details.gameObject);

                //Special Rooms Button(if builded)
                //receptionist
                GameObject resptioninistButton = Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Building/btn_Help"));
                // Passing false keeps the prefab's local position and scale under this item,
                // instead of preserving its world placement.
                resptioninistButton.transform.SetParent(transform, false);
                //visitors
                GameObject visitorsButton = Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Building/btn_Transfer"));
                visitorsButton.transform.SetParent(transform, false);

            }
            else if (room.Data.IsWaiting || room.Data.IsObservation)
            {
                Destroy(details.gameObject);
            }
            else if (room.Data.IsBreak)
            {
                Destroy(details.gameObject);
                GameObject roomBreak = Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Room/panel_BreakRoomUI"));
                roomBreak.transform.SetParent(transform, false);
                roomBreak.GetComponent<RoomBreak>().Setup(room);
                // The break panel stays hidden until the room is built and unlocked;
                // DestroyOverview activates it later, because it searches inactive children as
                // well.
                roomBreak.SetActive(room.Data.Builded && room.Data.Unlocked);
            }
            else if (room.Data.IsTreatment)
            {
                GameObject roomDoctors = Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Room/panel_RoomDoctor"));
                roomDoctors.transform.SetParent(transform, false);
                roomDoctors.GetComponent<RoomDoctor>().Setup(room);
                // The doctor panel starts hidden until the build completes, in the same way as the
                // break panel.
                roomDoctors.SetActive(room.Data.Builded && room.Data.Unlocked);

                //spawn arrival panel
                if (room.Data.IsLeft)
                {
                    // The assign panel variant follows the room's side; OnSwapped later finds
                    // either variant by its clone name and replaces it.
                    roomDoctors = Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Room/panel_AssignInformationFlipped"));
                }
                else
                {
                    roomDoctors = Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Room/panel_AssignInformation"));
                }
                roomDoctors.transform.SetParent(transform, false);
                roomDoctors.GetComponent<AssignPanel>().AttachToRoom(room);
               
                //spawn icon
                roomDoctors = Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Room/panel_DoctorWalkIndicator"));
                roomDoctors.transform.SetParent(transform, false);
                roomDoctors.GetComponent<RoomTimeIndicator>().AttachToRoom(room);


            }
            else if (room.Data.IsPharmacy)
            {
                GameObject roomPharmacy = Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Room/panel_PharmaUI"));
                roomPharmacy.transform.SetParent(transform, false);
                // Moved to the first sibling so the pharmacy panel draws beneath every other child
                // of this item.
                roomPharmacy.transform.SetAsFirstSibling();
                roomPharmacy.GetComponent<RoomPharmacy>().Setup(room, room.Pharmacist);
            }
        }

        private void OnBuildChanged(HospitalDataRoom data)
        {
            if (Overview != null)
            {
                // The slider receives remaining time divided by the entry's build duration, so it
                // falls toward 0 as the build proceeds.
                Overview.SetTime(data.RemainingTime.ToGameTimeShortened(), data.RemainingTime / Parent.Entry.BuildDuration);
            }
        }

        private void DestroyOverview(HospitalDataRoom data)
        {
            // Unsubscribing before the overview is destroyed stops later build events from
            // reaching a destroyed Overview.
            data.BuildChanged -= OnBuildChanged;
            data.BuildReady -= OnBuildReady;
            data.BuildFinished -= OnBuildFinished;

            // Passing true includes inactive children, which these panels are until the build
            // completes; room types that lack a panel give null and are skipped.
            UIItem[] toActivate = new UIItem[]
            {
                GetComponentInChildren<RoomPatients>(true),
                GetComponentInChildren<RoomDoctor>(true),
                GetComponentInChildren<RoomBreak>(true),
            };
            foreach(var item in toActivate)
            {
                if (item != null)
                {
                    item.gameObject.SetActive(true);
                }
            }
            
            Destroy(Overview.gameObject);
        }

        private void OnBuildReady(HospitalDataRoom room)
        {
            // Lobbies skip the ready-state display that Clear shows.
            if (room.IsLobby)
            {
                return;
            }
            Overview.Clear();
        }

        private void OnBuildFinished(HospitalDataRoom room)
        {
            DestroyOverview(room);
        }

        private void Focused(HospitalRoom room)
        {
            if (room.HasFocus)
            {
                Open();
            } else
            {
                Close();
            }
        }

        /// <summary>
        /// Open and Close only flip IsOpen for IOpenClose; they change no visuals here.
        /// </summary>
        public void Open()
        {
            if (!IsOpen)
            {
                IsOpen = true;
            }
        }

        public void Close()
        {
            if (IsOpen)
            {
                IsOpen = false;
            }
        }

        public void OpenPharmacy()
        {
            // The dialog is opened first and then set up with this item's room.
            PharmacyDialog dialog = DialogContainer.Instance.Get<PharmacyDialog>();
            dialog.Open();
            dialog.Setup(Parent);
        }

        private void OnSwapped(HospitalRoom trigger)
        {
            // Only the Parent's swap is relevant; a swap of any other room is ignored.
            if (Parent != trigger)
            {
                return;
            }

            // Any existing assign panel of either variant is removed, found by the name Unity
            // gives instantiated clones, so only one remains after the swap.
            RectTransform rtf = this.GetComponentInAnchestorsByName<RectTransform>("panel_AssignInformation(Clone)");
            if (rtf != null)//delete the panel if it already exits
            {
                Destroy(rtf.gameObject);
            }

            rtf = this.GetComponentInAnchestorsByName<RectTransform>("panel_AssignInformationFlipped(Clone)");
            if (rtf != null)//delete the panel if it already exits
            {
                Destroy(rtf.gameObject);
            }

            GameObject assignInf;

            // Both the whole item and the icon are turned; isFlipped makes sure each direction is
            // applied only once.
            if (Parent.Data.IsLeft)
            {
                if (!isFlipped)
                {
                    transform.Rotate(new Vector3(0, 180, 0));
                    roomIcon.transform.Rotate(new Vector3(0, 180, 0));
                    isFlipped = true;
                }
                //instantiate flipped. correct with flipped too.
                assignInf = Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Room/panel_AssignInformationFlipped"));
            }
            else
            {
                if (isFlipped)
                {
                    transform.Rotate(new Vector3(0, -180, 0));
                    roomIcon.transform.Rotate(new Vector3(0, -180, 0));
                    isFlipped = false;
                }
                //instantiate normal. correct with normal too.
                assignInf = Instantiate(PrefabResources.Instance.Get("Prefabs/IngameUI/Room/panel_AssignInformation"));
            }
            // The new panel is attached with Parent, so it follows the swapped room.
            assignInf.transform.SetParent(transform, false);
            assignInf.GetComponent<AssignPanel>().AttachToRoom(Parent);

        }
    }
}

/*
 * Runs per-step setup and teardown for named tutorials. It looks up the tutorial's table, then the
 * table for the requested call type, then the step's action, and invokes it when one exists.
 * Callers drive it through Invoke with a tutorial name, a CallType and a step name; unknown names
 * or steps are ignored. Steps share two static fields: the list of rooms made non-interactable and
 * the patient created by the main tutorial. The first step of several tutorials subscribes
 * OnTutorialEnd to the controller's Ended event, and that handler restores raycasting, camera
 * input and room interactivity, then unsubscribes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelnoLor;
using PelnoLor.Hospital;
using PelnoLor.Hospital.UI;
using PelnoLor.Processes;
using PelnoLor.UI;
using NonPlayerCharacter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Controller = Tutorial.Controller;
using Random = UnityEngine.Random;

namespace Tutorial
{
    public static class Actions
    {
        /// <summary>
        /// Selects which of a collection's three step tables is searched.
        /// </summary>
        public enum CallType
        {
            Activation,
            Deactivation,
            Fallback
        }

        /// <summary>
        /// One tutorial's actions: a name used for lookup and, for each CallType, a map from step
        /// name to action.
        /// </summary>
        private class Collection
        {
            /// <summary>
            /// Always holds all three CallType keys, because the constructor adds each one; the
            /// inner dictionaries are the ones passed in.
            /// </summary>
            private Dictionary<CallType, Dictionary<string, UnityAction>> calls;

            public string Name { get; private set; }

            /// <summary>
            /// The three dictionaries must be non-null, or TryToInvoke throws a
            /// NullReferenceException for that type. An empty dictionary, as several collections
            /// pass, makes every call of that type a no-op.
            /// </summary>
            public Collection(string name, Dictionary<string, UnityAction> activation, Dictionary<string, UnityAction> deactivation, Dictionary<string, UnityAction> fallback)
            {
                this.Name = name;
                calls = new Dictionary<CallType, Dictionary<string, UnityAction>>
                {
                    { CallType.Activation, activation }, { CallType.Deactivation, deactivation }, { CallType.Fallback, fallback }
                };
            }

            /// <summary>
            /// A step with no entry for the given type does nothing, so callers can invoke any type
            /// for any step without checking first.
            /// </summary>
            public void TryToInvoke(CallType type, string step)
            {
                if (calls[type].TryGetValue(step, out UnityAction action))
                {
                    action();
                }
            }
        }

        /// <summary>
        /// Registry searched by Invoke. Entries can depend on order across steps:
        /// WaitForTreatment's activation hides a pin handler, and the later DescribeActivityPin
        /// deactivation shows it again.
        /// </summary>
        private static readonly List<Collection> collections = new List<Collection>
        {
            new Collection("MainTutorial", new Dictionary<string, UnityAction>
            {
                {
                    "FirstPatient", () =>
                    {
                        // Subscribed in the tutorial's first step so that OnTutorialEnd undoes the
                        // input locks set below when the tutorial ends; the handler unsubscribes
                        // itself.
                        Controller.Instance.Ended += OnTutorialEnd;

                        // Camera input stays off until OnTutorialEnd turns it back on.
                        CameraControl.Instance.SetUserInputEnabled(false);

                        // Only NPC clicks are allowed at first; room and cabinet raycasting are
                        // reopened later by the AssignToRoom and OpenMedicineCabinet activations.
                        GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(true);
                        GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(false);
                        GameController.Instance.RaycastHandler.SetEnabled<CabinetRaycaster>(false);

                        // Collects every NPC in the lobby and every patient in the current level's
                        // left and right holders, so none of them remain next to the patient
                        // created below.
                        var data = HospitalController.Instance.Active.Data;
                        List<NPC> toDestroy = new List<NPC>();

                        toDestroy.AddRange(data.Lobby.Holder.Slots.Select(s => s.Parent));
                        // OfType skips slot entries that are not PatientData, so non-patient
                        // occupants of these rooms are left alone.
                        toDestroy.AddRange(data.Current.Left.Holder.Slots.OfType<PatientData>().Select(p => p.Parent));
                        toDestroy.AddRange(data.Current.Right.Holder.Slots.OfType<PatientData>().Select(p => p.Parent));

                        // AddRange has already materialised the list, so the holders are not
                        // changed while their slots are being enumerated.
                        foreach (var npc in toDestroy)
                        {
                            // Each NPC's data is removed from the active lobby holder, whichever
                            // holder it came from; Unity then destroys the game object at the end
                            // of the frame.
                            HospitalController.Instance.Active.Lobby.Holder.Remove(npc.Data);
                            UnityEngine.Object.Destroy(npc.gameObject);
                        }

                        // Kept in currentPatient, which OnAddedProcess reads.
                        currentPatient = NPCController.Instance.CreateFirstPatient();
                        currentPatient.name = "FirstPatient";
                    }
                },
                {
                    "AssignToRoom", () =>
                    {
                        // The static flag is cleared for this step and restored by its
                        // deactivation.
                        GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(true);
                        HospitalRoom.IsHitNothingEnabled = false;
                        var hospital = HospitalController.Instance.Active;

                        // Placeholders, lobby and roof are locked so clicks reach only rooms
                        // outside this list. No step of this tutorial clears the list, so these
                        // stay locked until OnTutorialEnd.
                        ignored.AddRange(hospital.Placeholders);
                        ignored.Add(hospital.Lobby);
                        ignored.Add(hospital.Roof);

                        ignored.ForEach(r => r.Interactable = false);
                    }
                },
                {
                    "WaitForTreatment", () =>
                    {
                        // Hides the pin handler above level 0's right room; the
                        // DescribeActivityPin deactivation shows it again.
                        HospitalController.Instance.Active.Levels[0].Right.GetComponentInAnchestor<RoomPinHandler>().SetActive(false);
                    }
                },
                {
                    "CollectActivity", () =>
                    {
                        GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(true);
                    }
                },
                {
                    "OpenMedicineCabinet", () =>
                    {
                        GameController.Instance.RaycastHandler.SetEnabled<CabinetRaycaster>(true);
                    }
                },
                {
                    "CollectTreatment", () =>
                    {
                        GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(true);
                    }
                }
            }, new Dictionary<string, UnityAction>
            {
                {
                    "FirstPatient", () =>
                    {
                        // Closes the NPC clicks opened by the activation; CollectActivity and
                        // CollectTreatment reopen and close them again in the same way.
                        GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(false);
                    }
                },
                {
                    "AssignToRoom", () =>
                    {
                        GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(false);
                        // Restores the flag cleared by AssignToRoom's activation.
                        HospitalRoom.IsHitNothingEnabled = true;
                    }
                },
                {
                    "CollectActivity", () =>
                    {
                        GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(false);
                    }
                },
                {
                    "DescribeActivityPin", () =>
                    {
                        HospitalController.Instance.Active.Levels[0].Right.GetComponentInAnchestor<RoomPinHandler>().SetActive(true);
                    }
                },
                {
                    "OpenMedicineCabinet", () =>
                    {
                        GameController.Instance.RaycastHandler.SetEnabled<CabinetRaycaster>(false);
                    }
                },
                {
                    "CollectTreatment", () =>
                    {
                        GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(false);
                    }
                }
            }, new Dictionary<string, UnityAction>()),
            new Collection("BuildRoomsTutorial", new Dictionary<string, UnityAction>
            {
                {
                    "ClickEmptyRoom", () =>
                    {
                        // Same opening as the main tutorial: subscribe the end handler, lock the
                        // camera and allow room clicks only.
                        Controller.Instance.Ended += OnTutorialEnd;
                        CameraControl.Instance.SetUserInputEnabled(false);

                        GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(false);
                        GameController.Instance.RaycastHandler.SetEnabled<CabinetRaycaster>(false);
                        GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(true);

                        var hospital = HospitalController.Instance.Active;

                        // The reverse of AssignToRoom: rooms, lobby and roof are locked here,
                        // while placeholders stay clickable.
                        ignored.AddRange(hospital.Rooms);
                        ignored.Add(hospital.Lobby);
                        ignored.Add(hospital.Roof);

                        ignored.ForEach(r => r.Interactable = false);

                        hospital.HideFaccade();

                        // Reuses the first patient who is not leaving, or creates one when none
                        // qualifies.
                        Patient secondPatient = NPCController.Instance.All.OfType<Patient>().Where(p => p.IsLeaving == false).FirstOrDefault();
                        if (secondPatient == null)
                        {
                            secondPatient = NPCController.Instance.CreateFirstPatient() as Patient;
                        }
                        secondPatient.name = "SecondPatient";
                    }
                },
                {
                    "ClickOnCurrentRoom", () =>
                    {
                        // Releases the previous step's locks first; otherwise rooms from both
                        // lists would stay non-interactable.
                        ClearIgnored();

                        var hospital = HospitalController.Instance.Active;

                        // Now placeholders, level 0's right room, the lobby and the roof are
                        // locked, so clicks reach only the other rooms.
                        ignored.AddRange(hospital.Placeholders);
                        ignored.Add(hospital.Levels[0].Right);
                        ignored.Add(hospital.Lobby);
                        ignored.Add(hospital.Roof);

                        ignored.ForEach(r => r.Interactable = false);
                    }
                }
            },
                new Dictionary<string, UnityAction>(),
                new Dictionary<string, UnityAction>()),
            new Collection("PharmacyTutorial", new Dictionary<string, UnityAction>
                {
                    { "YouNeedMedicine",
                        () =>
                        {
                            Controller.Instance.Ended += OnTutorialEnd;
                            CameraControl.Instance.SetUserInputEnabled(false);

                            GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(false);
                            GameController.Instance.RaycastHandler.SetEnabled<CabinetRaycaster>(false);
                            GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(true);

                            HospitalController.Instance.Active.HideFaccade();
                        }
                    },
                    {
                        "OpenPharmacy", () =>
                        {
                            GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(true);
                        }
                    }
                },
                new Dictionary<string, UnityAction>
                {
                    {
                        "YouNeedMedicine", () =>
                        {
                            // As the step is left, switches the build dialog to its Pharmacy tab,
                            // then closes room clicks.
                            DialogContainer.Instance.Get<BuildRoomsDialog>().SetTab(BuildRoomsDialog.Tabs.Pharmacy, String.Empty);
                            GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(false);
                        }
                    },
                    {
                        "OpenPharmacy", () =>
                        {
                            GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(false);
                        }
                    }
                },
                new Dictionary<string, UnityAction>
                {
                    {
                        string.Empty, () =>
                        {
                        }
                    }
                }
            ),
            new Collection("BreakRoomTutorial", new Dictionary<string, UnityAction>
                {
                    { "DoctorsAreTired",
                        () =>
                        {
                            Controller.Instance.Ended += OnTutorialEnd;
                            CameraControl.Instance.SetUserInputEnabled(false);

                            GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(false);
                            GameController.Instance.RaycastHandler.SetEnabled<CabinetRaycaster>(false);
                            GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(true);

                            HospitalController.Instance.Active.HideFaccade();

                            // Besides the usual opening, this step also calls the controller's
                            // requirement cleanup.
                            Controller.Instance.CleanUpRequierements();
                        }
                    },
                    {
                        "CollectBreakRoom", () =>
                        {
                            GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(true);
                        }
                    },
                    {
                        "SendDoctorToBreakRoom", () =>
                        {
                            // FirstOrDefault returns null when no doctor needs recovery, and the
                            // rename would then throw, so this step needs such a doctor to exist.
                            // The training step below checks for null instead.
                            var doctor = NPCController.Instance.All.OfType<Doctor>().Where(d => ((DoctorData)d.Data).NeedsRecovery).FirstOrDefault();
                            doctor.gameObject.name = "DoctorToRest";

                            GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(true);
                        }
                    }
                },
                new Dictionary<string, UnityAction>
                {
                    {
                        "DoctorsAreTired", () =>
                        {
                            // As the step is left, switches the build dialog to its Other tab.
                            DialogContainer.Instance.Get<BuildRoomsDialog>().SetTab(BuildRoomsDialog.Tabs.Other, String.Empty);
                            GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(false);
                        }
                    },
                    {
                        "CollectBreakRoom", () =>
                        {
                            GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(false);
                        }
                    },
                    {
                        "SendDoctorToBreakRoom", () =>
                        {
                            GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(false);
                        }
                    }
                },
                new Dictionary<string, UnityAction>
                {
                    {
                        string.Empty, () =>
                        {
                        }
                    }
                }
            ),
            new Collection("TrainingTutorial", new Dictionary<string, UnityAction>
                {
                    { "IntroduceTraining",
                        () =>
                        {
                            Controller.Instance.Ended += OnTutorialEnd;
                            CameraControl.Instance.SetUserInputEnabled(false);

                            GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(false);
                            GameController.Instance.RaycastHandler.SetEnabled<CabinetRaycaster>(false);
                            GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(true);

                            HospitalController.Instance.Active.HideFaccade();

                            // There may be no doctor for the training tab, in which case nothing
                            // is renamed.
                            Doctor doctor = NPCController.Instance.GetDoctorsForTab(DoctorTabTypes.Training).FirstOrDefault();
                            if (doctor != null)
                            {
                                doctor.name = "DoctorToTrain";
                            }
                        }
                    }
                },
                new Dictionary<string, UnityAction>
                {
                    {
                        string.Empty, () =>
                        {
                        }
                    }
                },
                new Dictionary<string, UnityAction>
                {
                    {
                        string.Empty, () =>
                        {
                        }
                    }
                }
            ),
            new Collection("PowerPinTutorial", new Dictionary<string, UnityAction>
            {
                {
                    "DescribeFirstPowerPin", () =>
                    {
                        // Unlocks any rooms still in the shared list before NPC clicks are
                        // allowed.
                        ClearIgnored();
                        GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(true);
                    }
                }
            }, new Dictionary<string, UnityAction>(), new Dictionary<string, UnityAction>()),
            new Collection("BoosterTutorial", new Dictionary<string, UnityAction>(), new Dictionary<string, UnityAction>
            {
                {
                    "ViewShop", () =>
                    {
                        // This tutorial has only this deactivation. Leaving ViewShop unlocks rooms
                        // and closes the shop dialog, but only when it is still open.
                        ClearIgnored();
                        ShopDialog dialog = DialogContainer.Instance.Get<ShopDialog>();
                        if (dialog.IsOpen)
                        {
                            dialog.Close();
                        }
                    }
                }
            }, new Dictionary<string, UnityAction>()),
            new Collection("TransferPatientsTutorial", new Dictionary<string, UnityAction>
            {
                {
                    "OpenTransferDialog", () =>
                    {
                        // Prepares the transfer dialog's items when this step starts; the dialog
                        // is closed by the deactivation of a different step,
                        // DescribeTransferDialog.
                        DialogContainer.Instance.Get<TransferPatientsDialog>().SetItems(true);
                    }
                }
            }, new Dictionary<string, UnityAction>
            {
                {
                    "DescribeTransferDialog", () =>
                    {
                        ClearIgnored();
                        if (DialogContainer.Instance.Get<TransferPatientsDialog>().IsOpen)
                        {
                            DialogContainer.Instance.Get<TransferPatientsDialog>().Close();
                        }
                    }
                }
            }, new Dictionary<string, UnityAction>()),
            new Collection("SwapRoomsTutorial", new Dictionary<string, UnityAction>
            {
                {
                    "InvokeSwapRooms", () =>
                    {
                        // The facade is hidden on entering this step, as in the other tutorials'
                        // openings.
                        HospitalController.Instance.Active.HideFaccade();
                    }
                },
                {
                    "OpenMainMenu", () =>
                    {
                        // Refreshes the main buttons first, then calls DisableButtons with false,
                        // in that order.
                        HUD.Instance.RefreshMainButtons();
                        HUD.Instance.DisableButtons(false);
                    }
                }
            }, new Dictionary<string, UnityAction>(), new Dictionary<string, UnityAction>())
        };

        /// <summary>
        /// Set by the FirstPatient step and null until then, so OnAddedProcess must not run before
        /// it.
        /// </summary>
        private static NPC currentPatient;

        /// <summary>
        /// Rooms whose Interactable flag a step set to false. The list is shared by all tutorials,
        /// so entries carry over from step to step until ClearIgnored runs.
        /// </summary>
        private static List<HospitalRoom> ignored = new List<HospitalRoom>();

        /// <summary>
        /// Linear search by name, where the first match wins and an unknown name does nothing.
        /// Example: ("PharmacyTutorial", Deactivation, "YouNeedMedicine") switches the tab and
        /// disables room raycasting, while the same call with Fallback finds no such key and does
        /// nothing.
        /// </summary>
        public static void Invoke(string tutorialName, CallType type, string step)
        {
            Collection collection = collections.Where(c => c.Name == tutorialName).FirstOrDefault();
            if (collection != null)
            {
                collection.TryToInvoke(type, step);
            }
        }

        /// <summary>
        /// Hides a hand by deactivating its game object.
        /// </summary>
        private static void OnHandCreated(Hand h)
        {
            h.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unsubscribes itself from the current patient's processor once a Treatment process is
        /// added; other processes leave the subscription in place.
        /// </summary>
        private static void OnAddedProcess(object sender, Alvario.Modules.Processes.Process added)
        {
            if (added is Treatment && added != null)
            {
                ActivityProcess process = added as ActivityProcess;

                currentPatient.Data.Processor.Added -= OnAddedProcess;
            }
        }

        /// <summary>
        /// Undoes the opening steps' locks: all three raycasters and camera input are turned back
        /// on, focus is left and locked rooms are released. Removing itself from Ended keeps it
        /// from staying attached, since each tutorial's first step subscribes it again.
        /// </summary>
        private static void OnTutorialEnd()
        {
            GameController.Instance.RaycastHandler.SetEnabled<NPCRaycaster>(true);
            GameController.Instance.RaycastHandler.SetEnabled<CabinetRaycaster>(true);
            GameController.Instance.RaycastHandler.SetEnabled<RoomRaycaster>(true);
            CameraControl.Instance.SetUserInputEnabled(true);
            CameraControl.FocusControl.Leave(true);
            ClearIgnored();
            Controller.Instance.Ended -= OnTutorialEnd;
        }

        /// <summary>
        /// Flags are restored before the list is emptied, because after Clear those rooms can no
        /// longer be reached from here.
        /// </summary>
        private static void ClearIgnored()
        {
            ignored.ForEach(r => r.Interactable = true);
            ignored.Clear();
        }
    }
}

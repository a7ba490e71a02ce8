/*
 * The pins of a hospital room: a finished build shows an enclosed pin that collects the room, and a
 * running treatment that can still take a medicine shows the cabinet pin, which opens the room's
 * medicine cabinet. The cabinet pin goes away when the medicine was given or the treatment ended.
 */
using System;
using PelnoLor.Hospital.Data;
using PelnoLor.Processes;
using Alvario.Modules.Processes;

namespace PelnoLor.Hospital.UI
{
    /// <summary>
    /// Drives the room's pins from two sources: the build events of the room data and the events of
    /// the treatments handed to ListenTo. The two sources share the one currentPin.
    /// </summary>
    public class RoomPinHandler : PinHandler
    {
        private HospitalRoom room;

        public void Setup(HospitalRoom room)
        {
            if (room == null)
            {
                throw new ArgumentNullException("room");
            }

            // Setup with the same room again returns here, so BuildReady and BuildFinished are not
            // subscribed twice and no second enclosed pin is spawned.
            if (this.room == room)
            {
                return;
            }

            this.room = room;
            room.Data.BuildReady += OnBuildReady;
            room.Data.BuildFinished += OnBuildFinished;

            // Covers a room that is already built but not yet unlocked when Setup runs.
            // OnBuildReady handles the same case for a build that becomes ready later. The lobby
            // never gets an enclosed pin.
            if (room.Data.Builded && !room.Data.Unlocked && !room.Data.IsLobby)
            {
                SpawnPin(PinTypes.Enclosed);
            }

            ListenToNPCs();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // room stays null when Setup never ran, so there may be nothing to unsubscribe.
            if (room != null && room.Data != null)
            {
                room.Data.BuildReady -= OnBuildReady;
                room.Data.BuildFinished -= OnBuildFinished;
            }
        }

        protected override void Click()
        {
            // Only enclosed and cabinet pins react to a click; any other current pin type falls
            // through and does nothing.
            switch (currentPin.Type)
            {
                case PinTypes.Enclosed:
                    // The room state is checked again at click time. The pin is removed before the
                    // room is marked finished.
                    if (room.Data.Builded && !room.Data.Unlocked)
                    {
                        DestroyCurrentPin();
                        room.Data.SetBuildFinished();
                    }
                    break;
                case PinTypes.Cabinet:
                    // Inactive children are searched too (true). A room without a RoomCabinet
                    // ignores the click.
                    RoomCabinet cabinet = room.GetComponentInChildren<RoomCabinet>(true);
                    if (cabinet != null)
                    {
                        cabinet.Click();
                    }
                    break;
            }
        }

        protected override void CustomizeSpawnedPin(PinTypes type)
        {
            // Every spawned pin gets the room, whatever its type.
            currentPin.Setup(room);
        }

        protected override void ListenTo(Process process, bool listen)
        {
            // Processes other than treatments are ignored for both subscribing and unsubscribing.
            if (!(process is Treatment))
            {
                return;
            }

            var treatment = process as Treatment;

            if (listen)
            {
                treatment.Started += OnTreatmentStarted;
                // Receiving a medicine and ending both mean no medicine can be given any more, so
                // they share the handler that removes the cabinet pin.
                treatment.RecievedMedicine += OnTreatmentWithoutMedicine;
                treatment.Ended += OnTreatmentWithoutMedicine;
            }
            else
            {
                treatment.Started -= OnTreatmentStarted;
                treatment.RecievedMedicine -= OnTreatmentWithoutMedicine;
                treatment.Ended -= OnTreatmentWithoutMedicine;
            }
        }

        /// <summary>
        /// The room follows the processes of its patients through their attaching
        /// (Patient.TryToListenTo), so there are no NPC events to follow.
        /// </summary>
        protected override void ListenToNPCs()
        {
            ShallListenToNPCs();
        }

        private void OnBuildReady(HospitalDataRoom data)
        {
            // Lobbies and rooms already unlocked get no enclosed pin.
            if (!data.IsLobby && !data.Unlocked)
            {
                SpawnPin(PinTypes.Enclosed);
            }
        }

        private void OnBuildFinished(HospitalDataRoom data)
        {
            // Only an enclosed pin is removed here, so a cabinet pin shown at that moment stays.
            if (currentPin != null && currentPin.Type == PinTypes.Enclosed)
            {
                DestroyCurrentPin();
            }
        }

        private void OnTreatmentStarted(Process process)
        {
            // The cabinet pin appears only when IsMedicineAvailable holds at start, which needs
            // the treatment running and without a medicine.
            if ((process as Treatment).IsMedicineAvailable)
            {
                SpawnPin(PinTypes.Cabinet);
            }
        }

        private void OnTreatmentWithoutMedicine(Process process)
        {
            // Only a cabinet pin is removed, so an enclosed pin shown at that moment stays.
            if (currentPin != null && currentPin.Type == PinTypes.Cabinet)
            {
                DestroyCurrentPin();
            }
        }
    }
}

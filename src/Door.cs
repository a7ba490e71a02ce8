/*
 * Drives a room's door animation from global NPC movement events. Setup records the room,
 * subscribes to three static NPC events and builds one DoorInfo per door from the room's lobby or
 * side status; OnDestroy removes those subscriptions. Leaving or attaching adds the NPC to a
 * door's Moving list and opens that door when the list goes from empty to one entry. Arrival
 * removes the NPC and closes the door once the list is empty again.
 */
using PelnoLor.Hospital;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[RequireComponent(typeof(Animator))]
public class Door : MonoBehaviour {
    private Animator animator;

    private string animatorTriggerName;
    private HospitalRoom room;

    /// <summary>
    /// Lobby rooms hold two entries, main at index 0 and side at index 1, which GetDoorForNPC
    /// relies on; left and right rooms hold one.
    /// </summary>
    private readonly List<DoorInfo> doors = new List<DoorInfo>();
    /// <summary>
    /// Although this is a struct, every copy shares the same Moving list, so edits made through
    /// copies returned by GetDoorForNPC or passed to ForEach reach the stored entry.
    /// </summary>
    private struct DoorInfo {
        public DoorInfo(string open, string close) {
            moving = new List<NonPlayerCharacter.NPC>();
            Open = open;
            Close = close;
        }

        private List<NonPlayerCharacter.NPC> moving;
        public List<NonPlayerCharacter.NPC> Moving { get => moving; }
        public string Open { get; private set; }
        public string Close { get; private set; }

        public void CleanUp() => moving.RemoveAll(i => i == null);
    }

    public void Setup(HospitalRoom room) {
        this.room = room;

        NonPlayerCharacter.NPC.ArrivedRoom += OnArrivedRoom;
        NonPlayerCharacter.NPC.Attached += OnAAttachedToRoom;
        NonPlayerCharacter.NPC.LeaveRoom += OnLeaveRoom;

        if (room.Data.IsLobby) {
            doors.Add(new DoorInfo("MainOpen", "MainClose"));
            doors.Add(new DoorInfo("SideOpen", "SideClose"));
        } else if (room.Data.IsLeft) {
            doors.Add(new DoorInfo("Left", "Close"));
        } else if (room.Data.IsRight) {
            doors.Add(new DoorInfo("Right", "Close"));
        }
    }

    private void Open(string triggerName) {
        animator = GetComponent<Animator>();
        animator.SetTrigger(triggerName);

        SoundManager.Instance.InvokeSound(triggerName == "MainOpen" ? SoundManager.Sounds.LobbyDoorOpen : SoundManager.Sounds.DoorOpen);
    }

    private void Close(string triggerName) {
        animator = GetComponent<Animator>();
        animator.SetTrigger(triggerName);

        SoundManager.Instance.InvokeSound(triggerName == "MainClose" ? SoundManager.Sounds.LobbyDoorClose : SoundManager.Sounds.DoorClose);
    }

    private void OnArrivedRoom(NonPlayerCharacter.NPC npc) {
        if (!isActiveAndEnabled) return;

        doors.ForEach(door => {
            door.CleanUp();
            if (!door.Moving.Contains(npc)) return;
            door.Moving.Remove(npc);
            // Example: two NPCs leave through one door; the first opens it and the second only
            // joins the list; the first arrival leaves one entry, and the door closes only on the
            // second arrival.
            if (door.Moving.Count == 0) Close(door.Close);
        });
    }

    private DoorInfo GetDoorForNPC(NonPlayerCharacter.NPC npc, bool wasInLobby = true) {
        if (room.Data.IsLobby) {
            // A lobby NPC reached through the Attached event (wasInLobby false) uses the main
            // door; every other lobby case uses the side door.
            if (npc.CurrentRoom.Data.IsLobby && !wasInLobby) {
                return doors[0];
            }
            return doors[1];
        }
        return doors.FirstOrDefault();
    }

    private void OnAAttachedToRoom(NonPlayerCharacter.NPC npc) {
        if(!isActiveAndEnabled) return;

        LeaveRoom(npc, false);
    }

    private void OnLeaveRoom(NonPlayerCharacter.NPC npc) {
        if (!isActiveAndEnabled) return;

        LeaveRoom(npc);
    }

    private void LeaveRoom(NonPlayerCharacter.NPC npc, bool wasInLobby = true) {
        doors.ForEach(d => d.CleanUp());
        if (!room.Data.Holder.Contains(npc.Data)) return;
        var door = GetDoorForNPC(npc, wasInLobby);
        if (door.Moving.Contains(npc)) return;
        if (npc is NonPlayerCharacter.Doctor && room.Data.IsLobby) return;
        door.Moving.Add(npc);
        if (door.Moving.Count == 1) Open(door.Open);
    }

    private void OnDestroy() {
        NonPlayerCharacter.NPC.ArrivedRoom -= OnArrivedRoom;
        NonPlayerCharacter.NPC.Attached -= OnAAttachedToRoom;
        NonPlayerCharacter.NPC.LeaveRoom -= OnLeaveRoom;
    }
}

/*
 * Exercises the hospital data model without any scene objects. Each test first fills the animation
 * container, then builds levels and rooms through HospitalData and checks the events or positions
 * that result. It then runs the data through SaveAndRestore to see what JsonUtility keeps. Both
 * tests share the engine collection, so the container setup is guarded to run only once.
 */
using System.Collections.Generic;
using System.Linq;
using PelnoLor.Animation;
using PelnoLor.Hospital;
using PelnoLor.Hospital.Data;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The hospital's data: building rooms on its levels, swapping them, and the JSON
    /// Hospital.Save writes and Hospital.AsyncLoad reads back with FromJsonOverwrite.
    /// </summary>
    [Collection("Engine")]
    public class HospitalDataTests
    {
        private static void LoadAnimations()
        {
            // The container is a shared instance, so only the first test to get here sets and
            // parses the config text. Later calls find it initialized and skip both steps.
            if (!AnimationContainer.Instance.IsInitialized)
            {
                AnimationContainer.Instance.RawData = Resources.Load<TextAsset>("Config/Animations").text;
                AnimationContainer.Instance.Initialize();
            }
        }

        private static HospitalData SaveAndRestore(HospitalData data)
        {
            // FromJsonOverwrite fills an existing object, so the target is built with its own
            // empty lobby, which the saved lobby fields then replace.
            var restored = new HospitalData(new HospitalDataRoom());
            JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(data, false), restored);
            return restored;
        }

        [Fact]
        public void BuildingOnALevelRaisesTheCreateEventsAndIsSavedAndRestored()
        {
            LoadAnimations();
            var lobby = new HospitalDataRoom();
            lobby.SetId("lobby", "center", -1);
            var data = new HospitalData(lobby);
            var createdLevels = new List<HospitalDataLevel>();
            var createdRooms = new List<HospitalDataRoom>();
            int changes = 0;
            // Subscribed before GenerateLevel so the new level is recorded. The room events are
            // hooked on the level itself below, before its sides are set.
            data.CreatedLevel += createdLevels.Add;
            data.Changed += () => changes++;

            HospitalDataLevel level = data.GenerateLevel();
            level.OnCreateLeft += createdRooms.Add;
            level.OnCreateRight += createdRooms.Add;
            level.SetLeft("general_medical_practice");
            level.SetRight("orthopedics");
            // Only the left room is added to the data's room list, so after the round trip Rooms
            // holds that single room.
            data.AddRoom(level.Left);

            Assert.Equal(new[] { level }, createdLevels);
            Assert.Equal(new[] { level.Left, level.Right }, createdRooms);
            Assert.True(level.Left.IsLeft && level.Right.IsRight);
            Assert.Equal(1, data.Count("general_medical_practice"));
            // Four Changed events are expected across GenerateLevel, the two side assignments and
            // AddRoom.
            Assert.Equal(4, changes);

            HospitalData restored = SaveAndRestore(data);

            Assert.True(restored.Lobby.IsLobby);
            HospitalDataLevel restoredLevel = restored.Levels.Single();
            // The lobby was placed with -1, and the first generated level comes back with index 1.
            Assert.Equal(1, restoredLevel.Index);
            Assert.Equal("general_medical_practice", restoredLevel.Left.RoomId);
            Assert.Equal("orthopedics", restoredLevel.Right.RoomId);
            Assert.Equal(level.Left.Identifier, restored.Rooms.Single().Identifier);
        }

        [Fact]
        public void SwappingTwoRoomsExchangesTheirData()
        {
            LoadAnimations();
            var data = new HospitalData(new HospitalDataRoom());
            HospitalDataLevel first = data.GenerateLevel();
            HospitalDataLevel second = data.GenerateLevel();
            first.SetRight("general_medical_practice");
            second.SetLeft("orthopedics");
            HospitalDataRoom a = first.Right;
            HospitalDataRoom b = second.Left;

            // As HospitalRoom.PerformSwap does for each of the two rooms.
            first.OverrideRoom("right", b);
            // After both overrides, the first level's right side holds b and the second level's
            // left side holds a, which the RoomIds after the round trip confirm.
            second.OverrideRoom("left", a);

            Assert.Same(b, data.Levels[0].Right);
            Assert.Same(a, data.Levels[1].Left);
            HospitalData restored = SaveAndRestore(data);
            Assert.Equal(new[] { "orthopedics", "general_medical_practice" }, new[] { restored.Levels[0].Right.RoomId, restored.Levels[1].Left.RoomId });
        }
    }
}

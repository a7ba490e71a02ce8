/*
 * The test reads the internal NPCStateMachines table by reflection and works on a copy of its
 * adult machine. It attaches a recording event to three keys, performs them in order, and checks
 * the final state and which events fired.
 */
using System.Collections.Generic;
using System.Reflection;
using NonPlayerCharacter;
using Xunit;

namespace Game.Tests
{
    public class StateMachineTests
    {
        // The adult machine of NPCStateMachines (internal); NPCs work on copies of it.
        private static StateMachine<NPCStates, string> AdultMachine()
        {
            // Reflection is needed because the type is internal to the NPC assembly.
            var machines = (Dictionary<NPCAge, StateMachine<NPCStates, string>>)typeof(NPCStates).Assembly
                .GetType("NonPlayerCharacter.NPCStateMachines")
                .GetProperty("StateMachines", BindingFlags.Public | BindingFlags.Static)
                .GetValue(null);
            // Copy keeps the events added below off the shared machine.
            return machines[NPCAge.Adult].Copy();
        }

        [Fact]
        public void PerformFollowsTheTransitionOfTheKeyAndFiresItsEvents()
        {
            var machine = AdultMachine();
            var fired = new List<string>();
            foreach (var key in new[] { "walk", "sit", "training" })
            {
                // foreach gives each iteration its own key, so each event records its own name.
                machine.AddEventsToTransitions(key, () => fired.Add(key));
            }

            machine.Perform("walk");
            machine.Perform("sit");
            // Sit has no "training" transition: the state stays and nothing fires.
            machine.Perform("training");

            Assert.Equal(NPCStates.Sit, machine.CurrentState);
            Assert.Equal(new[] { "walk", "sit" }, fired);
        }
    }
}

using System.Collections.Generic;

namespace NonPlayerCharacter
{
    /// <summary>
    /// Factory for state machines corresponding to the
    /// different age types of patients.
    /// </summary>
    internal static class NPCStateMachines
    {
        /// <summary>
        /// The initialized state machines.
        /// </summary>
        public static Dictionary<NPCAge, StateMachine<NPCStates, string>> StateMachines
        {
            get
            {
                if (!initializedStateMachines)
                {
                    InitializeAdultMachine();

                    initializedStateMachines = true;
                }

                return stateMachines;
            }
        }

        static bool initializedStateMachines = false;

        /// <summary>
        /// All initialized state machines, keyed on the age of the NPC.
        /// </summary>
        static readonly Dictionary<NPCAge, StateMachine<NPCStates, string>> stateMachines = new Dictionary<NPCAge, StateMachine<NPCStates, string>>();

        /// <summary>
        /// Initializes the adult state machine.
        /// </summary>
        static void InitializeAdultMachine()
        {
            var machine = new StateMachine<NPCStates, string>();

            machine.AddTransition(NPCStates.Stand, "walk", NPCStates.Walk);
            machine.AddTransition(NPCStates.Walk, "stand", NPCStates.Stand);
            machine.AddTransition(NPCStates.Stand, "stand", NPCStates.Stand);

            machine.AddTransition(NPCStates.Sit, "sit", NPCStates.Sit);

            // Walk states to others
            machine.AddTransition(NPCStates.Walk, "sit", NPCStates.Sit);

            // Sit states to others
            machine.AddTransition(NPCStates.Sit, "walk", NPCStates.Walk);
            machine.AddTransition(NPCStates.Sit, "stand", NPCStates.Stand);

            // Common states
            machine.AddTransition(NPCStates.Walk, "cure", NPCStates.Treatment);
            machine.AddTransition(NPCStates.Stand, "cure", NPCStates.Treatment);
            machine.AddTransition(NPCStates.Sit, "cure", NPCStates.Treatment);

            machine.AddTransition(NPCStates.Walk, "leave", NPCStates.Leaving);
            machine.AddTransition(NPCStates.Stand, "leave", NPCStates.Leaving);
            machine.AddTransition(NPCStates.Sit, "leave", NPCStates.Leaving);
            machine.AddTransition(NPCStates.Treatment, "leave", NPCStates.Leaving);

            machine.AddTransition(NPCStates.Walk, "training", NPCStates.Training);
            machine.AddTransition(NPCStates.Stand, "training", NPCStates.Training);
            machine.AddTransition(NPCStates.Training, "walk", NPCStates.Walk);
            machine.AddTransition(NPCStates.Training, "stand", NPCStates.Stand);

            machine.Start(NPCStates.Stand);

            stateMachines.Add(NPCAge.Adult, machine);
        }
        
        static void InitializePatientMachine()
        {
        }

        /// <summary>
        /// Generates an initialized state machine based on the NPC input.
        /// </summary>
        /// <returns>The machine.</returns>
        /// <param name="npc">NonPlayerCharacter.NonPlayerCharacter.</param>
        static StateMachine<NPCStates, string> GenerateMachine(NPC npc)
        {
            StateMachine<NPCStates, string> stateMachine;

            if (StateMachines.TryGetValue(npc.Data.Age, out stateMachine))
            {
                return stateMachine.Copy();
            }

            throw new NPCException("Unable to find state machine for NonPlayerCharacter.Types = " + npc.Data.Age);
        }

    }
}

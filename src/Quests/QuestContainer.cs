/*
 * Serializable list of the day's quests that QuestController fills, serializes and clears on
 * reset. Adding the same quest twice has no effect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Quests
{
    [ Serializable ]
    internal class QuestContainer
    {
        [ SerializeField ]
        private List< QuestData > quests;

        internal QuestContainer()
        {
            if ( quests == null )
            {
                quests = new List< QuestData >();
            }
        }

        public IEnumerable< QuestData > All
        {
            get { return quests; }
        }

        public int Count
        {
            get { return quests.Count; }
        }

        public void Add( QuestData quest )
        {
            // QuestData does not override equality, so duplicates are found by reference.
            if ( !quests.Contains( quest ) )
            {
                quests.Add( quest );
            }
        }

        public void Remove( QuestData quest )
        {
            if ( quests.Contains( quest ) )
            {
                quests.Remove( quest );
            }
        }

        public void Clear()
        {
            quests.Clear();
        }
    }
}

/*
 * Translates gameplay events into quest condition names and passes them to QuestController.Check,
 * and polls about once a second for the daily reset. InitializeEventListening attaches anonymous
 * handlers to patient, doctor, hiring, medicine, room and NPC activity events. These handlers are
 * never removed, so the isInitialized flag stops a second call from subscribing again. Tick must
 * be called regularly with elapsed time for resets to happen while the game runs.
 */
using System;
using System.Collections.Generic;
using Constants = PelnoLor.Prototype.Constants;
using PelnoLor;
using PelnoLor.Hospital;
using PelnoLor.Medicine;
using PelnoLor.Medicine.Data;
using PelnoLor.Processes;
using NonPlayerCharacter;
using UnityEngine;

namespace Quests
{
    public static class QuestMediator
    {
        /// <summary>
        /// Maps the process types carried by patient and doctor events to condition names. A type
        /// missing here makes its handler throw KeyNotFoundException at the indexer.
        /// </summary>
        private static readonly Dictionary < Type, string > typeMap = new Dictionary < Type, string >
                                                                      {
                                                                          { typeof ( Observation ), "diseaseObserved" },
                                                                          { typeof ( Treatment ),   "diseaseTreated" },
                                                                          { typeof ( Recovery ),    "DoctorsCare" },
                                                                          { typeof ( Training ),    "DoctorsTrain" }
                                                                      };
        private static bool isInitialized = false;

        public static void InitializeEventListening()
        {
            if ( isInitialized )
            {
                return;
            }

            Patient.ProcessEnded += delegate( Type processType )
                                    {
                                        FireEvent( typeMap[ processType ] );
                                    };

            NPCController.Hired  += delegate
                                    {
                                        FireEvent( "DoctorsHire" );
                                    };

            Doctor.Recovered     += delegate( Type processType )
                                    {
                                        FireEvent( typeMap[ processType ] );
                                    };

            Doctor.Trained       += delegate( Type processType )
                                    {
                                        FireEvent( typeMap[ processType ] );
                                    };

            // Produced medicine counts by its amount, while every other event counts as one.
            Medicines.Instance.Produced += delegate( MedicineData data )
                                        {
                                            FireEvent( "medicineProduced", data );
                                        };

            Medicines.Instance.Used     += delegate
                                        {
                                            FireEvent( "medicineUsed" );
                                        };

            HospitalRoom.Built += delegate( HospitalRoom room )
                                        {
                                            FireEvent( "roomBuild" );
                                        };

            NPC.ActivityCollected += delegate( NPC processType )
                                        {
                                            FireEvent( "ActivityPins" );
                                        };

            isInitialized = true;
        }

        private static void FireEvent( string name, MedicineData data )
        {
            QuestController.Instance.Check( name, data.Amount );
        }

        private static void FireEvent( string name )
        {
            QuestController.Instance.Check( name, 1 );
        }

        private static float timer = 0.0f;
        /// <summary>
        /// Accumulates elapsed time and checks about once a second, while a negative time forces a
        /// check. Steps of 0.4 give 0.4, 0.8 and 1.2, then a check leaves 0.2. When a reset is due,
        /// Unload clears the loaded flag so Refresh can redraw quests.
        /// </summary>
        public static void Tick( float time )
        {
            timer += time;
            if ( timer >= 1.0f || time < 0.0f )
            {
                if ( QuestController.Instance.NeedsRefresh )
                {
                    QuestController.Instance.Unload();
                    QuestController.Instance.Refresh();
                }
                timer -= 1.0f;
            }
        }
    }
}

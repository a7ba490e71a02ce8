/*
 * Singleton that, when initialisation runs, loads the medicines and then prepares the scene camera
 * and UI prefabs. It requires the hospital controller to be initialized already and throws if the
 * medicines did not load or the hospital is not ready. Zoom positions are calculated before the
 * camera is enabled.
 */
using PelnoLor.Core;
using PelnoLor.Hospital;
using PelnoLor.Medicine;
using System;
using UnityEngine;

namespace PelnoLor
{
    public class SceneInitialisationController : SingleInitializable
    {
        private static SceneInitialisationController unique = null;

        public static SceneInitialisationController Instance {
            get
			{
                if(unique == null)
				{
                    unique = new SceneInitialisationController();
				}
                return unique;
			}
        }
        private SceneInitialisationController() {
            // Opts into initialisation as soon as the instance is created.
            EnableInitialisation();
        }

		protected override void TryToInitialize()
		{
            Medicines.Instance.Load();
            if(Medicines.Instance.IsLoaded)
			{
                // The hospital must be ready before camera zoom positions are worked out.
                if (!HospitalController.Instance.IsInitialized)
				{
                    throw new System.Exception("[SceneInitialisationController.TryToInitialize : !HospitalController.Instance.IsInitialized ]");
                }
                CameraControl.Instance.CalculateZoomPositions();
                Debug.Log("CameraControl.Instance.CalculateZoomPositions");
                GameObject ui = GameObject.Find("UI");
                // The UI object is optional; prefab setup is skipped when none is found.
                if (ui != null)
				{
                    ui.GetComponent<PrefabHolder>().Initialize();
                }
                // The camera is enabled only after zoom positions and UI prefabs are set up.
                CameraControl.Instance.EnableCamera();
            }
            else
			{
                throw new System.Exception("[SceneInitialisationController.TryToInitialize : Medicines.Instance.IsLoaded ]");
			}
		}

        public override string ToString()
		{
            return GetType().Name;
		}
	}
}

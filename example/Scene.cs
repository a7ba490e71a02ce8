// The game scene's root objects that the code finds (by Instance, GameObject.Find, FindObjectOfType, Camera.main),
// with the project's own components on them: Unity would load them from the scene. No prefab or art is written.
using PelnoLor;
using PelnoLor.Hospital;
using PelnoLor.UI;
using PelnoLor.Language;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scene
{
	/// <summary>Creates the scene roots; GameController comes last, as its Awake finds the others.</summary>
	public static GameController Create()
	{
		var camera = new GameObject("Main Camera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>().orthographic = true;
		camera.AddComponent<CameraControl>();

		new GameObject("EventSystem").AddComponent<EventSystem>();

		var hospital = new GameObject("HospitalController");
		var environment = new GameObject("Environment");
		environment.transform.SetParent(hospital.transform);
		new GameObject("statue").transform.SetParent(environment.transform);
		environment.AddComponent<Environment>();
		hospital.AddComponent<HospitalController>();

		new GameObject("PatientController");
		new GameObject("StaffController");
		var ui = new GameObject("UI");
		ui.AddComponent<DialogContainer>();
		ui.AddComponent<HUDContainer>();
		// The UI's prefabs are engine content, not shipped: its list is empty, as Unity loads an empty serialized list.
		ui.AddComponent<PrefabHolder>().Prefabs = new GameObject[0];
		new GameObject("ErrorLayer").AddComponent<ErrorLayer>();

		// The loading screen, which shows the time request's progress until the game runs.
		var loading = new GameObject("Loading");
		var loadingText = new GameObject("txt_Loading");
		loadingText.transform.SetParent(loading.transform);
		loadingText.AddComponent<Text>();
		loadingText.AddComponent<LanguageRefresher>();
		new GameObject("txt_Points").AddComponent<Text>().transform.SetParent(loading.transform);
		loading.AddComponent<Loading>();

		return new GameObject("GameController").AddComponent<GameController>();
	}
}

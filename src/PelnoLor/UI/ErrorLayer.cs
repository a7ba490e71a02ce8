/*
 * Sets up remote exception reporting once per game session. The first layer to start becomes the
 * shared instance, adds and configures an exception handler module with game, device and player
 * details, marks dialog exceptions as harmless and registers the module. Before each exception is
 * passed on, the callback refreshes those settings, adding a description of the active hospital's
 * levels and rooms.
 */
using PelnoLor.Exception;
using PelnoLor.Hospital;
using Alvario.Modules.Core;
using Alvario.Modules.ExceptionHandler;
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace PelnoLor.UI {
    public class ErrorLayer : MonoBehaviour {

        private static ErrorLayer instance;
        public static ErrorLayer Instance {
            get {
                return instance;
            }
        }

        private IExceptionHandlerModule exceptionHandler;
        private static readonly List<Type> types = new List<Type>() {
            typeof(DialogException)
        };
        /// <summary>
        /// Runs in Start, not Awake, and needs GameController.Instance.Player to exist by then;
        /// duplicates destroy themselves and return before Initialize, so only one handler is ever
        /// registered.
        /// </summary>
        private void Start() {
            if (instance == null) {
                instance = this;
            } else {
                Destroy(gameObject);
                return;
            }

            Initialize();
            // Passing the component still keeps its whole GameObject, with the handler module,
            // across scene loads.
            DontDestroyOnLoad(this);
        }

        private void Initialize() {
            gameObject.AddComponent<ExceptionHandlerModule>();
            exceptionHandler = gameObject.GetComponent<ExceptionHandlerModule>();

            ExceptionHandlerModule.GraylogSettings The_Settings = new ExceptionHandlerModule.GraylogSettings();
            The_Settings.GameId = "YOUR_GAME_ID";
            The_Settings.Secret = "YOUR_GRAYLOG_SECRET";
            The_Settings.KHT_GameVersion = Application.version;
            The_Settings.KHT_DeviceId = SystemInfo.deviceUniqueIdentifier;
            The_Settings.KHT_PlayerId = GameController.Instance.Player.Id;
            The_Settings.KHT_DeviceType = SystemInfo.deviceType.ToString();
            The_Settings.KHT_DeviceModel = SystemInfo.deviceModel.ToString();
            The_Settings.KHT_OperatingSystem = SystemInfo.operatingSystem;
            The_Settings.KHT_UnityVersion = Application.unityVersion;
            exceptionHandler.UseGraylog(The_Settings);
            exceptionHandler.Callback += ExceptionHandlerCallback;

            // Exception types in this list are registered as harmless with the handler.
            foreach (Type type in types) {
                exceptionHandler.AddToHarmless(type);
            }

            ModuleManager.RegisterModule<IExceptionHandlerModule>(exceptionHandler);
        }

        /// <summary>
        /// Hospital data is added only when a hospital is active; either way the callback ends by
        /// letting the handler process the next exception.
        /// </summary>
        private void ExceptionHandlerCallback(ExceptionMessage exception) {
            if (HospitalController.Instance.Active != null) {
                ExceptionHandlerModule.GraylogSettings The_Settings = new ExceptionHandlerModule.GraylogSettings();
                The_Settings.GameId = "YOUR_GAME_ID";
                The_Settings.Secret = "YOUR_GRAYLOG_SECRET";
                The_Settings.KHT_GameVersion = Application.version;
                The_Settings.KHT_DeviceId = SystemInfo.deviceUniqueIdentifier;
                The_Settings.KHT_PlayerId = GameController.Instance.Player.Id;
                The_Settings.KHT_DeviceType = SystemInfo.deviceType.ToString();
                The_Settings.KHT_DeviceModel = SystemInfo.deviceModel.ToString();
                The_Settings.KHT_OperatingSystem = SystemInfo.operatingSystem;
                The_Settings.KHT_UnityVersion = Application.unityVersion;
				// A JSON-shaped string is built by hand; for one level, index 0, with an empty
				// left slot and room r1 on the right, plus room r1, it reads {"levels": {"level 0"
				// : [{ "left" : "empty", "right" : "r1"}]},"rooms":["r1"]}.
				string HospitalDate = "{\"levels\": {";
				foreach(var Level in HospitalController.Instance.Active.Data.Levels) {
					string left = string.Empty;
					if(Level.Left.IsEmpty) {
						left = "empty";
					} else {
						left = Level.Left.RoomId;
					}

					string right = string.Empty;
					if(Level.Right.IsEmpty) {
						right = "empty";
					} else {
						right = Level.Right.RoomId;
					}
					HospitalDate += "\"level " + Level.Index + "\" : [{ \"left\" : \"" + left + "\", \"right\" : \"" + right + "\"}]";

					// A comma is appended after every entry except the last one, found by
					// comparing against Last(); empty collections leave an empty object or array.
					if(Level != HospitalController.Instance.Active.Data.Levels.Last()) {
						HospitalDate += ",";
					}
				}
				HospitalDate += "},\"rooms\":[";
				foreach(var Room in HospitalController.Instance.Active.Data.Rooms) {
					HospitalDate += "\"" + Room.RoomId + "\"";

					if(Room != HospitalController.Instance.Active.Data.Rooms.Last()) {
						HospitalDate += ",";
					}
				}
				HospitalDate += "]}";
                The_Settings.KHT_HospitalData = HospitalDate;
                exceptionHandler.UseGraylog(The_Settings);
            }

            exceptionHandler.HandleNextException();
        }
    }
}

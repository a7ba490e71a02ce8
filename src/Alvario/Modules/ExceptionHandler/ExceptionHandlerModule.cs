/*
 * Catches the exceptions that reach the log and reports them, with the game, device and player
 * details of the Graylog settings. Exceptions of harmless types are skipped. The exceptions are
 * queued and handled one at a time: the Callback gets the next exception first (and may refresh
 * the settings), then HandleNextException reports it and passes on the following one. A report
 * goes to the Graylog server as a GELF message over HTTP, the settings as its additional fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace Alvario.Modules.ExceptionHandler
{
    public class ExceptionHandlerModule : MonoBehaviour, IExceptionHandlerModule
    {
        public class GraylogSettings
        {
            public string GameId;
            public string Secret;
            public string KHT_GameVersion;
            public string KHT_DeviceId;
            public long KHT_PlayerId;
            public string KHT_DeviceType;
            public string KHT_DeviceModel;
            public string KHT_OperatingSystem;
            public string KHT_UnityVersion;
            public string KHT_HospitalData;
        }

        private const string GraylogUrl = "http://graylog.example:12201/gelf";

        public event ExceptionCallback Callback;

        private readonly Queue<ExceptionMessage> pending = new Queue<ExceptionMessage>();
        private readonly List<Type> harmless = new List<Type>();
        private GraylogSettings settings;
        private ExceptionMessage current;

        private void Awake()
        {
            Application.logMessageReceived += OnLogMessageReceived;
        }

        private void OnDestroy()
        {
            Application.logMessageReceived -= OnLogMessageReceived;
        }

        public void UseGraylog(GraylogSettings settings)
        {
            this.settings = settings;
        }

        public void AddToHarmless(Type type)
        {
            if (!harmless.Contains(type))
            {
                harmless.Add(type);
            }
        }

        /// <summary>
        /// Reports the exception that the Callback got last and passes on the next queued one.
        /// </summary>
        public void HandleNextException()
        {
            if (current != null)
            {
                Report(current);
                current = null;
            }

            if (pending.Count > 0)
            {
                PassOn(pending.Dequeue());
            }
        }

        private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
        {
            if (type != LogType.Exception || IsHarmless(condition))
            {
                return;
            }

            pending.Enqueue(new ExceptionMessage(condition, stackTrace));
            if (current == null)
            {
                PassOn(pending.Dequeue());
            }
        }

        private void PassOn(ExceptionMessage exception)
        {
            current = exception;
            if (Callback != null)
            {
                Callback(exception);
            }
            else
            {
                HandleNextException();
            }
        }

        /// <summary>
        /// An exception's log line starts with its type's name, e.g. "DialogException: No offer in tab".
        /// </summary>
        private bool IsHarmless(string condition)
        {
            return harmless.Any(t => condition.StartsWith(t.Name + ":") || condition.StartsWith(t.FullName + ":"));
        }

        private void Report(ExceptionMessage exception)
        {
            if (settings == null)
            {
                Debug.LogWarning("[ExceptionHandler] " + exception.Message + "\n" + exception.StackTrace);
                return;
            }

            var message = new Dictionary<string, object>
            {
                { "version", "1.1" }, { "host", settings.KHT_DeviceId }, { "level", 3 },
                { "short_message", exception.Message }, { "full_message", exception.StackTrace }
            };
            foreach (var field in typeof(GraylogSettings).GetFields().Where(f => f.GetValue(settings) != null))
            {
                message["_" + field.Name] = field.GetValue(settings);
            }
            new WWW(GraylogUrl, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message)), new Dictionary<string, string> { { "Content-Type", "application/json" } });
        }

        public void OnRegister()
        {
            //noop
        }

        public void OnGameInitialized()
        {
            //noop
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLogMessageReceived;
            pending.Clear();
            current = null;
        }
    }
}

/*
 * Shows a one-instance prompt whose three labels are localized from a JSON resource chosen by the
 * system language, wires its close and activate buttons, and remembers acceptance in PlayerPrefs.
 * Awake keeps the first handler as the static instance and destroys any later GameObject. It then
 * runs Initialize to build the language map and check the stored flag, Setup to load entries and
 * fill the labels, and SetInteractables to hook up the buttons, in that order. Activating stores
 * and saves "true", plays the "Out" animation and raises Activated, while closing only plays the
 * animation and raises Closed.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

namespace Alvario
{

    public class AlvarioVideoAdHandler : MonoBehaviour
    {
        /// <summary>
        /// Parameterless callback type shared by the Activated and Closed events.
        /// </summary>
        public delegate void AlvarioVideoAdEvent();
        public event AlvarioVideoAdEvent Activated;
        public event AlvarioVideoAdEvent Closed;


        static AlvarioVideoAdHandler instance;

        /// <summary>
        /// One row of the language JSON: a language code plus the three strings shown in the
        /// labels.
        /// </summary>
        class LanguageEntry
        {
            public string Langcode;
            public string Notification;
            public string Activate;
            public string Hint;
        }

        public static AlvarioVideoAdHandler Instance
        {
            get { return instance; }
        }
        /// <summary>
        /// Setup must run after Initialize, because GetLanguageCode reads the static map that
        /// Initialize builds.
        /// </summary>
        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                Destroy(this.gameObject);
                return;
            }
            Initialize();
            Setup();
            SetInteractables();
        }
        void Initialize()
        {
            // The map is static and built only once, so later instances reuse it.
            if (supportedLanguages == null)
            {
                supportedLanguages = new Dictionary<SystemLanguage, string>()
                {
                    {SystemLanguage.Bulgarian, "BG" },
                    {SystemLanguage.Czech, "CS" },
                    {SystemLanguage.Danish, "DK" },
                    {SystemLanguage.German, "DE" },
                    {SystemLanguage.Greek, "GR" },
                    {SystemLanguage.English, "EN" },
                    {SystemLanguage.Spanish, "ES" },
                    {SystemLanguage.French, "FR" },
                    {SystemLanguage.SerboCroatian, "HR" },
                    {SystemLanguage.Hungarian, "HU" },
                    {SystemLanguage.Italian, "IT" },
                    {SystemLanguage.Dutch, "NL" },
                    {SystemLanguage.Polish, "PL" },
                    {SystemLanguage.Romanian, "RO" },
                    {SystemLanguage.Russian, "RU" },
                    {SystemLanguage.Swedish, "SE" },
                    {SystemLanguage.Arabic, "IR" },
                    {SystemLanguage.Unknown, "EN" },
                };
            }

            // A stored "true" means activation was accepted earlier, so the prompt removes its
            // GameObject.
            if (PlayerPrefs.GetString(playerPrefsKey, "false") == "true")
            {
                Destroy();
            }
        }

        void SetInteractables()
        {
            // Buttons are found by the child GameObject's name, and FirstOrDefault yields null
            // when no child has that name.
            GetComponentsInChildren<Button>().Where(b => b.name == "btn_Close").FirstOrDefault().onClick.AddListener(OnClickedClose);
            GetComponentsInChildren<Button>().Where(b => b.name == "btn_Activate").FirstOrDefault().onClick.AddListener(OnClickedActivate);
        }

        void Setup()
        {
            GetSystemLanguage();

            // Each label is found by its child name and filled from the entry that
            // GetSystemLanguage selected.
            GetComponentsInChildren<Text>().Where(o => o.name == "txt_Notification").FirstOrDefault().text = current.Notification;
            GetComponentsInChildren<Text>().Where(o => o.name == "txt_Activate").FirstOrDefault().text = current.Activate;
            GetComponentsInChildren<Text>().Where(o => o.name == "txt_Hint").FirstOrDefault().text = current.Hint;
        }
        static Dictionary<SystemLanguage, string> supportedLanguages;
        /// <summary>
        /// Languages missing from the map fall back to "EN"; for example, Japanese gives "EN", and
        /// Unknown is also mapped to "EN" explicitly.
        /// </summary>
        public static string GetLanguageCode(SystemLanguage language)
        {
            return supportedLanguages.ContainsKey(language) ? supportedLanguages[language] : "EN";
        }

        static List<LanguageEntry> languageRepository;
        LanguageEntry current;
        void GetSystemLanguage()
        {
            // The resource must be a JSON array of objects with Activate, Langcode, Hint and
            // Notification fields, each read as a string.
            var json = Resources.Load<TextAsset>("AlvarioVideoAdNotification/Language").text;
            var array = JArray.Parse(json);
            foreach (JObject o in array)
            {
                // The list is static, and every call appends all parsed entries to it.
                if (languageRepository == null)
                {
                    languageRepository = new List<LanguageEntry>();
                }

                var entry = new LanguageEntry();
                entry.Activate = o.GetValue("Activate").ToString();
                entry.Langcode = o.GetValue("Langcode").ToString();
                entry.Hint = o.GetValue("Hint").ToString();
                entry.Notification = o.GetValue("Notification").ToString();
                languageRepository.Add(entry);
            }
            var lang = GetLanguageCode(Application.systemLanguage);
            // Picks the first entry whose Langcode equals the mapped code, or null if none
            // matches.
            current = languageRepository.Where(le => le.Langcode == lang).FirstOrDefault();
        }

        void OnClickedActivate()
        {
            // The flag is written and saved before closing, so the next Initialize sees "true" and
            // removes the prompt.
            PlayerPrefs.SetString(playerPrefsKey, "true");
            PlayerPrefs.Save();
            Close();

            if (Activated != null)
            {
                // Subscribers run after the "Out" animation has been started.
                Activated();
            }
        }
        void OnClickedClose()
        {
            Close();

            if (Closed != null)
            {
                Closed();
            }
        }
        private void Close()
        {
            // Needs an Animator on this GameObject with a state named "Out".
            GetComponent<Animator>().Play("Out");
        }
        /// <summary>
        /// Removes the whole GameObject, not just this component.
        /// </summary>
        public void Destroy()
        {
            Destroy(this.gameObject);
        }

        // PlayerPrefs key to set if it's activated
        private const string playerPrefsKey = "Alvario.VideoAdsActivated";
    }
}

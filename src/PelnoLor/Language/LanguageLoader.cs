/*
 * Loads a semicolon-separated translation sheet and serves localized strings by id, ignoring case.
 * On initialization the sheet is parsed once and two tables are built from it: defaults from the
 * English column, and translations from the column of the current language. The current language
 * follows the system language, with English as fallback. GetTranslation falls back to the default
 * text and then to "<id>", and replaces <Constant:Name> tags with values from Constants.
 * CheckLanguage, polled every five seconds through CheckLanguageInInterval, reloads only the
 * translation table and raises OnLanguageChanged when the system language has switched.
 */
using PelnoLor.Container;
using PelnoLor.Core;
using PelnoLor.Prototype;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace PelnoLor.Language {

	public class LanguageLoader : RawDataContainer {

		public delegate void LanguageEvent();

		/// <summary>
		/// The single instance, created on first Instance access; the constructor is private.
		/// </summary>
		private static LanguageLoader unique;

        /// <summary>
        /// Invoked after translations are reloaded for a new language; LanguageRefresher components
        /// subscribe here to redraw their text.
        /// </summary>
        public LanguageEvent OnLanguageChanged;

		/// <summary>
		/// Maps each supported system language to its column header in the sheet; any language not
		/// listed falls back to English.
		/// </summary>
		private Dictionary<SystemLanguage, string> languageKeys;
		/// <summary>
		/// Lower-case id mapped to English text, the fallback for missing or empty translations.
		/// </summary>
		private readonly Dictionary<string, string> defaults = new Dictionary<string, string>();
		private readonly Dictionary<string, string> translations = new Dictionary<string, string>();

		private CSVSheet translationSheet;
		/// <summary>
		/// Static and set only by LoadTranslations; until then GetTranslation returns an empty
		/// string.
		/// </summary>
		private static bool loaded = false;
		/// <summary>
		/// Seconds accumulated since the last language check.
		/// </summary>
		private float timer;

		private const float timeIntervall = 5f;
		private static readonly char[] constantsSeperator = new char[] { ':' };
		/// <summary>
		/// Matches tags such as &lt;Constant:ReceptionDowntime&gt;; the capture group makes
		/// Regex.Split keep each tag as its own piece between the surrounding text.
		/// </summary>
		private static readonly Regex replacementRegex = new Regex(@"(<[A-Za-z]+\:[A-Za-z0-9]+>)");
		/// <summary>
		/// Constants whose values are shown as game time instead of a plain number.
		/// </summary>
		private static readonly string[] constants = new string[] { "ActivityPinCooldown", "ActivityPinDeduction", "ReceptionDowntime" };

		private LanguageLoader() {
            languageKeys = new Dictionary<SystemLanguage, string> {
				{ SystemLanguage.German, "de" },
				{ SystemLanguage.English, "en" },
				{ SystemLanguage.Spanish, "es" },
				{ SystemLanguage.Polish, "pl" },
				{ SystemLanguage.French, "fr" },
				{ SystemLanguage.Dutch, "nl" },
				{ SystemLanguage.Italian, "it" },
				{ SystemLanguage.Hungarian, "hu" },
				{ SystemLanguage.Romanian, "ro" },
            };

            // The starting language is the system language when the sheet has a column for it, and
            // English otherwise.
            if (languageKeys.ContainsKey(Application.systemLanguage)) {
                CurrentLanguage = Application.systemLanguage;
                return;
            }

            CurrentLanguage = SystemLanguage.English;
        }

		public static LanguageLoader Instance {
			get {
                if (unique == null) {
                    unique = new LanguageLoader();
                }

				return unique;
			}
		}

        public SystemLanguage CurrentLanguage { get; private set; }

        protected override void TryToInitialize() {
            // The sheet is parsed only on the first call; rows made of nine empty cells are
            // removed first, and RawData is then cleared to drop the raw text.
            if (this.translationSheet == null) {
                this.RawData = this.RawData.Replace(";;;;;;;;;\n", string.Empty);
                this.translationSheet = new CSVSheet(false, this.RawData, ';', '\n');
                this.RawData = string.Empty;
            }

            // Picks the same language as the constructor: each of the nine mapped languages
            // selects itself, and any other selects English.
            SystemLanguage systemLanguage = Application.systemLanguage;
            switch (systemLanguage) {
                case SystemLanguage.English:
                    this.CurrentLanguage = SystemLanguage.English;
                    break;
                case SystemLanguage.French:
                    this.CurrentLanguage = SystemLanguage.French;
                    break;
                case SystemLanguage.Hungarian:
                    this.CurrentLanguage = SystemLanguage.Hungarian;
                    break;
                case SystemLanguage.Italian:
                    this.CurrentLanguage = SystemLanguage.Italian;
                    break;
                case SystemLanguage.Polish:
                    this.CurrentLanguage = SystemLanguage.Polish;
                    break;
                case SystemLanguage.Dutch:
                    this.CurrentLanguage = SystemLanguage.Dutch;
                    break;
                case SystemLanguage.Romanian:
                    this.CurrentLanguage = SystemLanguage.Romanian;
                    break;
                case SystemLanguage.Spanish:
                    this.CurrentLanguage = SystemLanguage.Spanish;
                    break;
                case SystemLanguage.German:
                    this.CurrentLanguage = SystemLanguage.German;
                    break;
                default:
                    this.CurrentLanguage = SystemLanguage.English;
                    break;
            }

            // Defaults are loaded first; LoadTranslations then sets the loaded flag that
            // GetTranslation waits for.
            this.LoadDefaults();
            this.LoadTranslations();
        }

		private void LoadDefaults() {
            string defaultKey = string.Empty;
            if (!this.languageKeys.TryGetValue(SystemLanguage.English, out defaultKey)) {
                throw new LanguageException("Unable to find defanult key for '" + SystemLanguage.English + "'!");
            }

            this.defaults.Clear();
            // When an id appears in several rows the first row wins; ids are lower-cased and
            // "<br>" becomes a newline.
            for (int i = 0; i < this.translationSheet.Rows; i++) {
                if (!this.defaults.ContainsKey(this.translationSheet.GetString("languageId", i).ToLower())) {
                    this.defaults.Add(
                        this.translationSheet.GetString("languageId", i).ToLower(),
                        this.translationSheet.GetString(defaultKey, i).Replace("<br>", "\n")
                    );
                }
            }
        }

        private void LoadTranslations() {
            string languageKey = string.Empty;

            // Every language this class selects is in the map, English included, so this throw
            // depends only on the map contents.
            if (!this.languageKeys.TryGetValue(this.CurrentLanguage, out languageKey)) {
                throw new LanguageException("Unable to find language key for '" + this.CurrentLanguage + "'!");
            }

            // Cleared before refilling so a language switch leaves no entries from the previous
            // language.
            this.translations.Clear();
            for (int i = 0; i < this.translationSheet.Rows; i++) {
                if (!this.translations.ContainsKey(this.translationSheet.GetString("languageId", i).ToLower())) {
                    this.translations.Add(
                        this.translationSheet.GetString("languageId", i).ToLower(),
                        this.translationSheet.GetString(languageKey, i).Replace("<br>", "\n")
                    );
                }
            }

            loaded = true;
        }

		public string GetTranslation(string languageId) {
			if (!loaded) {
				return string.Empty;
			}

            // Both tables store lower-case ids, so lowering here makes the lookup ignore case.
            languageId = languageId.ToLower();
            if (this.translations.ContainsKey(languageId)) {
                string translation = this.translations[languageId];
                // Example: "Wait <Constant:ActivityPinCooldown>" splits into "Wait " and the tag;
                // the tag gives the parts "Constant" and "ActivityPinCooldown", and its value from
                // Constants is written as game time because that name is listed as a game-time
                // constant. Distinct skips repeated tags, since Replace already swaps every
                // occurrence.
                if (translation.Contains("<Constant:")) {
                    string[] pieces = LanguageLoader.replacementRegex.Split(translation);
                    string[] distinctPieces = pieces.Distinct<string>().ToArray<string>();
                    for (int i = 0; i < distinctPieces.Length; i++) {
                        string piece = distinctPieces[i];
                        if (LanguageLoader.replacementRegex.IsMatch(piece)) {
                            string placeholder = piece.Replace("<", string.Empty).Replace(">", string.Empty);
                            string[] placeholderParts = placeholder.Split(LanguageLoader.constantsSeperator, StringSplitOptions.RemoveEmptyEntries);
                            // Stays -1 for a tag whose prefix is not "Constant", and that -1 is
                            // written into the text.
                            float num = -1f;
                            if (placeholderParts[0].Equals("Constant")) {
                                num = Constants.Instance.Get(placeholderParts[1]);
                            }

                            if (IsGameTime(placeholderParts[1])) {
                                translation = translation.Replace(piece, NumberExtension.ToGameTimeExtended(num));
                            }
                            else {
                                translation = translation.Replace(piece, num.ToString());
                            }
                        }
                    }
                }
                // An id present in the sheet with an empty cell for this language falls back to
                // the English text.
                if (string.IsNullOrEmpty(translation)) {
                    translation = GetDefault(languageId);
                }

                return translation;
            }
            return this.GetDefault(languageId);
        }

        /// <summary>
        /// Applies the same constant substitution to the English text; expects a lower-case id, as
        /// GetTranslation passes, and returns the id in angle brackets when it is unknown.
        /// </summary>
        public string GetDefault(string languageId) {
            if (this.defaults.ContainsKey(languageId)) {
                string defaultTranslation = this.defaults[languageId];
                if (defaultTranslation.Contains("<Constant:")) {
                    string[] pieces = LanguageLoader.replacementRegex.Split(defaultTranslation);
                    string[] distinctPieces = pieces.Distinct<string>().ToArray<string>();
                    for (int i = 0; i < distinctPieces.Length; i++) {
                        string piece = distinctPieces[i];
                        if (LanguageLoader.replacementRegex.IsMatch(piece)) {
                            string placeholder = piece.Replace("<", string.Empty).Replace(">", string.Empty);
                            string[] placeholderParts = placeholder.Split(LanguageLoader.constantsSeperator, StringSplitOptions.RemoveEmptyEntries);
                            float num = -1f;
                            if (placeholderParts[0].Equals("Constant")) {
                                num = Constants.Instance.Get(placeholderParts[1]);
                            }

                            if (IsGameTime(placeholderParts[1])) {
                                defaultTranslation = defaultTranslation.Replace(piece, NumberExtension.ToGameTimeExtended(num));
                            }
                            else {
                                defaultTranslation = defaultTranslation.Replace(piece, num.ToString());
                            }
                        }
                    }
                }
                return defaultTranslation;
            }
            return "<" + languageId + ">";
        }

        public bool HasKey(string key) {
            bool result;
            // IsInitialized comes from the base container; until it is true every key is reported
            // missing.
            if (!IsInitialized) {
                result = false;
            }
            else {
                // Checks only the current language table, not the defaults.
                result = this.translations.ContainsKey(key.ToLower());
            }

            return result;
        }

        private static bool IsGameTime(string constantName) {
            return LanguageLoader.constants.Contains(constantName);
        }

        public void CheckLanguageInInterval(float deltaTime) {
            this.timer += deltaTime;
            // At 60 frames per second, with a deltaTime of about 0.0167, the check runs roughly
            // every 300 frames; resetting to 0 discards any overshoot.
            if (this.timer >= LanguageLoader.timeIntervall) {
                this.CheckLanguage();
                this.timer = 0f;
            }
        }

        public void CheckLanguage() {
            if (IsInitialized) {
                SystemLanguage currentLanguage = this.CurrentLanguage;
                SystemLanguage systemLanguage = Application.systemLanguage;

                if (this.languageKeys.ContainsKey(systemLanguage)) {
                    this.CurrentLanguage = systemLanguage;
                }
                else {
                    this.CurrentLanguage = SystemLanguage.English;
                }

                // Only an actual change reloads translations and notifies listeners; the defaults
                // stay as first loaded.
                if (currentLanguage != this.CurrentLanguage) {
                    this.LoadTranslations();
                    if (this.OnLanguageChanged != null) {
                        this.OnLanguageChanged();
                    }
                }
            }
        }

	}

}

/*
 * Keeps a UI Text showing the translation of a language id and redraws it when the language
 * changes. The id comes from the Text's initial content in Awake, or from SetLanguageId together
 * with format arguments. OnEnable subscribes to LanguageLoader once, and every refresh runs
 * CheckRefresh as a coroutine started on the GameController instance, which formats the
 * translation into the Text.
 */
using PelnoLor.Prototype;
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoLor.Language {

    [RequireComponent(typeof(Text))]
    public class LanguageRefresher : MonoBehaviour {

        private bool isListening;
        private Text attachedText;
        /// <summary>
        /// Format arguments for string.Format; null is treated as no arguments.
        /// </summary>
        private object[] values;
        private string languageId = string.Empty;
        /// <summary>
        /// Shared empty argument array used in place of null values.
        /// </summary>
        private static object[] empty = new object[0];

        public LanguageRefresher() {
        }

        private void Awake() {
            if (this.attachedText == null) {
                this.attachedText = base.GetComponent<Text>();
                if (this.attachedText == null) {
                    throw new LanguageException("No Text component for " + this);
                }

                // The text authored on the component serves as the lookup id until SetLanguageId
                // replaces it.
                this.languageId = this.attachedText.text;
            }
        }

        private void OnEnable() {
            // The flag stops repeated enable cycles from adding the handler twice; it is removed
            // only in OnDestroy, so disabled components still refresh on language changes.
            if (!this.isListening) {
                LanguageLoader.Instance.OnLanguageChanged += OnLanguageChanged;
                this.isListening = true;
            }

            this.Refresh();
        }

        private void OnDestroy() {
            if (this.isListening) {
                LanguageLoader.Instance.OnLanguageChanged -= OnLanguageChanged;
            }
        }

        private void OnLanguageChanged() {
            this.Refresh();
        }

        private IEnumerator CheckRefresh() {
            // Waits one frame at a time until the Text exists; when it already exists,
            // StartCoroutine runs this method to its end synchronously.
            while (this.attachedText == null) {
                this.attachedText = GetComponent<Text>();
                yield return null;
            }

            if (this.values == null) {
                this.values = LanguageRefresher.empty;
            }

            string loaded = GetEscapedString(LanguageLoader.Instance.GetTranslation(this.languageId));
            string parameters = string.Join(", ",
                this.values.Select(v => v.ToString()).ToArray()
            );
            try {
                // Without arguments the text is set as is, so braces in a translation cannot cause
                // a format error; with arguments, "Level {0}" and [5] show "Level 5".
                if (this.values.Length != 0) {
                    this.attachedText.text = string.Format(loaded, this.values);
                }
                else {
                    this.attachedText.text = loaded;
                }
            }
            catch (System.Exception exception) {
                Debug.LogError(
                    "Exception for: "
                    + base.gameObject
                    + "\n- Loaded = "
                    + loaded
                    + "\n- Parameters = "
                    + parameters
                );
                Debug.LogException(exception);
            }
        }

        private void Refresh() {
            // Without a GameController there is no host for the coroutine, so nothing is redrawn.
            if (GameController.Instance == null) {
                return;
            }

            GameController.Instance.StartCoroutine(this.CheckRefresh());
        }

        public void SetLanguageId(string languageId, params object[] values) {
            this.languageId = languageId.ToLower();
            // An empty id stops here, without storing the new values or refreshing.
            if (string.IsNullOrEmpty(this.languageId)) {
                return;
            }

            this.values = values;
            this.Refresh();
        }

        public void Replace(string tag, string replacementId) {
            // Refresh writes the text synchronously when the Text is already found, so the tag is
            // replaced in the new translation; an unknown replacement id is inserted wrapped in
            // double quotes.
            this.Refresh();
            if (LanguageLoader.Instance.HasKey(replacementId.ToLower())) {
                this.attachedText.text = this.attachedText.text.Replace(tag, GetEscapedString(LanguageLoader.Instance.GetTranslation(replacementId)));
                return;
            }

            this.attachedText.text = this.attachedText.text.Replace(tag, "\"" + replacementId + "\"");
        }

        private static string GetEscapedString(string str) {
            // Converts "<br/>" markers; LanguageLoader already converts "<br>" when loading the
            // sheet.
            return str.Replace("<br/>", "\n");
        }

        /// <summary>
        /// Substitutes "{i}" tokens as plain text with no format specifiers, e.g. "{0} of {1}" with
        /// [3, 5] gives "3 of 5".
        /// </summary>
        private static string FormatForDummies(string str, object[] values) {
            for(int i = 0; i < values.Length; i ++) {
                str = str.Replace("{" + i + "}", values[i].ToString());
            }

            return str;
        }

        /// <summary>
        /// Flattens nested object arrays depth-first, e.g. [1, [2, [3]]] becomes [1, 2, 3]; null
        /// yields the shared empty array.
        /// </summary>
        private static object[] Linearize(object[] objects) {
            if (objects == null) {
                return empty;
            }

            return objects.SelectMany(o => o is object[] ? Linearize(o as object[]) : 
                new object[] { o }).ToArray();
        }
    }

}

/*
 * Registry of the dialogs in the scene. Every dialog adds itself in its Awake; the container finds
 * them by type or by GameObject name and tracks which ones are open. Opening a dialog disables the
 * player input (Dialog.Open); once the last open dialog is closed, the container enables it again.
 * The first container becomes the shared Instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PelnoLor.UI
{
    public class DialogContainer : MonoBehaviour
    {
        public static DialogContainer Instance { get; private set; }

        private readonly List<Dialog> dialogs = new List<Dialog>();

        public bool IsDialogOpen
        {
            get { return GetOpenedDialog() != null; }
        }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(this);
                return;
            }

            Dialog.Closed += OnDialogClosed;
        }

        private void OnDestroy()
        {
            if (Instance != this)
            {
                return;
            }

            Dialog.Closed -= OnDialogClosed;
            Instance = null;
        }

        public void Add(Dialog dialog)
        {
            if (!dialogs.Contains(dialog))
            {
                dialogs.Add(dialog);
            }
        }

        /// <summary>
        /// The first registered dialog of type T, or null when the scene has none.
        /// </summary>
        public T Get<T>() where T : Dialog
        {
            return Alive().OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The registered dialog whose GameObject has the given name (e.g. "dialog_TimeSkip"), or null.
        /// </summary>
        public Dialog Get(string dialogName)
        {
            return Alive().FirstOrDefault(d => d.name == dialogName);
        }

        /// <summary>
        /// The most recently registered dialog that is open, or null when none is open.
        /// </summary>
        public Dialog GetOpenedDialog()
        {
            return Alive().LastOrDefault(d => d.IsOpen);
        }

        public void CloseOpenedDialog()
        {
            Dialog opened = GetOpenedDialog();
            if (opened != null)
            {
                opened.Close();
            }
        }

        public void CloseAll()
        {
            foreach (Dialog dialog in Alive().Where(d => d.IsOpen).ToList())
            {
                dialog.Close();
            }
        }

        private IEnumerable<Dialog> Alive()
        {
            // Unity's == makes a destroyed dialog equal null.
            return dialogs.Where(d => d != null);
        }

        private void OnDialogClosed(Dialog dialog)
        {
            if (!IsDialogOpen)
            {
                PlayerInputEvent.Instance.EnableAll(true);
            }
        }
    }
}

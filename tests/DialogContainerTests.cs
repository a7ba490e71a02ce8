/*
 * Checks that DialogContainer finds a dialog created in the scene by its type and by its
 * GameObject name, that creating it does not make a dialog count as open, and that the type lookup
 * returns null once it is destroyed.
 */
using PelnoLor.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class SampleDialog : Dialog
    {
        protected override void InitializeCustom()
        {
        }
    }

    [Collection("Engine")]
    public class DialogContainerTests
    {
        [Fact]
        public void FindsACreatedDialogByTypeAndName()
        {
            // Creates the container only when none exists, since another Engine test may already
            // have made one.
            if (DialogContainer.Instance == null)
            {
                new GameObject("UI").AddComponent<DialogContainer>();
            }

            var dialog = new GameObject("dialog_Sample").AddComponent<SampleDialog>();

            Assert.Same(dialog, DialogContainer.Instance.Get<SampleDialog>());
            Assert.Same(dialog, DialogContainer.Instance.Get("dialog_Sample"));
            Assert.False(DialogContainer.Instance.IsDialogOpen);
            Object.DestroyImmediate(dialog.gameObject);
            Assert.Null(DialogContainer.Instance.Get<SampleDialog>());
        }
    }
}

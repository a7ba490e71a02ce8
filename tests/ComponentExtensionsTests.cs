/*
 * Builds small GameObject trees to check two extension lookups: one finds a child by name through
 * an inactive branch, the other finds a component type on the parents.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class ComponentExtensionsTests
    {
        [Fact]
        public void ChildrenByNameFindsANestedInactiveChildAndNothingForAMissingName()
        {
            var root = new GameObject("dialog_Test");
            var panel = new GameObject("panel_Content");
            panel.transform.SetParent(root.transform);
            var text = new GameObject("txt_Title").AddComponent<Text>();
            text.transform.SetParent(panel.transform);
            panel.SetActive(false);

            // The text sits two levels down under the deactivated panel and is still found.
            Assert.Same(text, root.transform.GetComponentInAnchestorsByName<Text>("txt_Title"));
            Assert.Null(root.transform.GetComponentInAnchestorsByName<Text>("txt_Missing"));
            Object.DestroyImmediate(root);
        }

        [Fact]
        public void ParentsSearchFindsAComponentUpTheChainButNotOnItself()
        {
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            var panel = new GameObject("panel_Content");
            panel.transform.SetParent(canvas.transform);
            var inner = new GameObject("img_Inner").AddComponent<Canvas>();
            inner.transform.SetParent(panel.transform);

            // inner carries its own Canvas, so getting the root's Canvas back shows the search
            // starts above inner and passes over panel, which has none.
            Assert.Same(canvas, inner.GetComponentInPredecessors<Canvas>());
            Object.DestroyImmediate(canvas.gameObject);
        }
    }
}

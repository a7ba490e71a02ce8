/*
 * StyledLabel provides string, int, Color, Vector3 and bool members for a one-entry JSON sheet.
 * The tests check that StyleModule converts and sets each value on the component, and that an
 * unknown identifier throws an exception naming it as not found.
 */
using System;
using Alvario.Modules.Styles;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class StyledLabel : MonoBehaviour
    {
        public string Text;
        public int Size;
        public Color Tint;
        public Vector3 Offset;
        /// <summary>
        /// Bold is a property while the others are fields, so both kinds of member are set.
        /// </summary>
        public bool Bold { get; set; }
    }

    [Collection("Engine")]
    public class StyleTests
    {
        /// <summary>
        /// "#FF000080" has an alpha of 0x80 = 128, hence 128/255 in the assertion. "Missing" names
        /// no member of StyledLabel, and applying the sheet must not fail on it.
        /// </summary>
        private const string Sheet = "{\"Entries\":[{\"Identifier\":\"title\",\"Components\":[{\"Type\":\"StyledLabel\",\"Values\":["
            + "{\"Name\":\"Text\",\"Value\":\"Welcome\"},{\"Name\":\"Size\",\"Value\":\"24\"},{\"Name\":\"Tint\",\"Value\":\"#FF000080\"},"
            + "{\"Name\":\"Offset\",\"Value\":\"(1,2,3)\"},{\"Name\":\"Missing\",\"Value\":\"1\"},{\"Name\":\"Bold\",\"Value\":\"true\"}]}]}]}";

        [Fact]
        public void AppliesAStyleSheetToTheComponentsOfAGameObject()
        {
            var label = new GameObject("Title").AddComponent<StyledLabel>();

            new StyleModule(Sheet).ApplyStyleOnGameObject("title", label.gameObject);

            Assert.Equal("Welcome", label.Text);
            Assert.Equal(24, label.Size);
            Assert.Equal(new Color(1f, 0f, 0f, 128 / 255f), label.Tint);
            Assert.Equal(new Vector3(1, 2, 3), label.Offset);
            Assert.True(label.Bold);
        }

        [Fact]
        public void AnUnknownStyleIsRejected()
        {
            var go = new GameObject("Title");
            // "subtitle" is not in the sheet, so applying it must throw.
            Assert.Contains("couldn't be found", Assert.ThrowsAny<Exception>(() => new StyleModule(Sheet).ApplyStyleOnGameObject("subtitle", go)).Message);
        }
    }
}

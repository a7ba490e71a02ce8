/*
 * Checks that CSVSheet reads the first line as column names and the lines after it as rows counted
 * from 0, that column lookup ignores case, and that a row too short for a column reads as empty.
 */
using PelnoLor.Container;
using Xunit;

namespace Game.Tests
{
    public class CSVSheetTests
    {
        [Fact]
        public void ReadsTheCellsOfALanguageSheetByColumnNameAndRow()
        {
            var sheet = new CSVSheet(false, "languageId;en;de\nbtn_Free;Free;Gratis\nquest_Completed;Completed\n", ';', '\n');

            Assert.Equal(2, sheet.Rows);
            Assert.Equal("Gratis", sheet.GetString("de", 0));
            Assert.Equal("quest_Completed", sheet.GetString("LanguageId", 1));
            Assert.Equal(string.Empty, sheet.GetString("de", 1));
        }
    }
}

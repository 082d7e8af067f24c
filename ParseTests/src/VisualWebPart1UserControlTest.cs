/*
 * Checks that the web part's name parser fills title, first, middle, last and suffix for the
 * spaced form, the comma form and a single word.
 */
using AddressParserWebPart.VisualWebPart1;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Parsers;

namespace ParseTests
{
    [TestClass]
    public class VisualWebPart1UserControlTest
    {
        static void AssertName(Name name, string title, string first, string middle, string last, string suffix)
        {
            // Comparing the five parts as one array reports every mismatch at once, in a fixed
            // order.
            CollectionAssert.AreEqual(new[] { title, first, middle, last, suffix }, new[] { name.Title, name.First, name.Middle, name.Last, name.Suffix });
        }

        [TestMethod]
        public void Parse_ReadsBothFormsAndASingleWord()
        {
            var control = new VisualWebPart1UserControl();

            AssertName(control.Parse("Mrs Ann Lee Jr"), "Mrs", "Ann", "", "Lee", "Jr");
            // In the comma form the word before the comma is the last name and the rest are first
            // and middle.
            AssertName(control.Parse("Lee, Ann M"), "", "Ann", "M", "Lee", "");
            AssertName(control.Parse("Lee"), "", "", "", "Lee", "");
            // Title and suffix come back capitalized even when typed in lower case, while the name
            // words keep the case they were given.
            AssertName(control.Parse("mrs ann lee jr"), "Mrs", "ann", "", "lee", "Jr");
            // A first name that merely begins with "Mr" is not split into a title.
            AssertName(control.Parse("Mrinal Sen"), "", "Mrinal", "", "Sen", "");
        }
    }
}

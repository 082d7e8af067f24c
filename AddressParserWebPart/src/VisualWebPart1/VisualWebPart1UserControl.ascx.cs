/*
 * Splits a typed full name into title, first, middle, last and suffix, and shows each part in its
 * own label. Parse takes the "Last, First" path when the text holds a comma and the "First Middle
 * Last" path otherwise. Both paths use ExtractTitle and ExtractSuffix, which record any match on
 * the shared Name object and return the remaining text for splitting into words.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Parsers;
using System.Linq;

namespace AddressParserWebPart.VisualWebPart1
{
    public class VisualWebPart1UserControl : UserControl
    {
        protected TextBox InputText;
        protected Label NameTitle;
        protected Label NameFirst;
        protected Label NameMiddle;
        protected Label NameLast;
        protected Label NameSuffix;

        /// <summary>
        /// Matched only as the whole first word of the text; the stored title keeps this list's
        /// casing.
        /// </summary>
        private string[] _knownTitles = new[] { "Mrs", "Mr", "Ms" };
        /// <summary>
        /// Checked in this order against the end of the text, and the first match wins.
        /// </summary>
        private string[] _knownSuffix = new[] { "Jr", "SR", "III", "IV", "Ph.D" };

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void InputTextChanged(object sender, EventArgs e)
        {
            var name = Parse(InputText.Text);
            NameFirst.Text = name.First;
            NameLast.Text = name.Last;
            NameMiddle.Text = name.Middle;
            NameSuffix.Text = name.Suffix;
            NameTitle.Text = name.Title;
        }

        public Name Parse(string input)
        {
            var name = new Name();

            if (input.Contains(","))
                ExtractLastCommaFirst(input, name);
            else
                ExtractFirstLast(input, name);

            return name;

        }

        private void ExtractFirstLast(string input, Name outName)
        {
            var workingInput = ExtractTitle(input, outName);
            workingInput = ExtractSuffix(workingInput, outName);

            // Example: "Mr John Paul Smith Jr" reaches this point as "John Paul Smith" and splits
            // into three words.
            var nameParts = workingInput.Split(' ');

            switch (nameParts.Length)
            {
                case 0: break;
                // A single word, including the one empty part that empty text splits into, is
                // taken as the last name.
                case 1: outName.Last = nameParts[0]; break;
                case 2:
                    outName.First = nameParts[0];
                    outName.Last = nameParts[1];
                    break;
                default:
                    outName.First = nameParts[0];
                    outName.Last = nameParts[nameParts.Length - 1];
                    // Words between the first and last become the middle name, joined with single
                    // spaces; in the example, Middle is "Paul".
                    outName.Middle = string.Join(" ", nameParts.Skip(1).Take(nameParts.Length - 2).ToArray());
                    break;
            }
        }

        private void ExtractLastCommaFirst(string input, Name outName)
        {
            // Only the first two comma-separated parts are read, e.g. "Smith Jr, Mr John Q" gives
            // Last "Smith", Suffix "Jr", Title "Mr".
            var split = input.Split(',');
            outName.Last = ExtractSuffix(split[0], outName);
                // everything up to the first comman
            var tmpFirst = ExtractTitle(split[1].Trim(), outName);
                // everything after the first comman

            var firstMiddle = tmpFirst.Split(' ');

            if (firstMiddle.Length > 1)
            {
                // the name could be "Last, First M." so we'll deal with this case
                outName.First = firstMiddle[0];
                // Only the second word becomes the middle name and further words are dropped, so
                // "John Q" gives First "John" and Middle "Q".
                outName.Middle = firstMiddle[1];
            }
            else
            {
                // we've got "Last, First"
                outName.First = tmpFirst;
                outName.Middle = "";
            }
        }

        private string ExtractTitle(string input, Name parsingName)
        {
            foreach (var knownTitle in _knownTitles)
            {
                // A title is the input's whole first word, in any case, so "Mrinal" is no "Mr".
                if ((input + " ").StartsWith(knownTitle + " ", StringComparison.OrdinalIgnoreCase))
                {
                    parsingName.Title = knownTitle;
                    // Removes only the leading title and the spaces after it.
                    return input.Substring(knownTitle.Length).TrimStart();
                }
            }
            return input;
        }

        private string ExtractSuffix(string input, Name parsingName)
        {
            foreach (var knownSuffix in _knownSuffix)
            {
                if (input.EndsWith(knownSuffix, StringComparison.OrdinalIgnoreCase))
                {
                    parsingName.Suffix = knownSuffix;
                    // Removes only the trailing suffix, in any case, and the spaces before it.
                    return input.Substring(0, input.Length - knownSuffix.Length).TrimEnd();
                }
            }
            return input;
        }
    }
}

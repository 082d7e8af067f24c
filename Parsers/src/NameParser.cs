using System;
using System.Linq;

namespace Parsers
{
    public class NameParser
    {
        //we don't validate that duplicates don't exist in one set and between both
        private string[] _knownTitles = new[] {"Mrs", "Mr", "Ms", "Dr"};
        //** Watch out for suffixes that are duplicated in titles: Dr will fail
        private string[] _knownSuffix = new[] {"Jr", "SR", "III", "IV", "Ph.D", "Esq"};
        
        public NameParser()
        {
            
        }

        public NameParser(string[] titles, string[] suffixes)
        {
            _knownTitles = titles;
            _knownSuffix = suffixes;
        }

        public Name Parse(string input)
        {
            Name name = new Name();
            //assumes lastname, firstname, middleinitial or lastname, firstname[, title]
            if (input.Contains(','))
            {
                ExtractLastCommaFirst(input, name);
            }
            else //assumes firstname middlename lastname,  firstname lastname[,title]
            {
                ExtractFirstLast(input, name);
            }

            return name;
        }

        private void ExtractFirstLast(string input, Name outName)
        {
            var partial = ExtractTitle(input, outName);

            partial = ExtractSuffix(partial, outName);
            
            // Title and suffix are removed with their spaces, so "Dr John Smith" gives First "John"
            // and Last "Smith"; splitting on single spaces still keeps empty pieces of doubled spaces.
            string[] pieces = partial.Split(' ');

            switch (pieces.Length)
            {
                case 0:
                    break;
                case 1:
                    outName.Last = pieces[0];
                    break;
                case 2:
                    outName.First = pieces[0];
                    outName.Last = pieces[1];
                    break;
                default:

                    outName.First = pieces[0];
                    outName.Last = pieces[pieces.Length - 1];
                    outName.Middle = string.Join(" ", pieces.Skip(1).Take(pieces.Length-2).ToArray());
                    break;
            }
        }

        private void ExtractLastCommaFirst(string input, Name outName)
        {
            //split into ln fn mi where mi may contain whitespace
            string[] parts = input.Split(',');

            outName.Last = ExtractSuffix(parts[0], outName);

            // Needs at least one comma, which Parse guarantees; anything after a second comma is
            // ignored. The part after the comma is trimmed, so "Smith, John" gives First "John".
            string firstAndMiddle = ExtractTitle(parts[1].Trim(), outName);

            string[] fm = firstAndMiddle.Split(' ');

            if (fm.Length > 1)
            {
                outName.First = fm[0];
                // Only the second word is kept as the middle name; further words are dropped.
                outName.Middle = fm[1];
            }
            else
            {
                outName.First = firstAndMiddle;
                outName.Middle = "";
            }
        }

        //returns all but the title
        private string ExtractTitle(string input, Name parsingName)
        {
            // A title is the input's whole first word, in any case, so "Drew" is no "Dr" and "Mrs"
            // no "Mr".
            foreach (var title in _knownTitles)
            {
                if((input + " ").StartsWith(title + " ", StringComparison.OrdinalIgnoreCase))
                {
                    parsingName.Title = title;
                    // Removes only the leading title and the spaces after it.
                    return input.Substring(title.Length).TrimStart();
                }
            }

            return input;
        }

        //we don't want to trim
        //returns all but the suffix
        private string ExtractSuffix(string input, Name parsingName)
        {
            foreach (var suffix in _knownSuffix)
            {
                if (input.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    parsingName.Suffix = suffix;
                    // Removes only the trailing suffix, in any case, and the spaces before it; stored
                    // Suffix keeps the list's casing, not the input's.
                    return input.Substring(0, input.Length - suffix.Length).TrimEnd();
                }
            }

            return input;
        }
    }
}

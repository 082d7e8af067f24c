/*
 * Builds a NameParser whose titles and suffixes come from two SharePoint lists read from a web;
 * the site overload opens that web and delegates to the web overload.
 */
using Microsoft.SharePoint;
using System.Linq;

namespace Parsers
{
    public static class ParserFactories
    {
        public static NameParser SharePointNameParser(SPWeb web)
        {

            // List order is kept, and NameParser tests titles and suffixes in that order, taking
            // the first match.
            string[] titles = web.Lists["NameTitles"]
                .Items
                .OfType<SPListItem>()
                .Select(item => item["TitleString"].ToString())
                .ToArray();

            string[] suffixes = web.Lists["NameSuffixes"]
                .Items
                .OfType<SPListItem>()
                .Select(item => item["SuffixString"].ToString())
                .ToArray();

            return new NameParser(titles, suffixes);
        }

        public static NameParser SharePointNameParser(SPSite site)
        {
            // The parser holds copies of the lists' strings, so the opened web is disposed here.
            using (SPWeb web = site.OpenWeb())
            {
                return SharePointNameParser(web);
            }

        }
    }
}

/*
 * Runs once, before any test in the assembly, to create the root site with two lists and put one
 * title in the titles list. CreateSuffixItem then adds an item to the suffix list for tests that
 * need one.
 */
using Microsoft.SharePoint;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace ParseTests
{
    /// <summary>
    /// Provisions the site the SharePoint tests read, as its owner would, and builds list items.
    /// </summary>
    [TestClass]
    public static class SP
    {
        public const string SiteUrl = "http://spserver.example";

        /// <summary>
        /// AssemblyInitialize requires a static method taking a TestContext.
        /// </summary>
        [AssemblyInitialize]
        public static void ProvisionSite(TestContext context)
        {
            SPWeb web = SPSite.Provision(SiteUrl).RootWeb;
            web.Lists.Add("NameTitles", "Titles a name may start with");
            web.Lists.Add("NameSuffixes", "Suffixes a name may end with");
            // This one title item, "SPTitle", is what the name tests can read as a list-defined
            // title.
            web.Lists["NameTitles"].Items.Add()["TitleString"] = "SPTitle";
        }

        public static SPListItem CreateSuffixItem()
        {
            // A new SPSite object is opened per call on the same URL, so each item comes from a
            // fresh root web.
            SPListItem item = new SPSite(SiteUrl).RootWeb.Lists["NameSuffixes"].Items.Add();
            item["SuffixString"] = "Title";
            return item;
        }
    }
}

/*
 * Unit tests for NameParser check how one name string is split into title, first, middle, last and
 * suffix, in plain, comma-first and mixed-case forms. Most tests use the parameterless
 * constructor. One passes custom title and suffix arrays, and one takes inputs and expected parts
 * row by row from a deployed CSV file. Two build the parser through ParserFactories from
 * SharePoint, one against a live site and one against a site faked with TypeMock Isolator.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Collections.Generic;
using System.Linq;
using Parsers;
using Microsoft.SharePoint;
using TypeMock;
using TypeMock.ArrangeActAssert;

namespace ParseTests
{
    [TestClass]
    public class NameParserTest
    {
        public NameParserTest()
        {
        }

        /// <summary>
        /// Set by the MSTest runner through TestContext before each test; the data-driven test
        /// reads its current CSV row from here.
        /// </summary>
        private TestContext testContextInstance;

        /// <summary>
        ///Gets or sets the test context which provides
        ///information about and functionality for the current test run.
        ///</summary>
        public TestContext TestContext
        {
            get
            {
                return testContextInstance;
            }
            set
            {
                testContextInstance = value;
            }
        }


        [TestMethod]
        public void NameParser_CanExtractFirstLast()
        {
            NameParser nameParser = new NameParser();
            Name result = nameParser.Parse("John Smith");
            Assert.AreEqual("John", result.First);
            Assert.AreEqual("Smith", result.Last);
        }

        /// <summary>
        /// The whole "Mrs" must come back as the title, and with no middle name the joined result
        /// shows two adjacent separators, as in "Mrs|Ann||Lee|Jr".
        /// </summary>
        [TestMethod]
        public void NameParser_CanExtractLongerTitleThatStartsWithShorter()
        {
            Name result = new NameParser().Parse("Mrs Ann Lee Jr");
            Assert.AreEqual("Mrs|Ann||Lee|Jr", string.Join("|", result.Title, result.First, result.Middle, result.Last, result.Suffix));
        }

        /// <summary>
        /// "Drew" begins with the letters of "Dr" yet must stay the first name. Lower-case "dr" and
        /// "jr" must come back as "Dr" and "Jr", while the name parts keep the input's casing.
        /// </summary>
        [TestMethod]
        public void NameParser_TitleIsAWholeWordAndTitleAndSuffixMatchInAnyCase()
        {
            Name drew = new NameParser().Parse("Drew Smith");
            Assert.AreEqual("|Drew||Smith|", string.Join("|", drew.Title, drew.First, drew.Middle, drew.Last, drew.Suffix));
            Name lower = new NameParser().Parse("dr john smith jr");
            Assert.AreEqual("Dr|john||smith|Jr", string.Join("|", lower.Title, lower.First, lower.Middle, lower.Last, lower.Suffix));
        }

        /// <summary>
        /// Both the bare "Smith,John" and the spaced form put the word before the comma into Last.
        /// </summary>
        [TestMethod]
        public void NameParser_CanExtractLastCommaFirst()
        {
            NameParser nameParser = new NameParser();
            Name result = nameParser.Parse("Smith,John");
            Assert.AreEqual("John", result.First);
            Assert.AreEqual("Smith", result.Last);
            // With a space after the comma, a title there is still found.
            result = nameParser.Parse("Smith, Dr John Q");
            Assert.AreEqual("Dr|John|Q|Smith", string.Join("|", result.Title, result.First, result.Middle, result.Last));
        }

        #region "CanExtractNames"
        // External Data source is being accessed directly here. 
        // Modify to fit your production environment
        [DataSource("Microsoft.VisualStudio.TestTools.DataSource.CSV", 
            "|DataDirectory|\\TestNames.csv", "TestNames#csv", DataAccessMethod.Sequential), 
         DeploymentItem("TestNames.csv"), 
         TestMethod]
        public void NameParser_CanExtractNames()
        {
            //Arrange
            NameParser nameParser = new NameParser();

            //Act
            Name result = nameParser.Parse(TestContext.DataRow["InputName"].ToString());

            // Assert
            Assert.AreEqual(
                TestContext.DataRow["Title"].ToString(), 
                result.Title, 
                "Title");
            // Like the assertion above, each one names its field in the message, so a failing row
            // shows which part differed.
            Assert.AreEqual(
                TestContext.DataRow["First"].ToString(), 
                result.First, 
                "First");
            Assert.AreEqual(
                TestContext.DataRow["Middle"].ToString(), 
                result.Middle, 
                "Middle");
            Assert.AreEqual(
                TestContext.DataRow["Last"].ToString(), 
                result.Last, 
                "Last");
            Assert.AreEqual(
                TestContext.DataRow["Suffix"].ToString(), 
                result.Suffix, 
                "Suffix");
        } 
        #endregion "CanExtractNames"

        /// <summary>
        /// Titles and suffixes passed to the constructor must be recognized in the parsed input.
        /// </summary>
        [TestMethod]
        public void NameParser_CanInjectTitles()
        {
            // Arrange
            string[] testTitles = { "TestPrefix" };
            string[] testSuffixes = { "TestSuffix" };
            var nameParser = new NameParser(testTitles, testSuffixes);

            // Act
            Name result = nameParser.Parse("TestPrefix last TestSuffix");

            // Assert
            Assert.AreEqual("TestPrefix", result.Title);
            Assert.AreEqual("TestSuffix", result.Suffix);
            // With only one word left between title and suffix, that word becomes the last name,
            // not the first.
            Assert.AreEqual("last", result.Last);
        }

        /// <summary>
        /// Needs a reachable SharePoint site whose data yields "SPTitle" as a title; the using
        /// blocks dispose both the site and the web.
        /// </summary>
        [TestMethod]
        public void SharePointNameParser_CanGrabTitleFromList()
        {
            using (SPSite site = new SPSite("http://spserver.example"))
            {
                using (SPWeb web = site.RootWeb)
                {
                    NameParser nameParser = ParserFactories.SharePointNameParser(web);

                    Name result = nameParser.Parse("SPTitle");
                    Assert.AreEqual("SPTitle", result.Title);
                }
            }
        }

        [TestMethod]
        public void SharePointNameParser_CanGrabSuffixFromList()
        {
            //Arrange
            var mockedSite = Isolate.Fake.Instance<SPSite>();
            SPListItem suffixItem = SP.CreateSuffixItem();
            // Isolator makes a read of the "NameSuffixes" list items on the faked site's web
            // return just this item, which the assertion expects as the suffix.
            Isolate.WhenCalled(() => mockedSite.OpenWeb().Lists["NameSuffixes"].Items).WillReturnCollectionValuesOf(new List<SPListItem> { suffixItem });
            // This factory overload takes the SPSite rather than an SPWeb.
            var nameParser = ParserFactories.SharePointNameParser(mockedSite);

            //Act
            Name result = nameParser.Parse("SPTitle");

            //Assert
            Assert.AreEqual(suffixItem["SuffixString"], result.Suffix);
        }
    }
}

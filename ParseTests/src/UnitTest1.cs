/*
 * A single test checks that a leading "Dr" is taken as the title.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Parsers;

namespace ParseTests
{
    [TestClass]
    public class UnitTest1
    {
        /// <summary>
        /// Only Title is asserted; the other name parts go unchecked here.
        /// </summary>
        [TestMethod]
        public void NameParser_ShouldExtractDrFromName()
        {
            //Arrange
            NameParser nameParser = new NameParser();

            //Act
            Name result = nameParser.Parse("Dr John Smith");

            //Assert
            Assert.AreEqual("Dr", result.Title);
        }
    }
}

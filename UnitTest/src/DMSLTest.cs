/*
 * Tests that DMSL.LicenseLibrary.ReadLicenseIdFromFile returns the stored licence id stripped of
 * surrounding whitespace, and the string "-1" when the file does not exist.
 */
using System;
using System.CodeDom;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.IO;

namespace UnitTest
{
    /// <summary>
    /// Summary description for DMSLTest
    /// </summary>
    [TestClass]
    public class DMSLTest
    {
        private string licenseFilepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenseFileTemp.json");

        [TestCleanup]
        public void RemoveFile()
        {
            // Runs after each test; File.Delete does not throw when the file is already missing,
            // as after the second test.
            File.Delete(licenseFilepath);
        }

        [TestMethod]
        public void LicenseIdIsReadTrimmedFromFile()
        {
            File.WriteAllText(licenseFilepath, "  4711\r\n");
            Assert.AreEqual("4711", DMSL.LicenseLibrary.ReadLicenseIdFromFile(licenseFilepath));
        }

        [TestMethod]
        public void MissingLicenseIdFileGivesMinusOne()
        {
            File.Delete(licenseFilepath);
            Assert.AreEqual("-1", DMSL.LicenseLibrary.ReadLicenseIdFromFile(licenseFilepath));
        }
    }
}

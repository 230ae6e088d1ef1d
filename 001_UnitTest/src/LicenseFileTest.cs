using System;
using System.CodeDom;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.IO;

namespace UnitTest
{
    /// <summary>
    /// Summary description for LicenseFileTest
    /// </summary>
    [TestClass]
    public class LicenseFileTest
    {
        /// <summary>
        /// This is the same file name used by DMSLTest, so both test classes read and write one
        /// shared file.
        /// </summary>
        private string licenseFilepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenseFileTemp.json");
    }
}

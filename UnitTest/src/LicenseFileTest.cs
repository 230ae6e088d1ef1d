/*
 * Tests Checker.Access against licence files built in each test: a missing file, a file without a
 * UC line, a file with a fixed UC value and a file whose end date has passed are all refused, with
 * status.valid false. Whether status.expDate is still default shows whether the check stopped
 * before reading the dates.
 */
using System;
using System.CodeDom;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.IO;
using System.Text;
using dravevo;

namespace UnitTest
{
    /// <summary>
    /// Summary description for LicenseFileTest
    /// </summary>
    [TestClass]
    public class LicenseFileTest
    {
        private string licenseFilepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenseFileTemp.json");

        [TestCleanup]
        public void RemoveFile()
        {
            File.Delete(licenseFilepath);
        }

        // a licence file in the LIF format (UTF-16); ED holds the warning date and the end date (ddMMyyyy)
        private void WriteLicenseFile(string machineCode, string dates)
        {
            // Leaving out the UC line when machineCode is null makes the incomplete file; for
            // dates "0101202031012020" the warning date is 01.01.2020 and the end date 31.01.2020.
            string text = "Company: Test\r\nName: Tester\r\nLicense: 1\r\nST: 12000001012024\r\n"
                + (machineCode == null ? "" : "UC: " + machineCode + "\r\n")
                + "ED: " + dates + "\r\nLC: 0000\r\n";
            // Encoding.Unicode writes UTF-16 little-endian with a byte order mark.
            File.WriteAllText(licenseFilepath, text, Encoding.Unicode);
        }

        private bool Access(out Checker.Statuses status)
        {
            // as PumpingSchedule asks for its licence
            return Checker.Access(new MainData(), licenseFilepath, Checker.Options.None | Checker.Options.B, out status);
        }

        [TestMethod]
        public void MissingLicenseFileIsInvalid()
        {
            File.Delete(licenseFilepath);
            Assert.IsFalse(Access(out Checker.Statuses status));
            Assert.IsFalse(status.valid);
        }

        [TestMethod]
        public void IncompleteLicenseFileIsInvalid()
        {
            WriteLicenseFile(null, "0101209901012100");
            Assert.IsFalse(Access(out Checker.Statuses status));
            Assert.IsFalse(status.valid);
            // refused before its dates are taken
            Assert.AreEqual(default(DateTime), status.expDate);
        }

        [TestMethod]
        public void LicenseOfAnotherMachineIsInvalid()
        {
            // With both dates decades ahead, only the UC value is left to cause the refusal.
            WriteLicenseFile("0123456789ABCDEF0123", "0101209901012100");
            Assert.IsFalse(Access(out Checker.Statuses status));
            Assert.IsFalse(status.valid);
            // refused before its dates are taken
            Assert.AreEqual(default(DateTime), status.expDate);
        }

        [TestMethod]
        public void ExpiredLicenseIsInvalid()
        {
            WriteLicenseFile("0123456789ABCDEF0123", "0101202031012020");
            Assert.IsFalse(Access(out Checker.Statuses status));
            Assert.IsFalse(status.valid);
            // The end date, second half of ED, is still reported although access is refused.
            Assert.AreEqual(new DateTime(2020, 1, 31), status.expDate);
        }
    }
}

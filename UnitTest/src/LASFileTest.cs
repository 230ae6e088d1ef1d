/*
 * Writes a small LAS 2.0 file to the temp folder and reads it back through LASFile. The first test
 * checks the parsed sections, the channel list and date-time format, the split data rows and the
 * properties. The second test checks that a wrapped file is refused. WriteLas builds the same file
 * each time and changes only the WRAP value. Each test deletes its file in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class LASFileTest
    {
        /// <summary>
        /// Returns the path of a new file with a random name, so tests never share a file; the wrap
        /// argument becomes the WRAP value and every other line stays fixed.
        /// </summary>
        private static string WriteLas(string wrap)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".las");
            File.WriteAllLines(path, new[]
            {
                "# written by LASFileTest",
                "~Version Information",
                " VERS.   2.0 : CWLS log ASCII standard - version 2.0",
                " WRAP.   " + wrap + " : One line per step",
                "~Well Information",
                " WELL.   W-1 : Well name",
                " COMP.        : Company",
                "~Curve Information",
                " DATE.        : Date",
                " TIME.        : Time",
                " PRES.bar     : Treating pressure",
                "# rate of the main pump",
                " RATE.m3/min  : Pump rate",
                "~Parameter Information",
                " DENS.kg/m3  1000 : Fluid density (base)",
                "~A  DATE TIME PRES RATE",
                "2024-03-01 10:00:00  250.5 1.2",
                " 2024-03-01 10:00:01  251.0 1.3 ",
            });
            return path;
        }

        [TestMethod]
        public void LasFileGivesChannelsDateTimeFormatPropertiesAndData()
        {
            string path = WriteLas("NO");
            try
            {
                LASFile las = new LASFile();
                string errorMsg;
                Assert.IsTrue(las.ReadFile(path, out errorMsg), errorMsg);
                Assert.AreEqual("", errorMsg);
                Assert.IsTrue(las.IsValid);
                // The written file has 16 lines up to and including the ~A header line.
                Assert.AreEqual(16, las.FirstRecordLineNumber);
                // The five sections are Version, Well, Curve, Parameter and ~A, so index 2 is the
                // curve section and index 4 holds the data.
                Assert.AreEqual(5, las.Sections.Count);
                LASFile.SectionType curves = las.Sections[2];
                Assert.AreEqual(LASFile.SectionTypes.CurveInformation, curves.type);
                // Only the comment inside the curve section is kept there; the comment before the
                // first section is not part of it.
                CollectionAssert.AreEqual(new[] { "# rate of the main pump" }, curves.Comments);

                List<ChannelListType> channels;
                string dateTimeFormat;
                Assert.IsTrue(las.GetFileInformationForDMS(out channels, out dateTimeFormat, out errorMsg), errorMsg);
                // DATE and TIME make one DateTime channel whose unit is the format of both
                Assert.AreEqual("yyyy-MM-dd HH:mm:ss ", dateTimeFormat);
                // Four curves give three channels because DATE and TIME merge into one.
                Assert.AreEqual(3, channels.Count);
                Assert.AreEqual("DateTime", channels[0].name);
                Assert.AreEqual("yyyy-MM-dd HH:mm:ss ", channels[0].unit);
                Assert.AreEqual("PRES", channels[1].name);
                Assert.AreEqual("bar", channels[1].unit);
                Assert.AreEqual("RATE", channels[2].name);
                Assert.AreEqual("m3/min", channels[2].unit);

                // leading, double and trailing spaces do not make empty columns
                List<string[]> data = las.Sections[4].DataLines;
                // One row for each of the two lines after ~A.
                Assert.AreEqual(2, data.Count);
                CollectionAssert.AreEqual(new[] { "2024-03-01", "10:00:01", "251.0", "1.3" }, data[1]);

                // properties are the filled well and parameter lines, named by their description
                List<LASFile.PropertyType> properties = las.GetPropertiesForDMS();
                // COMP is left out because its value is empty, and the VERS and WRAP lines of the
                // version section give no property.
                Assert.AreEqual(2, properties.Count);
                Assert.AreEqual("Well_name", properties[0].Name);
                Assert.AreEqual("W-1", properties[0].Value);
                // "Fluid density (base)" becomes "Fluid_density__base_": each space and each
                // parenthesis turns into an underscore.
                Assert.AreEqual("Fluid_density__base_", properties[1].Name);
                Assert.AreEqual("1000", properties[1].Value);
            }
            finally
            {
                // Runs even when an assertion throws, so no temp file is left behind.
                File.Delete(path);
            }
        }

        [TestMethod]
        public void WrappedLasFileIsRefused()
        {
            // WRAP YES marks the data lines as wrapped.
            string path = WriteLas("YES");
            try
            {
                LASFile las = new LASFile();
                string errorMsg;
                Assert.IsFalse(las.ReadFile(path, out errorMsg));
                StringAssert.Contains(errorMsg, "wrapped");
                // A refused file leaves the reader marked as not valid.
                Assert.IsFalse(las.IsValid);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

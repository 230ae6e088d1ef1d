/*
 * Checks two settings paths: ConfigFiles.TryLoad reading typed items from a JSON file, and
 * DataExportOptionsType saving settings that a new instance on the same MainData reads back. It
 * also checks that Serialization refuses to load a file holding a type that no settings file
 * holds. Each test writes under a unique temporary name and deletes it in finally, so runs don't
 * collide and no file is left behind.
 */
using System;
using System.IO;
using catalog.dto;
using catalog.enums;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class ConfigFilesTest
    {
        [TestMethod]
        public void TryLoad_ReadsItemsOfType()
        {
            // The Guid in "N" form gives a fresh file name on each run, so parallel or repeated
            // runs never read each other's file.
            var path = Path.Combine(Path.GetTempPath(), "configfiles_" + Guid.NewGuid().ToString("N") + ".json");
            // One item of type BHP with version "2"; GetItems(BHP) must find just this item.
            File.WriteAllText(path, "{\"items\":[{\"type\":\"BHP\",\"version\":\"2\",\"value\":{\"depth\":3000}}]}");
            try
            {
                Assert.IsTrue(ConfigFiles.TryLoad(path, out var configFiles));
                var items = configFiles.GetItems(ConfigFileTypes.BHP);
                Assert.AreEqual(1, items.Count);
                Assert.AreEqual("2", items[0].Version);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [TestMethod]
        public void SettingsFileKeepsExportOptionsAndHoldsOnlySettingsTypes()
        {
            string folder = Path.Combine(Path.GetTempPath(), "settings_" + Path.GetRandomFileName());
            MainData mainData = DBTest.NewMainData(folder);
            try
            {
                var options = new DataExportOptionsType(mainData) { Digits1 = 6, encoding = System.Text.Encoding.UTF8 };
                Assert.IsTrue(options.SaveSettings());
                // A second instance on the same MainData reads 6 back, so SaveSettings stored the
                // value where the constructor loads it from.
                Assert.AreEqual(6, new DataExportOptionsType(mainData).Digits1);

                // a file holding a type that no settings file holds is not loaded
                string other = Path.Combine(folder, "other.cfg");
                Serialization.SerializeObject(other, new Version(1, 2));
                // The call returns null instead of throwing on the refused type.
                Assert.IsNull(Serialization.DeserializeObject<object>(other));
            }
            finally
            {
                // The recursive delete removes the folder with every file the test wrote into it.
                Directory.Delete(folder, true);
            }
        }
    }
}

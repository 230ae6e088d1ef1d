using System;
using System.IO;
using catalog.dto;
using catalog.enums;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class ConfigFilesTest
    {
        [TestMethod]
        public void TryLoad_ReadsItemsOfType()
        {
            var path = Path.Combine(Path.GetTempPath(), "configfiles_" + Guid.NewGuid().ToString("N") + ".json");
            // Each item has a type, a version and a value. "BHP" must match a ConfigFileTypes
            // name, and the version stays a string.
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
    }
}

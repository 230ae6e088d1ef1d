// Stand-in for the Energistics Standards DevKit (NuGet Energistics.DataAccess), which no registry
// here serves. It holds only what WITSML calls: the WITSML 2.0 objects it exports and imports,
// their parts, units and enums, and EnergisticsFile.WriteFile. The objects are plain XmlSerializer
// classes; their root elements lie in the WITSML 2.0 namespace.
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Energistics.DataAccess
{
    public static class EnergisticsFile
    {
        public const string WitsmlNamespace = "http://www.energistics.org/energyml/data/witsmlv2";

        /// <summary>
        /// Writes one data object as an XML file (UTF-8, indented), overwriting the file.
        /// </summary>
        public static void WriteFile<T>(string filePath, T dataObject)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (var writer = XmlWriter.Create(filePath, settings))
            {
                new XmlSerializer(dataObject.GetType()).Serialize(writer, dataObject);
            }
        }
    }
}

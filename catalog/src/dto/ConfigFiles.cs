/*
 * Loads a JSON list of configuration entries from a file and returns those of one requested type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace catalog.dto
{
    public class ConfigFiles
    {
        public string Id => "DMS";
        /// <summary>
        /// The private list is still filled from JSON because of JsonProperty.
        /// </summary>
        [JsonProperty]
        private List<ConfigFile> Items { get; set; } = [];

        /// <summary>
        /// Returns a new list on each call, in file order; no match yields an empty list.
        /// </summary>
        public List<ConfigFile> GetItems(catalog.enums.ConfigFileTypes configFileType)
        {
            var result = new List<ConfigFile>();
            foreach (var item in Items)
            {
                if(item.Type == configFileType)
                    result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Returns false, with configFiles null, when the extension is not exactly lowercase
        /// ".json", the file is missing, the content deserializes to null, or anything throws.
        /// </summary>
        public static bool TryLoad(string filePath, out ConfigFiles? configFiles)
        {
            configFiles = null;
            try
            {
                var extension = Path.GetExtension(filePath);
                if (extension != ".json")
                    return false;

                if (!File.Exists(filePath))
                    return false;

                var fileContent = File.ReadAllText(filePath);

                configFiles = JsonConvert.DeserializeObject<ConfigFiles>(fileContent);

                if (configFiles == null)
                    return false;

                return configFiles.Id == "DMS";
            }
            catch
            {
                configFiles = null;
                return false;
            }
        }
    }
}

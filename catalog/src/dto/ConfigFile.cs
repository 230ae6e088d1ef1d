/*
 * One configuration entry: a type, optional version text and an unparsed JSON value.
 */
using Newtonsoft.Json;
using catalog.enums;
using Newtonsoft.Json.Linq;

namespace catalog.dto
{
    public class ConfigFile
    {
        public ConfigFileTypes Type { get; set; }
        public string? Version { get; set; }
        public JToken? Value { get; set; }
    }
}

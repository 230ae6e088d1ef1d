/*
 * Settings holding a retention length in days and preferences keyed by item name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace catalog.dto
{    
    public class CatalogSettings
    {
        public int RetentionInDays { get; set; } = 90;

        /// <summary>
        /// Recomputed on every read and never serialized: 90 days gives UtcNow minus 90 days.
        /// </summary>
        [JsonIgnore]
        public DateTime Retention => DateTime.UtcNow.AddDays(-1 * RetentionInDays);
        public Dictionary<string, ItemPreferences> ItemsPreferences { get; set; } = new ();
    }

    public class ItemPreferences
    {
        public bool ShowAll { get; set; } = true;
        public string? LastSelected { get; set; }
        public List<string>? PreferredItems { get; set; }
    }
}

/*
 * Rows of a catalog table, each with id, name, update time, optional deletion time and named
 * column details.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace catalog.dto
{
    public class Table
    {
        public List<TableItem> Items { get; set; } = new ();
    }

    public class TableItem
    {
        public DateTime UpdatedAt { get; set; }
        public DateTime? DeletedAt { get; set; }
        /// <summary>
        /// True once DeletedAt is set; not serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsDeleted => DeletedAt.HasValue && DeletedAt.HasValue;
        /// <summary>
        /// Column names in the order of Details.
        /// </summary>
        public List<string> DetailsList => Details.Select(x => x.ColName).ToList();

        /// <summary>
        /// First detail whose ColName matches exactly, or null.
        /// </summary>
        public TableItemDetail? GetDetailByName(string colName)
        {
            var item = Details.Find(x => x.ColName == colName);
            if (item != null)
            {
                return item;
            }
            return null;
        }

        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;

        public List<TableItemDetail> Details { get; set; } = new List<TableItemDetail>();
    }
}

/*
 * Per-table metadata and the list that wraps it.
 */
using System;
using System.Collections.Generic;

namespace catalog.dto
{
    public class TableMetadata
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public DateTime UpdatedAt
        {
            // Reads as DateTime.MinValue until set, so such an entry counts as older than any real
            // remote stamp.
            get => updatedAt ??= DateTime.MinValue;
            set => updatedAt = value;
        }

        public bool KeepLocalCopy { get; set; }
        public bool ShowInDms { get; set; }
        private DateTime? updatedAt;
    }

    public class TablesMetadata
    {
        public List<TableMetadata> Items { get; set; } = new();
    }
}

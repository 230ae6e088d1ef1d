/*
 * One column value of a table row, stored as raw JSON with a type string in which a "[]" suffix
 * marks an array. The methods turn that JSON into typed values, display strings or file entries.
 */
using catalog;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace catalog.dto
{
    public class TableItemDetail
    {
        public string ColName { get; set; } = string.Empty;
        public JToken? Value { get; set; }
        public string? Type { get; set; }
        public bool IsArray => Type?.EndsWith("[]") ?? false;
        /// <summary>
        /// Example: "file[]" gives IsArray true and BaseType "file"; "int" gives BaseType "int".
        /// </summary>
        public string? BaseType => IsArray ? Type!.Substring(0, Type.Length - 2) : Type;

        /// <summary>
        /// Maps null to an empty string and a RefValue to its Name; a FileItem gives its Name only
        /// with withFiles set, otherwise it falls to ToString like any other value.
        /// </summary>
        public List<string> GetValuesList(List<object?> values, bool withFiles = false)
        {
            return values
                .Select(x =>
                {
                    if (x == null)
                        return string.Empty;

                    if (x is RefValue refValue)
                        return refValue.Name!;

                    if (withFiles && x is FileItem fileItem)
                        return fileItem.Name!;

                    return x.ToString()!;
                })
                .ToList();
        }

        public T? GetValue<T>()
        {
            // A missing value or JSON null returns default(T): null, 0 or false.
            if (Value == null || Value.Type == JTokenType.Null)
                return default;

            return Value.ToObject<T>();
        }

        public List<T> GetValues<T>()
        {
            if (Value == null || Value.Type == JTokenType.Null)
                return new List<T>();

            // A scalar is wrapped in a one-item list.
            if (!IsArray)
                return new List<T> { GetValue<T>()! };

            return Value.ToObject<List<T>>() ?? new List<T>();
        }

        public List<object> GetValues()
        {
            if (string.IsNullOrWhiteSpace(Type) || Value == null || Value.Type == JTokenType.Null)
                return new List<object>();

            // Unknown base types are read as RefValue; e.g. Type "int[]" holding [1,2] gives boxed
            // 1 and 2.
            return BaseType switch
            {
                "bool" => IsArray ? GetValues<bool>().Cast<object>().ToList() : new List<object> { GetValue<bool>()! },
                "string" => IsArray ? GetValues<string>().Cast<object>().ToList() : new List<object> { GetValue<string>()! },
                "int" => IsArray ? GetValues<int>().Cast<object>().ToList() : new List<object> { GetValue<int>()! },
                "double" => IsArray ? GetValues<double>().Cast<object>().ToList() : new List<object> { GetValue<double>()! },
                "file" => IsArray ? GetValues<FileItem>().Cast<object>().ToList() : new List<object> { GetValue<FileItem>()! },
                _ => IsArray ? GetValues<RefValue>().Cast<object>().ToList() : new List<object> { GetValue<RefValue>()! },
            };
        }

        public List<FileItem> GetFiles()
        {
            // A null value gives a list holding one null entry.
            if (Type == "file")
                return new List<FileItem> { GetValue<FileItem>()! };

            // "files" is accepted here as an array, while GetValues reads that type as RefValue.
            if (Type == "file[]" || Type == "files")
                return Value == null || Value.Type == JTokenType.Null ? new List<FileItem>() : Value.ToObject<List<FileItem>>() ?? new List<FileItem>();

            return new List<FileItem>();
        }
    }
}

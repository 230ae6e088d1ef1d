using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace dravevo
{
    /// <summary>
    /// Table of measurement units, read from a file (units/UnitConverter.txt) or from the SQL table
    /// "UnitConverter". Each unit belongs to a physical size; value in the size's main unit =
    /// value * factor + offset (the main unit has factor 1 and offset 0). File lines:
    /// physicalSize;name;factor;offset;physicalSizeUser;nameUser ("//" = comment, the last two
    /// may be left out). The first unit of a physical size is its default unit.
    /// </summary>
    public class UnitConverter
    {
        public class unitType
        {
            public string name = "";
            public string nameUser = ""; // translations "<shortCut>:<text>,"
            public string physicalSize = "";
            public string physicalSizeUser = "";
            public double factor = 1;
            public double offset = 0;
        }

        public enum FilterType
        {
            physicalSize
        }

        public enum UnitSystem
        {
            Metric,
            Imperial
        }

        public string filepath = "";
        public List<unitType> unitList = new List<unitType>();
        // physical size -> default unit, from ReadDefaultUnitsAndUpdate
        private Dictionary<string, string> defaultUnits = new Dictionary<string, string>();

        public UnitConverter(string filepath)
        {
            this.filepath = filepath;
            unitList = GetUnitListFromFile(filepath);
        }

        /// <summary>
        /// Reads the table tableName of databaseName. The list stays empty when the server or the
        /// table cannot be read.
        /// </summary>
        public UnitConverter(string connectionString, string databaseName, string tableName)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    string query = "SELECT [physicalSize], [name], [factor], [offset], [physicalSizeUser], [nameUser] FROM "
                        + TableName(databaseName, tableName) + " ORDER BY [ID]";
                    using (SqlCommand command = new SqlCommand(query, connection))
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            unitList.Add(new unitType()
                            {
                                physicalSize = reader.GetString(0),
                                name = reader.GetString(1),
                                factor = reader.GetDouble(2),
                                offset = reader.GetDouble(3),
                                physicalSizeUser = reader.IsDBNull(4) ? "" : reader.GetString(4),
                                nameUser = reader.IsDBNull(5) ? "" : reader.GetString(5)
                            });
                        }
                    }
                }
            }
            catch (Exception error)
            {
                System.Diagnostics.Debug.WriteLine("UnitConverter: " + error.Message);
                unitList.Clear();
            }
        }

        private static string TableName(string databaseName, string tableName)
        {
            return "[" + databaseName.Replace("]", "]]") + "].[dbo].[" + tableName.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// value in unit 1 (factor1, offset1) -> value in unit 2 (factor2, offset2) of the same size.
        /// E.g. 10 ft (0.3048, 0) in m (1, 0) = 3.048.
        /// </summary>
        public static double CalculateValue(double value, double factor1, double offset1, double factor2, double offset2)
        {
            return (value * factor1 + offset1 - offset2) / factor2;
        }

        /// <summary>
        /// Text with '.' or ',' as decimal mark to a number; 0 when it is no number.
        /// </summary>
        public static double ConvertValue(string text)
        {
            double value;
            if (text != null && ConvertDouble.TryConvertToDouble(text.Trim(), out value))
                return value;
            return 0;
        }

        public bool TryCalculateValue(double value, string unitIn, string unitOut, out double outValue)
        {
            outValue = value;
            unitType unit1, unit2;
            if (!TryGetUnitParameters(unitIn, out unit1) || !TryGetUnitParameters(unitOut, out unit2))
                return false;
            if (unit1.physicalSize != unit2.physicalSize)
                return false;
            outValue = CalculateValue(value, unit1.factor, unit1.offset, unit2.factor, unit2.offset);
            return true;
        }

        public bool TryGetUnitParameters(string unitName, out unitType unit)
        {
            unit = GetUnitParameters(unitName);
            return unit != null;
        }

        /// <summary>
        /// The unit of that name (names are case-sensitive: "mm", "Mm"), or null.
        /// </summary>
        public unitType GetUnitParameters(string unitName)
        {
            return unitList.Find(x => x.name == unitName);
        }

        /// <summary>
        /// The main unit of the physical size: factor 1, offset 0.
        /// </summary>
        public bool TryGetMainUnit(string physicalSize, out unitType unit)
        {
            unit = unitList.Find(x => x.physicalSize == physicalSize && x.factor == 1 && x.offset == 0);
            return unit != null;
        }

        public bool TryGetFirstUnitParameters(string physicalSize, out unitType unit)
        {
            unit = unitList.Find(x => x.physicalSize == physicalSize);
            return unit != null;
        }

        public IEnumerable<unitType> GetFilteredUnitList(FilterType filter, string value)
        {
            // FilterType.physicalSize
            return unitList.Where(x => x.physicalSize == value);
        }

        /// <summary>
        /// Each physical size once, in table order: {physicalSize, physicalSizeUser}.
        /// </summary>
        public List<string[]> GetPhysicalSizes()
        {
            List<string[]> sizes = new List<string[]>();
            foreach (unitType unit in unitList)
            {
                if (sizes.FindIndex(x => x[0] == unit.physicalSize) == -1)
                    sizes.Add(new string[] { unit.physicalSize, unit.physicalSizeUser });
            }
            return sizes;
        }

        /// <summary>
        /// Units of the physical size: {name, nameUser}.
        /// </summary>
        public List<string[]> GetUnitNames(string physicalSize)
        {
            return GetFilteredUnitList(FilterType.physicalSize, physicalSize).Select(x => new string[] { x.name, x.nameUser }).ToList();
        }

        /// <summary>
        /// Default unit of the physical size: the one set by ReadDefaultUnitsAndUpdate, else the
        /// first unit of the size in this table; "" for an unknown size.
        /// </summary>
        public string GetDefaultUnit(string physicalSize)
        {
            string name;
            if (physicalSize != null && defaultUnits.TryGetValue(physicalSize, out name))
                return name;
            unitType unit;
            if (TryGetFirstUnitParameters(physicalSize, out unit))
                return unit.name;
            return "";
        }

        /// <summary>
        /// Reads this machine's unit file (mainDirectoryPath/unitsFolder/UnitConverter.txt): its first
        /// unit of each physical size becomes the default unit, and its units missing from this
        /// table (e.g. an empty SQL table) are added.
        /// </summary>
        public void ReadDefaultUnitsAndUpdate(MainData mainData)
        {
            List<unitType> localUnits = GetUnitListFromFile(Path.Combine(mainData.mainDirectoryPath, mainData.unitsFolder, "UnitConverter.txt"));
            foreach (unitType unit in localUnits)
            {
                if (unitList.FindIndex(x => x.name == unit.name) == -1)
                    unitList.Add(unit);
                if (!defaultUnits.ContainsKey(unit.physicalSize))
                    defaultUnits[unit.physicalSize] = unit.name;
            }
        }

        /// <summary>
        /// Reads a unit file; a missing file or a line that does not parse is left out.
        /// </summary>
        public List<unitType> GetUnitListFromFile(string filepath)
        {
            List<unitType> list = new List<unitType>();
            if (string.IsNullOrWhiteSpace(filepath) || !File.Exists(filepath))
                return list;
            foreach (string line in File.ReadAllLines(filepath))
            {
                if (line.StartsWith("//") || string.IsNullOrWhiteSpace(line))
                    continue;
                string[] split = line.Split(';');
                double factor, offset;
                if (split.Length < 4 || string.IsNullOrWhiteSpace(split[1])
                    || !ConvertDouble.TryConvertToDouble(split[2], out factor) || !ConvertDouble.TryConvertToDouble(split[3], out offset))
                    continue;
                list.Add(new unitType()
                {
                    physicalSize = split[0].Trim(),
                    name = split[1].Trim(),
                    factor = factor,
                    offset = offset,
                    physicalSizeUser = split.Length > 4 ? split[4] : "",
                    nameUser = split.Length > 5 ? split[5] : ""
                });
            }
            return list;
        }

        /// <summary>
        /// Writes unitList to filepath (UTF-16, like the library's other lists).
        /// </summary>
        public void WriteUnitListToFile()
        {
            if (string.IsNullOrWhiteSpace(filepath))
                return;
            StringBuilder lines = new StringBuilder("// physicalSize;name;factor;offset;physicalSizeUser;nameUser" + Environment.NewLine);
            foreach (unitType unit in unitList)
            {
                lines.Append(unit.physicalSize + ";" + unit.name + ";" + unit.factor.ToString("R", CultureInfo.InvariantCulture) + ";"
                    + unit.offset.ToString("R", CultureInfo.InvariantCulture) + ";" + unit.physicalSizeUser + ";" + unit.nameUser + Environment.NewLine);
            }
            File.WriteAllText(filepath, lines.ToString(), Encoding.Unicode);
        }

        /// <summary>
        /// Replaces the rows of the SQL table with the list (the table is created when missing).
        /// A server that cannot be reached leaves the table as it was.
        /// </summary>
        public void UpdateTableInSQL(string connectionString, string databaseName, string tableName, List<unitType> units)
        {
            string table = TableName(databaseName, tableName);
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    using (SqlTransaction transaction = connection.BeginTransaction())
                    {
                        // the table of catabase.sql; rows get rising IDs in list order
                        string create = "IF OBJECT_ID(@table, N'U') IS NULL CREATE TABLE " + table
                            + " ([ID] int PRIMARY KEY IDENTITY(1,1) NOT NULL, [name] nvarchar(100) NOT NULL, [nameUser] nvarchar(max) NULL,"
                            + " [physicalSize] nvarchar(100) NOT NULL, [physicalSizeUser] nvarchar(max) NULL, [factor] float NOT NULL, [offset] float NOT NULL);"
                            + " DELETE FROM " + table + ";";
                        using (SqlCommand command = new SqlCommand(create, connection, transaction))
                        {
                            command.Parameters.AddWithValue("@table", table);
                            command.ExecuteNonQuery();
                        }
                        string insert = "INSERT INTO " + table + " ([name], [nameUser], [physicalSize], [physicalSizeUser], [factor], [offset])"
                            + " VALUES (@name, @nameUser, @physicalSize, @physicalSizeUser, @factor, @offset)";
                        for (int i = 0; i < units.Count; i++)
                        {
                            using (SqlCommand command = new SqlCommand(insert, connection, transaction))
                            {
                                command.Parameters.AddWithValue("@physicalSize", units[i].physicalSize ?? "");
                                command.Parameters.AddWithValue("@name", units[i].name ?? "");
                                command.Parameters.AddWithValue("@factor", units[i].factor);
                                command.Parameters.AddWithValue("@offset", units[i].offset);
                                command.Parameters.AddWithValue("@physicalSizeUser", units[i].physicalSizeUser ?? "");
                                command.Parameters.AddWithValue("@nameUser", units[i].nameUser ?? "");
                                command.ExecuteNonQuery();
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception error)
            {
                System.Diagnostics.Debug.WriteLine("UnitConverter: " + error.Message);
            }
        }
    }
}

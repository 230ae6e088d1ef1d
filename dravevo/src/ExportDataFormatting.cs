/*
 * Turns export options and table/channel descriptions into the text pieces of a delimited export:
 * header rows of channel names and units, formatted timestamps and value rows. Each separator and
 * pattern is looked up on every call, from the option indexes through the options' string arrays,
 * so later changes to the options object affect later output. The header methods read the public
 * dataTablesInfo list. Only the list-taking constructor fills it; with the other constructors it
 * must be assigned first. Helper methods also pick the table with the smallest or largest ID
 * range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace dravevo
{
    /// <summary>
    /// ExportData
    /// </summary>
    public class ExportData
    {
        public ExportData(MainData mainData)
        {
            // The options load the Excel set from the config file located through MainData.
            exportOption = new DataExportOptionsType(mainData);
            this.mainData = mainData;
        }

        public ExportData(MainData mainData, DataExportOptionsType exportOption)
        {
            this.exportOption = exportOption;
            this.mainData = mainData;
        }

        public ExportData(MainData mainData, DataExportOptionsType.SettingsType settingsType)
        {
            exportOption = new DataExportOptionsType(mainData, settingsType);
            this.mainData = mainData;
        }

        public ExportData(List<DataTableInfoType> dataTablesInfo, DataExportOptionsType exportOption)
        {
            // This constructor leaves mainData null.
            this.dataTablesInfo = dataTablesInfo;
            this.exportOption = exportOption;
        }

        public List<DataTableInfoType> dataTablesInfo;

        DataExportOptionsType exportOption;
        MainData mainData = null;

        /// <summary>
        /// Each range is endID - startID + 1. The first nonzero range seeds the minimum, and &lt;=
        /// lets a later tie win: ranges 5, 3, 3 give index 2. An empty list returns 0.
        /// </summary>
        public int GetTableIndexWithTheSmallestRange()
        {
            int index = 0;
            int startIdMaxDif = 0;
            for (int i = 0; i < dataTablesInfo.Count; i++)
            {
                int a = dataTablesInfo[i].endID - dataTablesInfo[i].startID + 1;
                if (startIdMaxDif == 0)
                    startIdMaxDif = a;

                if (a <= startIdMaxDif)
                {
                    index = i;
                    startIdMaxDif = a;
                }
            }
            return index;
        }

        /// <summary>
        /// Strict &gt; keeps the first of equal ranges, so 5, 7, 7 give index 1. If no range is
        /// above 0, index 0 is returned.
        /// </summary>
        public int GetTableIndexWithTheHighestRange()
        {
            int index = 0;
            int startIdMaxDif = 0;
            for (int i = 0; i < dataTablesInfo.Count; i++)
            {
                int a = dataTablesInfo[i].endID - dataTablesInfo[i].startID + 1;
                if (a > startIdMaxDif)
                {
                    index = i;
                    startIdMaxDif = a;
                }
            }
            return index;
        }

        public string DateTimeFormatDefault()
        {
            CultureInfo ci = CultureInfo.CurrentCulture;
            return ci.DateTimeFormat.GetAllDateTimePatterns('G')[0];
        }

        public string ConvertDateTimeFormatDefault(DateTime datetime)
        {
            string ret = "";
            string format = DateTimeFormatDefault();
            // Only the pattern comes from the current culture. Formatting with InvariantCulture
            // makes '/' and ':' placeholders and any month or AM/PM names come out in invariant
            // form.
            ret = datetime.ToString(format, CultureInfo.InvariantCulture);

            return ret;
        }


        public string DateTimeFormat()
        {
            CultureInfo ci = CultureInfo.CurrentCulture;

            // dateAndTime and time take the culture's first 'G' or 'T' pattern, and the WithMs
            // variants append a literal comma plus fff milliseconds. Any other entry has its [sep]
            // replaced, so dd.MM.yyyy[sep]HH:mm:ss with a tab separator becomes dd.MM.yyyy, a tab,
            // then HH:mm:ss.
            if (exportOption.dateTimeFormats[exportOption.DateTimeFormat] == "dateAndTime")
                return ci.DateTimeFormat.GetAllDateTimePatterns('G')[0];
            else
             if (exportOption.dateTimeFormats[exportOption.DateTimeFormat] == "dateAndTimeWithMs")
                return ci.DateTimeFormat.GetAllDateTimePatterns('G')[0] + ",fff";
            else if (exportOption.dateTimeFormats[exportOption.DateTimeFormat] == "time")
                return ci.DateTimeFormat.GetAllDateTimePatterns('T')[0];
            else if (exportOption.dateTimeFormats[exportOption.DateTimeFormat] == "timeWithMiliseconds")
                return ci.DateTimeFormat.GetAllDateTimePatterns('T')[0] + ",fff";
            else
                return exportOption.dateTimeFormats[exportOption.DateTimeFormat].Replace("[sep]", DateTimeSeparator());
        }

        public string ConvertDateTimeFormat(DateTime datetime)
        {
            string ret = "";
            ret = datetime.ToString(DateTimeFormat(), CultureInfo.InvariantCulture);

            return ret;
        }

        public string CreateStringFromData(float[] data)
        {
            // A null array gives an empty string; an empty array does too, because nothing is
            // appended.
            if (data == null)
                return "";

            string str = "";

            string dataSeparator = DataSeparator();

            foreach (float v in data)
            {
                // Each value is formatted by ConvertDouble using the active set's Digits and the
                // chosen decimal character, and the separator is appended after every value.
                str += ConvertDouble.ToString(v, exportOption.Digits, DecimalSeparator()) + dataSeparator;
            }
            // Cuts the trailing separator, so two values a and b with ';' turn "a;b;" into "a;b".
            if (str.Length > dataSeparator.Length)
                str = str.Remove(str.Length - dataSeparator.Length);

            return str;
        }

        public string GetChannelNamesString(List<string> listOfNames)
        {
            string header = "";

            string dataSeparator = DataSeparator();

            foreach (string name in listOfNames)
            {
                header += name + dataSeparator;
            }
            if (header.Length > dataSeparator.Length)
                header = header.Remove(header.Length - dataSeparator.Length);

            return header;
        }

        public string GetChannelNamesString()
        {
            string header = "";

            // The first title is the chosen custom pattern with [sep] replaced, or "DateTime" for
            // the culture-based formats. It ends with the date-time separator rather than the data
            // separator.
            if (exportOption.dateTimeFormats[exportOption.DateTimeFormat].Contains("[sep]"))
                header += exportOption.dateTimeFormats[exportOption.DateTimeFormat].Replace("[sep]", DateTimeSeparator()) + DateTimeSeparator();
            else
                header += "DateTime" + DateTimeSeparator();


            string dataSeparator = DataSeparator();

            foreach (DataTableInfoType dti in dataTablesInfo)
            {
                foreach (DTIChannelType dtic in dti.channels)
                {
                    // With more than one table, each channel name gets its table's unit-name
                    // initials as a prefix: unit "main pump unit" with channel Pressure gives "MPU
                    // Pressure". An empty unit name gives just the channel name.
                    if (dataTablesInfo.Count > 1)
                    {
                        string name = ConvertName(dti.unitName);
                        if (name == "") 
                            header += dtic.nameUser + dataSeparator;
                        else
                            header += name + " " + dtic.nameUser + dataSeparator;
                    }
                    else
                    {
                        header += dtic.nameUser + dataSeparator;
                    }
                }
            }

            if (header.Length > dataSeparator.Length)
                header = header.Remove(header.Length - dataSeparator.Length);

            return header;
        }

        public string GetUnitNamesString()
        {
            string header = "";

            // The unit row puts the actual pattern in the timestamp column; for example,
            // HH[sep]mm[sep]ss with a semicolon appears as HH;mm;ss.
            header += DateTimeFormat() + DateTimeSeparator();

            string dataSeparator = DataSeparator();

            foreach (DataTableInfoType dti in dataTablesInfo)
            {
                foreach (DTIChannelType dtic in dti.channels)
                {
                    header += dtic.unit + dataSeparator;
                }
            }
            if (header.Length > dataSeparator.Length)
                header = header.Remove(header.Length - dataSeparator.Length);

            return header;
        }

        public string DateTimeSeparator()
        {
            // The index must be 0–3. Both "semicolon" and any unmatched name fall through to ';'.
            if (exportOption.separators[exportOption.DateTimeSeparator] == "space")
                return " ";
            else if (exportOption.separators[exportOption.DateTimeSeparator] == "tabulator")
                return "\t";
            else if (exportOption.separators[exportOption.DateTimeSeparator] == "comma")
                return ",";
            else
                return ";";
        }

        public string DataSeparator()
        {
            if (exportOption.separators[exportOption.DataSeparator] == "space")
                return " ";
            else if (exportOption.separators[exportOption.DataSeparator] == "tabulator")
                return "\t";
            else if (exportOption.separators[exportOption.DataSeparator] == "comma")
                return ",";
            else
                return ";";
        }

        public string DecimalSeparator()
        {
            // Only "comma" gives ','; any other name gives '.'.
            if (exportOption.decimalSeparators[exportOption.DecimalSeparator] == "comma")
                return ",";
            else
                return ".";
        }

        string ConvertName(string unitName)
        {
            return Shortcut(unitName);//no [] at name
        }

        /// <summary>
        /// Collects the first character and every character that follows a space, then upper-cases
        /// the result. "main pump unit" gives "MPU"; a second space in a row is itself collected,
        /// so "a  b" gives "A B".
        /// </summary>
        string Shortcut(string text)
        {
            string stringResult = "";
            bool change = true;
            foreach (char t in text)
            {
                if (change)
                {
                    stringResult += t.ToString();
                    change = false;
                }
                if (t == ' ')
                {
                    change = true;
                    continue;
                }
            }
            stringResult = stringResult.ToUpper();
            return stringResult;
        }
    }
}

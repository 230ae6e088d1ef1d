using System;
using System.Globalization;

namespace dravevo
{
    /// <summary>
    /// Date and time in the text form used in SQL statements, backups and command lines
    /// (yyyy-MM-ddTHH:mm:ss.fff), and the date and time field of ASCII data lines.
    /// </summary>
    public static class DateTimeFunction
    {
        const string SQLFORMAT = "yyyy-MM-ddTHH:mm:ss.fff";
        private static string[] sqlFormats = new string[] { SQLFORMAT, "yyyy-MM-ddTHH:mm:ss" };

        public static string ConvertToSqlFormat(DateTime dateTime)
        {
            return dateTime.ToString(SQLFORMAT, CultureInfo.InvariantCulture);
        }

        public static bool ParseFromSQLFormat(string text, out DateTime dateTime)
        {
            return DateTime.TryParseExact(text, sqlFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
        }

        /// <summary>
        /// Splits the leading date and time field off an ASCII data line. format is "" (the line
        /// has no date and time) or "?" followed by the separator that ends the field. The date and
        /// time is read only when parse is set; otherwise dateTime is the computer time. False
        /// when the line has no such field or it cannot be read.
        /// </summary>
        public static bool ExcludeDatetime(string line, string format, out DateTime dateTime, out string rest, bool parse)
        {
            dateTime = DateTime.Now;
            rest = line;
            if (string.IsNullOrEmpty(format) || format.Length < 2)
                return true;
            string separator = format.Substring(1);
            int index = line.IndexOf(separator);
            if (index == -1)
                return false;
            rest = line.Substring(index + separator.Length);
            if (parse)
                return DateTime.TryParse(line.Substring(0, index), CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
            return true;
        }
    }
}

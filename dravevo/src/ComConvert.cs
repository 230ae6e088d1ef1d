using System;
using System.IO.Ports;
using System.Linq;

namespace dravevo
{
    /// <summary>
    /// Serial port settings offered by the unit dialog and their text forms in the unit list file.
    /// Separators are kept by name (the names are language keys and hold no ',' or ';').
    /// </summary>
    public static class ComConvert
    {
        public static string[] separators = new string[] { "Semicolon", "Comma", "Tab", "Space", "Colon", "VerticalBar" };
        private static string[] separatorChars = new string[] { ";", ",", "\t", " ", ":", "|" };

        public static string[] comPorts = Enumerable.Range(1, 32).Select(x => "COM" + x).ToArray();
        public static int[] baudrates = new int[] { 110, 150, 300, 600, 1200, 1800, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        public static int[] databits = new int[] { 5, 6, 7, 8 };
        public static Parity[] paritys = new Parity[] { Parity.None, Parity.Odd, Parity.Even, Parity.Mark, Parity.Space };
        public static string[] stopBits = new string[] { "1", "1.5", "2" };

        /// <summary>
        /// Parity from its name ("None", "Odd", ...); an unknown name gives None.
        /// </summary>
        public static Parity StringToParity(string text)
        {
            Parity parity;
            if (Enum.TryParse(text, true, out parity))
                return parity;
            return Parity.None;
        }

        /// <summary>
        /// "1", "1.5" or "2"; anything else gives one stop bit.
        /// </summary>
        public static StopBits StringToStopBits(string text)
        {
            switch (text)
            {
                case "1.5": return StopBits.OnePointFive;
                case "2": return StopBits.Two;
                default: return StopBits.One;
            }
        }

        public static string StopBitsToString(StopBits stop)
        {
            switch (stop)
            {
                case StopBits.OnePointFive: return "1.5";
                case StopBits.Two: return "2";
                default: return "1";
            }
        }

        /// <summary>
        /// Name of a separator; a name is returned as it is.
        /// </summary>
        public static string GetSeparatorName(string separator)
        {
            int index = Array.IndexOf(separatorChars, separator);
            if (index != -1)
                return separators[index];
            return separator;
        }

        /// <summary>
        /// Separator of a name; a separator is returned as it is.
        /// </summary>
        public static string GetSeparator(string name)
        {
            int index = Array.IndexOf(separators, name);
            if (index != -1)
                return separatorChars[index];
            return name;
        }
    }
}

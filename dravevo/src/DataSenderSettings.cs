using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace dravevo
{
	/// <summary>
	/// Class describes default dataSenderSettings settings
	/// </summary>
	[Serializable()]
	public class DataSenderSettings
	{
		/// <summary>
		/// Send date and time
		/// </summary>
		public bool SendDateAndTime;
		/// <summary>
		/// Date and time format
		/// </summary>
		public string DateAndTimeFormat;
		/// <summary>
		/// Decimal separator
		/// </summary>
		public string DecimalSeparator;
		/// <summary>
		/// Separator dor new value
		/// </summary>
		public string DataSeparator;
		/// <summary>
		/// only new data report
		/// </summary>
		public bool SendOnlyNewData;
		/// <summary>
		/// Mode of output stream
		/// </summary>
		public int OutputStreamMode;
		/// <summary>
		/// New list of channel names
		/// </summary>
		public List<string> channelNames;
		/// <summary>
		/// New list of WITS codes
		/// </summary>
		public List<string> witsCodes;
		/// <summary>
		/// class constructor with defaults
		/// </summary>
		public DataSenderSettings()
		{
			//defaults
			SendDateAndTime = true;
			// Each default is the first entry of its table: "dd.MM.yyyy HH:mm:ss.fff", "." and
			// ";".
			DateAndTimeFormat = DateAndTimeFormats[0];

			// In the separator tables, column 0 is the display name and column 1 is the character
			// actually written. So [0, 1] takes the character of the first row.
			DecimalSeparator = DecimalSeparators[0, 1];

			DataSeparator = DataSeparators[0, 1];

			SendOnlyNewData = true;

			OutputStreamMode = 0;

			channelNames = new List<string>();
		}

		/// <summary>
		/// List of Date and Time formats
		/// </summary>
		public static string[] DateAndTimeFormats = { "dd.MM.yyyy HH:mm:ss.fff", "dd.MM.yyyy HH:mm:ss", "dd.MM.yyyy HH:mm:ss.fff", "HH:mm:ss.fff", "HH:mm:ss", "MM/dd/yyyy hh:mm:ss.ffftt", "MM/dd/yyyy hh:mm:sstt", "hh:mm:ss.ffftt", "hh:mm:sstt" , "dd.MM.yyyy[sep]HH:mm:ss.fff", "dd.MM.yyyy[sep]HH:mm:ss", "MM/dd/yyyy[sep]HH:mm:ss.fff", "MM/dd/yyyy[sep]HH:mm:ss", "dd:MM:yyyy:HH:mm:ss"  };

		/// <summary>
		/// List of Decimal Separators
		/// </summary>  
		public static string[,] DecimalSeparators = { { "dot", "." }, { "comma", "," }};

		/// <summary>
		/// LIst of Data Separators
		/// </summary>
		public static string[,] DataSeparators = { { "semicolon", ";" }, { "comma", "," }, { "tabulator", "\t" }, {"space", " "} };
	}
}

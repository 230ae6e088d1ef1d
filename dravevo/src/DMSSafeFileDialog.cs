/*
 * Shows a Windows Forms save dialog with six filter entries: Unicode CSV, Unicode TXT and ANSI
 * TXT, each in format 1 and 2. It preselects the entry remembered in the export settings. On OK it
 * returns the chosen path with export settings derived from the filter index: even entries give
 * Document settings and odd ones Excel, while entries 1 to 4 use Unicode and 5 and 6
 * Encoding.Default. The chosen index is stored as defaultFormat and saved, so the next call
 * preselects it.
 */
using dct;
using Microsoft.Win32;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace dravevo
{
	/// <summary>
	/// Describe new save files dialog
	/// </summary>
	public class DMSSafeFileDialog
	{
		private LngDictionary dictionary = null;
        private MainData mainData;

		/// <summary>
		/// Defaut save file dialog constructor
		/// </summary>
		/// <param name="dictionary"></param>
		public DMSSafeFileDialog(LngDictionary dictionary, MainData mainData)
		{
			this.dictionary = dictionary;
            this.mainData = mainData;
		}

		/// <summary>
		/// Shows save file dialog form
		/// </summary>
		public bool ShowWindow(string defaultfilename, out string filepath, out DataExportOptionsType exportSettings)
		{
			System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			// Filter indices are 1-based and follow this order, so every index check below depends
			// on it; reordering the entries changes which format each index selects.
			string dialogFilter = "Unicode CSV " + dictionary.Translate("Format") + " 1|*.csv|Unicode CSV " + dictionary.Translate("Format") + " 2|*.csv|" +
				"Unicode TXT " + dictionary.Translate("Format") + " 1|*.txt|Unicode TXT " + dictionary.Translate("Format") + " 2|*.txt|" +
				"ANSI TXT " + dictionary.Translate("Format") + " 1|*.txt|ANSI TXT " + dictionary.Translate("Format") + " 2|*.txt";
			saveFileDialog.Filter = dialogFilter;

			// Load settings
			exportSettings = new DataExportOptionsType(mainData);

			// Set default format
			if (exportSettings.defaultFormat > 0)
				saveFileDialog.FilterIndex = exportSettings.defaultFormat;

			// Set filename
			if (saveFileDialog.FilterIndex <= 2)
				saveFileDialog.FileName = defaultfilename + ".csv";
			else
				saveFileDialog.FileName = defaultfilename + ".txt";

			// The extension is picked from the preselected index before the dialog opens; for
			// example defaultFormat 5 gives the default name plus ".txt".
			if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				filepath = saveFileDialog.FileName;

				// Set export settings for document or excel
				if (saveFileDialog.FilterIndex == 2 || saveFileDialog.FilterIndex == 4
					|| saveFileDialog.FilterIndex == 6)
					exportSettings = new DataExportOptionsType(mainData, DataExportOptionsType.SettingsType.Document);
				else
					exportSettings = new DataExportOptionsType(mainData, DataExportOptionsType.SettingsType.Excel);

				// Set Unicode/ASCII settings
				if (saveFileDialog.FilterIndex <= 4)
					exportSettings.encoding = Encoding.Unicode;
				else
					exportSettings.encoding = Encoding.Default;
				exportSettings.defaultFormat = saveFileDialog.FilterIndex;
				exportSettings.SaveSettings();
				return true;
			}
			else
			{
				// On cancel both out values are still assigned, as the language requires: an empty
				// path and Excel settings with Unicode, and nothing is saved.
				filepath = "";
				exportSettings = new DataExportOptionsType(mainData, DataExportOptionsType.SettingsType.Excel);
				exportSettings.encoding = Encoding.Unicode;
				return false;
			}
		}
	}
}

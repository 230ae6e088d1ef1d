/*
 * Dialog that collects an event text and hands it to an EventLogger built from the job identifier,
 * main data and server passed in. The text box is cut back to 100 characters after each key
 * release. The OK button is enabled only while the text is not blank. A translated placeholder
 * text is cleared when the box gets focus. Saving trims the text and closes the window only if
 * something non-blank remains.
 */
using dct;
using System;
using System.Collections.Generic;
using System.Windows;

namespace dravevo
{
	public partial class EventLogger_AddEventToRecent : Window
	{
		LngDictionary dictionary = null;
		MainData mainData = null;
		EventLogger eventLogger = null;
		public EventLogger_AddEventToRecent(LngDictionary dictionary, MainData mainData, string jobIdentifier, string server)
		{
			InitializeComponent();
			Resources = dictionary.SetLanguage();
			this.dictionary = dictionary;
			this.mainData = mainData;
			eventLogger = new EventLogger(jobIdentifier, mainData, server);
		}
		private void tbEventText_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (tbEventText.Text.Length > 100)
				tbEventText.Text = tbEventText.Text.Remove(100);
		}

		private void tbEventText_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (!string.IsNullOrWhiteSpace(tbEventText.Text))
			{
				btnOK.IsEnabled = true;
			}
			else
				btnOK.IsEnabled = false;
		}

		private void tbEventText_GotFocus(object sender, RoutedEventArgs e)
		{
			if (tbEventText.Text == dictionary.Translate("NewEventOrComment"))
				tbEventText.Text = "";
		}

		private void SaveEvent()
		{
			// Strips trailing line breaks and spaces one at a time until neither is left. For
			// example, on Windows "ab \r\n" first loses the two-character newline and then the
			// space, leaving "ab".
			while (tbEventText.Text.Length > 0)
			{
				if (tbEventText.Text.EndsWith(Environment.NewLine))
					tbEventText.Text = tbEventText.Text.Remove(tbEventText.Text.Length - 2);
				else if (tbEventText.Text.EndsWith(" "))
					tbEventText.Text = tbEventText.Text.Remove(tbEventText.Text.Length - 1);
				else
				{
					break;
				}
			}
			if (!string.IsNullOrWhiteSpace(tbEventText.Text))
			{
				eventLogger.AddEventToRecentEvents(tbEventText.Text);
				Close();
			}
		}

		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			SaveEvent();
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}

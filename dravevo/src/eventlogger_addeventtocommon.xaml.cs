/*
 * A small dialog that adds one text to the job's common-events list through an EventLogger. While
 * typing, the text is held to 100 characters, and OK is enabled only for non-blank text. On OK,
 * trailing line breaks and spaces are stripped. If anything remains, it is added and the window
 * closes; otherwise the window stays open and nothing is saved.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace dravevo
{
    public partial class EventLogger_AddEventToCommon : Window
    {
        private dct.LngDictionary dictionary = null;
        private MainData mainData = null;
        private EventLogger eventLogger = null;        

        public EventLogger_AddEventToCommon(dct.LngDictionary dictionary, MainData mainData, string jobIdentifier, string server)
        {
            InitializeComponent();
            this.Resources = dictionary.SetLanguage();
            this.dictionary = dictionary;
            this.mainData = mainData;            
            this.eventLogger = new EventLogger(jobIdentifier, mainData, server);            
        }

        private void tbEventText_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Text beyond 100 characters is cut after each key; the caret position is not
            // adjusted.
            if (tbEventText.Text.Length > 100) tbEventText.Text = tbEventText.Text.Remove(100);
        }

        private void tbEventText_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // OK follows the text state after every key: it is disabled for empty or
            // whitespace-only input.
            if (!String.IsNullOrWhiteSpace(tbEventText.Text))
            {
                btnOK.IsEnabled = true;
            }
            else btnOK.IsEnabled = false;
        }

        private void tbEventText_GotFocus(object sender, RoutedEventArgs e)
        {
            if (tbEventText.Text == dictionary.Translate("NewEventOrComment")) tbEventText.Text = "";
        }

        private void SaveEvent()
        {
            // Strips mixed trailing "\r\n" pairs and spaces in any order. For example, "Pump start
            // \r\n" loses "\r\n" and then both spaces, leaving "Pump start".
            while (tbEventText.Text.Length > 0)
            {
                if (tbEventText.Text.EndsWith(Environment.NewLine)) tbEventText.Text = tbEventText.Text.Remove(tbEventText.Text.Length - 2);
                else if (tbEventText.Text.EndsWith(" ")) tbEventText.Text = tbEventText.Text.Remove(tbEventText.Text.Length - 1);
                else break;
            }
            // Text that is all whitespace after trimming leaves the window open with nothing
            // added.
            if (!String.IsNullOrWhiteSpace(tbEventText.Text))
            {
                eventLogger.AddEventToCommonEvents(tbEventText.Text);
                this.Close();
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            SaveEvent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

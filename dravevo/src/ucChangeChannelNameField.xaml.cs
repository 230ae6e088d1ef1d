/*
 * Shows one channel's name next to a box for editing its temporary translation, and lets the row
 * be selected. On load the label and the box are filled from the dictionary, and the box's text
 * becomes the baseline that edits are compared against. TextChangedFlag is true only while the box
 * differs from that baseline. GetNewTranslations writes to the dictionary only when the flag is
 * set. After a save, SavedChanges should be called so the current text becomes the new baseline.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace dravevo
    {
    /// <summary>
    /// Interaction logic for ucChangeChannelNameField.xaml
    /// </summary>
    public partial class ucChangeChannelNameField : UserControl
        {
        private ChannelType channel;
        private dct.LngDictionary dictionary;

        public ucChangeChannelNameField( ChannelType channel, dct.LngDictionary dictionary)
            {
            this.channel = channel;
            this.dictionary = dictionary;
            InitializeComponent();
            }


        public ChannelType Channel
            {
            get { return channel; }
            set { channel = value; }
            }

        bool isSelected = false;
        public bool TextChangedFlag { get; set; }

        public bool IsSelected
            {
            get { return isSelected; }
            set
                {
                isSelected = value;
                if (isSelected)
                    {
                    gdAll.Background = System.Windows.Media.Brushes.LightBlue;
                    cbSelect.IsChecked = true;
                    }
                else
                    {
                    gdAll.Background = System.Windows.Media.Brushes.Transparent;
                    cbSelect.IsChecked = false;
                    }
                }
            }

        String previousTempTranslation = "";
        public String GetNewTranslations()
            {
            // An unchanged row returns the last saved value and leaves the dictionary alone.
            if (!TextChangedFlag) return previousTempTranslation;
            return dictionary.AddOrUpdateTemporaryTranslation(channel.channelTranslations, tbNewName.Text);
            }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
            {
            // The label shows the channel's name as the dictionary resolves it, leaving out the
            // temporary translation, which is shown in the box instead.
            lblChannelName.Content = dictionary.ExcludeTranslationWithoutTemp(channel.channelTranslations, channel.name);

            previousTempTranslation = dictionary.ExcludeTranslationTemp(channel.channelTranslations);
            tbNewName.Text = previousTempTranslation;

            // The handler is attached only after the box holds the loaded value, so the flag
            // starts out false.
            tbNewName.TextChanged += tbNewName_TextChanged;
            }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
            {
            // Both the grid and the check box toggle through IsSelected, so the background and the
            // check mark stay in step.
            IsSelected = !isSelected;
            }

        private void cbSelect_Click(object sender, RoutedEventArgs e)
            {
            IsSelected = !isSelected;
            }

        private void tbNewName_TextChanged(object sender, TextChangedEventArgs e)
            {
            // Typing the text back to the baseline clears the flag, so an undone edit counts as no
            // change.
            if (tbNewName.Text != previousTempTranslation) TextChangedFlag = true;
            else TextChangedFlag = false;
            }

		public void SavedChanges()
            {
            // Makes the saved text the new baseline, so later edits are compared against it.
            previousTempTranslation = tbNewName.Text;
			TextChangedFlag = false;
            }

        private void tbNewName_PreviewKeyDown(object sender, KeyEventArgs e)
            {
            // A comma key press is marked handled, so the character never reaches the box, and a
            // translated message is shown.
            if (e.Key == Key.OemComma)
                {
                MessageBox.Show(dictionary.Translate("InvalidCharacter") + " - ','");
                e.Handled = true;
                }
            }
        }
    }

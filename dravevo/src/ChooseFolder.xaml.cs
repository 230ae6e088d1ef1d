/*
 * Modal dialog for choosing an existing folder by typing, browsing or restoring a default, with an
 * optional caller-captioned checkbox. OK closes only when the text names an existing directory.
 * ShowWindow then checks the directory again and returns its path with true, or an empty string
 * with false.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using dct;

namespace dravevo
{
    public partial class ChooseFolder : Window
    {
        string defaultFolder = "";
        bool done = false;
        LngDictionary dictionary;
        public ChooseFolder(string defaultFolder, string windowTitle, string headerText, LngDictionary dictionary)
        {
            this.defaultFolder = defaultFolder;
            this.dictionary = dictionary;
            InitializeComponent();
            this.Resources = dictionary.SetLanguage();

            Title = windowTitle;
            lblHeader.Content = headerText;
            // The default is prefilled only if it exists; btnDefault_Click restores it whether or
            // not it exists.
            if (Directory.Exists(defaultFolder)) tbBackupFolder.Text = defaultFolder;
        }

        public bool ShowWindow(out string folderPath, string checkBoxText, out bool checkBoxIsChecked)
        {
            // The checkbox is shown only for non-empty text, and its state is returned even when
            // the dialog was closed without OK.
            if (!String.IsNullOrEmpty(checkBoxText))
            {
                cbCheckBox.Content = checkBoxText;
                cbCheckBox.Visibility = Visibility.Visible;
            }
            ShowDialog();
            checkBoxIsChecked = (bool)cbCheckBox.IsChecked;
            if (done)
            {
                if (!String.IsNullOrEmpty(tbBackupFolder.Text))
                {
                    // Checked again after the dialog, so a folder removed after OK still gives
                    // false and an empty path.
                    if (Directory.Exists(tbBackupFolder.Text))
                    {
                        folderPath = tbBackupFolder.Text;
                        return true;
                    }
                }
            }
            folderPath = "";
            return false;
        }

        public bool ShowWindow(out string folderPath)
        {
            ShowDialog();
            if (done)
            {
                if (!String.IsNullOrEmpty(tbBackupFolder.Text))
                {
                    if (Directory.Exists(tbBackupFolder.Text))
                    {
                        folderPath = tbBackupFolder.Text;
                        return true;
                    }
                }
            }
            folderPath = "";
            return false;
        }
        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            // The default may be empty or missing; OK then refuses it with an error message.
            tbBackupFolder.Text = defaultFolder;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (Directory.Exists(tbBackupFolder.Text))
            {
                done = true;
                Close();
            }
            else System.Windows.MessageBox.Show("'" + tbBackupFolder.Text + "' " + dictionary.Translate("doesNotExist"), dictionary.Translate("Error"));
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.Description = dictionary.Translate("SelectFolder");
            // Browsing starts at the computer root, and the chosen path replaces the text only
            // when the user confirms.
            dlg.RootFolder = Environment.SpecialFolder.MyComputer;
            dlg.ShowNewFolderButton = true;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                tbBackupFolder.Text = dlg.SelectedPath;
            }
        }
    }
}

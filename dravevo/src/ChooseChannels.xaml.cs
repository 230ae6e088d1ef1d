/*
 * Modal dialog asking how channels are to be obtained: select them, import them from saved files,
 * or load them. The caller decides whether the import and load buttons are shown and enabled. Each
 * button stores its option and closes, and ShowWindow returns None if the window is closed any
 * other way.
 */
using dct;
using System.Windows;

namespace dravevo
{
    public partial class ChooseChannels : Window
    {
        public enum Option { None, SelectingChannels, ImportFromSavedFiles, Load }
        Option option = Option.None;

        LngDictionary dictionary;
        public ChooseChannels(LngDictionary dictionary)
        {
            this.dictionary = dictionary;
            InitializeComponent();
            // Language resources are applied after InitializeComponent and replace the window's
            // resources.
            this.Resources = dictionary.SetLanguage();
        }

        public Option ShowWindow(bool importFromSavedChannelsVisible, bool importFromSavedChannelsEnabled, bool loadVisible, bool loadEnabled)
        {
            // The enabled flag is applied only when the button is shown; a hidden button keeps its
            // previous IsEnabled.
            if (!importFromSavedChannelsVisible) btnImportFromFiles.Visibility = Visibility.Collapsed;
            else
            {
                btnImportFromFiles.Visibility = Visibility.Visible;
                btnImportFromFiles.IsEnabled = importFromSavedChannelsEnabled;
            }
            if (!loadVisible) btnLoad.Visibility = Visibility.Collapsed;
            else
            {
                btnLoad.Visibility = Visibility.Visible;
                btnLoad.IsEnabled = loadEnabled;
            }
            ShowDialog();
            return option;
        }

        private void btnSelectingChannels_Click(object sender, RoutedEventArgs e)
        {
            option = Option.SelectingChannels;
            Close();
        }

        private void btnImportFromFiles_Click(object sender, RoutedEventArgs e)
        {
            option = Option.ImportFromSavedFiles;
            Close();
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            option = Option.Load;
            Close();
        }
    }
}

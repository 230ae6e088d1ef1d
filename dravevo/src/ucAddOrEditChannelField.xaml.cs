/*
 * A WPF row that edits one channel: the constructor loads the channel's name, unit, user-name
 * translations and parameter text into the boxes, and builds default parameters when the channel
 * has none. The user name is edited one language at a time: switching CurrentLanguage folds the
 * box's text back into a "<shortCut>:<text>," string covering every language of the LngDictionary.
 * GetChannel validates the row, rejects a name that another row of the same ListView already uses,
 * and only then writes the values back into the ChannelListType it was given, so a failed check
 * leaves that object unchanged.
 */
using dct;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace dravevo
{
    /// <summary>
    /// One channel row of AddOrEditUnit: name, user name in the chosen language, unit, and (when
    /// opened) the channel parameters as written in the channel-list file
    /// ("Modbus,M_ID:1,M_F:4,M_R:10,DataType:int16,Visible:True").
    /// </summary>
    public partial class ucAddOrEditChannelField : UserControl
    {
        private readonly Window owner;
        private readonly LngDictionary dictionary;
        private readonly ChannelListType channel;
        private readonly ListView listView;
        /// <summary>
        /// Holds the user name for every language, while tbNameUser shows only the current one;
        /// StoreTranslation merges the box back into this string.
        /// </summary>
        private string translations; // "<shortCut>:<text>,..." of the user name
        /// <summary>
        /// -1 means no language is selected yet, so the StoreTranslation that the first
        /// CurrentLanguage set calls returns without touching translations.
        /// </summary>
        private int currentLanguage = -1;

        public ucAddOrEditChannelField(Window owner, ResourceDictionary resources, MainData mainData, LngDictionary dictionary, UnitListType unit, List<UnitListType> unitList, ChannelListType channel, ListView listView)
        {
            InitializeComponent();
            this.Resources = resources;
            this.owner = owner;
            this.dictionary = dictionary;
            this.channel = channel;
            this.listView = listView;
            translations = channel.nameUser ?? "";
            tbName.Text = channel.name ?? "";
            tbUnit.Text = channel.unit ?? "";
            lblType.Content = channel.channelType.ToString();
            // a new channel starts with its type keyword and the default parameters
            if (string.IsNullOrWhiteSpace(channel.parameters))
            {
                // Standard gets no keyword, mCTU is written as "MCTU,", and every other type uses
                // its enum name; for example, Modbus with ModbusUnitId 1 gives "Modbus,M_ID:1,"
                // followed by the defaults.
                string keyword = channel.channelType == ChannelListType.TypeOfChannel.Standard ? "" :
                    channel.channelType == ChannelListType.TypeOfChannel.mCTU ? "MCTU," : channel.channelType + ",";
                if (channel.channelType == ChannelListType.TypeOfChannel.Modbus || channel.channelType == ChannelListType.TypeOfChannel.ModbusOutput)
                    keyword += "M_ID:" + channel.ModbusUnitId + ",";
                tbParameters.Text = keyword + UnitList.GetDefaultChannelParameters();
            }
            else
                tbParameters.Text = channel.parameters;
            // Set last, after translations is loaded, so the box shows the dictionary's language;
            // currentLanguage is still -1 here, so nothing is stored first.
            CurrentLanguage = dictionary.GetLanguage();
        }

        public bool IsOpened
        {
            get { return tbParameters.Visibility == Visibility.Visible; }
            set
            {
                tbParameters.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                btnOpen.IsChecked = value;
            }
        }

        public string ChannelName
        {
            get { return lblChannelName.Content as string; }
            set { lblChannelName.Content = value; }
        }

        // index in dictionary.GetLanguageList() of the user name shown for editing
        public int CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                // Stores the text typed for the old language before the index changes, or that
                // text would be lost.
                StoreTranslation();
                currentLanguage = value;
                tbNameUser.Text = value < 0 ? "" : dictionary.ShowTranslation(translations, "", value);
            }
        }

        // the edited user name into the translation string of the current language
        private void StoreTranslation()
        {
            List<LangType> languages = dictionary.GetLanguageList();
            if (currentLanguage < 0 || currentLanguage >= languages.Count) return;
            string result = "";
            // Rebuilds the string over all languages, and empty texts are dropped, so clearing the
            // box removes that language; with languages en and de, current 1 and box "Druck", an
            // en text of "Pressure" gives "en:Pressure,de:Druck,".
            for (int j = 0; j < languages.Count; j++)
            {
                string text = j == currentLanguage ? tbNameUser.Text.Trim() : dictionary.ShowTranslation(translations, "", j);
                if (!string.IsNullOrEmpty(text)) result += languages[j].shortCut + ":" + text + ",";
            }
            translations = result;
        }

        // false (with a message) for an invalid name/unit/parameters or a name another row has
        public bool GetChannel(out ChannelListType channel)
        {
            channel = null;
            // Stores first so the check and the saved nameUser include the text still in the box.
            StoreTranslation();
            string name = tbName.Text.Trim();
            string parameters = tbParameters.Text.Trim();
            // The fields are checked as one semicolon-separated line in the channel-list layout; a
            // ';' inside the parameters would split that line into extra fields, so it is refused
            // on its own.
            if (!UnitList.CheckChannelListText(name + ";" + tbUnit.Text.Trim() + ";" + translations + ";" + parameters) || parameters.Contains(";"))
            {
                // Opens the parameters box so the user can see the text that failed.
                IsOpened = true;
                MessageBox.Show(owner, ChannelName + ": " + dictionary.Translate("WrongParameters!"), dictionary.Translate("Error"));
                return false;
            }
            // Compares trimmed names without case against every other row of the same ListView, so
            // "Temp" and "temp " clash.
            if (listView.Items.OfType<ucAddOrEditChannelField>().Any(x => x != this && x.tbName.Text.Trim().ToLower() == name.ToLower()))
            {
                MessageBox.Show(owner, ChannelName + ": " + dictionary.Translate("DuplicateChannelName"), dictionary.Translate("Error"));
                return false;
            }
            // Only reached after both checks pass, so the channel is written only on success.
            this.channel.name = name;
            this.channel.unit = tbUnit.Text.Trim();
            this.channel.nameUser = translations;
            this.channel.nameTranslated = dictionary.ExcludeTranslation(translations, name);
            this.channel.parameters = parameters;
            this.channel.IsVisible = UnitList.GetVisibilityFromParameters(parameters);
            // The type keyword is the first comma-separated field of the parameters.
            this.channel.channelType = UnitList.GetChannelType(parameters.Split(',')[0]);
            channel = this.channel;
            return true;
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool; null is treated as closed.
            IsOpened = btnOpen.IsChecked == true;
        }
    }
}

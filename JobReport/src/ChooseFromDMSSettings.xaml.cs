/*
 * A modal dialog listing saved LDData settings files so one can be chosen for loading. The
 * constructor deserializes each given file that exists, logs and skips those that fail, and lists
 * each one's WindowTitle in lvSaves. Load stores the selected entry's path and data; ShowWindow
 * returns them with true, or false when nothing was chosen.
 */
using dravevo;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;

namespace JobReport
{
    /// <summary>
    /// Interaction logic for ChooseFromDMSSettings.xaml
    /// </summary>
    public partial class ChooseFromDMSSettings : Window
    {
        private string? filepathOut;
        private LDData? ldDataOut = null;
        /// <summary>
        /// Index order matches lvSaves items, since both are filled in the same loop order;
        /// btnLoad_Click relies on this.
        /// </summary>
        private List<Saves> saves = new List<Saves>();

        public ChooseFromDMSSettings(List<string> filepaths, MainData mainData)
        {
            foreach(string filepath in filepaths)
            {
                if (System.IO.File.Exists(filepath))
                {
                    try
                    {
                        LDData ldData = Serialization.DeserializeObject<LDData>(filepath);
                        saves.Add(new Saves
                        {
                            filepath = filepath,
                            ldData = ldData
                        });
                    }
                    catch (Exception ex)
                    {
                        MyLog.Write(mainData, "ChooseFromDMSSettings: " + ex.Message);
                    }
                }
            }

            // The list is filled first; lvSaves can only be used after InitializeComponent.
            InitializeComponent();

            foreach(Saves save in saves)
            {
                lvSaves.Items.Add(save.ldData.WindowTitle);
            }
        }

        public bool ShowWindow(out string? filepath, out LDData? ldData)
        {
            this.ShowDialog();
            filepath = this.filepathOut;
            ldData = this.ldDataOut;
            // False when the window was closed without Load, or Load was pressed with nothing
            // selected.
            if (ldData == null) return false;
            return true;
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // With no selection, Load just closes and leaves both outputs unset.
            if (!(lvSaves.SelectedIndex == -1))
            {
                filepathOut = saves[lvSaves.SelectedIndex].filepath;
                ldDataOut = saves[lvSaves.SelectedIndex].ldData;
            }

            this.Close();
        }

        /// <summary>
        /// Pairs each file path with its deserialized data so a list position yields both.
        /// </summary>
        private struct Saves
        {
            public string filepath;
            public LDData ldData;
        }
    }
}

/*
 * Saves the ldData and jobData handed to the constructor in one of three ways, each behind its own
 * button; the window stays open after a save until Close is clicked. The DMS and .cfg routes both
 * wrap the same pair in a DMSSaves object. The first passes it to LoadSaveWindow2 with the job
 * settings folder, and the second serializes it to a file the user picks. The WITSML route
 * converts the well parameters and all pumping schedules with the unit system chosen by the file
 * filter.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using dravevo;

namespace WellboreView3D
{
    /// <summary>
    /// Saves a job design, the counterpart of LoadJobDesign: into the DMS saves (Job Settings
    /// folder), into a .cfg file (settings and job data) or as a WITSML package (well and all
    /// pumping schedules, metric or imperial).
    /// </summary>
    public partial class SaveJobDesign : Window
    {
        private MainData mainData;
        private LDData ldData;
        private JobData jobData;
        private dct.LngDictionary dictionary;
        private UnitConverter unitConverter;

        public SaveJobDesign(MainData mainData, LDData ldData, JobData jobData, dct.LngDictionary dictionary, UnitConverter unitConverter)
        {
            this.mainData = mainData;
            this.ldData = ldData;
            this.jobData = jobData;
            this.dictionary = dictionary;
            this.unitConverter = unitConverter;
            InitializeComponent();
        }

        private void btnSaveToDMS_Click(object sender, RoutedEventArgs e)
        {
            DMSSaves dmsSave = new DMSSaves() { ldData = ldData, jobData = jobData };
            // LoadSaveWindow2 runs in Save mode on the DMSSaves object, and setting this window as
            // its owner keeps it in front.
            LoadSaveWindow2 lsw2 = new LoadSaveWindow2(LoadSaveWindow2.LsOption.Save, dmsSave, dictionary, Path.Combine(mainData.mainDirectoryPath, Globals.JobSettingsFolder));
            lsw2.Owner = this;
            lsw2.ShowWindow();
        }

        private void btnSaveToFile_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog() { FileName = "JobData.cfg", DefaultExt = ".cfg", Filter = "Config files (*.cfg)|*.cfg" };
            // ShowDialog returns a nullable bool, so both false and null count as a cancel and
            // nothing is written.
            if (dialog.ShowDialog(this) != true) return;
            Serialization.SerializeObject(dialog.FileName, new DMSSaves() { ldData = ldData, jobData = jobData });
        }

        private void btnSaveToWitsml_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog() { FileName = "JobSettings.zip", DefaultExt = ".zip" };
            // entry 1 metric, entry 2 imperial
            dialog.Filter = "WITSML package (" + dictionary.Translate("metric") + ")|*.zip|WITSML package (" + dictionary.Translate("imperial") + ")|*.zip";
            if (dialog.ShowDialog(this) != true) return;

            // FilterIndex counts from 1, so 2 is the imperial entry; any other index gives metric
            // units.
            WITSML.Units units = new WITSML.Units(unitConverter, dialog.FilterIndex == 2 ? WITSML.enums.UnitSystems.Imperial : WITSML.enums.UnitSystems.Metric);
            // A missing schedule object or list is replaced by an empty list, so the converter
            // always receives a list; the export then carries the well with no schedules.
            List<List<PumpingScheduleType.PumpingStageType>> schedules = jobData.PumpingSchedule != null && jobData.PumpingSchedule.Schedules != null ? jobData.PumpingSchedule.Schedules : new List<List<PumpingScheduleType.PumpingStageType>>();
            WITSML.ConvertFromDms exportManager = new WITSML.ConvertFromDms(jobData.WellParameters, schedules, units);
            // The package file is created only when AllToWitsml reports success; otherwise the
            // user sees the error message and no file is written.
            if (exportManager.AllToWitsml(out WITSML.dto.WitsmlPackage witsmlPackage))
                WITSML.WitsmlFile.CreateWitsmlPackage(witsmlPackage, dialog.FileName);
            else
                MessageBox.Show(dictionary.Translate("InvalidData"), dictionary.Translate("Error"));
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Runs a modal dialog that loads a job's data from one of four sources: a saved DMS entry, a .cfg,
 * .xml or .zip file, a job database, or a job planner catalog. The loaded data goes into the
 * shared jobData and ldData fields. A handler that succeeds sets done and moves tcMain to its
 * second tab. ShowWindow blocks on the dialog, then copies those fields, the database and job
 * indexes, the planner selection and three checkbox states into its out parameters. WITSML .xml
 * and .zip input goes through LoadFromXml, which both the file path and the planner path use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using dravevo;

namespace WellboreView3D
{
    public partial class LoadJobDesign : Window
    {
        private dravevo.MainData mainData;

        private dct.LngDictionary dictionary;

        /// <summary>
        /// Starts as an empty JobData so the XML and database loaders can set its properties one by
        /// one; the DMS and .cfg loaders replace the whole object instead.
        /// </summary>
        private JobData jobData = new JobData();

        /// <summary>
        /// Stays -1 unless a job is picked from a database whose ip equals this machine's name.
        /// </summary>
        private int selectedDbIndex = -1;

        private int selectedJobIndex = -1;

        /// <summary>
        /// Set to true by each successful load and returned by ShowWindow and the public
        /// LoadFromJobPlanner. Nothing in this class sets it back to false.
        /// </summary>
        private bool done = false;

        public LoadJobDesign(dravevo.MainData mainData, dct.LngDictionary dictionary, List<DatabaseType> dbList, List<ServerIpAndPortType> serverList, JobData jobData, UnitConverter unitConverter)
        {
            // Calls WarmUp on a separate task that is started but never awaited, so window
            // construction does not wait for it.
            new System.Threading.Tasks.Task(() => { WITSML.WitsmlFile.WarmUp(); }).Start();

            this.mainData = mainData;
            this.dictionary = dictionary;
            this.dbList = dbList;
            this.serverList = serverList;
            this.unitConverter = unitConverter;
            InitializeComponent();
        }

        private List<DatabaseType> dbList;

        private List<ServerIpAndPortType> serverList;

        private LDData ldData;

        private UnitConverter unitConverter;

        private WITSML.Parser parser = null;

        private catalog.dto.JobPlannerItem jobPlannerItem = null;

        /// <summary>
        /// selectedCrew and selectedStage, like jobPlannerItem, are only set when a job planner
        /// file loads successfully.
        /// </summary>
        private string selectedCrew = "";

        private int selectedStage = -1;

        

        public bool ShowWindow(MainWindow.Modes mode, out LDData lddata, out JobData jobData, out catalog.dto.JobPlannerItem jobPlannerItem, out string selectedCrew, out int selectedStage, out int selectedDbIndex, out int selectedJobIndex, out bool loadWellParameters, out bool loadPumpingSchedule, out bool loadJobProperties)
        {
            // Any mode other than the enum's default value shows the pumping schedule checkbox.
            // The default mode hides and unchecks it, which forces loadPumpingSchedule to false.
            if (mode != default(MainWindow.Modes))
            {
                cbLoadPumpingSchedule.Visibility = Visibility.Visible;
            }
                else
            {
                cbLoadPumpingSchedule.Visibility = Visibility.Collapsed;
                cbLoadPumpingSchedule.IsChecked = false;
            }
            
            // ShowDialog blocks until the window closes, so every out value below reflects what
            // the button handlers left behind.
            this.ShowDialog();

            lddata = ldData;
            // After Cancel this is null, because btnCancel_Click clears jobData.
            jobData = this.jobData;
            selectedDbIndex = this.selectedDbIndex;
            selectedJobIndex = this.selectedJobIndex;
            loadWellParameters = cbLoadWellParameters.IsChecked.Value;
            loadPumpingSchedule = cbLoadPumpingSchedule.IsChecked.Value;
            loadJobProperties = cbLoadJobProperties.IsChecked.Value;
            jobPlannerItem = this.jobPlannerItem;
            selectedCrew = this.selectedCrew;
            selectedStage = this.selectedStage;

            return done;
        }

        /// <summary>
        /// Loads a planner job without ever showing the window. It returns done rather than the
        /// private overload's result, and hands back jobData even if a load only partly succeeded.
        /// </summary>
        public bool LoadFromJobPlanner(catalog.Catalog catalog, catalog.dto.JobPlannerItem job, string crew, int stage, out JobData jobData)
        {
            LoadFromJobPlanner(catalog, job, crew, stage);
            jobData = this.jobData;

            return done;
        }

        /// <summary>
        /// Loads from a saved settings entry.
        /// </summary>
        private void btnLoadFromDMS_Click(object sender, RoutedEventArgs e)
        {
            // load settings - SAVES
            string mainDirectoryPath = System.IO.Path.Combine(mainData.mainDirectoryPath, dravevo.Globals.JobSettingsFolder);
            dravevo.DMSSaves dmsSave = new dravevo.DMSSaves();
            dravevo.LoadSaveWindow2 lsw2 = new dravevo.LoadSaveWindow2(dravevo.LoadSaveWindow2.LsOption.Load, dmsSave, dictionary, mainDirectoryPath);
            lsw2.Owner = this;
            bool selected = false;
            dmsSave = lsw2.ShowWindow(out selected);
            if (selected)
            {
                // Unlike LoadFromCfg, this path only requires the save object itself to be
                // non-null, so a null jobData inside it is accepted.
                if (dmsSave != null)
                {
                    ldData = dmsSave.ldData;
                    jobData = dmsSave.jobData;
                    tcMain.SelectedIndex = 1;
                    done = true;
                }                
                else
                {
                    MessageBox.Show(dictionary.Translate("InvalidData"), dictionary.Translate("Error"));
                }
            }
        }

        private void btnLoadFromFile_Click(object sender, RoutedEventArgs e)
        {
            // load settings - WITSML FILE            
            string mainDirectoryPath = System.IO.Path.Combine(mainData.mainDirectoryPath, dravevo.Globals.JobSettingsFolder);
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.InitialDirectory = mainDirectoryPath;
            openFileDialog1.Multiselect = true;
            openFileDialog1.DefaultExt = "xml";
            // Offers .xml, .zip and .cfg files together; the branch below is chosen by the
            // extension of the first selected file only.
            openFileDialog1.Filter = "*.xml;*.zip;*.cfg|*.xml;*.zip;*.cfg";
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string path = openFileDialog1.FileName;
                string extenstion = System.IO.Path.GetExtension(path).ToLower();

                if (extenstion == ".cfg")
                {
                    // A .cfg load uses only the first selected file, even when several are
                    // selected.
                    if (LoadFromCfg(path))
                    {
                        tcMain.SelectedIndex = 1;
                        done = true;
                    }
                }
                else if ((extenstion == ".xml") || (extenstion == ".zip"))
                {
                    // Passes all selected names, but LoadFromXml decides zip versus xml from the
                    // first name alone.
                    if (LoadFromXml(openFileDialog1.FileNames, -1))
                    {
                        tcMain.SelectedIndex = 1;
                        done = true;
                    }
                }

            }
        }

        private bool LoadFromCfg(string filePath)
        {
            // A .cfg file holds the same serialized DMSSaves object that the DMS save dialog
            // returns. It is accepted only when its jobData is non-null, while ldData may be null.
            dravevo.DMSSaves dmsSave = dravevo.Serialization.DeserializeObject<dravevo.DMSSaves>(filePath);

            if (dmsSave != null)
            {
                if (dmsSave.jobData != null)
                {
                    ldData = dmsSave.ldData;
                    jobData = dmsSave.jobData;
                    tcMain.SelectedIndex = 1;
                    return true;
                }
            }

            MessageBox.Show(dictionary.Translate("InvalidData"), dictionary.Translate("Error"));
            return false;
        }


        private bool LoadFromXml(string[] filePaths, int stage = -1)
        {
            bool ok = false;
            // The folder gets a unique name from a GUID in N format (32 hex digits without
            // dashes). It is only created on disk for zip input.
            string tmpDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            try
            {
                WITSML.dto.WitsmlPackage package = new WITSML.dto.WitsmlPackage();
                string extenstion = Path.GetExtension(filePaths[0]).ToLower();

                // For a zip, only the first path is extracted; any other paths are ignored.
                if (extenstion.Equals(".zip"))
                {
                    Directory.CreateDirectory(tmpDir);
                    System.IO.Compression.ZipFile.ExtractToDirectory(filePaths[0], tmpDir);
                    // Searches subfolders too. Files whose object type is Unknown are skipped, and
                    // each readable file is merged into the same package through the ref
                    // parameter.
                    foreach (var filePath in Directory.GetFiles(tmpDir, "*.xml", SearchOption.AllDirectories))
                    {
                        WITSML.enums.WitsmlObjectType objectType = WITSML.WitsmlFile.GetObjectType(filePath);
                        if (objectType != WITSML.enums.WitsmlObjectType.Unknown)
                        {
                            WITSML.WitsmlFile.ReadFromFile(filePath, ref package);
                        }
                    }
                }
                else if (extenstion.Equals(".xml"))
                {
                    foreach (var filePath in filePaths)
                    {
                        WITSML.enums.WitsmlObjectType objectType = WITSML.WitsmlFile.GetObjectType(filePath);
                        if (objectType != WITSML.enums.WitsmlObjectType.Unknown)
                        {
                            WITSML.WitsmlFile.ReadFromFile(filePath, ref package);
                        }
                    }
                }

                // Parsed values come out in the metric system, converted through the dialog's
                // unitConverter.
                WITSML.Units u = new WITSML.Units(unitConverter, WITSML.enums.UnitSystems.Metric);
                WITSML.Parser parser = new WITSML.Parser(u);

                // WELL SETUP
                WellParameters wp = new WellParameters();
                string err;
                // Warnings are only shown when parsing succeeds but still reports text. In either
                // case wp, possibly only partly filled, is stored on the next line.
                if (parser.ToWellParameters(package, wp, out err))
                {
                    if (!string.IsNullOrEmpty(err))
                    {
                        MessageBox.Show("Errors importing WITSML file: " + err, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
                jobData.WellParameters = wp;


                DB db = new DB(mainData);
                // Any earlier pumping schedule is dropped, even when the package has no
                // stimulation job.
                jobData.PumpingSchedule = new PumpingScheduleType(db);

                if (package.StimJob != null)
                {
                    // The fluid and proppant tables are read from the WellboreView data folder,
                    // and only when a stimulation job is present to convert into stages.
                    string ff = System.IO.Path.Combine(mainData.mainDirectoryPath, dravevo.Globals.WellboreViewDataFolder, dravevo.Globals.FluidDataFilename);
                    FluidTableType fluidTable = new FluidTableType(ff);

                    string pf = System.IO.Path.Combine(mainData.mainDirectoryPath, dravevo.Globals.WellboreViewDataFolder, dravevo.Globals.ProppantDataFilename);
                    ProppantTableType proppantTable = new ProppantTableType(pf);

                    // PUMPING SCHEDULE
                    var schedules = parser.ToStages(package.StimJob, fluidTable, proppantTable, wp, out err);
                    if (!string.IsNullOrEmpty(err))
                    {
                        MessageBox.Show("Error importing WITSML file: " + err, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }

                    jobData.PumpingSchedule.Schedules = schedules;
                }

                // Guarantees SelectedSchedule is never null for callers, even when no stages were
                // imported.
                if (jobData.PumpingSchedule.SelectedSchedule == null)
                    jobData.PumpingSchedule.SelectedSchedule = new List<PumpingScheduleType.PumpingStageType>();

                // A lifted comparison: if any link in the chain is null, it is false. The default
                // stage of -1 is never greater. For example, stage 5 with 3 schedules shows the
                // message, but the load still counts as successful.
                if (stage > jobData?.PumpingSchedule?.Schedules?.Count)
                    MessageBox.Show(dictionary.Translate("FileDoesntContainPumpingScheduleForSelectedStage"), dictionary.Translate("Error"));

                ok = true;



            }
            catch (Exception ex)
            {
                // Any exception makes the method return false. Changes already made to jobData,
                // such as the new WellParameters, remain.
                MessageBox.Show("Error importing WITSML file: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // Runs on success and on failure, deleting the extracted zip contents recursively.
                if (Directory.Exists(tmpDir))
                    Directory.Delete(tmpDir, true);
            }

            return ok;
        }


        private void btnLoadFromJob_Click(object sender, RoutedEventArgs e)
        {
            dravevo.ReadDatabases rd = new dravevo.ReadDatabases(dbList, serverList, mainData,dictionary);
            int selectedDbIndex;
            int selectedJobIndex;
            // The dialog may return a changed database list, which replaces dbList. An index of -1
            // means nothing was chosen.
            dbList = rd.ShowWindow(this, true, out selectedDbIndex, out selectedJobIndex);
            if (selectedDbIndex != -1 && selectedJobIndex != -1)
            {
                dravevo.DB db = new dravevo.DB(dravevo.DB.GetConnectionString(dbList[selectedDbIndex].ip, mainData), mainData);

                dravevo.WellParameters wp;
                // If reading fails, the job gets an empty WellParameters instead of keeping the
                // previous ones.
                if (db.ReadWellParameters(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, out wp))
                    jobData.WellParameters = wp;
                else
                    jobData.WellParameters = new dravevo.WellParameters();

                var schedule = new dravevo.PumpingScheduleType(db);
                // The schedule object is stored either way. On a failed read its SelectedSchedule
                // is reset to an empty list.
                if (schedule.ReadPumpingSchedule(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier))
                {
                    jobData.PumpingSchedule = schedule;

                }
                else
                {
                    jobData.PumpingSchedule = schedule;
                    jobData.PumpingSchedule.SelectedSchedule = new List<dravevo.PumpingScheduleType.PumpingStageType>();
                }

                JobProperties JP = new JobProperties(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, mainData, dbList[selectedDbIndex].ip);
                List<JobProperties.PropertyType> JPproperties;
                // If the properties cannot be read, jobData.Constants keeps whatever it held
                // before.
                if (JP.TryReadJobProperties(out JPproperties))
                {
                    jobData.Constants = MainWindow.ParseConstantFromProperties(JPproperties, mainData, dictionary);
                }

                // The indexes are only exposed for the local machine's database; for any other
                // server they keep their earlier values, initially -1.
                if (dbList[selectedDbIndex].ip == Environment.MachineName)
                {
                    this.selectedDbIndex = selectedDbIndex;
                    this.selectedJobIndex = selectedJobIndex;
                }
                
                done = true;
                tcMain.SelectedIndex = 1;
            }

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // done is left unchanged, so ShowWindow can still return true while handing out a null
            // jobData.
            jobData = null;
            this.Close();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnLoadFromCloud_Click(object sender, RoutedEventArgs e)
        {
            CatalogUI.SelectJob ui = new CatalogUI.SelectJob(mainData, dictionary, true, true, true);
            ui.Owner = this;

            if (ui.ShowWindow(out catalog.dto.JobPlannerItem job, out string crew, out int stage))
            {
                catalog.Catalog c = new catalog.Catalog(dravevo.Constants.DMS_MAIN_FOLDER);
                // The result is ignored here; on success the overload has already set done and
                // switched the tab.
                LoadFromJobPlanner(c, job, crew, stage);
            }
        }

        private bool LoadFromJobPlanner(catalog.Catalog catalog, catalog.dto.JobPlannerItem job, string crew, int stage)
        {
            string path;
            // A job with no file list stops here with an error message.
            if (job.Files == null)
            {
                MessageBox.Show(dictionary.Translate("LoadingJobFromJobPlannerError.MissingJobFile!"), dictionary.Translate("Error"));
                return false;
            }

            // Goes through the job's files in order and stops at the first one that resolves to a
            // local zip of XML files and loads. Files that fail are skipped, and LoadFromXml may
            // show its own error for each. If no file qualifies, the method returns false.
            foreach (var file in job?.Files)
            {
                if (catalog.GetFilelLocalPath(file, out path))
                {
                    if (global::catalog.Catalog.IsZipWithXmlFiles(path))
                    {
                        if (LoadFromXml(new string[] { path }, stage))
                        {
                            jobPlannerItem = job;
                            selectedCrew = crew;
                            selectedStage = stage;
                            done = true;
                            tcMain.SelectedIndex = 1;
                            return true;
                        }
                    }
                }
            }

            return false;
        }
    }
}

using dct;
using dravevo;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace WellboreView3D
{
    /// <summary>
    /// Start, settings and job data of the wellbore view, and the parts of the job simulation that
    /// touch the database (MainWindow.xaml.cs holds the generator itself).
    /// </summary>
    public partial class MainWindow : Window
    {
        // BHC must stay first: default(Modes) is read as BHC (no pumping schedule)
        public enum Modes { BHC, BHP, JobSimulation, OLD_TREATMENT, Wv2 }

        // input channels of the bottom-hole calculation and the channels it saves
        public class ChannelListsType
        {
            public bool listsChanged = false;
            public List<ChannelViewType> toReadFromDatabase = new List<ChannelViewType>();
            public List<ChannelType> toSaveInDatabase = new List<ChannelType>();
        }

        // one input record: time + [slurry total, proppant total, flow rate] in the units of toReadFromDatabase
        public class dataFromSqlType
        {
            public DateTime dateTime;
            public float[] data;
        }

        // job property key of the pumping mode (the other constants use SpecialBookmarks keys)
        private const string PUMPING_MODE = "Pumping_Mode";

        public dct.LngDictionary dictionary = new dct.LngDictionary(Application.Current.Resources);
        private string dmsConfigFilepath = "";
        public string primaryServer = "";
        private string selectedJob = "";
        private string settingsFilepath = "";
        private dravevo.MainData mainData = null;
        private dravevo.LDData ldData = null;
        private dravevo.JobData jobData = null;
        public Modes mode = Modes.BHC;
        private List<dravevo.DatabaseType> dbList = new List<dravevo.DatabaseType>();
        private int selectedDbIndex = -1;
        private int selectedJobIndex = -1;
        private List<dravevo.ServerIpAndPortType> serverList = new List<dravevo.ServerIpAndPortType>();
        private dravevo.Checker.Statuses licStatus = new dravevo.Checker.Statuses();
        private dravevo.UnitConverter unitConverter = null;
        private dravevo.WellboreData wellboreData = null;
        private ChannelListsType channelLists = new ChannelListsType();
        private List<string> dataToWriteToSQL = new List<string>();
        private bool overwriteData = false;
        private Point rightClickMousePosition;
        // the record GenerateInputRecord made last; GenerateOutputRecord reports it
        private dravevo.WellboreData.InputRecord lastInputRecord = null;
        // its slurry total (the model overwrites the record's dischargeTotal with its own volume)
        private double lastSlurryTotal = 0;

        public MainWindow()
        {
            // Each argument is matched by its prefix; the first matching branch wins.
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                if (arg.StartsWith(Constants.DMSCONFIG))
                {
                    string str = arg.Remove(0, Constants.DMSCONFIG.Length);
                    if (File.Exists(str)) dmsConfigFilepath = str;
                }
                else if (arg.StartsWith(Constants.PRIMARYSERVER))
                    primaryServer = arg.Remove(0, Constants.PRIMARYSERVER.Length);
                else if (arg.StartsWith(Constants.SELECTEDJOB))
                    selectedJob = arg.Remove(0, Constants.SELECTEDJOB.Length).Trim('"');
                else if (arg.StartsWith(Constants.WV_MODE))
                {
                    string str = arg.Remove(0, Constants.WV_MODE.Length);
                    if (str == Constants.WV_BHP) mode = Modes.BHP;
                    else if (str == Constants.WV_JS) mode = Modes.JobSimulation;
                    else mode = Modes.BHC;
                }
                else if (arg.StartsWith(Constants.VIEWMODE))
                {
                    // older form: ViewMode:bhc
                    if (arg.Remove(0, Constants.VIEWMODE.Length) == Constants.BHC) mode = Modes.BHC;
                }
            }
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Without a DMS config there is no database to work with, so the window closes.
            if (string.IsNullOrEmpty(dmsConfigFilepath))
            {
                Close();
                return;
            }
            mainData = new SaveLoadMainData().Load(dmsConfigFilepath);
            MyLog.Write(mainData, "Program start");
            Application.Current.Resources = dictionary.SetLanguage(mainData.language);

            string licenseFile = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, mainData.licenseFilename);
            // An invalid licence leaves the program in its demo mode (no job data generated).
            Checker.Access(mainData, licenseFile, Checker.Options.None, out licStatus);

            // settings per mode: cfg/wvc.cfg, wvp.cfg or wvs.cfg, holding ldData and jobData
            string settingsFilename = mode == Modes.BHP ? MyGlobals.defaultSettingsFilenameBHP : mode == Modes.JobSimulation ? MyGlobals.defaultSettingsFilenameJS : MyGlobals.defaultSettingsFilenameBHC;
            settingsFilepath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, settingsFilename);
            if (File.Exists(settingsFilepath))
            {
                DMSSaves saves = Serialization.DeserializeObject<DMSSaves>(settingsFilepath);
                if (saves != null)
                {
                    ldData = saves.ldData;
                    jobData = saves.jobData;
                }
            }
            if (ldData == null) ldData = new LDData();
            if (ldData.bottomHoleSettings == null) ldData.bottomHoleSettings = new BottomHoleSettings();
            if (jobData == null) jobData = new JobData();
            if (jobData.WellParameters == null) jobData.WellParameters = new WellParameters();
            if (jobData.PumpingSchedule == null) jobData.PumpingSchedule = new PumpingScheduleType(new DB(mainData));
            if (jobData.Constants == null) jobData.Constants = new JobConstantData();

            Title = dictionary.Translate(mode == Modes.BHP ? "BHP" : mode == Modes.JobSimulation ? "JobSimulation" : "BHC") + (licStatus.valid ? "" : " - " + dictionary.Translate("DemoMode"));

            // the job given as "ip;identifier", else the local job list
            dbList = new List<DatabaseType>();
            string[] words = selectedJob.Split(';');
            string ip = words.Length == 2 ? words[0] : Environment.MachineName;
            DB db = new DB(DB.GetConnectionString(ip, mainData), mainData);
            dbList.Add(new DatabaseType() { ip = ip, port = mainData.SQLServerName, jobList = db.ReadJobList() });
            selectedDbIndex = 0;
            selectedJobIndex = words.Length == 2 ? dbList[0].jobList.FindIndex(x => x.identifier == words[1]) : -1;
            if (selectedJobIndex == -1) selectedDbIndex = -1;

            unitConverter = new UnitConverter(DB.GetConnectionString(ip, mainData), mainData.SQLDatabaseName, nameof(UnitConverter));
            unitConverter.ReadDefaultUnitsAndUpdate(mainData);

            // the well parameters of the selected job win over the saved ones
            if (selectedDbIndex != -1 && db.ReadWellParameters(dbList[selectedDbIndex].jobList[selectedJobIndex].identifier, out WellParameters wp) && wp != null)
                jobData.WellParameters = wp;

            if (mode == Modes.JobSimulation)
                InitJobSim();
            else
                gdJobSimulation.Visibility = Visibility.Collapsed;

            // The first start with an empty well opens the job settings at once.
            if (jobData.WellParameters.DeviationData == null || jobData.WellParameters.DeviationData.Count == 0)
                JobSettings(true);
            else
                Recalculate();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mainData != null) SaveSettings();
        }

        private void SaveSettings()
        {
            Serialization.SerializeObject(settingsFilepath, new DMSSaves() { ldData = ldData, jobData = jobData });
        }

        /// <summary>
        /// Opens the job settings dialog; on OK keeps its job data, writes it to the selected job in
        /// BHP mode, saves the settings and rebuilds the well.
        /// </summary>
        void JobSettings(bool firstStart)
        {
            int currentStep = mode == Modes.BHP && jobData.PumpingSchedule.SelectedSchedule != null && jobData.PumpingSchedule.SelectedSchedule.Count > 0 ? jobData.PumpingSchedule.GetStage().StepNumber : -1;
            JobSettings jobSettings = new JobSettings(mainData, ldData, jobData, dictionary, mode, ref dbList, serverList, selectedDbIndex, selectedJobIndex, !licStatus.valid);
            jobSettings.Owner = this;
            if (!jobSettings.ShowWindow(firstStart, currentStep, out JobData newJobData, out catalog.dto.JobPlannerItem plannerItem, out string crew, out int stage,
                out int newDbIndex, out int newJobIndex, out bool overwriteOnlyPumpingSchedule))
                return;

            jobData = newJobData;
            dbList = jobSettings.dbList;
            if (newDbIndex != -1 && newJobIndex != -1)
            {
                selectedDbIndex = newDbIndex;
                selectedJobIndex = newJobIndex;
            }
            if (mode == Modes.BHP && selectedDbIndex != -1 && selectedJobIndex != -1)
                WriteJobDataToSQL(overwriteOnlyPumpingSchedule);
            SaveSettings();
            Recalculate();
            if (mode == Modes.JobSimulation) InitJobSim();
        }

        /// <summary>
        /// Builds the well model from the job data and draws it. A well without survey points or
        /// injection points has no model, and then no job data can be generated.
        /// </summary>
        private void Recalculate()
        {
            WellParameters wp = jobData.WellParameters;
            wellboreData = null;
            if (wp.DeviationData != null && wp.DeviationData.Count > 1 && wp.InjectionPoints != null && wp.InjectionPoints.Count > 0 && wp.WellTubularData != null && wp.WellTubularData.Count > 0)
            {
                int zone = mode == Modes.BHC ? jobData.Constants.BHCInjectionZone : jobData.PumpingSchedule.Zone;
                wellboreData = new WellboreData(wp, zone, jobData.Constants.SurfaceLineVolume, jobData.Constants.PumpingMode);
                wellboreData.ChangeZone(zone);
            }
            gdJobSimulation.IsEnabled = wellboreData != null && jobData.PumpingSchedule.SelectedSchedule != null && jobData.PumpingSchedule.SelectedSchedule.Count > 0;
            DrawWell();
        }

        // the well of the job data in lcuWell, the zone of the calculation marked
        private void DrawWell()
        {
            int zone = mode == Modes.BHC ? jobData.Constants.BHCInjectionZone : jobData.PumpingSchedule.Zone;
            WellPreview.DrawWell(lcuWell, jobData.WellParameters, zone, unitConverter, ldData.bottomHoleSettings.units.DepthLengthUnit, dictionary);
        }

        /// <summary>
        /// Makes the schedule ready for a new run: no stage pumped, the first stage current, and the
        /// model on the zone of the schedule.
        /// </summary>
        void LoadPumpingSchedule()
        {
            foreach (PumpingScheduleType.PumpingStageType stage in jobData.PumpingSchedule.SelectedSchedule)
            {
                stage.ClearCurrentData();
                stage.StartDateTime = default(DateTime);
                stage.EndDateTime = default(DateTime);
                stage.RealSlurryTotalStart = 0;
                stage.RealSlurryTotalEnd = 0;
            }
            jobData.PumpingSchedule.CurrentStageIndex = 0;
            jobData.PumpingSchedule.HoldStage = false;
            wellboreData.ChangeZone(jobData.PumpingSchedule.Zone);
        }

        /// <summary>
        /// The channels the simulation saves: the three generated surface channels, then the
        /// surface and bottom-hole values of the model, all in calculation units.
        /// </summary>
        void PrepareChannelLists()
        {
            channelLists.toSaveInDatabase = new List<ChannelType>();
            Action<string, string> add = (name, unit) => channelLists.toSaveInDatabase.Add(new ChannelType()
            {
                name = name, nameUser = dictionary.Translate(name), unit = unit, unitUser = unit, unitOrigin = unit, orderIndex = channelLists.toSaveInDatabase.Count
            });
            add("SlurryTotal", BottomHoleSettings.Units.CALC_VOLUME_UNIT);
            add("ProppantTotal", BottomHoleSettings.Units.CALC_WEIGHT);
            add("FlowRate", BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT);
            add("ProppantConcentration", BottomHoleSettings.Units.CALC_PROPPANT_CONC_UNIT);
            add("SlurryDensity", BottomHoleSettings.Units.CALC_DENSITY_UNIT);
            add("SurfacePressure", BottomHoleSettings.Units.CALC_PRESSURE_UNIT);
            add("AnnulusPressure", BottomHoleSettings.Units.CALC_PRESSURE_UNIT);
            add("BHP", BottomHoleSettings.Units.CALC_PRESSURE_UNIT);
            add("BHProppantConcentration", BottomHoleSettings.Units.CALC_PROPPANT_CONC_UNIT);
            add("Stage", "-");
        }

        /// <summary>
        /// Writes the well parameters, the pumping schedule and the job constants into the selected
        /// job, so the viewers and the job report read the design the data were made from.
        /// </summary>
        void WriteJobDataToSQL(bool onlyPumpingSchedule = false)
        {
            DatabaseType database = dbList[selectedDbIndex];
            string identifier = database.jobList[selectedJobIndex].identifier;
            DB db = new DB(DB.GetConnectionString(database.ip, mainData), mainData);

            // a schedule read from a file has no database: it is taken over by one that has
            PumpingScheduleType schedule = new PumpingScheduleType(db)
            {
                Schedules = jobData.PumpingSchedule.Schedules,
                ScheduleIndex = jobData.PumpingSchedule.ScheduleIndex,
                CurrentStageIndex = jobData.PumpingSchedule.CurrentStageIndex,
                HoldStage = jobData.PumpingSchedule.HoldStage,
                DoNotHighlightFirstStage = jobData.PumpingSchedule.DoNotHighlightFirstStage
            };
            jobData.PumpingSchedule = schedule;
            if (schedule.SelectedSchedule != null && schedule.SelectedSchedule.Count > 0)
            {
                // saved with the schedule's own channel list (its additives' channels too)
                int index = schedule.CurrentStageIndex;
                schedule.SaveOrOverwritePumpingSchedule(identifier, null);
                schedule.CurrentStageIndex = index;
            }
            if (onlyPumpingSchedule) return;

            db.WriteWellParameters(identifier, jobData.WellParameters);

            // constants as job properties; existing keys are updated in place
            JobProperties jobProperties = new JobProperties(identifier, mainData, database.ip);
            if (!jobProperties.TryReadJobProperties(out List<JobProperties.PropertyType> properties)) return;
            JobConstantData c = jobData.Constants;
            Action<string, string> set = (key, value) =>
            {
                JobProperties.PropertyType p = properties.Find(x => x.PropertyKey == key);
                if (p == null) properties.Add(p = new JobProperties.PropertyType() { PropertyKey = key, PropertyName = key });
                p.PropertyValue = value;
            };
            CultureInfo ci = CultureInfo.InvariantCulture;
            set(SpecialBookmarks.SURFACE_VOLUME, c.SurfaceLineVolume.ToString(ci));
            set(SpecialBookmarks.WELLBORE_INITIAL_FLUID, c.WellboreInitialFluid == null ? "" : FluidTableType.ConvertFluidParameters(c.WellboreInitialFluid));
            set(SpecialBookmarks.CLOSURE_PRESSURE, c.ClossurePressure.ToString(ci));
            set(SpecialBookmarks.CONTROL_POINT_MD, c.ControlPointDepth.ToString(ci));
            set(SpecialBookmarks.INJECTION_ZONE_BHC, c.BHCInjectionZone.ToString(ci));
            set(SpecialBookmarks.PROPPANT_SG_BHC, c.ProppantSG.ToString(ci));
            set(SpecialBookmarks.PACKER_MD, c.PackerMD.ToString(ci));
            set(SpecialBookmarks.ANNULUS_PRESSURE_SIM, c.AnnulusPressure.ToString(ci));
            set(SpecialBookmarks.PROPPANT_CORRECTION, c.ProppantCorrection.ToString(ci));
            set(SpecialBookmarks.PROPP_CONC_DENS_TRESHOLD, c.PropFromDensityCalcThreshold.ToString(ci));
            set(SpecialBookmarks.PROPP_CONC_DENS_FACTOR, c.PropFromDensityCalcFactor.ToString(ci));
            set(PUMPING_MODE, ((int)c.PumpingMode).ToString(ci));
            jobProperties.WriteJobProperties(properties);
        }

        /// <summary>
        /// Job constants from the job properties WriteJobDataToSQL writes; a missing or unreadable
        /// value keeps its default. The initial fluid is stored with its parameters; a value that
        /// holds only a name is looked up in the fluid table.
        /// </summary>
        public static JobConstantData ParseConstantFromProperties(List<JobProperties.PropertyType> properties, MainData mainData, LngDictionary dictionary)
        {
            JobConstantData c = new JobConstantData();
            Func<string, double, double> get = (key, defaultValue) =>
            {
                JobProperties.PropertyType p = properties.Find(x => x.PropertyKey == key);
                return p != null && double.TryParse(p.PropertyValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : defaultValue;
            };
            c.SurfaceLineVolume = get(SpecialBookmarks.SURFACE_VOLUME, c.SurfaceLineVolume);
            c.ClossurePressure = get(SpecialBookmarks.CLOSURE_PRESSURE, c.ClossurePressure);
            c.ControlPointDepth = get(SpecialBookmarks.CONTROL_POINT_MD, c.ControlPointDepth);
            c.BHCInjectionZone = (int)get(SpecialBookmarks.INJECTION_ZONE_BHC, c.BHCInjectionZone);
            c.ProppantSG = get(SpecialBookmarks.PROPPANT_SG_BHC, c.ProppantSG);
            c.PackerMD = get(SpecialBookmarks.PACKER_MD, c.PackerMD);
            c.AnnulusPressure = get(SpecialBookmarks.ANNULUS_PRESSURE_SIM, c.AnnulusPressure);
            c.ProppantCorrection = (int)get(SpecialBookmarks.PROPPANT_CORRECTION, c.ProppantCorrection);
            c.PropFromDensityCalcThreshold = get(SpecialBookmarks.PROPP_CONC_DENS_TRESHOLD, c.PropFromDensityCalcThreshold);
            c.PropFromDensityCalcFactor = get(SpecialBookmarks.PROPP_CONC_DENS_FACTOR, c.PropFromDensityCalcFactor);
            int pumpingMode = (int)get(PUMPING_MODE, (int)c.PumpingMode);
            if (Enum.IsDefined(typeof(WellboreData.PumpingMode), pumpingMode)) c.PumpingMode = (WellboreData.PumpingMode)pumpingMode;

            JobProperties.PropertyType fluid = properties.Find(x => x.PropertyKey == SpecialBookmarks.WELLBORE_INITIAL_FLUID);
            if (fluid != null && !string.IsNullOrWhiteSpace(fluid.PropertyValue))
            {
                if (FluidTableType.ConvertFluidParameters(fluid.PropertyValue, out FluidTableType.FluidType f))
                    c.WellboreInitialFluid = f;
                else
                {
                    string path = Path.Combine(mainData.mainDirectoryPath, Globals.WellboreViewDataFolder, Globals.FluidDataFilename);
                    c.WellboreInitialFluid = File.Exists(path) ? new FluidTableType(path).GetFluid(fluid.PropertyValue) : null;
                    if (c.WellboreInitialFluid == null)
                        MyLog.Write(mainData, dictionary.Translate("WellboreInitialFluid") + ": " + fluid.PropertyValue + " - " + dictionary.Translate("NotFound"));
                }
            }
            return c;
        }

        /// <summary>
        /// Makes the simulation unit of the selected job (UnitList entry, channel table and data
        /// table), dropping the data of an earlier run, and gives the start of the INSERT of one
        /// data row ("INSERT INTO table").
        /// </summary>
        bool PrepareDatabase(out string sqlQueryPart)
        {
            sqlQueryPart = "";
            DatabaseType database = dbList[selectedDbIndex];
            string identifier = database.jobList[selectedJobIndex].identifier;
            DB db = new DB(DB.GetConnectionString(database.ip, mainData), mainData);
            string connection = Constants.WV_JS_TABLE_ID;
            string dataTable = DB.GetDataTableName(identifier, connection);

            if (!db.CheckIfTableExists(DB.GetUnitListTableName(identifier), out bool unitListExists)) return false;
            if (!unitListExists && !db.CreateTableUnitList(identifier)) return false;
            foreach (string table in new[] { dataTable, DB.GetModifiedDataTableName(dataTable), DB.GetChannelTableName(identifier, connection) })
            {
                if (!db.CheckIfTableExists(table, out bool exists)) return false;
                if (exists && !db.RemoveTable(table)) return false;
            }
            bool unitExists = db.ReadUnitList(identifier, null).Exists(x => x.connection == connection);
            if (!db.CreateUnitTables(identifier, connection, unitExists ? null : Constants.WV_JS_TABLE_NAME, channelLists.toSaveInDatabase)) return false;

            sqlQueryPart = "INSERT INTO " + db.Table(dataTable);
            return true;
        }

        /// <summary>
        /// One data row: the time and the values in the columns colNames (the values are numbers
        /// made here, written in invariant form, since the rows are queued as text for
        /// DB.ExecuteQueries; a value that is no number is NULL).
        /// </summary>
        string PrepareSQLQuery(DB db, string sqlQueryPart, DateTime dateTime, float[] record, string[] colNames)
        {
            string values = "'" + dateTime.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
            for (int i = 0; i < colNames.Length; i++)
            {
                float v = i < record.Length ? record[i] : float.NaN;
                values += ", " + (float.IsNaN(v) || float.IsInfinity(v) ? "NULL" : v.ToString("R", CultureInfo.InvariantCulture));
            }
            return sqlQueryPart + " (" + db.PrepareChannelNamesString(colNames.ToList(), true) + ") VALUES (" + values + ")";
        }

        /// <summary>
        /// The model's input record of one generated sample. The stage follows the pumped slurry
        /// through the schedule (its start time is set when it begins); the proppant concentration
        /// ramps over the stage; the surface pressure is the one that gives the closure pressure
        /// at the injection point with the model's last hydrostatic and friction pressures.
        /// </summary>
        WellboreData.InputRecord GenerateInputRecord(dataFromSqlType cur, dataFromSqlType prev, UnitConverter unitConverter, WellboreData.InputRecord prevRec,
            ref double dischargeFlowRate, ref double surfacePressure, ref double annulusPressure)
        {
            double slurryTotal = ToCalcUnit(unitConverter, cur.data[0], 0);
            double flowRate = ToCalcUnit(unitConverter, cur.data[2], 2);

            PumpingScheduleType schedule = jobData.PumpingSchedule;
            int previousIndex = schedule.CurrentStageIndex;
            int index = schedule.GetStage(slurryTotal);
            PumpingScheduleType.PumpingStageType stage = schedule.SelectedSchedule[index];
            if (prev == null || index != previousIndex || stage.StartDateTime == default(DateTime))
                stage.StartDateTime = cur.dateTime;
            if (prev != null && index != previousIndex)
                schedule.SelectedSchedule[previousIndex].EndDateTime = cur.dateTime;
            stage.EndDateTime = cur.dateTime;

            double proppantConcentration = stage.Proppant == null || stage.Proppant.Name == "-" ? 0 : stage.CalculateProppantConcentration();
            double sg = stage.Proppant == null ? 0 : stage.Proppant.SpecificGravity;
            double fluidDensity = stage.Fluid == null ? 1000 : stage.Fluid.FluidDensity;
            double slurryDensity = WellboreCalc.SlurryDensity_kg_m3(proppantConcentration, sg, fluidDensity);
            double proppantConcInSlurry = WellboreCalc.ProppantConcInSlurry(1, proppantConcentration, sg);
            double[] concentrations = stage.Additives == null ? new double[0] : stage.Additives.Select(x => x.ConcentrationDesign).ToArray();

            dischargeFlowRate = flowRate;
            annulusPressure = jobData.Constants.AnnulusPressure;
            if (wellboreData.ActiveSegments.Count > 0 && wellboreData.InputRecords.Count > 0)
            {
                WellboreData.WellSegment bh = wellboreData.ActiveSegments[wellboreData.GetBottomHoleSegmentIndex(wellboreData.InjectionZone, jobData.Constants.InjectionLocation)];
                double wellPressure = GetBHP(bh) - wellboreData.surfacePressure;
                surfacePressure = Math.Max(0, jobData.Constants.ClossurePressure - wellPressure);
            }
            else
                surfacePressure = jobData.Constants.ClossurePressure;

            lastSlurryTotal = slurryTotal;
            lastInputRecord = new WellboreData.InputRecord(cur.dateTime, slurryTotal, proppantConcentration, proppantConcInSlurry, concentrations, slurryDensity, stage);
            return lastInputRecord;
        }

        // bottom-hole pressure of a segment with the proppant correction of the job (0 = none)
        private double GetBHP(WellboreData.WellSegment s)
        {
            switch (jobData.Constants.ProppantCorrection)
            {
                case 1: return s.pressureProppCorrTotal1;
                case 2: return s.pressureProppCorrTotal2;
                case 3: return s.pressureProppCorrTotal3;
                case 4: return s.pressureProppCorrTotal4;
                case 5: return s.pressureProppCorrTotal5;
                default: return s.pressureNoProppCorrTotal;
            }
        }

        // value of input channel i (toReadFromDatabase) in its calculation unit
        private double ToCalcUnit(UnitConverter unitConverter, double value, int i)
        {
            string[] calcUnits = { BottomHoleSettings.Units.CALC_VOLUME_UNIT, BottomHoleSettings.Units.CALC_PRESSURE_UNIT, BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT };
            // a unit that does not convert leaves the value as it is
            unitConverter.TryCalculateValue(value, channelLists.toReadFromDatabase[i].channelUnitName, calcUnits[i], out double converted);
            return converted;
        }

        /// <summary>
        /// The values of the channels of PrepareChannelLists after the last record went into the
        /// model.
        /// </summary>
        float[] GenerateOutputRecord()
        {
            WellboreData.InputRecord r = lastInputRecord;
            double bhp = 0, bhConcentration = 0;
            if (wellboreData.ActiveSegments.Count > 0)
            {
                WellboreData.WellSegment bh = wellboreData.ActiveSegments[wellboreData.GetBottomHoleSegmentIndex(wellboreData.InjectionZone, jobData.Constants.InjectionLocation)];
                bhp = GetBHP(bh);
                if (bh.record != null) bhConcentration = bh.record.proppantConcentration;
            }
            // the record's pressures go into its stage; the stage's first record starts its minima and maxima
            if (r.stage != null)
            {
                bool first = r.stage.StartDateTime == r.dateTime;
                double tubing = wellboreData.surfacePressure, annulus = wellboreData.annulusPressure;
                r.stage.tubingPressureAverage.AddPoint(r.dateTime, tubing);
                r.stage.annulusPressureAverage.AddPoint(r.dateTime, annulus);
                r.stage.bHPAverage.AddPoint(r.dateTime, bhp);
                r.stage.TubingPressureMin = first ? tubing : Math.Min(r.stage.TubingPressureMin, tubing);
                r.stage.TubingPressureMax = first ? tubing : Math.Max(r.stage.TubingPressureMax, tubing);
                r.stage.AnnulusPressureMin = first ? annulus : Math.Min(r.stage.AnnulusPressureMin, annulus);
                r.stage.AnnulusPressureMax = first ? annulus : Math.Max(r.stage.AnnulusPressureMax, annulus);
                r.stage.BHPMin = first ? bhp : Math.Min(r.stage.BHPMin, bhp);
                r.stage.BHPMax = first ? bhp : Math.Max(r.stage.BHPMax, bhp);
            }
            return new float[]
            {
                (float)lastSlurryTotal,
                (float)wellboreData.SurfaceVolumeBuffer.ProppantTotal,
                (float)wellboreData.dischargeFlowRate,
                (float)r.proppantConcentration,
                (float)r.slurryDensity,
                (float)wellboreData.surfacePressure,
                (float)wellboreData.annulusPressure,
                (float)bhp,
                (float)bhConcentration,
                r.stage == null ? 0 : r.stage.StepNumber
            };
        }
    }
}

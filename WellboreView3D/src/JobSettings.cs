/*
 * A WPF dialog for editing a job's well trajectory (deviation surveys), tubular strings, injection
 * points and display units, plus a pumping schedule in every mode except BHC. The constructor only
 * stores the caller's data and picks the starting tab. Window_Loaded builds the unit converter,
 * lets BHP mode swap in a design from a job planner entry, and then fills the tabs. The grids edit
 * working copies of the job's lists, converted from the calculation units into the units chosen in
 * the bottom-hole settings. ShowWindow sets up the buttons for the mode and step, blocks in
 * ShowDialog, and then returns the job data and selections through out parameters.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using WITSML;

namespace WellboreView3D
{
    public partial class JobSettings : Window
    {
        /// <summary>
        /// Decides whether the pumping schedule tab is loaded or hidden, and which of the update,
        /// overwrite and OK buttons are shown.
        /// </summary>
        private MainWindow.Modes mode = MainWindow.Modes.BHC;
        /// <summary>
        /// Returned by ShowWindow as the dialog result; it starts false.
        /// </summary>
        private bool done = false;

        /// <summary>
        /// CheckAndLoadIfJobSelected may replace this with a one-entry list for the local machine.
        /// </summary>
        public List<dravevo.DatabaseType> dbList = null;
        /// <summary>
        /// Index into dbList; -1 means none. It is returned to the caller through ShowWindow.
        /// </summary>
        private int selectedDbIndex = -1;
        /// <summary>
        /// Index into the selected database's job list; -1 means none. It is also returned through
        /// ShowWindow.
        /// </summary>
        private int selectedJobIndex = -1;
        private List<dravevo.ServerIpAndPortType> serverList = null;

        /// <summary>
        /// When set and the job has no tubular rows after loading, Window_Loaded calls
        /// LoadJobSettings.
        /// </summary>
        private bool demoMode = false;
        private string fluidListFilepath = "";

        private dravevo.LDData ldData;
        private dravevo.JobData jobData;
        private dravevo.MainData mainData;
        private dct.LngDictionary dictionary;
        private dravevo.UnitConverter unitConverter;

        private int pumpingScheduleViewIndex = 4;

        //Well Trajectory
        private List<string[]> depthLengthUnits;
        /// <summary>
        /// Working copy of the deviation surveys in the display depth unit. It is bound to
        /// dgWellSurveys, and CalculateOtherWellValues rewrites its rows in place.
        /// </summary>
        private List<dravevo.WellParameters.WellDeviationDataPoint> deviationDataTemp;
        /// <summary>
        /// Working copy of the tubular rows bound to dgTubularData.
        /// </summary>
        private List<dravevo.WellParameters.WellTubularDataPoint> tubularDataTemp;
        /// <summary>
        /// Working copy of the injection points bound to dgInjectionPoints.
        /// </summary>
        private List<dravevo.WellParameters.WellInjectionPoint> injectionPointsTemp;
        /// <summary>
        /// In every unit list, element [0] is the unit key compared with the bottom-hole settings,
        /// and element [1] is passed with it to dictionary.ExcludeTranslation to get the combo box
        /// text.
        /// </summary>
        private List<string[]> volumeUnits;
        private List<string[]> volumeFlowRateUnits;
        private List<string[]> pressureUnits;
        private List<string[]> proppantConcentrationUnits;
        private List<string[]> linearWeightUnits;
        private List<string[]> weightUnits;

        //Pumping Schedule
        private List<string[]> massConcentrationUnits;
        private List<string[]> volumeConcentrationUnits;
        private List<string[]> massFlowRateUnits;
        private List<string[]> pressureDerivativeUnits;

        private List<dravevo.PumpingScheduleType.PumpingStageType> pumpingScheduleTemp = new List<dravevo.PumpingScheduleType.PumpingStageType>();

        private bool firstStart = false;

        /// <summary>
        /// Returned through ShowWindow; it starts false.
        /// </summary>
        private bool overwriteOnlyPumpingSchedule = false;
        /// <summary>
        /// Holds the step number passed to ShowWindow.
        /// </summary>
        private int currentStage = 0;

        dravevo.FluidTableType.FluidType wellboreInitialFluid;

        public dravevo.JobData jobDataResult = null;

        /// <summary>
        /// Set only when CheckAndLoadIfJobSelected loads a planner design. Otherwise ShowWindow
        /// returns null here, an empty crew and stage -1.
        /// </summary>
        private catalog.dto.JobPlannerItem jobPlannerItem;
        private string selectedCrew = "";
        private int selectedStage = -1;

        /// <summary>
        /// Created with the dialog on the DMS main folder; CheckAndLoadIfJobSelected looks up the
        /// planner entry through it.
        /// </summary>
        catalog.Catalog catalog = new catalog.Catalog(dravevo.Constants.DMS_MAIN_FOLDER);

        //Constructor
        public JobSettings(dravevo.MainData mainData, dravevo.LDData ldData, dravevo.JobData jobData, 
            dct.LngDictionary dictionary, MainWindow.Modes mode, 
            ref List<dravevo.DatabaseType> dbList, List<dravevo.ServerIpAndPortType> serverList,
            int selectedDbIndex, int selectedJobIndex, bool demoMode, int selectedTabIndex = 0)
        {
            // Built from the mainData argument, before the fields are assigned.
            this.fluidListFilepath = System.IO.Path.Combine(mainData.mainDirectoryPath, dravevo.Globals.WellboreViewDataFolder, dravevo.Globals.FluidDataFilename);

            this.mainData = mainData;
            this.ldData = ldData;
            this.jobData = jobData;
            this.dictionary = dictionary;
            this.mode = mode;
            // Only the reference is stored. If the field is reassigned later, the caller's
            // variable still points to the list it passed in.
            this.dbList = dbList;
            this.serverList = serverList;
            this.selectedDbIndex = selectedDbIndex;
            this.selectedJobIndex = selectedJobIndex;
            this.demoMode = demoMode;

            // InitializeComponent must run before tcMain is used, because it creates the controls.
            InitializeComponent();
            tcMain.SelectedIndex = selectedTabIndex;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //unitConverter
            string connectionString = dravevo.DB.GetConnectionString(mainData);
            // The converter needs the database connection, and every tab loader and the planner
            // loader use it, so it is built before anything else on load.
            unitConverter = new dravevo.UnitConverter(connectionString, mainData.SQLDatabaseName, "UnitConverter");
            unitConverter.ReadDefaultUnitsAndUpdate(mainData);

            // In BHP mode jobData may be replaced before the tabs read it.
            if (mode == MainWindow.Modes.BHP)
                CheckAndLoadIfJobSelected();

            LoadAllTabs();

            // WellParameters and WellTubularData cannot be null at this point, because
            // LoadWellTrajectory creates them when they are missing.
            if (demoMode && this.jobData.WellParameters.WellTubularData.Count == 0)
                LoadJobSettings();
        }

        /// <summary>
        /// Reads the job list from the local DMS database and takes the first job. It loads that
        /// job's planner design only when the job is still running and its properties name a
        /// planner id, a stage and crews. Any failed check returns without changing the dialog's
        /// data.
        /// </summary>
        private void CheckAndLoadIfJobSelected()
        {
            //here is the case when user comes to Well View after Job Design:
            //take first job, because it is Job in dms.xml, other jobs in the list always CSV
            int selectedDbIndex = 0;//default = 0;
            dravevo.DB dmsDB = new dravevo.DB(mainData);
            // The local database entry uses the machine name as ip and the SQL server name as
            // port.
            var localDatabase = new dravevo.DatabaseType() { ip = Environment.MachineName, port = mainData.SQLServerName };
            var databases = new List<dravevo.DatabaseType> { localDatabase };
            databases[0].jobList = dmsDB.ReadJobList();
            if (!databases[0].jobList.Any())
                return;


            int selectedJobIndex = 0;//default = 0;
            var selJob = databases[selectedDbIndex].jobList[selectedJobIndex];

            // Only a job started within the last 24 hours with no stop time passes. A job started
            // 30 hours ago, or one with any stopJob other than DateTime.MinValue, returns here.
            if (selJob.startJob < DateTime.Now.AddDays(-1) || selJob.stopJob != DateTime.MinValue)
                return;

            var jobProperties = new dravevo.JobProperties(databases[selectedDbIndex].jobList[selectedJobIndex].identifier, this.mainData, databases[selectedDbIndex].ip);

            List<dravevo.JobProperties.PropertyType> outPropertiesList = null;
            if (!jobProperties.TryReadJobProperties(out outPropertiesList))
                return;

            if(!outPropertiesList.Any())
                return;

            string jobPlannerId = "";
            int idx = -1;

            idx = outPropertiesList.FindIndex(x => x.PropertyKey == dravevo.SpecialBookmarks.JOBPLANNER_ID);

            if (idx == -1)
                return;

            jobPlannerId = outPropertiesList[idx].PropertyValue;
            
            int jobPlannerStage = -1;

            idx = outPropertiesList.FindIndex(x => x.PropertyKey == dravevo.SpecialBookmarks.JOBPLANNER_STAGE);

            if (idx == -1)
                return;

            // The stage is stored as text and parsed as an integer.
            jobPlannerStage = int.Parse(outPropertiesList[idx].PropertyValue);

            string crews = "";

            // The whole property value is kept as one crews string and passed on unchanged.
            idx = outPropertiesList.FindIndex(x => x.PropertyKey == "crews");

            if (idx == -1)
                return;

            crews = outPropertiesList[idx].PropertyValue;

            // From here on the dialog points at the local database and its first job, even if the
            // planner lookup or the load below does not succeed.
            this.dbList = databases;
            this.selectedDbIndex = selectedDbIndex;
            this.selectedJobIndex = selectedJobIndex;

            // Result waits synchronously for the lookup while the window is loading.
            var jobPlannerItem = catalog.GetJobPlannerListById(jobPlannerId).Result;

            if (jobPlannerItem == null)
                return;
            

            // Built with the current jobData and unitConverter, which is why the converter is
            // created before this method runs.
            LoadJobDesign loadJobDesign = new LoadJobDesign(mainData, dictionary, this.dbList, this.serverList, this.jobData, this.unitConverter);

            if (loadJobDesign.LoadFromJobPlanner(this.catalog, jobPlannerItem, crews, jobPlannerStage, out var jobData))
            {
                this.selectedDbIndex = selectedDbIndex;
                this.selectedJobIndex = selectedJobIndex;
                this.jobPlannerItem = jobPlannerItem;
                this.selectedCrew = crews;
                this.selectedStage = jobPlannerStage;
                this.jobData = jobData;

                // The schedule index is set to the planner stage minus one, so stage 3 gives index
                // 2.
                this.jobData.PumpingSchedule.ScheduleIndex = jobPlannerStage - 1;
            }
            // Closed whether or not the load succeeded.
            loadJobDesign.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closes both tooltips so they do not stay open after the window closes.
            this.ttFluidFriction.IsOpen = false;
            this.ttProppantCorrection.IsOpen = false;
        }

        /// <summary>
        /// Sets up the buttons, shows the dialog modally, and after it closes returns whatever the
        /// dialog's handlers left in the fields.
        /// </summary>
        public bool ShowWindow(bool firstStart, int currentStep, 
            out dravevo.JobData jobData, out catalog.dto.JobPlannerItem jobPlannerItem, out string selectedCrew, out int selectedStage, out int selectedDbIndex, out int selectedJobIndex, out bool overwriteOnlyPumpingSchedule)
        {
            this.firstStart = firstStart;
            this.currentStage = currentStep;

            // A step of 0 or less disables the update button. Otherwise the step is appended to
            // its caption, so "Update" with step 3 becomes "Update > 3".
            if (currentStep <= 0)
                btnUpdatePumpingSchedule.IsEnabled = false;
            else
                btnUpdatePumpingSchedule.Content = (string)btnUpdatePumpingSchedule.Content + " > " + currentStep;

            // BHP on first start shows only OK. BHP after that hides OK and opens the second tab.
            // Every other mode hides both update buttons.
            if (mode == MainWindow.Modes.BHP)
            {
                if (firstStart)
                {
                    btnUpdatePumpingSchedule.Visibility = Visibility.Collapsed;
                    btnOverwriteAll.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnOK.Visibility = Visibility.Collapsed;
                    tcMain.SelectedIndex = 1;
                }
            }
            else
            {
                btnUpdatePumpingSchedule.Visibility = Visibility.Collapsed;
                btnOverwriteAll.Visibility = Visibility.Collapsed;
            }

            // ShowDialog blocks until the window closes, so the out values below are read only
            // after editing ends.
            this.ShowDialog();
            jobData = this.jobData;
            selectedDbIndex = this.selectedDbIndex;
            selectedJobIndex = this.selectedJobIndex;
            overwriteOnlyPumpingSchedule = this.overwriteOnlyPumpingSchedule;

            jobPlannerItem = this.jobPlannerItem;
            selectedCrew = this.selectedCrew;
            selectedStage = this.selectedStage;
            

            return done;
        }

        private void LoadAllTabs()
        {
            // Runs first because it creates WellParameters and its lists when they are missing,
            // and fills the length unit lists.
            LoadWellTrajectory();
            LoadUnits();

            // BHC mode skips loading the pumping schedule and hides its tab.
            if (mode != MainWindow.Modes.BHC)
            {
                LoadPumpingSchedule();
            }
            else
            {
                tiPumpSchedule.Visibility = Visibility.Collapsed;
            }

            LoadConstants();
        }

        #region Well Trajectory tab
        /// <summary>
        /// Fills the trajectory, tubular and injection grids with unit-converted copies, and sets
        /// the unit combo boxes from the bottom-hole settings.
        /// </summary>
        private void LoadWellTrajectory()
        {
            if (jobData.WellParameters == null)
                jobData.WellParameters = new dravevo.WellParameters();

            //length unit list
            depthLengthUnits = unitConverter.GetUnitNames("length");

            //linear mass unit list
            linearWeightUnits = unitConverter.GetUnitNames("linear mass");

            //Deviation data
            if (jobData.WellParameters.DeviationData == null)
            {
                jobData.WellParameters.DeviationData = new List<dravevo.WellParameters.WellDeviationDataPoint>();
                // A new, empty deviation list starts in MD/TVD input mode.
                jobData.WellParameters.DeviationDataInputMode = (int)dravevo.WellParameters.DeviationDataInputModes.mdTvd;
            }
            // Converts from the calculation depth unit to the display depth unit chosen in the
            // bottom-hole settings.
            deviationDataTemp = CopyDeviationData(jobData.WellParameters.DeviationData, unitConverter, dravevo.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, ldData.bottomHoleSettings.units.DepthLengthUnit);
            // Changing the index raises cbDeviationData_SelectionChanged, which stores the mode
            // and sets which columns are editable.
            cbDeviationData.SelectedIndex = jobData.WellParameters.DeviationDataInputMode;

            // Must follow the mode selection, because the recalculation branches on
            // cbDeviationData.SelectedIndex.
            CalculateOtherWellValues();

            //refresh DataGrid
            dgWellSurveys.ItemsSource = deviationDataTemp;

            // Scrolls to the last survey row.
            if (dgWellSurveys.Items.Count > 1)
                dgWellSurveys.ScrollIntoView(dgWellSurveys.Items[dgWellSurveys.Items.Count - 1]);

            //fill units acquired from SQL DB
            if (cbMDTVDUnit.Items.Count == 0)
            {
                // Filled only while empty, so a reload does not duplicate entries. The ID and
                // perforation diameter combos share these items, so all three list the length
                // units in depthLengthUnits order, and its indices apply to each of them.
                foreach (var unit in depthLengthUnits)
                {
                    this.cbMDTVDUnit.Items.Add(dictionary.ExcludeTranslation(unit[1], unit[0]));
                }

                this.cbIDUnit.ItemsSource = cbMDTVDUnit.Items;
                this.cbPerfDiameterUnit.ItemsSource = cbMDTVDUnit.Items;
            }
            
            // FindIndex returns -1 for an unknown unit, which leaves the combo with no selection.
            cbMDTVDUnit.SelectedIndex = depthLengthUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.DepthLengthUnit);
            cbIDUnit.SelectedIndex = depthLengthUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.InnerDiameterUnit);

            if (cbLinearWeightUnit.Items.Count == 0)
            {
                foreach (var unit in linearWeightUnits)
                {
                    this.cbLinearWeightUnit.Items.Add(dictionary.ExcludeTranslation(unit[1], unit[0]));
                }
            }
            
            cbLinearWeightUnit.SelectedIndex = linearWeightUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.LinearWeightUnit);

            //Tubular data
            if (jobData.WellParameters.WellTubularData == null)
                jobData.WellParameters.WellTubularData = new List<dravevo.WellParameters.WellTubularDataPoint>();
            // Passes three from/to unit pairs: the calculation depth unit to the inner diameter
            // unit, the calculation depth unit to the depth unit, and the calculation linear
            // weight unit to the linear weight unit.
            tubularDataTemp = CopyTubularData(jobData.WellParameters.WellTubularData, unitConverter,
                dravevo.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, ldData.bottomHoleSettings.units.InnerDiameterUnit,
                dravevo.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, ldData.bottomHoleSettings.units.DepthLengthUnit,
                dravevo.BottomHoleSettings.Units.CALC_LINEAR_WEIGHT_UNIT, ldData.bottomHoleSettings.units.LinearWeightUnit);
            dgTubularData.ItemsSource = null;
            dgTubularData.ItemsSource = tubularDataTemp;

            //Injection data
            volumeUnits = unitConverter.GetUnitNames("volume");
            weightUnits = unitConverter.GetUnitNames("weight and mass");

            if (jobData.WellParameters.InjectionPoints == null)
                jobData.WellParameters.InjectionPoints = new List<dravevo.WellParameters.WellInjectionPoint>();
            // Converts from the calculation depth unit to the depth unit and to the perforation
            // diameter unit.
            injectionPointsTemp = CopyInjectionPointsData(jobData.WellParameters.InjectionPoints, unitConverter,
                dravevo.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, ldData.bottomHoleSettings.units.DepthLengthUnit,
                dravevo.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, ldData.bottomHoleSettings.units.PerforationDiameterUnit);
            dgInjectionPoints.ItemsSource = null;
            dgInjectionPoints.ItemsSource = injectionPointsTemp;

            // Uses depthLengthUnits indices because this combo shares the length unit items.
            cbPerfDiameterUnit.SelectedIndex = depthLengthUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.PerforationDiameterUnit);
        }

        /// <summary>
        /// Writes the mode straight into jobData rather than into a working copy, and makes the
        /// grid columns that the mode supplies editable. The rest are computed. MD is always
        /// editable, INC only in the Inc modes, AZI in mdIncAzi and mdTvdAzi, TVD in the Tvd modes,
        /// and NS/EW in the NsEw modes. An index matching no mode leaves the columns unchanged.
        /// </summary>
        private void cbDeviationData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            jobData.WellParameters.DeviationDataInputMode = cbDeviationData.SelectedIndex;

            if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.mdIncAzi)
            {
                dgtcMD.IsReadOnly = false; dgtcTVD.IsReadOnly = true; dgtcINC.IsReadOnly = false; dgtcAZI.IsReadOnly = false; dgtcNS.IsReadOnly = true; dgtcEW.IsReadOnly = true;
            }
            else if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.mdInc)
            {
                dgtcMD.IsReadOnly = false; dgtcTVD.IsReadOnly = true; dgtcINC.IsReadOnly = false; dgtcAZI.IsReadOnly = true; dgtcNS.IsReadOnly = true; dgtcEW.IsReadOnly = true;
            }
            else if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.md)
            {
                dgtcMD.IsReadOnly = false; dgtcTVD.IsReadOnly = true; dgtcINC.IsReadOnly = true; dgtcAZI.IsReadOnly = true; dgtcNS.IsReadOnly = true; dgtcEW.IsReadOnly = true;
            }
            else if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.mdTvdAzi)
            {
                dgtcMD.IsReadOnly = false; dgtcTVD.IsReadOnly = false; dgtcINC.IsReadOnly = true; dgtcAZI.IsReadOnly = false; dgtcNS.IsReadOnly = true; dgtcEW.IsReadOnly = true;
            }
            else if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.mdTvd)
            {
                dgtcMD.IsReadOnly = false; dgtcTVD.IsReadOnly = false; dgtcINC.IsReadOnly = true; dgtcAZI.IsReadOnly = true; dgtcNS.IsReadOnly = true; dgtcEW.IsReadOnly = true;
            }
            else if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.mdTvdNsEw)
            {
                dgtcMD.IsReadOnly = false; dgtcTVD.IsReadOnly = false; dgtcINC.IsReadOnly = true; dgtcAZI.IsReadOnly = true; dgtcNS.IsReadOnly = false; dgtcEW.IsReadOnly = false;
            }
            else if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.mdNsEw)
            {
                dgtcMD.IsReadOnly = false; dgtcTVD.IsReadOnly = true; dgtcINC.IsReadOnly = true; dgtcAZI.IsReadOnly = true; dgtcNS.IsReadOnly = false; dgtcEW.IsReadOnly = false;
            }
        }

        //buttons events
        private void btnAddTrLine_Click(object sender, RoutedEventArgs e)
        {          
            // Recomputes the existing rows first, then appends a default row and scrolls to it.
            CalculateOtherWellValues();
            deviationDataTemp.Add(new dravevo.WellParameters.WellDeviationDataPoint());
            dgWellSurveys.Items.Refresh();
            if (dgWellSurveys.Items.Count > 1)
                dgWellSurveys.ScrollIntoView(dgWellSurveys.Items[dgWellSurveys.Items.Count - 1]);
        }

        private void btnRemoveTrLine_Click(object sender, RoutedEventArgs e)
        {
            if (dgWellSurveys.SelectedItem != null)
            {
                var dataPoint = dgWellSurveys.SelectedItem as dravevo.WellParameters.WellDeviationDataPoint;
                // Rows are not recomputed after removal; the Recalculate button or the next Add
                // does that.
                deviationDataTemp.Remove(dataPoint);

                RefreshDeviationList();
            }
        }

        private void btnRecalculateTrLine_Click(object sender, RoutedEventArgs e)
        {
            //recalculate the data
            CalculateOtherWellValues();           
        }
        private void dgWellSurveys_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps the button states in step with the selected row.
            WellTrajectoryRefreshButtons();
        }

        //dataGrid actions
        private List<dravevo.WellParameters.WellDeviationDataPoint> CopyDeviationData(List<dravevo.WellParameters.WellDeviationDataPoint> deviationData, dravevo.UnitConverter unitConverter, string unitFrom, string unitTo)
        {
            List<dravevo.WellParameters.WellDeviationDataPoint> newDeviationData = new List<dravevo.WellParameters.WellDeviationDataPoint>();
            // The unit conversion below is applied to the list CopyObject returns, not to the
            // deviationData argument.
            newDeviationData = dravevo.Serialization.CopyObject<List<dravevo.WellParameters.WellDeviationDataPoint>>(deviationData);
            //recalculate deviation data to default units            
            RecalculateDeviationData(newDeviationData, unitFrom, unitTo);
            return newDeviationData;
        }

        private void RecalculateDeviationData(List<dravevo.WellParameters.WellDeviationDataPoint> deviationData, string unitFrom, string unitTo)
        {
            // Converts only when both units are known; otherwise the values stay as they are. Only
            // md, tvd, ns and ew are converted, while inc and azi are left untouched. The grid is
            // refreshed in either case.
            if (unitConverter.TryGetUnitParameters(unitFrom, out dravevo.UnitConverter.unitType ut1) && 
                unitConverter.TryGetUnitParameters(unitTo, out dravevo.UnitConverter.unitType ut2))
            {
                for (int index = 0; index < deviationData.Count; index++)
                {
                    deviationData[index].md = dravevo.UnitConverter.CalculateValue(deviationData[index].md, ut1.factor, ut1.offset, ut2.factor, ut2.offset);
                    deviationData[index].tvd = dravevo.UnitConverter.CalculateValue(deviationData[index].tvd, ut1.factor, ut1.offset, ut2.factor, ut2.offset);
                    deviationData[index].ns = dravevo.UnitConverter.CalculateValue(deviationData[index].ns, ut1.factor, ut1.offset, ut2.factor, ut2.offset);
                    deviationData[index].ew = dravevo.UnitConverter.CalculateValue(deviationData[index].ew, ut1.factor, ut1.offset, ut2.factor, ut2.offset);
                }
            }
            RefreshDeviationList();
        }

        private void RefreshDeviationList()
        {
            dgWellSurveys.Items.Refresh();            
            WellTrajectoryRefreshButtons();
        }

        private void CalculateOtherWellValues()
        {
            // An empty list is left as it is.
            if (deviationDataTemp.Count > 0)
            {                
                //insert 0's measurement to first line
                if (deviationDataTemp[0].md != 0.0)
                {
                    // Makes sure the survey starts at the surface, so rows at md 100 and 200
                    // become 0, 100 and 200.
                    deviationDataTemp.Insert(0, new dravevo.WellParameters.WellDeviationDataPoint(0.0, 0.0, 0.0));
                }

                // Rows are processed top-down, so each row is computed from a previous row that
                // has already been updated.
                for (int index = 0; index < deviationDataTemp.Count; index++)
                {
                    CalculateOtherWellValues(index);
                }
            }          
        }

        /// <summary>
        /// Computes the derived columns of one row from the row above it, according to the selected
        /// input mode. The first row is passed a null previous point.
        /// </summary>
        private void CalculateOtherWellValues(int index)
        {
            try
            {
                dravevo.WellParameters.WellDeviationDataPoint point = deviationDataTemp[index]; 
                dravevo.WellParameters.WellDeviationDataPoint prevpoint = null;
                
                if (index > 0)
                    prevpoint = deviationDataTemp[index - 1];
                // A row with the same MD as the row above is left unchanged.
                if (prevpoint != null)
                    if (prevpoint.md == point.md)
                        return;

                if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.mdIncAzi)
                {
                    dravevo.WellParameters.WellDeviationDataPoint.CalculateSurveysFromMdIncAzi(point, prevpoint);
                }
                else if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.mdInc)
                {
                    // In MD/INC mode the azimuth is forced to 0 before computing.
                    point.azi = 0.0;
                    dravevo.WellParameters.WellDeviationDataPoint.CalculateSurveysFromMdIncAzi(point, prevpoint);
                }
                else if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.md)
                {
                    // In MD-only mode both inclination and azimuth are forced to 0.
                    point.inc = 0.0;
                    point.azi = 0.0;
                    dravevo.WellParameters.WellDeviationDataPoint.CalculateSurveysFromMdIncAzi(point, prevpoint);
                }
                else if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.mdTvdAzi)
                {
                    dravevo.WellParameters.WellDeviationDataPoint.CalculateSurveysFromMdTvdAzi(point, prevpoint);
                }
                else if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.mdTvd)
                {
                    // In MD/TVD mode the azimuth is forced to 0 before computing.
                    point.azi = 0.0;
                    dravevo.WellParameters.WellDeviationDataPoint.CalculateSurveysFromMdTvdAzi(point, prevpoint);
                }
                else if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.mdTvdNsEw)
                {
                    dravevo.WellParameters.WellDeviationDataPoint.CalculateSurveysFromMdTvdNsEw(point, prevpoint);
                }
                else if ((dravevo.WellParameters.DeviationDataInputModes)cbDeviationData.SelectedIndex == dravevo.WellParameters.DeviationDataInputModes.mdNsEw)
                {
                    dravevo.WellParameters.WellDeviationDataPoint.CalculateSurveysFromMdNsEw(point, prevpoint);
                }            
                // The grid is refreshed after each row, so a full recalculation refreshes it once
                // per row.
                dgWellSurveys.Items.Refresh();
            }
            catch (Exception e)
            {
                // The error names the row index and its MD. The caller's loop then moves on to the
                // next row.
                MessageBox.Show("Error in line " + index.ToString() + ", MD = " + deviationDataTemp[index].md.ToString() + ":" + e.Message);
            }
        }

        private void dgWellSurveys_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.C && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
            }
            else if (e.Key == Key.V && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                // Marked handled so the event goes no further once the paste has run.
                PasteFromClipboard();
                e.Handled = true;
            }
        }

        private void cmPaste_Click(object sender, RoutedEventArgs e)
        {
            // The context menu uses the same paste path as Ctrl+V.
            PasteFromClipboard();
        }
        #endregion

    }
}

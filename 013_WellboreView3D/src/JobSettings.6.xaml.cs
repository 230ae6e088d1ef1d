using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dravevo;
using static dravevo.PumpingScheduleType;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Shapes;
using System.Runtime.CompilerServices;

namespace WellboreView3D {
    /// <summary>
    /// Interaction logic for JobSettings.xaml
    /// </summary>
    public partial class JobSettings : System.Windows.Window {
        #region Layout
        internal System.Windows.Controls.Button btnLoadJobSettings = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnSaveJobSettings = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnOK = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnUpdatePumpingSchedule = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnOverwriteAll = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnCancel = new System.Windows.Controls.Button();
        internal System.Windows.Controls.TabControl tcMain = new System.Windows.Controls.TabControl();
        internal System.Windows.Controls.TabItem tiWellParameters = new System.Windows.Controls.TabItem();
        internal System.Windows.Controls.Button btnPreview = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Label lblTubularData = new System.Windows.Controls.Label();
        internal System.Windows.Controls.Label lblWeight = new System.Windows.Controls.Label();
        internal System.Windows.Controls.DataGrid dgTubularData = new System.Windows.Controls.DataGrid();
        internal System.Windows.Controls.Button btnTubularDataAdd = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnTubularDataRemove = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Label lblInjectionPoints = new System.Windows.Controls.Label();
        internal System.Windows.Controls.DataGrid dgInjectionPoints = new System.Windows.Controls.DataGrid();
        internal System.Windows.Controls.Button btnInjecionPointsAdd = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnInjectionPointsRemove = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Label lblDeviationData = new System.Windows.Controls.Label();
        internal System.Windows.Controls.ComboBox cbDeviationData = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.Button btnAddTrLine = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnRemoveTrLine = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnRecalculateTrLine = new System.Windows.Controls.Button();
        internal System.Windows.Controls.DataGrid dgWellSurveys = new System.Windows.Controls.DataGrid();
        internal System.Windows.Controls.DataGridTextColumn dgtcMD = new System.Windows.Controls.DataGridTextColumn();
        internal System.Windows.Controls.DataGridTextColumn dgtcTVD = new System.Windows.Controls.DataGridTextColumn();
        internal System.Windows.Controls.DataGridTextColumn dgtcINC = new System.Windows.Controls.DataGridTextColumn();
        internal System.Windows.Controls.DataGridTextColumn dgtcAZI = new System.Windows.Controls.DataGridTextColumn();
        internal System.Windows.Controls.DataGridTextColumn dgtcNS = new System.Windows.Controls.DataGridTextColumn();
        internal System.Windows.Controls.DataGridTextColumn dgtcEW = new System.Windows.Controls.DataGridTextColumn();
        internal System.Windows.Controls.MenuItem cmCopy = new System.Windows.Controls.MenuItem();
        internal System.Windows.Controls.MenuItem cmPaste = new System.Windows.Controls.MenuItem();
        internal System.Windows.Controls.TabItem tiPumpSchedule = new System.Windows.Controls.TabItem();
        internal System.Windows.Controls.Button BtnPreviousStage = new System.Windows.Controls.Button();
        internal System.Windows.Controls.TextBlock TBSelectedSchedule = new System.Windows.Controls.TextBlock();
        internal System.Windows.Controls.Button BtnNextStage = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button BtnAddNewStage = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button BtnDuplicateStage = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button BtnRemoveStage = new System.Windows.Controls.Button();
        internal System.Windows.Controls.StackPanel spPagesButtons = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.Button btnPage5 = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnPage2 = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnPage3 = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnPage4 = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnPage1 = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnAddStep = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnRemoveStep = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnMoveStepUp = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnMoveStepDown = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnRefreshSchedule = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Button btnAdditives = new System.Windows.Controls.Button();
        internal System.Windows.Controls.StackPanel spPumpingScheduleHeader = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.Border bdFlowRateHeader = new System.Windows.Controls.Border();
        internal System.Windows.Controls.Border bdFluidFactors = new System.Windows.Controls.Border();
        internal System.Windows.Controls.Border bdFluidFrictionToolTip = new System.Windows.Controls.Border();
        internal System.Windows.Controls.Label lblFrictionCalcInfo = new System.Windows.Controls.Label();
        internal System.Windows.Controls.ToolTip ttFluidFriction = new System.Windows.Controls.ToolTip();
        internal System.Windows.Controls.Border bdProppantConcentrationHeader = new System.Windows.Controls.Border();
        internal System.Windows.Controls.Border bdProppantFactors = new System.Windows.Controls.Border();
        internal System.Windows.Controls.Border bdProppantCorrectionToolTip = new System.Windows.Controls.Border();
        internal System.Windows.Controls.ToolTip ttProppantCorrection = new System.Windows.Controls.ToolTip();
        internal System.Windows.Controls.StackPanel spAdditivesHeader = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.DataGrid dgPumpingSchedule = new System.Windows.Controls.DataGrid();
        internal System.Windows.Controls.TabItem tiJobProperties = new System.Windows.Controls.TabItem();
        internal System.Windows.Controls.Grid gdPumpingMode = new System.Windows.Controls.Grid();
        internal System.Windows.Controls.ComboBox cbPumpingMode = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.TextBox tbSurfacePipesVolume = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.RadioButton rbWellboreEmpty = new System.Windows.Controls.RadioButton();
        internal System.Windows.Controls.RadioButton rbInitialFluid = new System.Windows.Controls.RadioButton();
        internal System.Windows.Controls.Button btnChooseFluid2 = new System.Windows.Controls.Button();
        internal System.Windows.Controls.Grid gdInjectionZone = new System.Windows.Controls.Grid();
        internal System.Windows.Controls.ComboBox cbInjectionZone = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.Grid gdProppantSG = new System.Windows.Controls.Grid();
        internal System.Windows.Controls.TextBox tbProppantSG = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.Grid gdControlPoint = new System.Windows.Controls.Grid();
        internal System.Windows.Controls.CheckBox cbControlPoint = new System.Windows.Controls.CheckBox();
        internal System.Windows.Controls.TextBox tbControlPointMD = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.Grid gdPackerDifference = new System.Windows.Controls.Grid();
        internal System.Windows.Controls.TextBox tbPackerMD = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.TextBox tbAnnulusPressure = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.Border brJobPropertiesCol2 = new System.Windows.Controls.Border();
        internal System.Windows.Controls.Grid gdClosurePressure = new System.Windows.Controls.Grid();
        internal System.Windows.Controls.TextBox tbClossurePressure = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.Grid gdProppantCorrection = new System.Windows.Controls.Grid();
        internal System.Windows.Controls.ComboBox cbProppantCorrection = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.Grid gdProppantCalculation = new System.Windows.Controls.Grid();
        internal System.Windows.Controls.TextBox tbProppantConcCalcThreshold = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.TextBox tbProppantConcCalcFactor = new System.Windows.Controls.TextBox();
        internal System.Windows.Controls.TabItem tiSettings = new System.Windows.Controls.TabItem();
        internal System.Windows.Controls.StackPanel spUnits = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.StackPanel spPressureUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbPressureUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spMDTVDUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbMDTVDUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spIDUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbIDUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spPerfDiameterUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbPerfDiameterUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spMassAndWeightUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbMassAndWeightUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spLinearWeightUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbLinearWeightUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spPressureDerivativeUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbPressureDerivativeUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spStageSlurryTotalUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbStageSlurryTotalUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spFlowRateUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbFlowRateUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spFluidDensityUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbFluidDensityUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spProppantConcentrationUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbProppantConcentrationUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spMassFlowRateUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbMassFlowRateUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spBulkDensityUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbBulkDensityUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spVolumeAdditivesUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbVolumeAdditivesUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spVolumeConcentrationUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbVolumeConcentrationUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spFlowRateAdditivesUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbFlowRateAdditivesUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spMassFlowRateAdditivesUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbMassFlowRateAdditivesUnit = new System.Windows.Controls.ComboBox();
        internal System.Windows.Controls.StackPanel spAdditivesMassConcentrationUnit = new System.Windows.Controls.StackPanel();
        internal System.Windows.Controls.ComboBox cbAdditivesMassConcentrationUnit = new System.Windows.Controls.ComboBox();

        /// <summary>
        /// The handlers are attached in code rather than in XAML. Calling this method more than
        /// once would attach each handler again.
        /// </summary>
        public void InitializeComponent() {
            Loaded += Window_Loaded;
            Closing += Window_Closing;
            btnLoadJobSettings.Click += btnLoadJobSettings_Click;
            btnSaveJobSettings.Click += btnSaveJobSettings_Click;
            btnOK.Click += btnOK_Click;
            btnUpdatePumpingSchedule.Click += btnUpdatePumpingSchedule_Click;
            btnOverwriteAll.Click += btnOverwriteAll_Click;
            btnCancel.Click += btnCancel_Click;
            tcMain.SelectionChanged += tcMain_SelectionChanged;
            btnPreview.Click += btnPreview_Click;
            dgTubularData.SelectionChanged += dgTubularData_SelectionChanged;
            dgTubularData.CellEditEnding += dgTubularData_CellEditEnding;
            dgTubularData.CurrentCellChanged += dgTubularData_CurrentCellChanged;
            btnTubularDataAdd.Click += btnTubularDataAdd_Click;
            btnTubularDataRemove.Click += btnTubularDataRemove_Click;
            dgInjectionPoints.SelectionChanged += dgInjectionPoints_SelectionChanged;
            btnInjecionPointsAdd.Click += btnInjecionPointsAdd_Click;
            btnInjectionPointsRemove.Click += btnInjectionPointsRemove_Click;
            cbDeviationData.SelectionChanged += cbDeviationData_SelectionChanged;
            btnAddTrLine.Click += btnAddTrLine_Click;
            btnRemoveTrLine.Click += btnRemoveTrLine_Click;
            btnRecalculateTrLine.Click += btnRecalculateTrLine_Click;
            dgWellSurveys.KeyDown += dgWellSurveys_KeyDown;
            dgWellSurveys.SelectionChanged += dgWellSurveys_SelectionChanged;
            cmPaste.Click += cmPaste_Click;
            BtnPreviousStage.Click += BtnPreviousStage_Click;
            BtnNextStage.Click += BtnNextStage_Click;
            BtnAddNewStage.Click += BtnAddNewStage_Click;
            BtnDuplicateStage.Click += BtnDuplicateStage_Click;
            BtnRemoveStage.Click += BtnRemoveStage_Click;
            btnPage5.Click += btnPage5_Click;
            btnPage2.Click += btnPage2_Click;
            btnPage3.Click += btnPage3_Click;
            btnPage4.Click += btnPage4_Click;
            btnPage1.Click += btnPage1_Click;
            btnAddStep.Click += btnAddStep_Click;
            btnRemoveStep.Click += btnRemoveStep_Click;
            btnMoveStepUp.Click += btnMoveStepUp_Click;
            btnMoveStepDown.Click += btnMoveStepDown_Click;
            btnRefreshSchedule.Click += btnRefreshSchedule_Click;
            btnAdditives.Click += btnAdditives_Click;
            bdFluidFrictionToolTip.MouseLeftButtonUp += bdFluidFrictionToolTip_MouseLeftButtonUp;
            bdFluidFrictionToolTip.TouchDown += bdFluidFrictionToolTip_TouchDown;
            bdProppantCorrectionToolTip.MouseLeftButtonUp += bdProppantCorrectionToolTip_MouseLeftButtonUp;
            bdProppantCorrectionToolTip.TouchDown += bdProppantCorrectionToolTip_TouchDown;
            dgPumpingSchedule.BeginningEdit += dgPumpingSchedule_BeginningEdit;
            btnChooseFluid2.Click += btnChooseFluid2_Click;
            cbInjectionZone.DropDownOpened += cbInjectionZone_DropDownOpened;
            cbPressureUnit.DropDownClosed += cbPressureUnit_DropDownClosed;
            cbMDTVDUnit.DropDownClosed += cbUnit_DropDownClosed1;
            cbIDUnit.DropDownClosed += cbIDUnit_DropDownClosed;
            cbPerfDiameterUnit.DropDownClosed += cbPerfDiameterUnit_DropDownClosed;
            cbMassAndWeightUnit.DropDownClosed += cbMassAndWeight_DropDownClosed;
            cbLinearWeightUnit.DropDownClosed += cbWeightUnit_DropDownClosed;
            cbPressureDerivativeUnit.DropDownClosed += cbPressureDerivativeUnit_DropDownClosed;
            cbStageSlurryTotalUnit.DropDownClosed += cbStageSlurryTotalUnit_DropDownClosed;
            cbFlowRateUnit.DropDownClosed += cbFlowRateUnit_DropDownClosed;
            cbFluidDensityUnit.DropDownClosed += cbFluidDensityUnit_DropDownClosed;
            cbProppantConcentrationUnit.DropDownClosed += cbProppantConcentrationUnit_DropDownClosed;
            cbMassFlowRateUnit.DropDownClosed += cbMassFlowRateUnit_DropDownClosed;
            cbBulkDensityUnit.DropDownClosed += cbBulkDensityUnit_DropDownClosed;
            cbVolumeAdditivesUnit.DropDownClosed += cbVolumeAdditivesUnit_DropDownClosed;
            cbVolumeConcentrationUnit.DropDownClosed += cbVolumeConcentrationUnit_DropDownClosed;
            cbFlowRateAdditivesUnit.DropDownClosed += cbFlowRateAdditivesUnit_DropDownClosed;
            cbMassFlowRateAdditivesUnit.DropDownClosed += cbMassFlowRateAdditivesUnit_DropDownClosed;
            cbAdditivesMassConcentrationUnit.DropDownClosed += cbAdditivesMassConcentrationUnit_DropDownClosed;
        }
        #endregion

        private void btnSaveJobSettings_Click(object sender, System.Windows.RoutedEventArgs e) {            
            string issues;
            // Failed checks do not block saving; the user is offered the choice to save anyway.
            if (!CheckData(false, out issues)) {
                bool saveAnyway = dravevo.MyMessageBox.ShowWindow(this, issues + Environment.NewLine + dictionary.Translate("DoYouWantToSaveAnyway?"), dictionary.Translate("Settings"));
                if (!saveAnyway)
                    return;
            }
            // The window's edits are written into jobData before the save dialog receives it.
            OverwriteJobData();

            SaveJobDesign jobWindow = new SaveJobDesign(mainData, ldData, jobData, dictionary, unitConverter);
            jobWindow.Owner = this;
            jobWindow.ShowDialog();

        }
        private void btnSaveJobSettingsToUSB_Click(object sender, System.Windows.RoutedEventArgs e) {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            // The dialog starts on the first ready removable drive found. If none is ready, it
            // uses the default folder.
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives) {
                if (d.IsReady && d.DriveType == DriveType.Removable) {
                    saveFileDialog1.InitialDirectory = d.RootDirectory.FullName;
                    break;
                }
            }

            // Both indices must be set to name the file after the job; otherwise a date-prefixed
            // name is used, for example "2024_05_01JobData.cfg".
            if (selectedDbIndex != -1 && selectedJobIndex != -1)
                saveFileDialog1.FileName = "JobData " + ConvertJobName(dbList[selectedDbIndex].jobList[selectedJobIndex].name, "_") + ".cfg";
            else
                saveFileDialog1.FileName = DateTime.Now.ToString("yyyy_MM_dd") + "JobData.cfg";

            saveFileDialog1.DefaultExt = ".cfg";
            saveFileDialog1.Filter = string.Format("Config files (*.cfg) |*.cfg");
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                string filePath = saveFileDialog1.FileName;
                // OverwriteJobData runs only after the user confirms, so cancelling leaves jobData
                // unchanged.
                OverwriteJobData();

                // Only ldData and jobData are serialized into the config file.
                DMSSaves jobLog = new DMSSaves();
                jobLog.ldData = ldData;
                jobLog.jobData = jobData;

                Serialization.SerializeObject(filePath, jobLog);
            }
        }//btnSaveJobSettingsToUSB_Click

        /// <summary>
        /// Replaces each character that is unsafe in a file name with stringToReplace, then trims
        /// trailing spaces. For example, ("A/B. ", "_") first becomes "A_B_ " and is then trimmed
        /// to "A_B_".
        /// </summary>
        public static string ConvertJobName(string nameToConvert, string stringToReplace) {
            // Dots and semicolons are replaced too, so a job name cannot introduce its own
            // extension.
            string invalidPathChar = "?/\\:*?<>|.;";
            char[] badPathChars = System.IO.Path.GetInvalidPathChars();
            foreach (char badChar in badPathChars)
                invalidPathChar += badChar;

            string convertedName = nameToConvert;
            // Each character is replaced across the whole string one at a time. If stringToReplace
            // itself contains one of these characters, it may be replaced again by a later pass.
            for (int i = 0; i < invalidPathChar.Length; i++) {
                convertedName = convertedName.Replace(invalidPathChar[i].ToString(), stringToReplace);
            }
            // Only trailing spaces are removed; leading spaces and other whitespace are kept. A
            // name made entirely of spaces ends up as an empty string.
            while (convertedName.Length > 0 && convertedName.EndsWith(" ")) {
                convertedName = convertedName.Remove(convertedName.Length - 1, 1);
            }
            return convertedName;
        }

        /// <summary>
        /// Clicking the border toggles the tooltip open or closed instead of relying on hover, so
        /// it also works on touch screens.
        /// </summary>
        private void bdFluidFrictionToolTip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (ttFluidFriction.IsOpen)
                ttFluidFriction.IsOpen = false;
            else
                ttFluidFriction.IsOpen = true;
        }

        /// <summary>
        /// The touch handler does the same toggle as the mouse handler, because touch input gives
        /// no hover.
        /// </summary>
        private void bdFluidFrictionToolTip_TouchDown(object sender, System.Windows.Input.TouchEventArgs e) {
            if (ttFluidFriction.IsOpen)
                ttFluidFriction.IsOpen = false;
            else
                ttFluidFriction.IsOpen = true;
        }

        /// <summary>
        /// Clicking the border toggles the proppant correction tooltip open or closed, just like
        /// the fluid friction tooltip.
        /// </summary>
        private void bdProppantCorrectionToolTip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (ttProppantCorrection.IsOpen)
                ttProppantCorrection.IsOpen = false;
            else
                ttProppantCorrection.IsOpen = true;
        }

        /// <summary>
        /// The touch handler does the same toggle as the mouse handler for the proppant correction
        /// tooltip.
        /// </summary>
        private void bdProppantCorrectionToolTip_TouchDown(object sender, System.Windows.Input.TouchEventArgs e) {
            if (ttProppantCorrection.IsOpen)
                ttProppantCorrection.IsOpen = false;
            else
                ttProppantCorrection.IsOpen = true;
        }

        private void tcMain_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            System.Windows.Controls.TabControl tabControl = sender as System.Windows.Controls.TabControl;
            if (tabControl.SelectedItem == null)
                return;
            TabItem tabItem = tabControl.SelectedItem as TabItem;
            // Tabs are identified by their Tag string, so a tab without a Tag is ignored.
            if (tabItem.Tag == null)
                return;
            if (tabItem.Tag.ToString() == "tiJobProperties") {
                // Packer MD is auto-filled only in BHP mode, and only when the Job Properties tab
                // is selected.
                if (mode == MainWindow.Modes.BHP) {
                    //Packer MD is same as top MD of the lower injection zone
                    if (tbPackerMD.Text == "0") {
                        // Both the injection points and the pumping schedule must be non-empty.
                        // Last() below depends on injectionPointsTemp having at least one entry.
                        if (injectionPointsTemp.Count > 0 && pumpingScheduleTemp.Count > 0) {
                            double topMD = 0;
                            // The zone is matched against the saved jobData, not against any
                            // unsaved edits in the pumping schedule grid.
                            int iZone = injectionPointsTemp.FindIndex(x => x.Zone == jobData.PumpingSchedule.Zone);
                            if (iZone != -1) {
                                topMD = injectionPointsTemp[iZone].TopMD;
                            } else {
                                //if no zone matches, the last one is taken
                                topMD = injectionPointsTemp.Last().TopMD;
                            }

                            UnitConverter.unitType unit_lTemp, unit_lInUnit;
                            // Both unit lookups must succeed; if either unit name is unknown the
                            // packer MD box keeps "0" and nothing is converted.
                            if (unitConverter.TryGetUnitParameters(depthLengthUnits[cbMDTVDUnit.SelectedIndex][0], out unit_lTemp))
                                if (unitConverter.TryGetUnitParameters(ldData.bottomHoleSettings.units.DepthLengthUnit, out unit_lInUnit)) {
                                    // Converts the zone's top MD from the unit selected in the
                                    // depth combo into the stored depth unit, rounded to 3
                                    // decimals. For example, with the combo in feet and storage in
                                    // metres, a top MD of 1000 becomes 304.8.
                                    double packerMD = ConvertDouble.ToDouble(UnitConverter.CalculateValue(topMD, unit_lTemp.factor, unit_lTemp.offset, unit_lInUnit.factor, unit_lInUnit.offset), 3);
                                    tbPackerMD.Text = packerMD.ToString();
                                }
                        }
                    }
                }
            }
        }//TabChanged

        private void btnExportToWitsml_Click(object sender, System.Windows.RoutedEventArgs e) {            
            // The schedule check runs before the empty-list check, so an empty schedule still goes
            // through CheckPumpingSchedule first. If that check passes, the method then returns
            // without any message.
            if (!CheckPumpingSchedule(out string issues)) {
                System.Windows.MessageBox.Show(issues, dictionary.Translate("Error"));
                return;
            }           
            if (pumpingScheduleTemp == null || pumpingScheduleTemp.Count == 0)
                return;

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives) {
                if (d.IsReady && d.DriveType == DriveType.Removable) {
                    saveFileDialog1.InitialDirectory = d.RootDirectory.FullName;
                    break;
                }
            }
            saveFileDialog1.FileName = "JobSettings";
            // The default extension is .xml while the filters only offer *.zip.
            saveFileDialog1.DefaultExt = ".xml";
            saveFileDialog1.Filter = string.Format("WITSML files (*.zip) |*.zip");
            string ss = "WITSML package (" + dictionary.Translate("metric") + ")|*.zip|WITSML package (" + dictionary.Translate("imperial") + ")|*.zip";
            // This replaces the single-entry filter set just above. Entry 1 is metric and entry 2
            // is imperial, and the FilterIndex checks below depend on that order.
            saveFileDialog1.Filter = ss;

			// The filter list is preselected to match the unit system the job is stored in.
			// FilterIndex is 1-based, so 2 selects the imperial entry.
			if (CheckUnitSystem() == UnitConverter.UnitSystem.Imperial)
                saveFileDialog1.FilterIndex = 2;

			if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                string filePath = saveFileDialog1.FileName;
                // Edits in the window are copied into jobData first, so the export reads the
                // current values.
                OverwriteJobData();				

				WITSML.Units units = null;
				// The filter the user picks in the dialog, not the stored unit system, decides
				// which units the package is written in.
				if (saveFileDialog1.FilterIndex == 1)
                    units = new WITSML.Units(unitConverter, WITSML.enums.UnitSystems.Metric);
				else
                    units = new WITSML.Units(unitConverter, WITSML.enums.UnitSystems.Imperial);


				// The export carries the job's own well info; a job without one gets an empty one.
				if (jobData.WellParameters.Info == null)
					jobData.WellParameters.Info = new dravevo.WellParameters.WellInfo();

				// Only the selected schedule is exported, wrapped as a single-element list of
				// schedules.
				List<List<PumpingStageType>> wellPumpingSchedules = new List<List<PumpingStageType>> { jobData.PumpingSchedule.SelectedSchedule };
				WITSML.ConvertFromDms exportManager = new WITSML.ConvertFromDms(jobData.WellParameters, wellPumpingSchedules, units);

				// The package file is written only when the conversion succeeds. A failed
				// conversion shows no message to the user.
				if (exportManager.AllToWitsml(out WITSML.dto.WitsmlPackage witsmlPackage)) {
                    WITSML.WitsmlFile.CreateWitsmlPackage(witsmlPackage, filePath);
                }
                // The export changes jobData, so the dependent values are recalculated and the
                // grid is redrawn afterwards.
                RecalculateOtherValues();				
				dgPumpingSchedule.Items.Refresh();
            }
        }
        /// <summary>
        /// The unit system is decided from the volume unit alone: "l" or "m³" count as metric, and
        /// any other value, including null, counts as imperial.
        /// </summary>
        public dravevo.UnitConverter.UnitSystem CheckUnitSystem() {
            if (ldData.bottomHoleSettings.units.VolumeUnit == "l" || ldData.bottomHoleSettings.units.VolumeUnit == "m³")
                return dravevo.UnitConverter.UnitSystem.Metric;
            else
                return dravevo.UnitConverter.UnitSystem.Imperial;
        }
    }
}

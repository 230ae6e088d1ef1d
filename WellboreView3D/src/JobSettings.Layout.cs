/*
 * Builds the job settings window in code and handles its save, export and tab-change actions.
 * InitializeComponent first calls BuildLayout, which places the controls held in the fields into
 * four tabs and a bottom button row, taking every caption from dictionary.Translate, and then
 * attaches the event handlers to those fields. The pumping schedule tab pairs a DataGrid that
 * hides its own headers with a separate row of header cells; each cell's width and letter codes
 * match the columns under it, so columns and cells are created together in one left-to-right
 * order. The save, removable-drive save and WITSML export handlers each call OverwriteJobData
 * before writing, so what they hand on carries the window's edits. Switching to the job properties
 * tab in BHP mode fills a packer depth of "0" from the injection zones.
 */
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
using System.Windows.Data;
using System.Windows.Media;
using Binding = System.Windows.Data.Binding;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DataGrid = System.Windows.Controls.DataGrid;
using Orientation = System.Windows.Controls.Orientation;

namespace WellboreView3D {
    /// <summary>
    /// Interaction logic for JobSettings.xaml
    /// </summary>
    public partial class JobSettings : System.Windows.Window {
        #region Layout
        /// <summary>
        /// Each control exists from construction, so properties can be set and handlers attached in
        /// any order, before or after BuildLayout places it. Internal access lets other code in the
        /// assembly reach the controls directly.
        /// </summary>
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
        /// <summary>
        /// Row of header cells drawn above dgPumpingSchedule. Each child is a Border whose Tag
        /// holds the codes of the columns beneath it and whose width equals theirs.
        /// </summary>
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
        /// <summary>
        /// Second header panel, placed to the right of spPumpingScheduleHeader in the same row. It
        /// is left empty here.
        /// </summary>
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
        /// BuildLayout runs first, so the combo boxes and tabs are filled before any handler below
        /// is attached. Each field control then gets its handler. Calling this twice would re-add
        /// children that already have a parent, and WPF throws on that. SelectionChanged on tcMain
        /// is a bubbling routed event, so its handler also hears selection changes from grids and
        /// combo boxes inside the tabs. cmCopy gets no Click handler because BuildLayout routes it
        /// through ApplicationCommands.Copy.
        /// </summary>
        public void InitializeComponent() {
            BuildLayout();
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

        /// <summary>
        /// Builds the visual tree of the window from the controls above: the four tabs (well
        /// parameters, pumping schedule, job properties, settings) and the buttons under them.
        /// Texts come from the language dictionary. The pumping schedule grid shows no column
        /// headers of its own: the header cells in spPumpingScheduleHeader and spAdditivesHeader
        /// stand above its columns, each column and its header cell carrying the same letter codes
        /// (CheckIfToShow): "-" other modes, "S" job simulation, "F" fluid page, "P" proppant page,
        /// "A" additives page, "B" basic page.
        /// </summary>
        private void BuildLayout() {
            // The window opens centered on its Owner, so callers should set Owner before showing
            // it.
            Title = dictionary.Translate("JobSettings");
            Width = 1150;
            Height = 720;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // buttons under the tabs
            System.Windows.Controls.Button btnSaveJobSettingsToUSB = Text(new System.Windows.Controls.Button(), "SaveToUSB");
            // This button and the export button are locals, not fields, so their Click handlers
            // are attached here rather than in InitializeComponent.
            btnSaveJobSettingsToUSB.Click += btnSaveJobSettingsToUSB_Click;
            System.Windows.Controls.Button btnExportToWitsml = Text(new System.Windows.Controls.Button(), "ExportToWitsml");
            btnExportToWitsml.Click += btnExportToWitsml_Click;
            // Row keeps argument order, so the buttons appear left to right as listed. Text
            // returns the control it receives, which lets each button be captioned inline.
            StackPanel spButtons = Row(Text(btnLoadJobSettings, "Load"), Text(btnSaveJobSettings, "Save"), btnSaveJobSettingsToUSB, btnExportToWitsml,
                Text(btnOK, "OK"), Text(btnUpdatePumpingSchedule, "UpdatePumpingSchedule"), Text(btnOverwriteAll, "OverwriteAll"), Text(btnCancel, "Cancel"));
            spButtons.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            // With IsCancel set, pressing Escape anywhere in the window clicks this button.
            btnCancel.IsCancel = true;
            // The button row is docked to the bottom and added before tcMain. DockPanel lets its
            // last child fill what is left, so the tabs take all the space above the buttons.
            // Swapping the two Add calls would dock the tabs to the left and let the buttons fill
            // the rest.
            DockPanel.SetDock(spButtons, Dock.Bottom);
            DockPanel dpMain = new DockPanel() { Margin = new Thickness(6) };
            dpMain.Children.Add(spButtons);
            dpMain.Children.Add(tcMain);
            Content = dpMain;

            tiWellParameters.Header = dictionary.Translate("WellParameters");
            tiPumpSchedule.Header = dictionary.Translate("PumpingSchedule");
            tiJobProperties.Header = dictionary.Translate("JobProperties");
            // Only this tab gets a Tag. tcMain_SelectionChanged returns early for tabs whose Tag
            // is null and compares against this exact string, so renaming it stops the packer
            // depth fill.
            tiJobProperties.Tag = "tiJobProperties";
            tiSettings.Header = dictionary.Translate("Settings");
            // Tabs appear in the order they are added.
            tcMain.Items.Add(tiWellParameters);
            tcMain.Items.Add(tiPumpSchedule);
            tcMain.Items.Add(tiJobProperties);
            tcMain.Items.Add(tiSettings);

            // well parameters: survey on the left (columns md, tvd, inc, azi, ns, ew: the paste
            // goes by column index), tubulars and injection points on the right
            foreach (string m in Enum.GetNames(typeof(dravevo.WellParameters.DeviationDataInputModes)))
                cbDeviationData.Items.Add(dictionary.Translate(m));
            // These six survey columns are kept in fields, and their headers are plain codes
            // rather than dictionary texts. Each binding path must match a survey row property
            // exactly, or the cell stays blank without any error.
            AddColumn(dgWellSurveys, dgtcMD, "MD", "md");
            AddColumn(dgWellSurveys, dgtcTVD, "TVD", "tvd");
            AddColumn(dgWellSurveys, dgtcINC, "INC", "inc");
            AddColumn(dgWellSurveys, dgtcAZI, "AZI", "azi");
            AddColumn(dgWellSurveys, dgtcNS, "NS", "ns");
            AddColumn(dgWellSurveys, dgtcEW, "EW", "ew");
            // PlainGrid stops users from adding, deleting or sorting rows here. The Add and Remove
            // buttons are the only way to change the row list, and rows keep the order they were
            // entered in.
            PlainGrid(dgWellSurveys);
            cmCopy.Header = dictionary.Translate("Copy");
            // Copy runs the DataGrid's built-in copy of the selected cells through the routed
            // command aimed at dgWellSurveys, so it needs no Click handler. Paste has no command
            // and works only through cmPaste_Click.
            cmCopy.Command = ApplicationCommands.Copy;
            cmCopy.CommandTarget = dgWellSurveys;
            cmPaste.Header = dictionary.Translate("Paste");
            dgWellSurveys.ContextMenu = new ContextMenu();
            dgWellSurveys.ContextMenu.Items.Add(cmCopy);
            dgWellSurveys.ContextMenu.Items.Add(cmPaste);
            // The two rows are docked on top in call order: the label and mode combo first, then
            // the buttons. The survey grid, added last, fills the remaining height and scrolls
            // inside it.
            DockPanel dpSurvey = new DockPanel() { Margin = new Thickness(0, 0, 6, 0) };
            DockTop(dpSurvey, Row(Text(lblDeviationData, "DeviationData"), cbDeviationData));
            DockTop(dpSurvey, Row(Text(btnAddTrLine, "Add"), Text(btnRemoveTrLine, "Remove"), Text(btnRecalculateTrLine, "Recalculate"), Text(btnPreview, "Preview")));
            dpSurvey.Children.Add(dgWellSurveys);
            // The combo items above are the translated names from Enum.GetNames, which returns
            // them sorted by their underlying values. An item's index is therefore the mode's rank
            // by value: index 0 is the mode with the smallest value.
            cbDeviationData.Width = 200;

            // the picker opens on the cells of the columns headed exactly "Tubing" and "Casing"
            AddColumn(dgTubularData, null, dictionary.Translate("Nr"), "id", true);
            AddColumn(dgTubularData, null, dictionary.Translate("TopMD"), "topMD");
            AddColumn(dgTubularData, null, dictionary.Translate("BottomMD"), "bottomMD");
            // The id column and both outer-diameter columns are read-only, so those cells change
            // only through code such as the picker. The outer-diameter headers skip the
            // dictionary, so their text stays exactly Tubing and Casing in every language, which
            // is the text the picker matches.
            AddColumn(dgTubularData, null, "Tubing", "outerDiameter", true);
            AddColumn(dgTubularData, null, "ID", "innerDiameter");
            AddColumn(dgTubularData, null, dictionary.Translate("Weight"), "weight");
            AddColumn(dgTubularData, null, "Casing", "casingOuterDiameter", true);
            AddColumn(dgTubularData, null, dictionary.Translate("CasingID"), "casingInnerDiameter");
            AddColumn(dgTubularData, null, dictionary.Translate("CasingWeight"), "casingWeight");
            PlainGrid(dgTubularData);
            // A DataGrid inside a vertical StackPanel is given unlimited height and would never
            // scroll. This fixed height gives it a 220-unit viewport; dgInjectionPoints gets 200
            // for the same reason.
            dgTubularData.Height = 220;
            // Injection point bindings use PascalCase paths, unlike the tubular ones. Each path
            // must match the row property exactly, or the cell stays empty and WPF only traces a
            // binding error.
            AddColumn(dgInjectionPoints, null, dictionary.Translate("Zone"), "Zone");
            AddColumn(dgInjectionPoints, null, dictionary.Translate("TopMD"), "TopMD");
            AddColumn(dgInjectionPoints, null, dictionary.Translate("BottomMD"), "BottomMD");
            AddColumn(dgInjectionPoints, null, dictionary.Translate("NrOfPerforation"), "NrOfPerforation");
            AddColumn(dgInjectionPoints, null, dictionary.Translate("PerfDiameter"), "PerfDiameter");
            AddColumn(dgInjectionPoints, null, dictionary.Translate("Phasing"), "Phasing");
            AddColumn(dgInjectionPoints, null, dictionary.Translate("PerfEfficiency"), "PerfEfficiency");
            PlainGrid(dgInjectionPoints);
            StackPanel spRight = new StackPanel();
            // lblWeight carries the picker hint text and sits at the end of the tubular button
            // row.
            spRight.Children.Add(Row(Text(lblTubularData, "TubularData"), Text(btnTubularDataAdd, "Add"), Text(btnTubularDataRemove, "Remove"), Text(lblWeight, "TubingCasingPickerInfo")));
            spRight.Children.Add(dgTubularData);
            spRight.Children.Add(Row(Text(lblInjectionPoints, "InjectionPoints"), Text(btnInjecionPointsAdd, "Add"), Text(btnInjectionPointsRemove, "Remove")));
            spRight.Children.Add(dgInjectionPoints);
            dgInjectionPoints.Height = 200;
            // The survey takes the left half; the stacked tubular and injection grids take the
            // right half.
            System.Windows.Controls.Grid gdWell = Columns(dpSurvey, spRight);
            tiWellParameters.Content = gdWell;

            // pumping schedule
            TBSelectedSchedule.VerticalAlignment = VerticalAlignment.Center;
            // TBSelectedSchedule sits between the previous and next buttons. Only its placement is
            // set here, so it starts empty.
            TBSelectedSchedule.Margin = new Thickness(6, 0, 6, 0);
            // The first label is only a caption and is not kept in a field.
            StackPanel spStages = Row(Text(new System.Windows.Controls.Label(), "Zone"), Text(BtnPreviousStage, "PreviousZone"), TBSelectedSchedule, Text(BtnNextStage, "NextZone"),
                Text(BtnAddNewStage, "AddZone"), Text(BtnDuplicateStage, "DuplicateZone"), Text(BtnRemoveStage, "RemoveZone"));
            spPagesButtons.Orientation = Orientation.Horizontal;
            spPagesButtons.Margin = new Thickness(12, 0, 0, 0);
            // Page names and buttons pair by index, and each button's Tag is its 1-based position
            // as a string. For example, i = 2 gives btnPage3 with Tag "3" and caption Proppant,
            // and btnPage5 is Basic. The buttons appear in this array order, not in field
            // declaration order.
            string[] pages = { "All", "Fluid", "Proppant", "Additives", "Basic" };
            System.Windows.Controls.Button[] pageButtons = { btnPage1, btnPage2, btnPage3, btnPage4, btnPage5 };
            for (int i = 0; i < pageButtons.Length; i++) {
                pageButtons[i].Tag = (i + 1).ToString();
                spPagesButtons.Children.Add(Text(pageButtons[i], pages[i]));
            }
            spStages.Children.Add(spPagesButtons);
            StackPanel spSteps = Row(Text(btnAddStep, "AddStep"), Text(btnRemoveStep, "RemoveStep"), Text(btnMoveStepUp, "MoveUp"), Text(btnMoveStepDown, "MoveDown"),
                Text(btnRefreshSchedule, "Refresh"), Text(btnAdditives, "Additives"));

            // One DoubleRounding instance serves every numeric column. Columns given a null
            // converter bind the raw value.
            IValueConverter rounding = new DoubleRounding();
            // The columns are fixed and built below. Users may not add, delete, sort or reorder
            // them: row order is the step order, and column order must stay aligned with the
            // header cells.
            dgPumpingSchedule.AutoGenerateColumns = false;
            dgPumpingSchedule.CanUserAddRows = false;
            dgPumpingSchedule.CanUserDeleteRows = false;
            dgPumpingSchedule.CanUserSortColumns = false;
            dgPumpingSchedule.CanUserReorderColumns = false;
            // None hides row headers as well as column headers. A row header would shift every
            // column to the right and break the alignment with the header cells, whose widths
            // equal the column widths.
            dgPumpingSchedule.HeadersVisibility = DataGridHeadersVisibility.None;
            spPumpingScheduleHeader.Orientation = Orientation.Horizontal;
            spAdditivesHeader.Orientation = Orientation.Horizontal;
            // Columns and header cells are added in call order, so this list is the left-to-right
            // layout of both. A call with a header adds a cell as wide as its column. A call with
            // a null header relies on a wider cell added just before it: FlowRate is 70 over one
            // column, friction factors 140 over two columns of 70, proppant start/end 140 over
            // two, and correction factors 350 over five.
            StepColumn("Nr", "-SFPAB", "StepNumber", 40, true, null, null);
            StepColumn("Name", "-SAB", "Name", 100, false, null, null);
            // Passing a handler makes StepColumn build a template column showing the fluid name
            // with a ... button that opens the picker, instead of a text column.
            StepColumn("Fluid", "-SFB", "Fluid.Name", 110, true, null, btnChooseFluid_Click);
            // Read-only is false, so a typed clean volume goes back to StepCleanVolumeDesign
            // through a two-way binding that uses the rounding converter.
            StepColumn("CleanVolume", "-SF", "StepCleanVolumeDesign", 70, false, rounding, null);
            StepColumn("StepSlurryTotal", "-SAB", "StepSlurryTotalDesign", 70, false, rounding, null);
            StepColumn("JobSlurryTotal", "-S", "JobSlurryTotalDesign", 70, true, rounding, null);
            // The FlowRate header cell comes from a field and is added before its column. That
            // column is then created with a null header, so no second cell is made.
            spPumpingScheduleHeader.Children.Add(HeaderCell(bdFlowRateHeader, "FlowRate", "-SAB", 70));
            StepColumn(null, "-SAB", "SlurryFlowRateAverageDesign", 70, false, rounding, null);
            StepColumn("StepTime", "-SB", "StepTimeMinutesDesign", 70, true, rounding, null);
            StepColumn("JobTime", "-S", "JobTimeMinutesDesign", 70, true, rounding, null);
            StepColumn("StepFluidTotal", "-SF", "StepFluidTotalDesign", 70, true, rounding, null);
            StepColumn("JobFluidTotal", "-SF", "JobFluidTotalDesign", 70, true, rounding, null);
            StepColumn("FluidRate", "-SF", "FluidRateAverageDesign", 70, true, rounding, null);
            // fluid friction factors: one header cell over both columns, with its tooltip
            const string fluidCodes = "-SF hrFluidProperties";
            // The two friction columns and their header cell share one codes string, so
            // CheckIfToShow sees them as a unit. PlacementTarget lets the tooltip appear next to
            // the ? border when the click and touch handlers open it through IsOpen, not only on
            // hover.
            ttFluidFriction.Content = dictionary.Translate("FluidFrictionFactorsInfo");
            ttFluidFriction.PlacementTarget = bdFluidFrictionToolTip;
            lblFrictionCalcInfo.Content = "?";
            lblFrictionCalcInfo.Padding = new Thickness(4, 0, 4, 0);
            // This border holds the ? label and is the element the click and touch handlers are
            // attached to in InitializeComponent.
            bdFluidFrictionToolTip.Child = lblFrictionCalcInfo;
            bdFluidFrictionToolTip.ToolTip = ttFluidFriction;
            bdFluidFrictionToolTip.BorderBrush = Brushes.Gray;
            bdFluidFrictionToolTip.BorderThickness = new Thickness(1);
            bdFluidFrictionToolTip.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            // Width 140 is the sum of the two 70-wide factor columns that follow. The ? border
            // docks right inside the cell.
            spPumpingScheduleHeader.Children.Add(HeaderCell(bdFluidFactors, "FrictionFactors", fluidCodes, 140, bdFluidFrictionToolTip));
            StepColumn(null, fluidCodes, "Fluid.DefaultFactorXA", 70, false, rounding, null);
            StepColumn(null, fluidCodes, "Fluid.DefaultFactorXB", 70, false, rounding, null);
            // Same picker layout as the fluid column, wired to the proppant handler.
            StepColumn("Proppant", "-SPB", "Proppant.Name", 110, true, null, btnChooseProppant_Click);
            spPumpingScheduleHeader.Children.Add(HeaderCell(bdProppantConcentrationHeader, "ProppantConcentrationStartEnd", "-SPB", 140));
            StepColumn(null, "-SPB", "ProppantConcentrationStartDesign", 70, false, rounding, null);
            StepColumn(null, "-SPB", "ProppantConcentrationEndDesign", 70, false, rounding, null);
            StepColumn("ProppantConcentrationAverage", "-SP", "ProppantConcentrationAverageDesign", 70, true, rounding, null);
            StepColumn("SlurryDensity", "-SP", "SlurryDensityAverageDesign", 70, true, rounding, null);
            StepColumn("StepProppantTotal", "-SP", "StepProppantTotalDesign", 70, true, rounding, null);
            StepColumn("JobProppantTotal", "-SP", "JobProppantTotalDesign", 70, true, rounding, null);
            StepColumn("ProppantRate", "-SP", "ProppantRateAverageDesign", 70, true, rounding, null);
            // proppant correction factors XC1..XC5: one header cell with its tooltip
            const string proppantCodes = "-SP hrProppantProperties";
            // Same setup as the friction tooltip, except that the ? label is created inline and
            // not kept in a field.
            ttProppantCorrection.Content = dictionary.Translate("ProppantCorrectionFactorsInfo");
            ttProppantCorrection.PlacementTarget = bdProppantCorrectionToolTip;
            bdProppantCorrectionToolTip.Child = new System.Windows.Controls.Label() { Content = "?", Padding = new Thickness(4, 0, 4, 0) };
            bdProppantCorrectionToolTip.ToolTip = ttProppantCorrection;
            bdProppantCorrectionToolTip.BorderBrush = Brushes.Gray;
            bdProppantCorrectionToolTip.BorderThickness = new Thickness(1);
            bdProppantCorrectionToolTip.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            // 350 equals the five 70-wide XC columns the loop below adds. Changing the column
            // width or count means changing this number too.
            spPumpingScheduleHeader.Children.Add(HeaderCell(bdProppantFactors, "ProppantCorrectionFactors", proppantCodes, 350, bdProppantCorrectionToolTip));
            // i runs from 1 to 5, giving the paths Proppant.DefaultFactorXC1 to
            // Proppant.DefaultFactorXC5.
            for (int i = 1; i <= 5; i++)
                StepColumn(null, proppantCodes, "Proppant.DefaultFactorXC" + i, 70, false, rounding, null);
            // BHPDesign carries only the codes - and B.
            StepColumn("BHPDesign", "-B", "BHPDesign", 70, false, rounding, null);
            // headers and grid scroll sideways together; the additive columns and their headers
            // (RefreshAdditives) come last
            DockPanel dpSchedule = new DockPanel();
            // Both header panels sit in one row docked above the grid, and the whole block is
            // inside one ScrollViewer, so headers and columns scroll sideways together. Vertical
            // scrolling is disabled there, which holds the block to the viewport height and lets
            // the grid scroll its own rows.
            DockTop(dpSchedule, Row(spPumpingScheduleHeader, spAdditivesHeader));
            dpSchedule.Children.Add(dgPumpingSchedule);
            ScrollViewer svSchedule = new ScrollViewer() { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Disabled, Content = dpSchedule };
            DockPanel dpPumpSchedule = new DockPanel();
            // The zone navigation row comes first, then the step buttons, and the schedule fills
            // the rest.
            DockTop(dpPumpSchedule, spStages);
            DockTop(dpPumpSchedule, spSteps);
            dpPumpSchedule.Children.Add(svSchedule);
            tiPumpSchedule.Content = dpPumpSchedule;

            // job properties: two columns of groups; LoadConstants hides the groups a mode does not use
            Group(gdPumpingMode, Text(new System.Windows.Controls.Label(), "PumpingMode"), cbPumpingMode);
            // The two radio buttons have no GroupName and share one Row panel below, so WPF makes
            // them mutually exclusive.
            Text(rbWellboreEmpty, "WellboreEmpty");
            Text(rbInitialFluid, "InitialFluid");
            Text(btnChooseFluid2, "ChooseFluid");
            Group(gdInjectionZone, Text(new System.Windows.Controls.Label(), "InjectionZone"), cbInjectionZone);
            Group(gdProppantSG, Text(new System.Windows.Controls.Label(), "ProppantSG"), tbProppantSG);
            // The check box serves as this group's label. Text works on it because CheckBox is a
            // ContentControl.
            Group(gdControlPoint, Text(cbControlPoint, "ControlPointMD"), tbControlPointMD);
            // Each Group puts all its children in one row inside the field grid, so hiding that
            // grid hides the labels and inputs together. Text boxes and combo boxes in a group get
            // width 120.
            Group(gdPackerDifference, Text(new System.Windows.Controls.Label(), "PackerDepth_MD"), tbPackerMD, Text(new System.Windows.Controls.Label(), "AnnulusPressure_Simulation"), tbAnnulusPressure);
            Group(gdClosurePressure, Text(new System.Windows.Controls.Label(), "ClosurePressure"), tbClossurePressure);
            // The item at index i - 1 shows the translated text followed by the number i. For
            // example, index 2 reads the text followed by 3.
            for (int i = 1; i <= 5; i++)
                cbProppantCorrection.Items.Add(dictionary.Translate("ProppantConcentrationCorrection") + " " + i);
            Group(gdProppantCorrection, Text(new System.Windows.Controls.Label(), "ProppantConcentrationCorrection"), cbProppantCorrection);
            Group(gdProppantCalculation, Text(new System.Windows.Controls.Label(), "Propp_Conc_Dens_Threshold"), tbProppantConcCalcThreshold,
                Text(new System.Windows.Controls.Label(), "Propp_Conc_Dens_Factor"), tbProppantConcCalcFactor);
            // Top-to-bottom order in each column follows these Add calls.
            StackPanel spCol1 = new StackPanel();
            spCol1.Children.Add(gdPumpingMode);
            // Surface volume goes through Labeled, not a group grid, so it has no grid field that
            // could hide it.
            spCol1.Children.Add(Labeled("SurfaceVolume", tbSurfacePipesVolume));
            spCol1.Children.Add(Row(rbWellboreEmpty, rbInitialFluid, btnChooseFluid2));
            spCol1.Children.Add(gdInjectionZone);
            spCol1.Children.Add(gdProppantSG);
            spCol1.Children.Add(gdControlPoint);
            spCol1.Children.Add(gdPackerDifference);
            StackPanel spCol2 = new StackPanel();
            spCol2.Children.Add(gdClosurePressure);
            spCol2.Children.Add(gdProppantCorrection);
            spCol2.Children.Add(gdProppantCalculation);
            brJobPropertiesCol2.Child = spCol2;
            brJobPropertiesCol2.BorderBrush = Brushes.Gray;
            // Only the left edge is drawn, which makes a divider between the two columns.
            brJobPropertiesCol2.BorderThickness = new Thickness(1, 0, 0, 0);
            brJobPropertiesCol2.Padding = new Thickness(6, 0, 0, 0);
            tiJobProperties.Content = Columns(spCol1, brJobPropertiesCol2);

            // settings: one row per unit
            spUnits.Children.Add(Unit(spPressureUnit, "PressureUnit", cbPressureUnit));
            // Each unit row fills its own field panel with a 260-wide label and a 160-wide combo.
            // The combo items are not filled here.
            spUnits.Children.Add(Unit(spMDTVDUnit, "DepthLengthUnit", cbMDTVDUnit));
            spUnits.Children.Add(Unit(spIDUnit, "InnerDiameterUnit", cbIDUnit));
            spUnits.Children.Add(Unit(spPerfDiameterUnit, "PerforationDiameterUnit", cbPerfDiameterUnit));
            spUnits.Children.Add(Unit(spMassAndWeightUnit, "WeightUnit", cbMassAndWeightUnit));
            spUnits.Children.Add(Unit(spLinearWeightUnit, "LinearWeightUnit", cbLinearWeightUnit));
            spUnits.Children.Add(Unit(spPressureDerivativeUnit, "PressureDerivativeUnit", cbPressureDerivativeUnit));
            spUnits.Children.Add(Unit(spStageSlurryTotalUnit, "VolumeUnit", cbStageSlurryTotalUnit));
            spUnits.Children.Add(Unit(spFlowRateUnit, "VolumeFlowRateUnit", cbFlowRateUnit));
            spUnits.Children.Add(Unit(spFluidDensityUnit, "DensityUnit", cbFluidDensityUnit));
            spUnits.Children.Add(Unit(spProppantConcentrationUnit, "ProppantConcentrationUnit", cbProppantConcentrationUnit));
            spUnits.Children.Add(Unit(spMassFlowRateUnit, "MassFlowRateUnit", cbMassFlowRateUnit));
            spUnits.Children.Add(Unit(spBulkDensityUnit, "BulkDensityUnit", cbBulkDensityUnit));
            spUnits.Children.Add(Unit(spVolumeAdditivesUnit, "VolumeAdditivesUnit", cbVolumeAdditivesUnit));
            spUnits.Children.Add(Unit(spVolumeConcentrationUnit, "VolumeConcentrationUnit", cbVolumeConcentrationUnit));
            spUnits.Children.Add(Unit(spFlowRateAdditivesUnit, "VolumeFlowRateAdditivesUnit", cbFlowRateAdditivesUnit));
            spUnits.Children.Add(Unit(spMassFlowRateAdditivesUnit, "MassFlowRateAdditivesUnit", cbMassFlowRateAdditivesUnit));
            spUnits.Children.Add(Unit(spAdditivesMassConcentrationUnit, "AdditivesMassConcentrationUnit", cbAdditivesMassConcentrationUnit));
            // The unit list scrolls vertically when the window is too short for all rows.
            tiSettings.Content = new ScrollViewer() { Content = spUnits, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        // the control with its text (Content) from the dictionary and a small margin
        private T Text<T>(T control, string key) where T : ContentControl {
            // Returns the same control so callers can caption it inline. Every captioned control
            // gets margin 2 and padding 6,2,6,2, which overrides any padding set before the call.
            control.Content = dictionary.Translate(key);
            control.Margin = new Thickness(2);
            control.Padding = new Thickness(6, 2, 6, 2);
            return control;
        }

        private static StackPanel Row(params UIElement[] children) {
            // Margin 0,2,0,2 spaces rows vertically. A WPF element can have only one parent, so
            // passing a control already placed in another panel throws; each field control is
            // placed once in BuildLayout.
            StackPanel sp = new StackPanel() { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
            foreach (UIElement child in children)
                sp.Children.Add(child);
            return sp;
        }

        private static void DockTop(DockPanel dp, UIElement child) {
            // Top-docked children stack downward in the order they are added.
            DockPanel.SetDock(child, Dock.Top);
            dp.Children.Add(child);
        }

        // two columns of equal width
        private static System.Windows.Controls.Grid Columns(UIElement left, UIElement right) {
            System.Windows.Controls.Grid gd = new System.Windows.Controls.Grid() { Margin = new Thickness(6) };
            // A ColumnDefinition defaults to one star of width, so the two columns split the width
            // equally. left stays in column 0 by default.
            gd.ColumnDefinitions.Add(new ColumnDefinition());
            gd.ColumnDefinitions.Add(new ColumnDefinition());
            System.Windows.Controls.Grid.SetColumn(right, 1);
            gd.Children.Add(left);
            gd.Children.Add(right);
            return gd;
        }

        // a group grid holding its label and input controls in one row
        private static void Group(System.Windows.Controls.Grid gd, params UIElement[] children) {
            // Only text boxes and combo boxes get width 120; labels and check boxes keep their
            // natural size.
            foreach (UIElement child in children)
                if (child is System.Windows.Controls.TextBox || child is System.Windows.Controls.ComboBox)
                    ((FrameworkElement)child).Width = 120;
            // The grid holds a single Row panel, so the group is shown or hidden through the grid
            // alone.
            gd.Children.Add(Row(children));
        }

        private StackPanel Labeled(string key, FrameworkElement input) {
            // The label is 220 wide and the input 120 wide, so labeled inputs line up under one
            // another.
            input.Width = 120;
            return Row(Text(new System.Windows.Controls.Label() { Width = 220 }, key), input);
        }

        private StackPanel Unit(StackPanel sp, string key, System.Windows.Controls.ComboBox cb) {
            // Fills the field panel it is given rather than a new one, so that field refers to the
            // whole row, label and combo.
            sp.Orientation = Orientation.Horizontal;
            sp.Children.Add(Text(new System.Windows.Controls.Label() { Width = 260 }, key));
            cb.Width = 160;
            sp.Children.Add(cb);
            return sp;
        }

        private static void PlainGrid(DataGrid dg) {
            // Columns come only from AddColumn. Users can't add, delete or sort rows, but column
            // reordering is left at its default.
            dg.AutoGenerateColumns = false;
            dg.CanUserAddRows = false;
            dg.CanUserDeleteRows = false;
            dg.CanUserSortColumns = false;
        }

        // a text column bound to path (two-way unless read-only)
        private static void AddColumn(DataGrid dg, DataGridTextColumn column, string header, string path, bool readOnly = false) {
            // A null column means a fresh one that is not kept in a field. The survey passes its
            // field columns so they can be reached later.
            if (column == null)
                column = new DataGridTextColumn();
            column.Header = header;
            column.Binding = new Binding(path);
            column.IsReadOnly = readOnly;
            dg.Columns.Add(column);
        }

        /// <summary>
        /// One column of the pumping schedule (header codes, binding, width) with its header cell
        /// when header is given (a header cell spanning several columns is added before them).
        /// With choose given the cell shows the name and a button opening the fluid or proppant
        /// picker; a press in the cell selects its step first, which the pickers act on.
        /// </summary>
        private void StepColumn(string header, string codes, string path, double width, bool readOnly, IValueConverter converter, RoutedEventHandler choose) {
            // The column Header holds the codes, not a caption: the grid's headers are hidden, and
            // the visible text goes into the header cell.
            DataGridColumn column;
            // The template is a DockPanel with the ... button docked right and the bound name
            // filling the rest. The panel's PreviewMouseLeftButtonDown tunnels before the button
            // sees the press, and Click fires only on release. So SelectedItem is already the
            // pressed row when the picker handler runs. No editing template is set, so the cell
            // can't be typed into.
            if (choose != null) {
                FrameworkElementFactory panel = new FrameworkElementFactory(typeof(DockPanel));
                panel.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) => dgPumpingSchedule.SelectedItem = ((FrameworkElement)s).DataContext));
                FrameworkElementFactory button = new FrameworkElementFactory(typeof(System.Windows.Controls.Button));
                button.SetValue(DockPanel.DockProperty, Dock.Right);
                button.SetValue(ContentControl.ContentProperty, "...");
                button.AddHandler(System.Windows.Controls.Primitives.ButtonBase.ClickEvent, choose);
                FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding(path));
                panel.AppendChild(button);
                panel.AppendChild(text);
                column = new DataGridTemplateColumn() { CellTemplate = new DataTemplate() { VisualTree = panel } };
            } else {
                // The converter may be null, meaning no conversion. Read-only columns bind OneWay
                // so nothing is written back; the others bind TwoWay so edits update the step.
                Binding binding = new Binding(path) { Converter = converter };
                binding.Mode = readOnly ? BindingMode.OneWay : BindingMode.TwoWay;
                column = new DataGridTextColumn() { Binding = binding };
            }
            column.Header = codes;
            // The fixed width must equal the header cell width above, or the header row and the
            // grid columns drift apart.
            column.Width = width;
            column.IsReadOnly = readOnly;
            dgPumpingSchedule.Columns.Add(column);
            // Only captioned columns get their own cell here; a null header means a wider cell was
            // added before.
            if (header != null)
                spPumpingScheduleHeader.Children.Add(HeaderCell(new Border(), header, codes, width));
        }

        // a header cell over the pumping schedule grid: its text, and the codes of its columns in Tag
        private Border HeaderCell(Border bd, string key, string codes, double width, UIElement toolTipBorder = null) {
            // The text wraps so long translations fit in a 70-wide cell. When toolTipBorder is
            // given, the ? border docks right and the text fills the rest.
            TextBlock tb = new TextBlock() { Text = dictionary.Translate(key), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(2) };
            if (toolTipBorder != null) {
                DockPanel dp = new DockPanel();
                DockPanel.SetDock(toolTipBorder, Dock.Right);
                dp.Children.Add(toolTipBorder);
                dp.Children.Add(tb);
                bd.Child = dp;
            } else
                bd.Child = tb;
            // Tag carries the same codes as the columns below, so CheckIfToShow can show or hide
            // cells and columns together. The right and bottom borders draw the lines between
            // header cells.
            bd.Tag = codes;
            bd.Width = width;
            bd.BorderBrush = Brushes.Gray;
            bd.BorderThickness = new Thickness(0, 0, 1, 1);
            return bd;
        }
        #endregion

        private void btnSaveJobSettings_Click(object sender, System.Windows.RoutedEventArgs e) {            
            string issues;
            // CheckData returns its problems as text. On failure the user is asked whether to save
            // anyway, and only a yes continues to the save.
            if (!CheckData(false, out issues)) {
                bool saveAnyway = dravevo.MyMessageBox.ShowWindow(this, issues + Environment.NewLine + dictionary.Translate("DoYouWantToSaveAnyway?"), dictionary.Translate("Settings"));
                if (!saveAnyway)
                    return;
            }
            // Copies the window's edits into jobData before SaveJobDesign receives it, so the
            // dialog saves the current values.
            OverwriteJobData();

            SaveJobDesign jobWindow = new SaveJobDesign(mainData, ldData, jobData, dictionary, unitConverter);
            jobWindow.Owner = this;
            // ShowDialog is modal, so the handler returns only after the save dialog closes.
            jobWindow.ShowDialog();

        }
        private void btnSaveJobSettingsToUSB_Click(object sender, System.Windows.RoutedEventArgs e) {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            // The first drive that is both ready and removable becomes the starting folder. With
            // no such drive, the dialog keeps its default folder.
            DriveInfo[] allDrives = DriveInfo.GetDrives();
            foreach (DriveInfo d in allDrives) {
                if (d.IsReady && d.DriveType == DriveType.Removable) {
                    saveFileDialog1.InitialDirectory = d.RootDirectory.FullName;
                    break;
                }
            }

            // When both indices are set, the file is named after the stored job. ConvertJobName
            // replaces characters a path can't hold with underscores, so a job named "A/B test. "
            // gives "JobData A_B test_.cfg". Otherwise the name is the current date as yyyy_MM_dd
            // followed by JobData.cfg.
            if (selectedDbIndex != -1 && selectedJobIndex != -1)
                saveFileDialog1.FileName = "JobData " + ConvertJobName(dbList[selectedDbIndex].jobList[selectedJobIndex].name, "_") + ".cfg";
            else
                saveFileDialog1.FileName = DateTime.Now.ToString("yyyy_MM_dd") + "JobData.cfg";

            saveFileDialog1.DefaultExt = ".cfg";
            saveFileDialog1.Filter = string.Format("Config files (*.cfg) |*.cfg");
            // Nothing changes on Cancel; jobData is overwritten only after a path is chosen.
            if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                string filePath = saveFileDialog1.FileName;
                OverwriteJobData();

                // The file holds ldData and jobData together in one DMSSaves object, written to
                // the chosen path.
                DMSSaves jobLog = new DMSSaves();
                jobLog.ldData = ldData;
                jobLog.jobData = jobData;

                Serialization.SerializeObject(filePath, jobLog);
            }
        }//btnSaveJobSettingsToUSB_Click

        /// <summary>
        /// Every character in the literal list and in Path.GetInvalidPathChars is replaced
        /// everywhere by stringToReplace, then trailing spaces are cut one at a time. Dots are in
        /// the list, so no dot survives. An empty name returns empty, an empty replacement deletes
        /// the characters, and leading spaces stay.
        /// </summary>
        public static string ConvertJobName(string nameToConvert, string stringToReplace) {
            string invalidPathChar = "?/\\:*?<>|.;";
            char[] badPathChars = System.IO.Path.GetInvalidPathChars();
            foreach (char badChar in badPathChars)
                invalidPathChar += badChar;

            string convertedName = nameToConvert;
            for (int i = 0; i < invalidPathChar.Length; i++) {
                convertedName = convertedName.Replace(invalidPathChar[i].ToString(), stringToReplace);
            }
            // The Length check ends the loop when the name was all spaces, which returns an empty
            // string.
            while (convertedName.Length > 0 && convertedName.EndsWith(" ")) {
                convertedName = convertedName.Remove(convertedName.Length - 1, 1);
            }
            return convertedName;
        }

        /// <summary>
        /// A click toggles IsOpen, so the text can be opened and closed on demand. Hovering still
        /// opens it through the border's ToolTip property.
        /// </summary>
        private void bdFluidFrictionToolTip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (ttFluidFriction.IsOpen)
                ttFluidFriction.IsOpen = false;
            else
                ttFluidFriction.IsOpen = true;
        }

        /// <summary>
        /// Touch gives the same toggle as a click, since a touch screen has no hover to open the
        /// tooltip.
        /// </summary>
        private void bdFluidFrictionToolTip_TouchDown(object sender, System.Windows.Input.TouchEventArgs e) {
            if (ttFluidFriction.IsOpen)
                ttFluidFriction.IsOpen = false;
            else
                ttFluidFriction.IsOpen = true;
        }

        /// <summary>
        /// Same toggle as the friction tooltip, for the proppant correction tooltip.
        /// </summary>
        private void bdProppantCorrectionToolTip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (ttProppantCorrection.IsOpen)
                ttProppantCorrection.IsOpen = false;
            else
                ttProppantCorrection.IsOpen = true;
        }

        /// <summary>
        /// Touch toggle for the proppant correction tooltip.
        /// </summary>
        private void bdProppantCorrectionToolTip_TouchDown(object sender, System.Windows.Input.TouchEventArgs e) {
            if (ttProppantCorrection.IsOpen)
                ttProppantCorrection.IsOpen = false;
            else
                ttProppantCorrection.IsOpen = true;
        }

        /// <summary>
        /// Because SelectionChanged bubbles, this runs on selection changes in any control inside
        /// the tabs as well as on tab switches. sender is always tcMain, and SelectedItem is the
        /// current tab.
        /// </summary>
        private void tcMain_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            System.Windows.Controls.TabControl tabControl = sender as System.Windows.Controls.TabControl;
            if (tabControl.SelectedItem == null)
                return;
            TabItem tabItem = tabControl.SelectedItem as TabItem;
            // Tabs other than job properties have no Tag and stop here.
            if (tabItem.Tag == null)
                return;
            if (tabItem.Tag.ToString() == "tiJobProperties") {
                // Runs only in BHP mode and only while the text is exactly "0". A value the user
                // typed, or "0.0", is left alone, so rerunning on every bubbled selection change
                // never overwrites an entered depth.
                if (mode == MainWindow.Modes.BHP) {
                    //Packer MD is same as top MD of the lower injection zone
                    if (tbPackerMD.Text == "0") {
                        // Needs at least one injection point and one schedule step.
                        if (injectionPointsTemp.Count > 0 && pumpingScheduleTemp.Count > 0) {
                            double topMD = 0;
                            // The first injection point whose Zone equals the schedule's zone
                            // supplies the top MD.
                            int iZone = injectionPointsTemp.FindIndex(x => x.Zone == jobData.PumpingSchedule.Zone);
                            if (iZone != -1) {
                                topMD = injectionPointsTemp[iZone].TopMD;
                            } else {
                                //if no zone matches, the last one is taken
                                topMD = injectionPointsTemp.Last().TopMD;
                            }

                            UnitConverter.unitType unit_lTemp, unit_lInUnit;
                            // The depth is converted from the unit picked in cbMDTVDUnit, looked
                            // up by its SelectedIndex in depthLengthUnits, to the depth unit
                            // stored in ldData. If either unit lookup fails, the text stays "0".
                            if (unitConverter.TryGetUnitParameters(depthLengthUnits[cbMDTVDUnit.SelectedIndex][0], out unit_lTemp))
                                if (unitConverter.TryGetUnitParameters(ldData.bottomHoleSettings.units.DepthLengthUnit, out unit_lInUnit)) {
                                    double packerMD = ConvertDouble.ToDouble(UnitConverter.CalculateValue(topMD, unit_lTemp.factor, unit_lTemp.offset, unit_lInUnit.factor, unit_lInUnit.offset), 3);
                                    tbPackerMD.Text = packerMD.ToString();
                                }
                        }
                    }
                }
            }
        }//TabChanged

        private void btnExportToWitsml_Click(object sender, System.Windows.RoutedEventArgs e) {            
            // The schedule is checked first; the export stops and shows the issues if the check
            // fails. An empty schedule stops silently.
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
            saveFileDialog1.DefaultExt = ".xml";
            saveFileDialog1.Filter = string.Format("WITSML files (*.zip) |*.zip");
            // Both filter entries match *.zip and differ only in their label. The chosen entry,
            // not the extension, decides the unit system.
            string ss = "WITSML package (" + dictionary.Translate("metric") + ")|*.zip|WITSML package (" + dictionary.Translate("imperial") + ")|*.zip";
            saveFileDialog1.Filter = ss;

			// FilterIndex is 1-based. Index 2, the imperial entry, is preselected when
			// CheckUnitSystem finds a non-metric volume unit.
			if (CheckUnitSystem() == UnitConverter.UnitSystem.Imperial)
                saveFileDialog1.FilterIndex = 2;

			if (saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                string filePath = saveFileDialog1.FileName;
                // The edits go into jobData before export, as with Save.
                OverwriteJobData();				

				WITSML.Units units = null;
				// After ShowDialog, FilterIndex is the entry the user left selected: 1 exports
				// metric, and any other value exports imperial.
				if (saveFileDialog1.FilterIndex == 1)
                    units = new WITSML.Units(unitConverter, WITSML.enums.UnitSystems.Metric);
				else
                    units = new WITSML.Units(unitConverter, WITSML.enums.UnitSystems.Imperial);


				// The export carries the job's own well info; a job without one gets an empty one.
				if (jobData.WellParameters.Info == null)
					jobData.WellParameters.Info = new dravevo.WellParameters.WellInfo();

				// Only the selected schedule is exported, wrapped as a one-item list.
				List<List<PumpingStageType>> wellPumpingSchedules = new List<List<PumpingStageType>> { jobData.PumpingSchedule.SelectedSchedule };
				WITSML.ConvertFromDms exportManager = new WITSML.ConvertFromDms(jobData.WellParameters, wellPumpingSchedules, units);

				// A file is written only when AllToWitsml succeeds; a failure is not reported to
				// the user.
				if (exportManager.AllToWitsml(out WITSML.dto.WitsmlPackage witsmlPackage)) {
                    WITSML.WitsmlFile.CreateWitsmlPackage(witsmlPackage, filePath);
                }
                // Runs whether or not the export succeeded, and the refresh redraws the schedule
                // rows with the recalculated values.
                RecalculateOtherValues();				
				dgPumpingSchedule.Items.Refresh();
            }
        }
        public dravevo.UnitConverter.UnitSystem CheckUnitSystem() {
            // Returns Metric only when the volume unit is exactly "l" or "m³". The comparison is
            // ordinal and case-sensitive, so "L" or null gives Imperial.
            if (ldData.bottomHoleSettings.units.VolumeUnit == "l" || ldData.bottomHoleSettings.units.VolumeUnit == "m³")
                return dravevo.UnitConverter.UnitSystem.Metric;
            else
                return dravevo.UnitConverter.UnitSystem.Imperial;
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using dravevo;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Views.ViewXY;


namespace DataViewer
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These limits are static but not readonly, so any code in the class can change them at
        /// run time. The reorder limit and list limit are kept below this maximum.
        /// </summary>
        private static int MAX_NUMBER_OF_EVENTS_TO_SHOW = 100;
        private static int NUMBER_OF_EVENTS_ANN_REORDER_LIMIT = 90;
        private static int NUMBER_OF_EVENTS_LIST_LIMIT = 40;

        private class RecordFilterType
        {
            public int period_sec { get; set; }
            public int period_min { get; set; }
            public int period_hour { get; set; }
            public string description { get; set; }
        }

        /// <summary>
        /// Keeps each logged event with the chart annotation and cursor drawn for it, so all three
        /// can be found together.
        /// </summary>
        private class EventType
        {
            public EventLogger.EventType eventData;
            public AnnotationXY annotation;
            public LineSeriesCursor cursor;
            public bool isOpened;
        }

        #region Layout

        internal Grid gdMainWindow;
        internal Border bdChartView;
        internal Label lblTitle;
        internal WrapPanel wpLegendOutside1;
        internal Grid gdDigitalView;
        internal ScrollViewer svDigitalView;
        internal Grid gdDigitalWiev;
        internal Label lblCurrentDataTime;
        internal StackPanel spDigitalView;
        internal Canvas csRect;
        internal Image imageValueBox;
        internal WrapPanel wpLegendOutside2;
        internal DockPanel spChartView;
        internal Grid gdChartView;
        internal Grid gdChart;
        internal WrapPanel wpLegendInside;
        internal Canvas canvasHorizontalLines;
        internal Canvas canvas;
        internal Rectangle rctFilterRegion;
        internal MouseOverValueBox ucTimeAndValueBox;
        internal CrossPointSymbol ucCrossPointTimeAndValue;
        internal DockPanel dpDataTableView;
        internal Xceed.Wpf.Toolkit.DateTimePicker dtpStartTime;
        internal Xceed.Wpf.Toolkit.DateTimePicker dtpStopTime;
        internal RadioButton rbFilter2;
        internal ComboBox cbNrOfRecords;
        internal RadioButton rbFilter1;
        internal ComboBox cbFilter;
        internal Button BtnDataTableViewApply;
        internal Button btnDataTableRefresh;
        internal Grid gdDataTableView;
        internal DockPanel dpTable;
        internal Label lblTitle2;
        internal DataGrid dgTable;
        internal MenuItem cmDataTableViewSetNewValue;
        internal MenuItem cmDataTableViewSelectAll;
        internal MenuItem cmDataTableViewUnselectAll;
        internal MenuItem cmDataTableViewCopy;
        internal ProgressBar pbDataTableViewLoading;
        internal WindowResizeBar.ResizeBar ucResizeBar;
        internal WindowResizeBar.CloseButton ucCloseButton;
        internal Rectangle rctWindowCover;
        internal Label lblConnectingToServer;
        internal Grid gdDemo;
        internal Label lblDemo;
        internal ContextMenu cmMenu;
        internal MenuItem cmView;
        internal MenuItem cmRectangleFunction;
        internal MenuItem cmRectFuncZooming;
        internal MenuItem cmRectFuncFiltering;
        internal MenuItem cmRectFuncShowInDurationMode;
        internal MenuItem cmRectFuncShowInLogMode;
        internal MenuItem cmRectFuncReset;
        internal MenuItem cmChannels;
        internal MenuItem cmSetVirtualChannels;
        internal MenuItem cmEventLogger;
        internal MenuItem cmAddEvent;
        internal MenuItem cmShowEvents;
        internal MenuItem cmShowInfo;
        internal MenuItem cmShowWarnings;
        internal MenuItem cmShowAlarms;
        internal MenuItem cmShowOnlyActive;
        internal MenuItem cmAnnotationStyle;
        internal MenuItem cmAnnotationStyle_Short;
        internal MenuItem cmAnnotationStyle_ShortWithList;
        internal MenuItem cmAnnotationStyle_Horizontal;
        internal MenuItem cmAnnotationStyle_Vertical;
        internal MenuItem cmAnnotation;
        internal MenuItem cmAddAnnotationWithCursor;
        internal MenuItem cmAddGrowingOverTime;
        internal MenuItem cmAddEmptyAnnotation;
        internal MenuItem cmAnnotationRectangle;
        internal MenuItem cmAnnotationRectangleArrow;
        internal MenuItem cmAnnotationRoundedRectangle;
        internal MenuItem cmAnnotationRoundedRectangleArrow;
        internal MenuItem cmAnnotationArrow;
        internal MenuItem cmAnnotationCallout;
        internal MenuItem cmAnnotationRoundedCallout;
        internal MenuItem cmAnnotationEllipse;
        internal MenuItem cmAnnotationEllipseArrow;
        internal MenuItem cmAnnotationTriangle;
        internal MenuItem cmAnnotationTriangleArrow;
        internal MenuItem cmAlarms;
        internal MenuItem cmHorizontalLines;
        internal MenuItem cmXAxis;
        internal MenuItem cmXAxisSetZero;
        internal MenuItem cmXAxisResetZero;
        internal MenuItem cmReplay;
        internal MenuItem cmPrint;
        internal MenuItem cmExport;
        internal MenuItem cmCopyToClipboard;
        internal MenuItem cmSettingsAll;

        /// <summary>
        /// Children of a Grid draw in the order they are added, so each panel added later covers
        /// the ones before it. rctWindowCover, lblConnectingToServer and gdDemo are added after
        /// both views so they sit above them, and gdDemo ends up on top of everything.
        /// </summary>
        private void InitializeComponent()
        {
            Loaded += Window_Loaded;
            Closing += Window_Closing;
            SizeChanged += Window_SizeChanged;
            Closed += Window_Closed;

            gdMainWindow = new Grid();
            gdMainWindow.ContextMenuOpening += gdMainWindow_ContextMenuOpening;
            gdMainWindow.MouseDown += gdMainWindow_MouseDown;
            Content = gdMainWindow;

            // chart view
            bdChartView = new Border();
            DockPanel dpChartViewFrame = new DockPanel();
            bdChartView.Child = dpChartViewFrame;

            lblTitle = new Label();
            DockPanel.SetDock(lblTitle, Dock.Top);
            dpChartViewFrame.Children.Add(lblTitle);

            wpLegendOutside1 = new WrapPanel();
            DockPanel.SetDock(wpLegendOutside1, Dock.Top);
            dpChartViewFrame.Children.Add(wpLegendOutside1);

            gdDigitalView = new Grid();
            svDigitalView = new ScrollViewer();
            svDigitalView.MouseMove += svDigitalView_MouseMove;
            svDigitalView.MouseLeave += svDigitalView_MouseLeave;
            svDigitalView.MouseLeftButtonUp += svDigitalView_MouseLeftButtonUp;
            gdDigitalWiev = new Grid();
            lblCurrentDataTime = new Label();
            spDigitalView = new StackPanel();
            csRect = new Canvas();
            imageValueBox = new Image();
            gdDigitalWiev.Children.Add(lblCurrentDataTime);
            gdDigitalWiev.Children.Add(spDigitalView);
            gdDigitalWiev.Children.Add(csRect);
            gdDigitalWiev.Children.Add(imageValueBox);
            svDigitalView.Content = gdDigitalWiev;
            gdDigitalView.Children.Add(svDigitalView);
            DockPanel.SetDock(gdDigitalView, Dock.Top);
            dpChartViewFrame.Children.Add(gdDigitalView);

            wpLegendOutside2 = new WrapPanel();
            DockPanel.SetDock(wpLegendOutside2, Dock.Bottom);
            dpChartViewFrame.Children.Add(wpLegendOutside2);

            spChartView = new DockPanel();
            gdChartView = new Grid();
            gdChart = new Grid();
            wpLegendInside = new WrapPanel();
            canvasHorizontalLines = new Canvas();
            canvas = new Canvas();
            rctFilterRegion = new Rectangle();
            ucTimeAndValueBox = new MouseOverValueBox();
            ucCrossPointTimeAndValue = new CrossPointSymbol();
            gdChart.Children.Add(wpLegendInside);
            gdChart.Children.Add(canvasHorizontalLines);
            gdChart.Children.Add(canvas);
            gdChart.Children.Add(rctFilterRegion);
            gdChart.Children.Add(ucTimeAndValueBox);
            gdChart.Children.Add(ucCrossPointTimeAndValue);
            gdChartView.Children.Add(gdChart);
            spChartView.Children.Add(gdChartView);
            dpChartViewFrame.Children.Add(spChartView);

            gdMainWindow.Children.Add(bdChartView);

            // data table view
            dpDataTableView = new DockPanel();
            StackPanel spDataTableFilter = new StackPanel();
            spDataTableFilter.Orientation = Orientation.Horizontal;
            DockPanel.SetDock(spDataTableFilter, Dock.Top);
            dtpStartTime = new Xceed.Wpf.Toolkit.DateTimePicker();
            dtpStopTime = new Xceed.Wpf.Toolkit.DateTimePicker();
            rbFilter2 = new RadioButton();
            cbNrOfRecords = new ComboBox();
            rbFilter1 = new RadioButton();
            cbFilter = new ComboBox();
            BtnDataTableViewApply = new Button();
            BtnDataTableViewApply.Click += BtnDataTableViewApply_Click;
            btnDataTableRefresh = new Button();
            btnDataTableRefresh.Click += btnDataTableRefresh_Click;
            spDataTableFilter.Children.Add(dtpStartTime);
            spDataTableFilter.Children.Add(dtpStopTime);
            spDataTableFilter.Children.Add(rbFilter2);
            spDataTableFilter.Children.Add(cbNrOfRecords);
            spDataTableFilter.Children.Add(rbFilter1);
            spDataTableFilter.Children.Add(cbFilter);
            spDataTableFilter.Children.Add(BtnDataTableViewApply);
            spDataTableFilter.Children.Add(btnDataTableRefresh);
            dpDataTableView.Children.Add(spDataTableFilter);

            gdDataTableView = new Grid();
            dpTable = new DockPanel();
            lblTitle2 = new Label();
            DockPanel.SetDock(lblTitle2, Dock.Top);
            dpTable.Children.Add(lblTitle2);

            dgTable = new DataGrid();
            dgTable.Sorting += dgTable_Sorting;
            dgTable.SelectedCellsChanged += dgTable_SelectedCellsChanged;
            ContextMenu cmDataTableView = new ContextMenu();
            cmDataTableViewSetNewValue = new MenuItem();
            cmDataTableViewSetNewValue.Click += cmDataTableViewSetNewValue_Click;
            cmDataTableViewSelectAll = new MenuItem();
            cmDataTableViewSelectAll.Command = ApplicationCommands.SelectAll;
            cmDataTableViewUnselectAll = new MenuItem();
            cmDataTableViewUnselectAll.Click += cmDataTableViewUnselectAll_Click;
            cmDataTableViewCopy = new MenuItem();
            cmDataTableViewCopy.Command = ApplicationCommands.Copy;
            cmDataTableView.Items.Add(cmDataTableViewSetNewValue);
            cmDataTableView.Items.Add(cmDataTableViewSelectAll);
            cmDataTableView.Items.Add(cmDataTableViewUnselectAll);
            cmDataTableView.Items.Add(cmDataTableViewCopy);
            dgTable.ContextMenu = cmDataTableView;
            dpTable.Children.Add(dgTable);

            gdDataTableView.Children.Add(dpTable);
            pbDataTableViewLoading = new ProgressBar();
            gdDataTableView.Children.Add(pbDataTableViewLoading);
            dpDataTableView.Children.Add(gdDataTableView);

            gdMainWindow.Children.Add(dpDataTableView);

            // window frame
            ucResizeBar = new WindowResizeBar.ResizeBar();
            gdMainWindow.Children.Add(ucResizeBar);
            ucCloseButton = new WindowResizeBar.CloseButton();
            gdMainWindow.Children.Add(ucCloseButton);
            rctWindowCover = new Rectangle();
            gdMainWindow.Children.Add(rctWindowCover);
            lblConnectingToServer = new Label();
            gdMainWindow.Children.Add(lblConnectingToServer);
            gdDemo = new Grid();
            lblDemo = new Label();
            gdDemo.Children.Add(lblDemo);
            gdMainWindow.Children.Add(gdDemo);

            // context menu
            cmMenu = new ContextMenu();
            cmMenu.Opened += cmMenu_Opened;

            cmView = new MenuItem();
            cmView.Click += cmView_Click;
            cmMenu.Items.Add(cmView);

            cmRectangleFunction = new MenuItem();
            cmRectFuncZooming = new MenuItem();
            cmRectFuncZooming.Click += cmRectFuncZooming_Click;
            cmRectFuncFiltering = new MenuItem();
            cmRectFuncFiltering.Click += cmRectFuncFiltering_Click;
            cmRectFuncShowInDurationMode = new MenuItem();
            cmRectFuncShowInDurationMode.Click += cmRectFuncShowInDurationMode_Click;
            cmRectFuncShowInLogMode = new MenuItem();
            cmRectFuncShowInLogMode.Click += cmRectFuncShowInLogMode_Click;
            cmRectFuncReset = new MenuItem();
            cmRectFuncReset.Click += cmRectFuncReset_Click;
            cmRectangleFunction.Items.Add(cmRectFuncZooming);
            cmRectangleFunction.Items.Add(cmRectFuncFiltering);
            cmRectangleFunction.Items.Add(cmRectFuncShowInDurationMode);
            cmRectangleFunction.Items.Add(cmRectFuncShowInLogMode);
            cmRectangleFunction.Items.Add(cmRectFuncReset);
            cmMenu.Items.Add(cmRectangleFunction);

            cmChannels = new MenuItem();
            cmChannels.Click += cmChannelSettings_Click;
            cmMenu.Items.Add(cmChannels);

            cmSetVirtualChannels = new MenuItem();
            cmSetVirtualChannels.Click += cmSetVirtualChannels_Click;
            cmMenu.Items.Add(cmSetVirtualChannels);

            cmEventLogger = new MenuItem();
            cmEventLogger.Loaded += cmEventLogger_Loaded;
            cmAddEvent = new MenuItem();
            cmAddEvent.Click += cmAddEvent_Click;
            cmShowEvents = new MenuItem();
            cmShowEvents.Click += cmShowEvents_Click;
            cmShowInfo = new MenuItem();
            cmShowInfo.IsCheckable = true;
            cmShowInfo.Click += cmShowEvents_Click;
            cmShowWarnings = new MenuItem();
            cmShowWarnings.IsCheckable = true;
            cmShowWarnings.Click += cmShowEvents_Click;
            cmShowAlarms = new MenuItem();
            cmShowAlarms.IsCheckable = true;
            cmShowAlarms.Click += cmShowEvents_Click;
            cmShowOnlyActive = new MenuItem();
            cmShowOnlyActive.IsCheckable = true;
            cmShowOnlyActive.Click += cmShowEvents_Click;
            cmAnnotationStyle = new MenuItem();
            cmAnnotationStyle_Short = new MenuItem();
            cmAnnotationStyle_Short.Click += cmAnnotationStyle_Short_Click;
            cmAnnotationStyle_ShortWithList = new MenuItem();
            cmAnnotationStyle_ShortWithList.Click += cmAnnotationStyle_ShortWithList_Click;
            cmAnnotationStyle_Horizontal = new MenuItem();
            cmAnnotationStyle_Horizontal.Click += cmAnnotationStyle_Horizontal_Click;
            cmAnnotationStyle_Vertical = new MenuItem();
            cmAnnotationStyle_Vertical.Click += cmAnnotationStyle_Vertical_Click;
            cmAnnotationStyle.Items.Add(cmAnnotationStyle_Short);
            cmAnnotationStyle.Items.Add(cmAnnotationStyle_ShortWithList);
            cmAnnotationStyle.Items.Add(cmAnnotationStyle_Horizontal);
            cmAnnotationStyle.Items.Add(cmAnnotationStyle_Vertical);
            cmEventLogger.Items.Add(cmAddEvent);
            cmEventLogger.Items.Add(cmShowEvents);
            cmEventLogger.Items.Add(cmShowInfo);
            cmEventLogger.Items.Add(cmShowWarnings);
            cmEventLogger.Items.Add(cmShowAlarms);
            cmEventLogger.Items.Add(cmShowOnlyActive);
            cmEventLogger.Items.Add(cmAnnotationStyle);
            cmMenu.Items.Add(cmEventLogger);

            cmAnnotation = new MenuItem();
            cmAddAnnotationWithCursor = new MenuItem();
            cmAddAnnotationWithCursor.Click += cmAddAnnotationWithCursor_Click;
            cmAddGrowingOverTime = new MenuItem();
            cmAddGrowingOverTime.Loaded += cmAddGrowingOverTime_Loaded;
            cmAddEmptyAnnotation = new MenuItem();
            cmAnnotationRectangle = new MenuItem();
            cmAnnotationRectangle.Click += cmAnnotationRectangle_Click;
            cmAnnotationRectangleArrow = new MenuItem();
            cmAnnotationRectangleArrow.Click += cmAnnotationRectangleArrow_Click;
            cmAnnotationRoundedRectangle = new MenuItem();
            cmAnnotationRoundedRectangle.Click += cmAnnotationRoundedRectangle_Click;
            cmAnnotationRoundedRectangleArrow = new MenuItem();
            cmAnnotationRoundedRectangleArrow.Click += cmAnnotationRoundedRectangleArrow_Click;
            cmAnnotationArrow = new MenuItem();
            cmAnnotationArrow.Click += cmAnnotationArrow_Click;
            cmAnnotationCallout = new MenuItem();
            cmAnnotationCallout.Click += cmAnnotationCallout_Click;
            cmAnnotationRoundedCallout = new MenuItem();
            cmAnnotationRoundedCallout.Click += cmAnnotationRoundedCallout_Click;
            cmAnnotationEllipse = new MenuItem();
            cmAnnotationEllipse.Click += cmAnnotationEllipse_Click;
            cmAnnotationEllipseArrow = new MenuItem();
            cmAnnotationEllipseArrow.Click += cmAnnotationEllipseArrow_Click;
            cmAnnotationTriangle = new MenuItem();
            cmAnnotationTriangle.Click += cmAnnotationTriangle_Click;
            cmAnnotationTriangleArrow = new MenuItem();
            cmAnnotationTriangleArrow.Click += cmAnnotationTriangleArrow_Click;
            cmAddEmptyAnnotation.Items.Add(cmAnnotationRectangle);
            cmAddEmptyAnnotation.Items.Add(cmAnnotationRectangleArrow);
            cmAddEmptyAnnotation.Items.Add(cmAnnotationRoundedRectangle);
            cmAddEmptyAnnotation.Items.Add(cmAnnotationRoundedRectangleArrow);
            cmAddEmptyAnnotation.Items.Add(cmAnnotationArrow);
            cmAddEmptyAnnotation.Items.Add(cmAnnotationCallout);
            cmAddEmptyAnnotation.Items.Add(cmAnnotationRoundedCallout);
            cmAddEmptyAnnotation.Items.Add(cmAnnotationEllipse);
            cmAddEmptyAnnotation.Items.Add(cmAnnotationEllipseArrow);
            cmAddEmptyAnnotation.Items.Add(cmAnnotationTriangle);
            cmAddEmptyAnnotation.Items.Add(cmAnnotationTriangleArrow);
            cmAnnotation.Items.Add(cmAddAnnotationWithCursor);
            cmAnnotation.Items.Add(cmAddGrowingOverTime);
            cmAnnotation.Items.Add(cmAddEmptyAnnotation);
            cmMenu.Items.Add(cmAnnotation);

            cmAlarms = new MenuItem();
            cmAlarms.Click += cmAlarms_Click;
            cmMenu.Items.Add(cmAlarms);

            cmHorizontalLines = new MenuItem();
            cmHorizontalLines.Click += cmHorizontalLines_Click;
            cmMenu.Items.Add(cmHorizontalLines);

            cmXAxis = new MenuItem();
            cmXAxis.Loaded += cmXAxis_Loaded;
            cmXAxisSetZero = new MenuItem();
            cmXAxisSetZero.Click += cmXAxisSetZero_Click;
            cmXAxisResetZero = new MenuItem();
            cmXAxisResetZero.Click += cmXAxisResetZero_Click;
            cmXAxis.Items.Add(cmXAxisSetZero);
            cmXAxis.Items.Add(cmXAxisResetZero);
            cmMenu.Items.Add(cmXAxis);

            cmReplay = new MenuItem();
            cmReplay.Click += cmReplay_Click;
            cmMenu.Items.Add(cmReplay);

            cmPrint = new MenuItem();
            cmPrint.Click += cmPrint_Click;
            cmMenu.Items.Add(cmPrint);

            cmExport = new MenuItem();
            cmExport.Click += cmExport_Click;
            cmMenu.Items.Add(cmExport);

            cmCopyToClipboard = new MenuItem();
            cmCopyToClipboard.Click += cmCopyToClipboard_Click;
            cmMenu.Items.Add(cmCopyToClipboard);

            cmSettingsAll = new MenuItem();
            cmSettingsAll.Click += cmSettingsAll_Click;
            cmMenu.Items.Add(cmSettingsAll);

            gdMainWindow.ContextMenu = cmMenu;
        }

        #endregion
    }
}

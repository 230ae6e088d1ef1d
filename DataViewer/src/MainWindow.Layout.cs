/*
 * Builds the main window's whole visual tree in code and wires its event handlers to methods of
 * this partial class. A single root grid holds the chart view, the data table view (collapsed at
 * first) and the window-frame overlays. Because they share one grid cell, children added later
 * draw on top of earlier ones. Menu headers and labels use resource references, so their text
 * follows whichever resource dictionary is loaded. InitializeComponent must run before any other
 * code reads these fields, since they stay null until then.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using dravevo;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Views.ViewXY;


namespace DataViewer
{
    public partial class MainWindow : Window
    {
        private static int MAX_NUMBER_OF_EVENTS_TO_SHOW = 100;
        private static int NUMBER_OF_EVENTS_ANN_REORDER_LIMIT = 90;
        private static int NUMBER_OF_EVENTS_LIST_LIMIT = 40;

        /// <summary>
        /// A record period split into seconds, minutes and hours, plus its display text.
        /// </summary>
        private class RecordFilterType
        {
            public int period_sec { get; set; }
            public int period_min { get; set; }
            public int period_hour { get; set; }
            public string description { get; set; }
        }

        /// <summary>
        /// Ties one logger event to the chart annotation and cursor that show it, plus a flag for
        /// whether it is opened.
        /// </summary>
        private class EventType
        {
            public EventLogger.EventType eventData;
            public AnnotationXY annotation;
            public LineSeriesCursor cursor;
            public bool isOpened;
        }

        #region Layout

        /// <summary>
        /// Each of these is assigned once in InitializeComponent; none is created anywhere else in
        /// this code.
        /// </summary>
        internal Grid gdMainWindow;
        internal Border bdChartView;
        internal Label lblTitle;
        internal WrapPanel wpLegendOutside1;
        internal Grid gdDigitalView;
        internal ScrollViewer svDigitalView;
        internal Grid gdDigitalContent;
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
        /// <summary>
        /// In the filter bar, rbFilter2 and its combo box sit before rbFilter1 and its combo box.
        /// </summary>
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
        /// <summary>
        /// The four checkable items below it share this click handler, so a change to any of those
        /// filters reruns the same event display logic.
        /// </summary>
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
        /// The root grid's add order sets the stacking. The window cover rectangle, filled with the
        /// background brush, hides the chart and table when it is visible, and the connecting label
        /// sits above it. Chart overlays such as the canvases and the filter rectangle are not
        /// hit-testable, and neither is the demo grid, so mouse input passes through them. In the
        /// chart frame, the chart dock panel is the last child added, so it takes the space left by
        /// the title, legends and digital view.
        /// </summary>
        private void InitializeComponent()
        {
            Loaded += Window_Loaded;
            Closing += Window_Closing;
            SizeChanged += Window_SizeChanged;
            Closed += Window_Closed;

            gdMainWindow = new Grid();
            // the window's size before its settings are read
            Width = 900;
            Height = 600;
            MinWidth = 200;
            MinHeight = 150;
            gdMainWindow.ContextMenuOpening += gdMainWindow_ContextMenuOpening;
            gdMainWindow.MouseDown += gdMainWindow_MouseDown;
            Content = gdMainWindow;

            // chart view
            bdChartView = new Border();
            bdChartView.BorderBrush = Brushes.Black;
            DockPanel dpChartViewFrame = new DockPanel();
            bdChartView.Child = dpChartViewFrame;

            lblTitle = new Label();
            lblTitle.HorizontalAlignment = HorizontalAlignment.Center;
            lblTitle.Padding = new Thickness(0);
            DockPanel.SetDock(lblTitle, Dock.Top);
            dpChartViewFrame.Children.Add(lblTitle);

            wpLegendOutside1 = new WrapPanel();
            wpLegendOutside1.HorizontalAlignment = HorizontalAlignment.Center;
            DockPanel.SetDock(wpLegendOutside1, Dock.Top);
            dpChartViewFrame.Children.Add(wpLegendOutside1);

            gdDigitalView = new Grid();
            svDigitalView = new ScrollViewer();
            svDigitalView.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            svDigitalView.MouseMove += svDigitalView_MouseMove;
            svDigitalView.MouseLeave += svDigitalView_MouseLeave;
            svDigitalView.MouseLeftButtonUp += svDigitalView_MouseLeftButtonUp;
            gdDigitalContent = new Grid();
            lblCurrentDataTime = new Label();
            lblCurrentDataTime.HorizontalAlignment = HorizontalAlignment.Right;
            lblCurrentDataTime.VerticalAlignment = VerticalAlignment.Top;
            spDigitalView = new StackPanel();
            csRect = new Canvas();
            csRect.IsHitTestVisible = false;
            imageValueBox = new Image();
            imageValueBox.HorizontalAlignment = HorizontalAlignment.Left;
            imageValueBox.VerticalAlignment = VerticalAlignment.Top;
            imageValueBox.IsHitTestVisible = false;
            imageValueBox.Opacity = 0.8;
            imageValueBox.Visibility = Visibility.Collapsed;
            gdDigitalContent.Children.Add(lblCurrentDataTime);
            gdDigitalContent.Children.Add(spDigitalView);
            gdDigitalContent.Children.Add(csRect);
            gdDigitalContent.Children.Add(imageValueBox);
            svDigitalView.Content = gdDigitalContent;
            gdDigitalView.Children.Add(svDigitalView);
            DockPanel.SetDock(gdDigitalView, Dock.Top);
            dpChartViewFrame.Children.Add(gdDigitalView);

            wpLegendOutside2 = new WrapPanel();
            wpLegendOutside2.HorizontalAlignment = HorizontalAlignment.Center;
            DockPanel.SetDock(wpLegendOutside2, Dock.Bottom);
            dpChartViewFrame.Children.Add(wpLegendOutside2);

            spChartView = new DockPanel();
            gdChartView = new Grid();
            gdChart = new Grid();
            wpLegendInside = new WrapPanel();
            wpLegendInside.Orientation = Orientation.Vertical;
            wpLegendInside.HorizontalAlignment = HorizontalAlignment.Left;
            wpLegendInside.VerticalAlignment = VerticalAlignment.Top;
            wpLegendInside.Margin = new Thickness(70, 10, 0, 0);
            canvasHorizontalLines = new Canvas();
            canvasHorizontalLines.IsHitTestVisible = false;
            canvas = new Canvas();
            canvas.IsHitTestVisible = false;
            rctFilterRegion = new Rectangle();
            rctFilterRegion.Fill = new SolidColorBrush(Color.FromArgb(60, 0, 120, 215));
            rctFilterRegion.HorizontalAlignment = HorizontalAlignment.Left;
            rctFilterRegion.IsHitTestVisible = false;
            rctFilterRegion.Visibility = Visibility.Collapsed;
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
            dpDataTableView.Visibility = Visibility.Collapsed;
            dpDataTableView.Margin = new Thickness(5, 10, 5, 5);
            StackPanel spDataTableFilter = new StackPanel();
            spDataTableFilter.Orientation = Orientation.Horizontal;
            DockPanel.SetDock(spDataTableFilter, Dock.Top);
            dtpStartTime = new Xceed.Wpf.Toolkit.DateTimePicker();
            dtpStartTime.Width = 180;
            dtpStartTime.Margin = new Thickness(2);
            dtpStopTime = new Xceed.Wpf.Toolkit.DateTimePicker();
            dtpStopTime.Width = 180;
            dtpStopTime.Margin = new Thickness(2);
            rbFilter2 = new RadioButton();
            rbFilter2.SetResourceReference(RadioButton.ContentProperty, "NumberOfRecords");
            rbFilter2.VerticalAlignment = VerticalAlignment.Center;
            rbFilter2.Margin = new Thickness(10, 2, 2, 2);
            cbNrOfRecords = new ComboBox();
            cbNrOfRecords.Width = 70;
            cbNrOfRecords.Margin = new Thickness(2);
            rbFilter1 = new RadioButton();
            rbFilter1.SetResourceReference(RadioButton.ContentProperty, "RecordPeriod");
            rbFilter1.VerticalAlignment = VerticalAlignment.Center;
            rbFilter1.Margin = new Thickness(10, 2, 2, 2);
            cbFilter = new ComboBox();
            cbFilter.Width = 90;
            cbFilter.Margin = new Thickness(2);
            BtnDataTableViewApply = new Button();
            BtnDataTableViewApply.SetResourceReference(Button.ContentProperty, "Apply");
            BtnDataTableViewApply.Padding = new Thickness(10, 2, 10, 2);
            BtnDataTableViewApply.Margin = new Thickness(10, 2, 2, 2);
            BtnDataTableViewApply.Click += BtnDataTableViewApply_Click;
            btnDataTableRefresh = new Button();
            btnDataTableRefresh.SetResourceReference(Button.ContentProperty, "Refresh");
            btnDataTableRefresh.Padding = new Thickness(10, 2, 10, 2);
            btnDataTableRefresh.Margin = new Thickness(2);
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
            lblTitle2.HorizontalAlignment = HorizontalAlignment.Center;
            DockPanel.SetDock(lblTitle2, Dock.Top);
            dpTable.Children.Add(lblTitle2);

            dgTable = new DataGrid();
            dgTable.IsReadOnly = true;
            dgTable.CanUserAddRows = false;
            dgTable.SelectionUnit = DataGridSelectionUnit.CellOrRowHeader;
            dgTable.Sorting += dgTable_Sorting;
            dgTable.SelectedCellsChanged += dgTable_SelectedCellsChanged;
            ContextMenu cmDataTableView = new ContextMenu();
            cmDataTableViewSetNewValue = new MenuItem();
            cmDataTableViewSetNewValue.SetResourceReference(MenuItem.HeaderProperty, "SetNewValue");
            cmDataTableViewSetNewValue.Click += cmDataTableViewSetNewValue_Click;
            cmDataTableViewSelectAll = new MenuItem();
            cmDataTableViewSelectAll.SetResourceReference(MenuItem.HeaderProperty, "SelectAll");
            cmDataTableViewSelectAll.Command = ApplicationCommands.SelectAll;
            cmDataTableViewUnselectAll = new MenuItem();
            cmDataTableViewUnselectAll.SetResourceReference(MenuItem.HeaderProperty, "UnselectAll");
            cmDataTableViewUnselectAll.Click += cmDataTableViewUnselectAll_Click;
            cmDataTableViewCopy = new MenuItem();
            cmDataTableViewCopy.SetResourceReference(MenuItem.HeaderProperty, "Copy");
            cmDataTableViewCopy.Command = ApplicationCommands.Copy;
            cmDataTableView.Items.Add(cmDataTableViewSetNewValue);
            cmDataTableView.Items.Add(cmDataTableViewSelectAll);
            cmDataTableView.Items.Add(cmDataTableViewUnselectAll);
            cmDataTableView.Items.Add(cmDataTableViewCopy);
            dgTable.ContextMenu = cmDataTableView;
            dpTable.Children.Add(dgTable);

            gdDataTableView.Children.Add(dpTable);
            pbDataTableViewLoading = new ProgressBar();
            pbDataTableViewLoading.Height = 20;
            pbDataTableViewLoading.Margin = new Thickness(40, 0, 40, 0);
            pbDataTableViewLoading.VerticalAlignment = VerticalAlignment.Center;
            pbDataTableViewLoading.Visibility = Visibility.Collapsed;
            gdDataTableView.Children.Add(pbDataTableViewLoading);
            dpDataTableView.Children.Add(gdDataTableView);

            gdMainWindow.Children.Add(dpDataTableView);

            // window frame
            ucResizeBar = new WindowResizeBar.ResizeBar();
            gdMainWindow.Children.Add(ucResizeBar);
            ucCloseButton = new WindowResizeBar.CloseButton();
            ucCloseButton.HorizontalAlignment = HorizontalAlignment.Right;
            ucCloseButton.VerticalAlignment = VerticalAlignment.Top;
            ucCloseButton.Visibility = Visibility.Collapsed;
            gdMainWindow.Children.Add(ucCloseButton);
            rctWindowCover = new Rectangle();
            rctWindowCover.SetResourceReference(Shape.FillProperty, "BackgroundBrush");
            rctWindowCover.Visibility = Visibility.Collapsed;
            gdMainWindow.Children.Add(rctWindowCover);
            lblConnectingToServer = new Label();
            lblConnectingToServer.SetResourceReference(Label.ContentProperty, "ConnectingToServer");
            lblConnectingToServer.FontSize = 16;
            lblConnectingToServer.HorizontalAlignment = HorizontalAlignment.Center;
            lblConnectingToServer.VerticalAlignment = VerticalAlignment.Center;
            lblConnectingToServer.Visibility = Visibility.Collapsed;
            gdMainWindow.Children.Add(lblConnectingToServer);
            gdDemo = new Grid();
            gdDemo.HorizontalAlignment = HorizontalAlignment.Left;
            gdDemo.VerticalAlignment = VerticalAlignment.Bottom;
            gdDemo.IsHitTestVisible = false;
            gdDemo.Visibility = Visibility.Collapsed;
            lblDemo = new Label();
            lblDemo.FontWeight = FontWeights.Bold;
            gdDemo.Children.Add(lblDemo);
            gdMainWindow.Children.Add(gdDemo);

            // context menu
            cmMenu = new ContextMenu();
            cmMenu.Opened += cmMenu_Opened;

            cmView = new MenuItem();
            cmView.SetResourceReference(MenuItem.HeaderProperty, "ViewSettings");
            cmView.Click += cmView_Click;
            cmMenu.Items.Add(cmView);

            cmRectangleFunction = new MenuItem();
            cmRectangleFunction.SetResourceReference(MenuItem.HeaderProperty, "RectangleFunction");
            cmRectFuncZooming = new MenuItem();
            cmRectFuncZooming.SetResourceReference(MenuItem.HeaderProperty, "Zooming");
            cmRectFuncZooming.Click += cmRectFuncZooming_Click;
            cmRectFuncFiltering = new MenuItem();
            cmRectFuncFiltering.SetResourceReference(MenuItem.HeaderProperty, "Filtering");
            cmRectFuncFiltering.Click += cmRectFuncFiltering_Click;
            cmRectFuncShowInDurationMode = new MenuItem();
            cmRectFuncShowInDurationMode.SetResourceReference(MenuItem.HeaderProperty, "ShowInDurationMode");
            cmRectFuncShowInDurationMode.Click += cmRectFuncShowInDurationMode_Click;
            cmRectFuncShowInLogMode = new MenuItem();
            cmRectFuncShowInLogMode.SetResourceReference(MenuItem.HeaderProperty, "ShowInLogMode");
            cmRectFuncShowInLogMode.Click += cmRectFuncShowInLogMode_Click;
            cmRectFuncReset = new MenuItem();
            cmRectFuncReset.SetResourceReference(MenuItem.HeaderProperty, "Reset");
            cmRectFuncReset.Click += cmRectFuncReset_Click;
            cmRectangleFunction.Items.Add(cmRectFuncZooming);
            cmRectangleFunction.Items.Add(cmRectFuncFiltering);
            cmRectangleFunction.Items.Add(cmRectFuncShowInDurationMode);
            cmRectangleFunction.Items.Add(cmRectFuncShowInLogMode);
            cmRectangleFunction.Items.Add(cmRectFuncReset);
            cmMenu.Items.Add(cmRectangleFunction);

            cmChannels = new MenuItem();
            cmChannels.SetResourceReference(MenuItem.HeaderProperty, "Channels");
            cmChannels.Click += cmChannelSettings_Click;
            cmMenu.Items.Add(cmChannels);

            cmSetVirtualChannels = new MenuItem();
            cmSetVirtualChannels.SetResourceReference(MenuItem.HeaderProperty, "VirtualChannels");
            cmSetVirtualChannels.Click += cmSetVirtualChannels_Click;
            cmMenu.Items.Add(cmSetVirtualChannels);

            cmEventLogger = new MenuItem();
            cmEventLogger.SetResourceReference(MenuItem.HeaderProperty, "EventLogger");
            cmEventLogger.Loaded += cmEventLogger_Loaded;
            cmAddEvent = new MenuItem();
            cmAddEvent.SetResourceReference(MenuItem.HeaderProperty, "AddEvent");
            cmAddEvent.Click += cmAddEvent_Click;
            cmShowEvents = new MenuItem();
            cmShowEvents.SetResourceReference(MenuItem.HeaderProperty, "ShowEvents");
            cmShowEvents.Click += cmShowEvents_Click;
            cmShowInfo = new MenuItem();
            cmShowInfo.SetResourceReference(MenuItem.HeaderProperty, "ShowInfo");
            cmShowInfo.IsCheckable = true;
            cmShowInfo.Click += cmShowEvents_Click;
            cmShowWarnings = new MenuItem();
            cmShowWarnings.SetResourceReference(MenuItem.HeaderProperty, "ShowWarnings");
            cmShowWarnings.IsCheckable = true;
            cmShowWarnings.Click += cmShowEvents_Click;
            cmShowAlarms = new MenuItem();
            cmShowAlarms.SetResourceReference(MenuItem.HeaderProperty, "ShowAlarms");
            cmShowAlarms.IsCheckable = true;
            cmShowAlarms.Click += cmShowEvents_Click;
            cmShowOnlyActive = new MenuItem();
            cmShowOnlyActive.SetResourceReference(MenuItem.HeaderProperty, "ShowOnlyActive");
            cmShowOnlyActive.IsCheckable = true;
            cmShowOnlyActive.Click += cmShowEvents_Click;
            cmAnnotationStyle = new MenuItem();
            cmAnnotationStyle.SetResourceReference(MenuItem.HeaderProperty, "AnnotationStyle");
            cmAnnotationStyle_Short = new MenuItem();
            cmAnnotationStyle_Short.SetResourceReference(MenuItem.HeaderProperty, "AnnotationStyleShort");
            cmAnnotationStyle_Short.Click += cmAnnotationStyle_Short_Click;
            cmAnnotationStyle_ShortWithList = new MenuItem();
            cmAnnotationStyle_ShortWithList.SetResourceReference(MenuItem.HeaderProperty, "AnnotationStyleShortWithList");
            cmAnnotationStyle_ShortWithList.Click += cmAnnotationStyle_ShortWithList_Click;
            cmAnnotationStyle_Horizontal = new MenuItem();
            cmAnnotationStyle_Horizontal.SetResourceReference(MenuItem.HeaderProperty, "AnnotationStyleHorizontal");
            cmAnnotationStyle_Horizontal.Click += cmAnnotationStyle_Horizontal_Click;
            cmAnnotationStyle_Vertical = new MenuItem();
            cmAnnotationStyle_Vertical.SetResourceReference(MenuItem.HeaderProperty, "AnnotationStyleVertical");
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
            cmAnnotation.SetResourceReference(MenuItem.HeaderProperty, "Annotations");
            cmAddAnnotationWithCursor = new MenuItem();
            cmAddAnnotationWithCursor.SetResourceReference(MenuItem.HeaderProperty, "AddAnnotationWithCursor");
            cmAddAnnotationWithCursor.Click += cmAddAnnotationWithCursor_Click;
            cmAddGrowingOverTime = new MenuItem();
            cmAddGrowingOverTime.SetResourceReference(MenuItem.HeaderProperty, "AddGrowingOverTime");
            cmAddGrowingOverTime.Loaded += cmAddGrowingOverTime_Loaded;
            cmAddEmptyAnnotation = new MenuItem();
            cmAddEmptyAnnotation.SetResourceReference(MenuItem.HeaderProperty, "AddEmptyAnnotation");
            cmAnnotationRectangle = new MenuItem();
            cmAnnotationRectangle.SetResourceReference(MenuItem.HeaderProperty, "AnnotationRectangle");
            cmAnnotationRectangle.Click += cmAnnotationRectangle_Click;
            cmAnnotationRectangleArrow = new MenuItem();
            cmAnnotationRectangleArrow.SetResourceReference(MenuItem.HeaderProperty, "AnnotationRectangleArrow");
            cmAnnotationRectangleArrow.Click += cmAnnotationRectangleArrow_Click;
            cmAnnotationRoundedRectangle = new MenuItem();
            cmAnnotationRoundedRectangle.SetResourceReference(MenuItem.HeaderProperty, "AnnotationRoundedRectangle");
            cmAnnotationRoundedRectangle.Click += cmAnnotationRoundedRectangle_Click;
            cmAnnotationRoundedRectangleArrow = new MenuItem();
            cmAnnotationRoundedRectangleArrow.SetResourceReference(MenuItem.HeaderProperty, "AnnotationRoundedRectangleArrow");
            cmAnnotationRoundedRectangleArrow.Click += cmAnnotationRoundedRectangleArrow_Click;
            cmAnnotationArrow = new MenuItem();
            cmAnnotationArrow.SetResourceReference(MenuItem.HeaderProperty, "AnnotationArrow");
            cmAnnotationArrow.Click += cmAnnotationArrow_Click;
            cmAnnotationCallout = new MenuItem();
            cmAnnotationCallout.SetResourceReference(MenuItem.HeaderProperty, "AnnotationCallout");
            cmAnnotationCallout.Click += cmAnnotationCallout_Click;
            cmAnnotationRoundedCallout = new MenuItem();
            cmAnnotationRoundedCallout.SetResourceReference(MenuItem.HeaderProperty, "AnnotationRoundedCallout");
            cmAnnotationRoundedCallout.Click += cmAnnotationRoundedCallout_Click;
            cmAnnotationEllipse = new MenuItem();
            cmAnnotationEllipse.SetResourceReference(MenuItem.HeaderProperty, "AnnotationEllipse");
            cmAnnotationEllipse.Click += cmAnnotationEllipse_Click;
            cmAnnotationEllipseArrow = new MenuItem();
            cmAnnotationEllipseArrow.SetResourceReference(MenuItem.HeaderProperty, "AnnotationEllipseArrow");
            cmAnnotationEllipseArrow.Click += cmAnnotationEllipseArrow_Click;
            cmAnnotationTriangle = new MenuItem();
            cmAnnotationTriangle.SetResourceReference(MenuItem.HeaderProperty, "AnnotationTriangle");
            cmAnnotationTriangle.Click += cmAnnotationTriangle_Click;
            cmAnnotationTriangleArrow = new MenuItem();
            cmAnnotationTriangleArrow.SetResourceReference(MenuItem.HeaderProperty, "AnnotationTriangleArrow");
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
            cmAlarms.SetResourceReference(MenuItem.HeaderProperty, "Alarms");
            cmAlarms.Click += cmAlarms_Click;
            cmMenu.Items.Add(cmAlarms);

            cmHorizontalLines = new MenuItem();
            cmHorizontalLines.SetResourceReference(MenuItem.HeaderProperty, "HorizontalLines");
            cmHorizontalLines.Click += cmHorizontalLines_Click;
            cmMenu.Items.Add(cmHorizontalLines);

            cmXAxis = new MenuItem();
            cmXAxis.SetResourceReference(MenuItem.HeaderProperty, "XAxis");
            cmXAxis.Loaded += cmXAxis_Loaded;
            cmXAxisSetZero = new MenuItem();
            cmXAxisSetZero.SetResourceReference(MenuItem.HeaderProperty, "SetZero");
            cmXAxisSetZero.Click += cmXAxisSetZero_Click;
            cmXAxisResetZero = new MenuItem();
            cmXAxisResetZero.SetResourceReference(MenuItem.HeaderProperty, "ResetZero");
            cmXAxisResetZero.Click += cmXAxisResetZero_Click;
            cmXAxis.Items.Add(cmXAxisSetZero);
            cmXAxis.Items.Add(cmXAxisResetZero);
            cmMenu.Items.Add(cmXAxis);

            cmReplay = new MenuItem();
            cmReplay.SetResourceReference(MenuItem.HeaderProperty, "Replay");
            cmReplay.Click += cmReplay_Click;
            cmMenu.Items.Add(cmReplay);

            cmPrint = new MenuItem();
            cmPrint.SetResourceReference(MenuItem.HeaderProperty, "Print");
            cmPrint.Click += cmPrint_Click;
            cmMenu.Items.Add(cmPrint);

            cmExport = new MenuItem();
            cmExport.SetResourceReference(MenuItem.HeaderProperty, "ExportToCSV");
            cmExport.Click += cmExport_Click;
            cmMenu.Items.Add(cmExport);

            cmCopyToClipboard = new MenuItem();
            cmCopyToClipboard.SetResourceReference(MenuItem.HeaderProperty, "CopyToClipboard");
            cmCopyToClipboard.Click += cmCopyToClipboard_Click;
            cmMenu.Items.Add(cmCopyToClipboard);

            cmSettingsAll = new MenuItem();
            cmSettingsAll.SetResourceReference(MenuItem.HeaderProperty, "Settings");
            cmSettingsAll.Click += cmSettingsAll_Click;
            cmMenu.Items.Add(cmSettingsAll);

            gdMainWindow.ContextMenu = cmMenu;
        }

        #endregion
    }
}

// Stand-in for LightningChart .NET for WPF (LightningChartLib.WPF.*, commercial, not available
// here): the types and members DataViewer and WellboreView3D call. It draws nothing: the chart is
// a control that renders nothing, its collections hold what is added, its properties keep their values.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Borders;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Titles;
using LightningChartLib.WPF.Charting.Views.ViewXY;

namespace LightningChartLib.WPF.Charting
{
    public enum ColorTheme { White, Dark, LightPurple }
    public enum Highlight { None, Simple }
    public enum GradientFill { Solid }
    public enum ScaleType { Linear, Logarithmic }
    public enum AxisValueType { Number, DateTime_Time }
    public enum XAxisScrollMode { None, Stepping }
    public enum XYAxisGridStrips { None, Both }
    public enum YAxesLayout { Segmented, Stacked }
    public enum YAxisAutoPlacement { Off, AllLeft, AllRight, LeftThenRight, RightThenLeft }
    public enum YAxisTitleAlignmentVertical { Centered }

    public partial class LightningChart : Control, IDisposable
    {
        public ChartTitle Title = new ChartTitle();
        public Fill ChartBackground = new Fill();
        public ColorTheme ColorTheme = ColorTheme.Dark;
        public ViewXY ViewXY = new ViewXY();

        /// <summary>
        /// The key is ignored in this stub, while LightningChart uses the deployment key to license
        /// the chart where no developer license is installed.
        /// </summary>
        public static void SetDeploymentKey(string key)
        {
        }

        /// <summary>
        /// BeginUpdate and EndUpdate do nothing in this stub, while LightningChart batches the
        /// changes made between them into one redraw at EndUpdate.
        /// </summary>
        public void BeginUpdate()
        {
        }

        public void EndUpdate()
        {
        }

        public void Dispose()
        {
        }
    }

    public class WpfFont
    {
        public double Size;

        public WpfFont(string family, double size)
        {
            Size = size;
        }
    }

    public struct SeriesPoint
    {
        public double X;
        public double Y;
        public object Tag;
    }

    public class Fill
    {
        public Color Color;
        public Color GradientColor;
        public GradientFill GradientFill;
    }

    public class LineStyle
    {
        public Color Color;
        public double Width = 1;
    }

    public class PointShapeStyle
    {
        public Color Color1, Color2, Color3;
        public double Width = 5, Height = 5;
    }
}

namespace LightningChartLib.WPF.Charting.Titles
{
    public class ChartTitle
    {
        public bool AllowDragging;
        public Color Color;
        public WpfFont Font = new WpfFont("Segoe UI", 14);
        public Highlight Highlight;
        public string Text = "";
        public bool Visible = true;
    }

    public class AxisTitle
    {
        public Color Color;
        public WpfFont Font = new WpfFont("Segoe UI", 12);
        public string Text = "";
        public bool Visible = true;
        public double Angle;
        public int DistanceToAxis;
        public YAxisTitleAlignmentVertical VerticalAlign;
        public TitleBorder Border = new TitleBorder();
    }
}

namespace LightningChartLib.WPF.Charting.Borders
{
    public class TitleBorder
    {
        public double Width;
        public Color Color1, Color2;
    }

    public class ViewBorder
    {
        public Color Color;
    }
}

namespace LightningChartLib.WPF.Charting.Axes
{
    public class AxisTickStyle
    {
        public Color Color;
        public int LineLength = 5;
    }

    public class GridOptions
    {
        public Color Color;
        public bool Visible = true;
    }

    public abstract partial class AxisBase
    {
        public Color AxisColor, LabelsColor;
        public WpfFont LabelsFont = new WpfFont("Segoe UI", 10);
        public string LabelsNumberFormat = "0.0", LabelsTimeFormat = "HH:mm:ss";
        public double LogBase = 10, LogZeroClamp = 1e-6;
        public ScaleType ScaleType;
        public AxisValueType ValueType;
        public AxisTickStyle MajorDivTickStyle = new AxisTickStyle(), MinorDivTickStyle = new AxisTickStyle();
        public GridOptions MajorGrid = new GridOptions(), MinorGrid = new GridOptions();
        public AxisTitle Title = new AxisTitle();
        public bool AllowScaling = true, AllowScrolling = true, AllowUserInteraction = true, AutoDivSpacing = true, LabelsVisible = true, ZoomingEnabled = true;
        public int MajorDivCount = 10, MinorDivCount = 5, PositionOffset;
        public object Tag;
    }

    public partial class AxisX : AxisBase
    {
        public XAxisScrollMode ScrollMode;

        // DateTime axis values are seconds from the axis' date origin (DateTime.MinValue here)
        public double DateTimeToAxisValue(DateTime dateTime)
        {
            return (dateTime - DateTime.MinValue).TotalSeconds;
        }
    }

    public partial class AxisY : AxisBase
    {
    }

    public class Range
    {
        public double Minimum, Maximum;
    }
}

namespace LightningChartLib.WPF.Charting.SeriesXY
{
    public partial class PointLineSeries
    {
        public SeriesPoint[] Points = new SeriesPoint[0];
        public int AssignYAxisIndex;
        public LineStyle LineStyle = new LineStyle();
        public PointShapeStyle PointStyle = new PointShapeStyle();
        public bool LineVisible = true, PointsVisible, Visible = true;

        /// <summary>
        /// The invalidate argument is ignored in this stub, as nothing is drawn, while
        /// LightningChart uses it to ask for a redraw after the points are appended.
        /// </summary>
        public void AddPoints(SeriesPoint[] points, bool invalidate)
        {
            Points = Points.Concat(points).ToArray();
        }

        public void RemoveHighlight()
        {
        }
    }
}

namespace LightningChartLib.WPF.Charting.Views.ViewXY
{
    public class AxisLayout
    {
        public bool AutoAdjustMargins, YAxisTitleAutoPlacement;
        public XYAxisGridStrips AxisGridStrips;
        public YAxesLayout YAxesLayout;
        public YAxisAutoPlacement YAxisAutoPlacement;
    }

    public class LegendBoxXY
    {
        public Color SeriesTitleColor;
        public bool Visible = true;
    }

    public class ZoomPanOptions
    {
        public LineStyle ZoomRectLine = new LineStyle();
    }

    public partial class LineSeriesCursor
    {
    }

    public partial class ViewXY
    {
        public AxisLayout AxisLayout = new AxisLayout();
        public ViewBorder Border = new ViewBorder();
        public Fill GraphBackground = new Fill();
        public List<LegendBoxXY> LegendBoxes = new List<LegendBoxXY> { new LegendBoxXY() };
        public ZoomPanOptions ZoomPanOptions = new ZoomPanOptions();
        public List<PointLineSeries> PointLineSeries = new List<PointLineSeries>();
        public List<AxisX> XAxes = new List<AxisX> { new AxisX() };
        public List<AxisY> YAxes = new List<AxisY> { new AxisY() };

        /// <summary>
        /// In this stub, ZoomToFit leaves every axis range unchanged, while LightningChart sets the
        /// axis ranges to fit the series data.
        /// </summary>
        public void ZoomToFit()
        {
        }
    }
}

namespace LightningChartLib.WPF.Charting.Annotations
{
    public partial class AnnotationXY
    {
    }
}

namespace LightningChartLib.WPF.Charting.Highlights
{
    public class Region
    {
    }
}

// Namespaces the programs import but use nothing from
namespace LightningChartLib.WPF.Charting.Cursors { internal class NamespaceHolder { } }
namespace LightningChartLib.WPF.Charting.Interactive { internal class NamespaceHolder { } }
namespace LightningChartLib.WPF.Charting.Markers { internal class NamespaceHolder { } }
namespace LightningChartLib.WPF.Charting.Tools { internal class NamespaceHolder { } }
namespace LightningChartLib.WPF.ChartingComponents { internal class NamespaceHolder { } }

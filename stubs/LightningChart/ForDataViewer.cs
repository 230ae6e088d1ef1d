// Stand-in for LightningChart .NET for WPF, continued: what DataViewer's chart view calls (ranges,
// zoom event, constant lines, annotations, cursors). It draws nothing; values are kept.
using System;
using System.Collections.Generic;
using System.Windows.Media;
using LightningChartLib.WPF.Charting.Annotations;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.SeriesXY;
using LightningChartLib.WPF.Charting.Views.ViewXY;

namespace LightningChartLib.WPF.Charting
{
    public class RangeChangeInfo
    {
        public double NewMin, NewMax;
    }

    public class BeforeZoomingXYEventArgs : EventArgs
    {
        public List<RangeChangeInfo> XRanges = new List<RangeChangeInfo>();
        public List<RangeChangeInfo> YRanges = new List<RangeChangeInfo>();
        public bool Cancel;
    }

    public class PointDoubleXY
    {
        public double X, Y;
    }

    public enum AnnotationStyle { Rectangle, RectangleArrow, RoundedRectangle, RoundedRectangleArrow, Arrow, Callout, RoundedCallout, Ellipse, EllipseArrow, Triangle, TriangleArrow }
    public enum CoordinateSystem { RelativeCoordinatesToTarget, ScreenCoordinates }
}

namespace LightningChartLib.WPF.Charting.Axes
{
    public abstract partial class AxisBase
    {
        public double Minimum, Maximum = 10;

        public void SetRange(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        // nothing is drawn, so no pixel maps to a value
        public bool CoordToValue(int coord, out double value, bool useDIP)
        {
            value = Minimum;
            return false;
        }

        /// <summary>
        /// Always 0 in this stub, while LightningChart gives the screen coordinate where the value
        /// lies on the drawn axis.
        /// </summary>
        public float ValueToCoord(double value, bool useDIP)
        {
            return 0;
        }
    }

    public partial class AxisX
    {
        public DateTime AxisValueToDateTime(double value)
        {
            return DateTime.MinValue.AddSeconds(value);
        }
    }

    public partial class AxisY
    {
        public AxisY() { }
        public AxisY(ViewXY owner) { }
    }
}

namespace LightningChartLib.WPF.Charting.SeriesXY
{
    public partial class PointLineSeries
    {
        public SeriesTitle Title = new SeriesTitle();
        public Highlight Highlight;

        public PointLineSeries(ViewXY owner, AxisX axisX, AxisY axisY)
        {
            AssignYAxisIndex = owner.YAxes.IndexOf(axisY);
        }
    }

    public class ConstantLine
    {
        public double Value;
        public LineStyle LineStyle = new LineStyle();
        public SeriesTitle Title = new SeriesTitle();
        public int AssignYAxisIndex;
        public object Tag;

        public ConstantLine(ViewXY owner, AxisX axisX, AxisY axisY)
        {
            AssignYAxisIndex = owner.YAxes.IndexOf(axisY);
        }
    }
}

namespace LightningChartLib.WPF.Charting.Views.ViewXY
{
    public partial class ViewXY
    {
        public List<AnnotationXY> Annotations = new List<AnnotationXY>();
        public List<LineSeriesCursor> LineSeriesCursors = new List<LineSeriesCursor>();
        public List<ConstantLine> ConstantLines = new List<ConstantLine>();
        /// <summary>
        /// Nothing in this stub raises BeforeZooming, while LightningChart raises it before the
        /// view zooms, so that handlers can read the new ranges or cancel.
        /// </summary>
        public event EventHandler<BeforeZoomingXYEventArgs> BeforeZooming;
    }

    public partial class LineSeriesCursor
    {
        public double ValueAtXAxis;
        public LineStyle LineStyle = new LineStyle();

        public LineSeriesCursor(ViewXY owner, AxisX axisX) { }
    }
}

namespace LightningChartLib.WPF.Charting.Annotations
{
    public class AnnotationTextStyle
    {
        public Color Color;
        public WpfFont Font = new WpfFont("Segoe UI", 10);
    }

    public partial class AnnotationXY
    {
        public AnnotationStyle Style;
        public string Text = "";
        public AnnotationTextStyle TextStyle = new AnnotationTextStyle();
        public Fill Fill = new Fill();
        public LineStyle BorderLineStyle = new LineStyle();
        public LineStyle ArrowLineStyle = new LineStyle();
        public PointDoubleXY TargetAxisValues = new PointDoubleXY();
        public PointDoubleXY LocationAxisValues = new PointDoubleXY();
        public PointDoubleXY LocationRelativeOffset = new PointDoubleXY();
        public CoordinateSystem LocationCoordinateSystem;
        public bool AllowUserInteraction = true;
        public object Tag;

        public AnnotationXY(ViewXY owner, AxisX axisX, AxisY axisY) { }
    }
}

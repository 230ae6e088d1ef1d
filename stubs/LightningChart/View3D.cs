// Stand-in for the 3-D part of LightningChart .NET for WPF (View3D, 3-D series and axes): the
// types and members WellboreView3D calls. Like the rest of this stand-in it draws nothing; the view
// holds the series added to it and the axes keep their ranges and titles.
using System.Collections.Generic;
using System.Windows.Media;
using LightningChartLib.WPF.Charting.Axes;
using LightningChartLib.WPF.Charting.Series3D;
using LightningChartLib.WPF.Charting.Titles;
using LightningChartLib.WPF.Charting.Views.View3D;

namespace LightningChartLib.WPF.Charting
{
    public enum ActiveView { View3D }
    public enum Axis3DBinding { Primary }

    public struct SeriesPoint3D
    {
        public double X;
        public double Y;
        public double Z;

        public SeriesPoint3D(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }

    public partial class LightningChart
    {
        public ActiveView ActiveView;
        public View3D View3D = new View3D();
    }

    public class LineStyle3D
    {
        public Color Color;
        public double Width = 1;
    }

    public class SeriesTitle
    {
        public string Text = "";
    }
}

namespace LightningChartLib.WPF.Charting.Axes
{
    public class Axis3D
    {
        public AxisTitle Title = new AxisTitle();
        public double Minimum, Maximum = 10;

        public void SetRange(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }
}

namespace LightningChartLib.WPF.Charting.Series3D
{
    public class PointLineSeries3D
    {
        public SeriesPoint3D[] Points = new SeriesPoint3D[0];
        public LineStyle3D LineStyle = new LineStyle3D();
        public SeriesTitle Title = new SeriesTitle();

        public PointLineSeries3D(View3D owner, Axis3DBinding xAxisBinding, Axis3DBinding yAxisBinding, Axis3DBinding zAxisBinding)
        {
        }
    }
}

namespace LightningChartLib.WPF.Charting.Views.View3D
{
    public class View3D
    {
        public List<PointLineSeries3D> PointLineSeries3D = new List<PointLineSeries3D>();
        public Axis3D XAxisPrimary3D = new Axis3D(), YAxisPrimary3D = new Axis3D(), ZAxisPrimary3D = new Axis3D();
    }
}

/*
 * Draws the well of the given parameters into this window's chart through DrawWell, with zone 0 as
 * the highlighted zone. When there are injection points and more than one survey station, it also
 * builds a WellboreData model for the last injection point's zone and shows its volume. DrawWell
 * is static and public, so any chart can use it. It clears the chart's 3-D line series first, so
 * repeated calls redraw instead of stacking series. Survey values are converted from the
 * calculation depth unit into the requested unit, falling back to the calculation unit when no
 * conversion exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using dravevo;
using LightningChartLib.WPF.Charting;
using LightningChartLib.WPF.Charting.Series3D;

namespace WellboreView3D
{
    /// <summary>
    /// 3-D preview of a well being edited in the job settings (well parameters in calculation
    /// units), with the wellbore volume of its model.
    /// </summary>
    public partial class WellPreview : Window
    {
        public WellPreview(WellParameters wellParameters, UnitConverter unitConverter, dct.LngDictionary dictionary, LDData ldData, MainData mainData)
        {
            InitializeComponent();
            // Zone 0 is passed as the highlight, so an interval is drawn thicker only if an
            // injection point has Zone 0.
            DrawWell(lcuWell, wellParameters, 0, unitConverter, ldData.bottomHoleSettings.units.DepthLengthUnit, dictionary);

            // volume of the model of the deepest zone, shown in the volume unit of the settings
            if (wellParameters.InjectionPoints != null && wellParameters.InjectionPoints.Count > 0 && wellParameters.DeviationData.Count > 1)
            {
                // The zone of the last injection point in the list is used, in direct pumping mode
                // and with 0 as the third argument.
                WellboreData model = new WellboreData(wellParameters, wellParameters.InjectionPoints.Last().Zone, 0, WellboreData.PumpingMode.DirectTC);
                model.ChangeZone(wellParameters.InjectionPoints.Last().Zone);
                string unit = ldData.bottomHoleSettings.units.VolumeUnit;
                double volume = model.WellboreVolume;
                UnitConverter.unitType from, to;
                // Conversion uses factor and offset only when both units are known; otherwise the
                // volume stays in the calculation unit and the label names that unit. For example,
                // an unknown settings unit shows the raw model volume with CALC_VOLUME_UNIT.
                if (unitConverter.TryGetUnitParameters(BottomHoleSettings.Units.CALC_VOLUME_UNIT, out from) && unitConverter.TryGetUnitParameters(unit, out to))
                    volume = UnitConverter.CalculateValue(volume, from.factor, from.offset, to.factor, to.offset);
                else
                    unit = BottomHoleSettings.Units.CALC_VOLUME_UNIT;
                lblWellboreVolume.Content = dictionary.Translate("WellboreVolume") + ": " + ConvertDouble.ToDouble(volume, 3) + " " + unit;
            }
        }

        /// <summary>
        /// Draws the trajectory of a well (x = east, y = -TVD, z = north; survey in calculation units,
        /// shown in depthUnit) and its injection intervals in red, the interval of zone thicker.
        /// </summary>
        public static void DrawWell(LightningChart chart, WellParameters wellParameters, int zone, UnitConverter unitConverter, string depthUnit, dct.LngDictionary dictionary)
        {
            // BeginUpdate and EndUpdate hold back rendering, so all the series and axis changes
            // below appear in a single redraw.
            chart.BeginUpdate();
            chart.ActiveView = ActiveView.View3D;
            chart.View3D.PointLineSeries3D.Clear();
            // Without deviation data the survey is empty: the well series gets no points and the
            // axis ranges are left as they were.
            List<WellParameters.WellDeviationDataPoint> survey = wellParameters.DeviationData ?? new List<WellParameters.WellDeviationDataPoint>();

            // shown in depthUnit, or in the calculation unit when depthUnit is no length unit
            string calcUnit = BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT;
            // Converting 0 probes whether depthUnit is a length reachable from the calculation
            // unit; if not, the calculation unit is shown.
            if (!unitConverter.TryCalculateValue(0, calcUnit, depthUnit, out _)) depthUnit = calcUnit;
            // The lambda ignores the success flag and relies on the probe above having chosen a
            // usable unit.
            Func<double, double> toUnit = v => { unitConverter.TryCalculateValue(v, calcUnit, depthUnit, out double d); return d; };
            // y is the negated TVD, so depth runs downward in the chart; a station at TVD 1500 is
            // plotted at y = -1500 in the shown unit.
            Func<WellParameters.WellDeviationDataPoint, SeriesPoint3D> toPoint = p => new SeriesPoint3D(toUnit(p.ew), -toUnit(p.tvd), toUnit(p.ns));

            PointLineSeries3D well = new PointLineSeries3D(chart.View3D, Axis3DBinding.Primary, Axis3DBinding.Primary, Axis3DBinding.Primary);
            well.Title.Text = dictionary.Translate("Well");
            well.LineStyle.Color = Colors.Gray;
            well.LineStyle.Width = 3;
            well.Points = survey.Select(toPoint).ToArray();
            chart.View3D.PointLineSeries3D.Add(well);

            // Each injection point gets its own red series, drawn over the grey well line.
            if (wellParameters.InjectionPoints != null)
            {
                foreach (WellParameters.WellInjectionPoint ip in wellParameters.InjectionPoints)
                {
                    PointLineSeries3D interval = new PointLineSeries3D(chart.View3D, Axis3DBinding.Primary, Axis3DBinding.Primary, Axis3DBinding.Primary);
                    interval.Title.Text = dictionary.Translate("InjectionZone") + " " + ip.Zone;
                    interval.LineStyle.Color = Colors.Red;
                    // The interval of the requested zone is 8 wide against 5 for the others, which
                    // sets it apart from the rest.
                    interval.LineStyle.Width = ip.Zone == zone ? 8 : 5;
                    // Only survey stations whose MD lies within TopMD and BottomMD (both ends
                    // included) are taken, with no interpolation. For example, with stations at MD
                    // 1000 and 1100, an interval from 1020 to 1080 gets no points.
                    interval.Points = survey.Where(p => p.md >= ip.TopMD && p.md <= ip.BottomMD).Select(toPoint).ToArray();
                    chart.View3D.PointLineSeries3D.Add(interval);
                }
            }

            chart.View3D.XAxisPrimary3D.Title.Text = "E-W [" + depthUnit + "]";
            chart.View3D.YAxisPrimary3D.Title.Text = "TVD [" + depthUnit + "]";
            chart.View3D.ZAxisPrimary3D.Title.Text = "N-S [" + depthUnit + "]";
            // Min and Max throw on an empty sequence, so the ranges are set only when the well has
            // points.
            if (well.Points.Length > 0)
            {
                // The ranges come from the well line alone; interval points are a subset of the
                // survey, so they always fall inside these ranges.
                chart.View3D.XAxisPrimary3D.SetRange(well.Points.Min(p => p.X), well.Points.Max(p => p.X));
                chart.View3D.YAxisPrimary3D.SetRange(well.Points.Min(p => p.Y), well.Points.Max(p => p.Y));
                chart.View3D.ZAxisPrimary3D.SetRange(well.Points.Min(p => p.Z), well.Points.Max(p => p.Z));
            }
            chart.EndUpdate();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Serializable well description made of survey stations, tubular sections, injection points and
 * optional identifiers, plus static routines that complete a survey station from the columns the
 * user entered. Each Calculate method takes the station being completed and the one above it, or
 * null for the first, and writes the missing columns of the current station in place. They
 * therefore have to run top to bottom, each with the previous station already complete. Angles are
 * stored in degrees and turned into radians only inside the calculations. Horizontal offsets
 * accumulate from the previous station, with ns following cos(azi) and ew following sin(azi).
 */
using System;
using System.Collections.Generic;

namespace dravevo
{
    [Serializable]
    public class WellParameters
    {
        /// <summary>
        /// All three lists stay null after the parameterless constructor, so a caller must create
        /// them before adding points.
        /// </summary>
        public List<WellDeviationDataPoint> DeviationData { get; set; }
        public List<WellTubularDataPoint> WellTubularData { get; set; }
        public List<WellInjectionPoint> InjectionPoints { get; set; }
        /// <summary>
        /// This is a public field rather than a property, holding the mode as an int. The default 0
        /// is the first member of DeviationDataInputModes, md.
        /// </summary>
        public int DeviationDataInputMode = 0;
        /// <summary>
        /// Names and WITSML uids of the well and of the objects read from or written to a WITSML
        /// package. It is null until a package is read or the user fills it.
        /// </summary>
        public WellInfo Info { get; set; }
        /// <summary>
        /// The survey input modes DeviationDataInputMode holds, in the order of WellboreView3D's input-mode combo.
        /// </summary>
        public enum DeviationDataInputModes { md, mdInc, mdIncAzi, mdTvd, mdTvdAzi, mdTvdNsEw, mdNsEw }

        public WellParameters() { }

        [Serializable]
        public class WellInfo
        {
            public string CustomerName { get; set; }
            public string WellUid { get; set; }
            public string WellName { get; set; }
            public string WellApi { get; set; }
            public string WellboreUid { get; set; }
            public string WellboreName { get; set; }
            public string WellboreNumber { get; set; }
            public string WellboreCompletionUid { get; set; }
            public string GeometryUid { get; set; }
            public string DownholeComponentUid { get; set; }
            public string TrajectoryUid { get; set; }
            public string StimJobUid { get; set; }

            public WellInfo() { }
        }

        /// <summary>
        /// Holds surface and wellbore volumes, each paired with a unit string kept as free text
        /// next to its value.
        /// </summary>
        [Serializable]
        public class OldWellParameters
        {

            public double SurfaceVolume { get; set; }
            public string SurfaceVolumeUnit { get; set; }
            public double WellboreVolume { get; set; }
            public string WellboreVolumeUnit { get; set; }

            public OldWellParameters() { }
        }

        /// <summary>
        /// One survey station: which columns are input and which are derived depends on the input
        /// mode, and underived columns keep 0 until a Calculate method fills them.
        /// </summary>
        [Serializable]
        public class WellDeviationDataPoint
        {
            public double md { get; set; }
            public double tvd { get; set; }
            public double inc { get; set; }
            public double azi { get; set; }
            public double ns { get; set; }
            public double ew { get; set; }
            public WellDeviationDataPoint() { }
            /// <summary>
            /// Leaves tvd, ns and ew at 0 so that CalculateSurveysFromMdIncAzi can derive them.
            /// </summary>
            public WellDeviationDataPoint(double md, double inc, double azi)
            {
                this.md = md;
                this.inc = inc;
                this.azi = azi;
            }
            public WellDeviationDataPoint(double md, double tvd, double inc, double azi, double ns, double ew)
            {
                this.md = md;
                this.tvd = tvd;
                this.inc = inc;
                this.azi = azi;
                this.ns = ns;
                this.ew = ew;
            }

            /// <summary>
            /// Derives tvd, ns and ew from md, inc and azi, applying this station's angles over the
            /// whole interval from the previous station. Example: previous md 1000, tvd 1000, ns 0,
            /// ew 0 and this md 1100, inc 60, azi 90 give tvd = 1000 + 100·cos 60° = 1050 and a
            /// radial squared of 100² − 50² = 7500, so ew ≈ 86.6 and ns stays near 0.
            /// </summary>
            public static void CalculateSurveysFromMdIncAzi(WellDeviationDataPoint surveyPoint, WellDeviationDataPoint previousSurveyPoint)
            {
                var inc = surveyPoint.inc * Math.PI / 180;
                var azi = surveyPoint.azi * Math.PI / 180;

                // The first station is projected straight from md 0, so its offsets start at zero
                // and its tvd is md·cos(inc).
                if (previousSurveyPoint == null)
                {
                    surveyPoint.tvd = surveyPoint.md * Math.Cos(inc);
                    surveyPoint.ns = 0;
                    surveyPoint.ew = 0;
                }
                else
                {
                    surveyPoint.tvd = previousSurveyPoint.tvd + (surveyPoint.md - previousSurveyPoint.md) * Math.Cos(inc);
                    // The horizontal length comes from Pythagoras on the md and tvd steps. In
                    // exact arithmetic this equals the md step times sin(inc).
                    var radialDistanceSquared = Math.Pow(surveyPoint.md - previousSurveyPoint.md, 2) - Math.Pow(surveyPoint.tvd - previousSurveyPoint.tvd, 2);
                    if (radialDistanceSquared >= 0)
                    {
                        var radialDistance = Math.Sqrt(radialDistanceSquared);
                        surveyPoint.ns = previousSurveyPoint.ns + radialDistance * Math.Cos(azi);
                        surveyPoint.ew = previousSurveyPoint.ew + radialDistance * Math.Sin(azi);
                    }
                    else
                    {
                        // A negative square, which would make Sqrt return NaN, sets the offsets to
                        // zero instead of carrying over the previous ones.
                        surveyPoint.ns = 0;
                        surveyPoint.ew = 0;
                    }
                }

            }

            /// <summary>
            /// Derives inc, ns and ew from md, tvd and azi. Example: an md step of 100 and a tvd
            /// step of 50 give inc = acos(0.5) = 60°, and the horizontal length √(10000 − 2500) ≈
            /// 86.6 is split between ns and ew by azi.
            /// </summary>
            public static void CalculateSurveysFromMdTvdAzi(WellDeviationDataPoint surveyPoint, WellDeviationDataPoint previousSurveyPoint)
            {
                if (previousSurveyPoint == null)
                {
                    surveyPoint.ns = 0;
                    surveyPoint.ew = 0;
                    surveyPoint.inc = 0; //We can calculate it, but lets considerate that the vertical in the top since we do not know previous deviation
                }
                else
                {
                    var deltaMd = surveyPoint.md - previousSurveyPoint.md;
                    var deltaTvd = surveyPoint.tvd - previousSurveyPoint.tvd;

                    // A zero md step would divide by zero, and a tvd step larger than the md step
                    // would push the acos argument past 1. Both cases fall back to inc 0.
                    if ((deltaMd != 0) && (deltaTvd <= deltaMd))
                        surveyPoint.inc = Math.Acos(deltaTvd / deltaMd) * 180 / Math.PI;
                    else
                        surveyPoint.inc = 0;

                    var inc = surveyPoint.inc * Math.PI / 180;
                    var azi = surveyPoint.azi * Math.PI / 180;

                    var md2 = Math.Pow(surveyPoint.md - previousSurveyPoint.md, 2);
                    var tvd2 = Math.Pow(surveyPoint.tvd - previousSurveyPoint.tvd, 2);
                    // When the tvd step exceeds the md step there is no real horizontal length, so
                    // the offsets are copied unchanged from the previous station.
                    if (md2 < tvd2)
                    {
                        surveyPoint.ns = previousSurveyPoint.ns;
                        surveyPoint.ew = previousSurveyPoint.ew;
                    }
                    else
                    {
                        var radialDistance = Math.Sqrt(md2 - tvd2);
                        surveyPoint.ns = previousSurveyPoint.ns + radialDistance * Math.Cos(azi);
                        surveyPoint.ew = previousSurveyPoint.ew + radialDistance * Math.Sin(azi);
                    }
                }
            }

            /// <summary>
            /// Derives tvd, inc and azi from md, ns and ew. Example: an md step of 100 with ns step
            /// 60 and ew step 0 gives a horizontal length of 60, a tvd step of √(10000 − 3600) =
            /// 80, inc = acos(0.8) ≈ 36.9° and azi 0.
            /// </summary>
            public static void CalculateSurveysFromMdNsEw(WellDeviationDataPoint surveyPoint, WellDeviationDataPoint previousSurveyPoint)
            {
                if (previousSurveyPoint == null)
                {
                    surveyPoint.tvd = surveyPoint.md; //The vertical in the top https://www.sciencedirect.com/topics/engineering/vertical-well
                    // The first station also gets inc and azi 0, so it is treated as straight down
                    // whatever ns and ew it carries.
                    surveyPoint.inc = 0;
                    surveyPoint.azi = 0;

                }
                else
                {
                    var deltaNs = surveyPoint.ns - previousSurveyPoint.ns;
                    var deltaEw = surveyPoint.ew - previousSurveyPoint.ew;
                    var deltaMd = surveyPoint.md - previousSurveyPoint.md;


                    var deltaRadialDistanceDeviation = Math.Sqrt(Math.Pow(deltaNs, 2) + Math.Pow(deltaEw, 2));
                    var deltaTvd = Math.Sqrt(Math.Pow(deltaMd, 2) - Math.Pow(deltaRadialDistanceDeviation, 2));

                    // When the horizontal move exceeds the md step the square root is NaN. The tvd
                    // step then becomes 0, which later gives acos(0) = 90° for inc.
                    if (Double.IsNaN(deltaTvd))
                        deltaTvd = 0;

                    surveyPoint.tvd = previousSurveyPoint.tvd + deltaTvd;
                    if (deltaMd == 0)  //Just to be sure that no division by zero
                        surveyPoint.inc = 0;
                    else
                    {
                        surveyPoint.inc = Math.Acos(deltaTvd / deltaMd) * 180 / Math.PI;
                        if (Double.IsNaN(surveyPoint.inc)) // No division by zero allowed here, inc is 90
                        {
                            surveyPoint.inc = 90; //deltaTvd can be zero <=> deg = 90
                        }
                    }

                    // Azimuth is measured clockwise from the +ns direction into the range 0 to
                    // 360. Each quadrant is handled separately so that Atan only divides by a
                    // non-zero delta, and each else pairs with the nearest open if. Examples: an
                    // ns step of −1 with an ew step of 1 gives 90 + 45 = 135; ns 1 with ew −1
                    // gives 270 + 45 = 315; ns −1 with ew −1 gives 180 + 45 = 225.
                    if (deltaEw == 0)
                    {
                        if (deltaNs >= 0)
                            surveyPoint.azi = 0;
                        else
                            surveyPoint.azi = 180;
                    }
                    else if (deltaEw > 0)
                        if (deltaNs == 0)
                            surveyPoint.azi = 90;
                        else if (deltaNs > 0)
                            surveyPoint.azi = Math.Atan(deltaEw / deltaNs) * 180 / Math.PI;
                    else
                            surveyPoint.azi = 90 + Math.Atan(-deltaNs / deltaEw) * 180 / Math.PI;
                    else
                        if (deltaNs == 0)
                        surveyPoint.azi = 270;
                    else if (deltaNs < 0)
                        surveyPoint.azi = 180 + Math.Atan(deltaEw / deltaNs) * 180 / Math.PI;
                    else
                        surveyPoint.azi = 270 + Math.Atan(-deltaNs / deltaEw) * 180 / Math.PI;
                }
            }

            /// <summary>
            /// Used when md, tvd, ns and ew are all given: only inc and azi are derived, and tvd,
            /// ns and ew are left as entered. The inc guard and the quadrant rules are the same as
            /// in the two methods above.
            /// </summary>
            public static void CalculateSurveysFromMdTvdNsEw(WellDeviationDataPoint surveyPoint, WellDeviationDataPoint previousSurveyPoint)
            {
                if (previousSurveyPoint == null)
                {
                    // With no station above there is no interval to measure, so the first station
                    // is marked straight down.
                    surveyPoint.inc = 0;
                    surveyPoint.azi = 0;
                }
                else
                {
                    var deltaTvd = surveyPoint.tvd - previousSurveyPoint.tvd;
                    var deltaNs = surveyPoint.ns - previousSurveyPoint.ns;
                    var deltaEw = surveyPoint.ew - previousSurveyPoint.ew;
                    var deltaMd = surveyPoint.md - previousSurveyPoint.md;

                    if ((deltaMd != 0) && (deltaTvd <= deltaMd))
                        surveyPoint.inc = Math.Acos(deltaTvd / deltaMd) * 180 / Math.PI;
                    else
                        surveyPoint.inc = 0;

                    // Example: an ns step of 0 with an ew step of −5 falls into the last branch
                    // and gives 270.
                    if (deltaEw == 0)
                    {
                        if (deltaNs >= 0)
                            surveyPoint.azi = 0;
                        else
                            surveyPoint.azi = 180;
                    }
                    else if (deltaEw > 0)
                        if (deltaNs == 0)
                            surveyPoint.azi = 90;
                        else if (deltaNs > 0)
                            surveyPoint.azi = Math.Atan(deltaEw / deltaNs) * 180 / Math.PI;
                    else
                            surveyPoint.azi = 90 + Math.Atan(-deltaNs / deltaEw) * 180 / Math.PI;
                    else
                        if (deltaNs == 0)
                        surveyPoint.azi = 270;
                    else if (deltaNs < 0)
                        surveyPoint.azi = 180 + Math.Atan(deltaEw / deltaNs) * 180 / Math.PI;
                    else
                        surveyPoint.azi = 270 + Math.Atan(-deltaNs / deltaEw) * 180 / Math.PI;

                }
            }

        }

        /// <summary>
        /// One tubular section between topMD and bottomMD, carrying two sets of diameters and
        /// weight, one plain and one casing-prefixed. Every field is 0 after the parameterless
        /// constructor.
        /// </summary>
        [Serializable]
        public class WellTubularDataPoint
        {
            public int id { get; set; }

            public double topMD { get; set; }
            public double bottomMD { get; set; }

            public double innerDiameter { get; set; }
            public double outerDiameter { get; set; }
            public double weight { get; set; }

            public double casingInnerDiameter { get; set; }
            public double casingOuterDiameter { get; set; }
            public double casingWeight { get; set; }

            public WellTubularDataPoint() { }
        }


        /// <summary>
        /// One perforated interval identified by Zone and bounded by TopMD and BottomMD.
        /// NrOfPerforation is a double, so a fractional count is stored as given.
        /// </summary>
        [Serializable]
        public class WellInjectionPoint
        {
            public int Zone { get; set; }
            public double TopMD { get; set; }
            public double BottomMD { get; set; }
            public double NrOfPerforation { get; set; }
            public double PerfDiameter { get; set; }
            public double Phasing { get; set; }
            public double PerfEfficiency { get; set; }

            public WellInjectionPoint() { }
        }
    }
}

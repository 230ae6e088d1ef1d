/*
 * Models a wellbore as a chain of short segments along measured depth (MD) and tracks which pumped
 * fluid record fills each segment. From that it derives hydrostatic pressure, friction loss and
 * five proppant-corrected pressures for each segment and as running totals. Segments are built
 * once from the deviation survey and tubular data. Each segment is linked to the one above it, so
 * depth, volume and pressure totals build up downhole, and the injection zone picks the active
 * subset that ends at the zone's bottom MD. Incoming records first pass through
 * SurfaceVolumeBufferType, a first-in-first-out model of the surface line volume, which releases a
 * record only after later volume has pushed it out. UpdateWellboreData then assigns the released
 * records to segments from the top down, the newest record to the shallowest segments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace dravevo
{
    public class WellboreData
    {
        /// <summary>
        /// Values read while segments are built and pressures are computed. Changing them affects
        /// only segments built or calculations run afterwards.
        /// </summary>
        public static class Settings
        {
            /// <summary>
            /// MD step between generated segments. GenerateSegments adds it to each station's MD
            /// after truncating that MD to an integer.
            /// </summary>
            public static int SegmentLength = 1;
            /// <summary>
            /// Gravitational acceleration passed to WellboreCalc.HydrostaticPressure_bar for every
            /// segment.
            /// </summary>
            public static double EarthGravity = 9.80665;
        }

        /// <summary>
        /// Initial capacity reserved for the list of released records.
        /// </summary>
        private const int INITIAL_SIZE_OF_RECORD_LIST = 100000;


        /// <summary>
        /// Chooses which MD of the injection interval GetBottomHoleSegmentIndex targets: the top,
        /// the midpoint (with the bottom clipped to the last survey MD), or the bottom.
        /// </summary>
        public enum InjectionLocations { Top = 0, Middle = 1, Bottom = 2 }

        /// <summary>
        /// Flow path of the pumped fluid: DirectTC down the tubing, ReversTC down the annulus
        /// between tubing and casing, DirectC down a casing with no tubing, Bullheaded down tubing
        /// and annulus together. Programs list the modes by their int value, so it must stay 0, 1,
        /// 2, 3 in this order.
        /// </summary>
        public enum PumpingMode { DirectTC = 0, ReversTC = 1, DirectC = 2, Bullheaded = 3 }
  
        /// <summary>
        /// One slice of the well between two MDs. The constructor fixes its geometry and volumes
        /// once. UpdateSegment then recomputes its hydraulics each time a record is assigned to it,
        /// adding to the totals stored on previousSegment.
        /// </summary>
        public class WellSegment
        {
  
            /// <summary>
            /// Index the segment had in allSegments when AddSegment created it.
            /// </summary>
            public int id = 0;
            public WellParameters.WellDeviationDataPoint wellDeviationDataPoint;
            public WellParameters.WellTubularDataPoint wellTubularDataPoint;
            /// <summary>
            /// Angle from horizontal in radians. Its sine turns the segment length into vertical
            /// depth.
            /// </summary>
            public double verticalAngle;
            public double horizontalAngle;
            public double depth;
            /// <summary>
            /// Running totals from the surface down to and including this segment. They are valid
            /// only while previousSegment's totals are current.
            /// </summary>
            public double totalDepth;
            public double length;
            public double totalLength;
            public double volume;
            public double totalVolume;
            public WellSegment previousSegment = null;
            public PumpingMode pumpingMode = PumpingMode.DirectTC;
            /// <summary>
            /// Tubing and annulus volumes are accumulated for every segment whatever pumpingMode
            /// is, so both paths stay available even when the segment volume uses only one.
            /// </summary>
            public double tubingVolumeTotal = 0;
            public double annulusVolumeTotal = 0;
            /// <summary>
            /// Record currently assigned to the segment, and the one from the last UpdateSegment
            /// call. Comparing the two by reference sets isUpdated.
            /// </summary>
            public InputRecord record = null;
            public InputRecord previousRecord = null; 
            /// <summary>
            /// Fields without "Total" hold only this segment's share. The matching "Total" fields
            /// add the share to the value on previousSegment.
            /// </summary>
            public double hydrostaticPressure;
            public double fluidFrictionPressureLoss;
            public double fluidAndProppantFrictionPressureLoss1;
            public double fluidAndProppantFrictionPressureLoss2;
            public double fluidAndProppantFrictionPressureLoss3;
            public double fluidAndProppantFrictionPressureLoss4;
            public double fluidAndProppantFrictionPressureLoss5;
            public double pressureNoProppCorr;
            public double pressureProppCorr1;
            public double pressureProppCorr2;
            public double pressureProppCorr3;
            public double pressureProppCorr4;
            public double pressureProppCorr5;
            public double hydrostaticPressureTotal;
            public double fluidFrictionPressureLossTotal;
            public double fluidAndProppantFrictionPressureLossTotal1;
            public double fluidAndProppantFrictionPressureLossTotal2;
            public double fluidAndProppantFrictionPressureLossTotal3;
            public double fluidAndProppantFrictionPressureLossTotal4;
            public double fluidAndProppantFrictionPressureLossTotal5;
            public double pressureNoProppCorrTotal;
            public double pressureProppCorrTotal1;
            public double pressureProppCorrTotal2;
            public double pressureProppCorrTotal3;
            public double pressureProppCorrTotal4;
            public double pressureProppCorrTotal5;
            /// <summary>
            /// Flow rate at the last update. FindAndUpdateSegments passes the current discharge
            /// rate to every segment, whatever the age of its fluid.
            /// </summary>
            public double flowRate = 0.0;
            /// <summary>
            /// Proppant in this and all shallower segments: proppantConcInSlurry times segment
            /// volume, summed downhole.
            /// </summary>
            public double proppantInWellboreTotal;
            public double packerPressureTop;
            public double packerPressureBottom;
            public double previousFlowRate = 0;
            /// <summary>
            /// Starts as the inner diameter of the tubular interval containing the station.
            /// </summary>
            public double viewDiameter = 0;
            /// <summary>
            /// Set to true when the segment receives a different record object or when
            /// UpdateActiveSegments makes it active. UpdateActiveSegments sets it false for
            /// segments below the zone.
            /// </summary>
            public bool isUpdated = false;

            /// <summary>
            /// Minutes between the buffer's latest timestamp and the record's own timestamp. This
            /// value selects the time-dependent rheology.
            /// </summary>
            public double fluidLifetime = 0;

            /// <summary>
            /// previousSegment must already be fully built, because its MD and accumulated totals
            /// are read here.
            /// </summary>
            public WellSegment(int id, WellParameters.WellDeviationDataPoint wellDeviationDataPoint, WellSegment previousSegment, WellParameters.WellTubularDataPoint wellTubularDataPoint, PumpingMode pumpingMode)
            {
                this.id = id;
                viewDiameter = wellTubularDataPoint.innerDiameter;
                this.wellDeviationDataPoint = wellDeviationDataPoint;
                this.previousSegment = previousSegment;
                this.wellTubularDataPoint = wellTubularDataPoint;
                this.pumpingMode = pumpingMode;

                // Inclination in degrees becomes an angle from horizontal. For example, inc 30°
                // gives π/3. Adding 2π for inc ≥ 90° only keeps the angle non-negative; the sine
                // is the same, so depth always equals length times cos(inc).
                double wdpIncRad = wellDeviationDataPoint.inc * System.Math.PI / 180;
                if (wdpIncRad < System.Math.PI / 2)
                    this.verticalAngle = System.Math.PI / 2 - wdpIncRad;
                else
                    this.verticalAngle = System.Math.PI * 2.5 - wdpIncRad;

                // Azimuth is turned into π/2 minus the azimuth in radians, wrapped by 2π so the
                // result lies in (0, 2π].
                double wdpAziRad = wellDeviationDataPoint.azi * System.Math.PI / 180;

                // Azimuths that are exact multiples of 90° are shifted by 0.00001° before
                // conversion. For example, 90° becomes 90.00001°, giving roughly 2π minus a tiny
                // amount instead of exactly 2π.
                if (wellDeviationDataPoint.azi % 90 == 0)
                    wdpAziRad = (wellDeviationDataPoint.azi + 0.00001) * System.Math.PI / 180;

                if (wdpAziRad < System.Math.PI / 2)
                    this.horizontalAngle = System.Math.PI / 2 - wdpAziRad;
                else
                    this.horizontalAngle = System.Math.PI * 2.5 - wdpAziRad;

                // Length is the MD step to the previous station. For example, stations at 11 and
                // 12 give length 1, and totalLength is the station MD itself.
                if (previousSegment != null)
                {
                    this.length = wellDeviationDataPoint.md - previousSegment.wellDeviationDataPoint.md;
                    this.totalLength = wellDeviationDataPoint.md;

                    this.depth = this.length * System.Math.Sin(this.verticalAngle);
                    this.totalDepth = previousSegment.totalDepth + this.depth;
                    // Segment volume depends on the pumping mode. totalVolume is the cumulative
                    // value that FindAndUpdateSegments compares against pumped volume.
                    this.volume = WellboreCalc.GetSegmentVolume_m3(wellTubularDataPoint, this.length, pumpingMode);
                    this.totalVolume = this.volume + previousSegment.totalVolume;

                    this.tubingVolumeTotal = previousSegment.tubingVolumeTotal + WellboreCalc.GetSegmentVolume_m3(wellTubularDataPoint, this.length, PumpingMode.DirectTC);
                    this.annulusVolumeTotal = previousSegment.annulusVolumeTotal + WellboreCalc.GetSegmentVolume_m3(wellTubularDataPoint, this.length, PumpingMode.ReversTC);
                }
                else
                {
                    // The top segment has zero length and depth, so it adds no hydrostatic head.
                    // It is where the surface pressure enters the totals.
                    this.depth = 0;
                    this.totalDepth = this.depth;
                    this.length = 0;
                    this.totalLength = this.length;
                    this.volume = WellboreCalc.GetSegmentVolume_m3(wellTubularDataPoint, this.length, pumpingMode);
                    this.totalVolume = this.volume;

                    this.tubingVolumeTotal = WellboreCalc.GetSegmentVolume_m3(wellTubularDataPoint, this.length, PumpingMode.DirectTC);
                    this.annulusVolumeTotal = WellboreCalc.GetSegmentVolume_m3(wellTubularDataPoint, this.length, PumpingMode.ReversTC);
                }
            }

            /// <summary>
            /// Callers must update segments in order from the top, because the totals here read
            /// previousSegment's totals as they stand at call time.
            /// </summary>
            public void UpdateSegment(InputRecord record, double flowRate, double surfacePressure, DateTime actualDateTime)
            {
                this.record = record;

                // Reference comparison: reassigning the same record object to a segment does not
                // mark it updated.
                if (this.record != this.previousRecord)
                    this.isUpdated = true;

                this.flowRate = flowRate;

                // Example: a concentration of 100 in a segment of volume 0.02 adds 2 to the
                // previous segment's total.
                if (this.previousSegment == null)
                {
					this.proppantInWellboreTotal = record.proppantConcInSlurry * this.volume;
                }
                else {
					this.proppantInWellboreTotal = previousSegment.proppantInWellboreTotal + record.proppantConcInSlurry * this.volume;
				}

                // Records without a stage, such as initial-fluid records built without a fluid
                // schedule, update only the proppant total and leave every pressure field at its
                // previous value.
                if (record.stage != null)
                {
                    // These are out arguments, so ProppantCorrelationFactors must assign all five,
                    // and these starting values are always replaced.
                    double a = 1;
                    double b = 1;
                    double c = 1;
                    double d = 1;
                    double e = 1;

                    // Uses the buffer's latest record time as "now", not the clock.
                    this.fluidLifetime = (actualDateTime - record.DateTime).TotalMinutes;

                    // The top segment starts every pressure chain from surfacePressure. Lower
                    // segments add only their own hydrostatic gain minus friction.
                    if (this.previousSegment == null)
                    {

                        this.hydrostaticPressure = WellboreCalc.HydrostaticPressure_bar(record.slurryDensity, this.depth, Settings.EarthGravity);
                        this.hydrostaticPressureTotal = this.hydrostaticPressure;

                        this.fluidFrictionPressureLoss = WellboreCalc.FluidPressureDrop_bar_m(this);
                        this.fluidFrictionPressureLossTotal = this.fluidFrictionPressureLoss;

                        this.pressureNoProppCorr = surfacePressure + this.hydrostaticPressure - this.fluidFrictionPressureLoss;
                        this.pressureNoProppCorrTotal = this.pressureNoProppCorr;

                        double s = 0;
                        FluidTableType.RheologyDataType rd = null;

                        // Shear rate is computed only for fluids described by rheology data.
                        // Otherwise s stays 0 and rd stays null when passed on.
                        if (record.stage.Fluid.Description == FluidTableType.FluidDescriptions.RheologyData)
                        {
                            rd = record.stage.Fluid.GetRheologyData(fluidLifetime);
                            s = WellboreCalc.ShearRate_1_s(flowRate, rd.Np, wellTubularDataPoint, this.pumpingMode);
                        }

                        // The five factors scale the plain fluid friction into five
                        // proppant-corrected alternatives.
                        WellboreCalc.ProppantCorrelationFactors(record.stage.Proppant, record.stage.Fluid, record.proppantConcentration, record.slurryDensity, s, rd,fluidLifetime, out a, out b, out c, out d, out e);

                        // Example: friction 0.2 with factor a = 1.5 gives a corrected loss of 0.3
                        // for this segment.
                        this.fluidAndProppantFrictionPressureLoss1 = this.fluidFrictionPressureLoss * a;
                        this.fluidAndProppantFrictionPressureLossTotal1 = this.fluidAndProppantFrictionPressureLoss1;

                        this.fluidAndProppantFrictionPressureLoss2 = this.fluidFrictionPressureLoss * b;
                        this.fluidAndProppantFrictionPressureLossTotal2 = this.fluidAndProppantFrictionPressureLoss2;

                        this.fluidAndProppantFrictionPressureLoss3 = this.fluidFrictionPressureLoss * c;
                        this.fluidAndProppantFrictionPressureLossTotal3 = this.fluidAndProppantFrictionPressureLoss3;

                        this.fluidAndProppantFrictionPressureLoss4 = this.fluidFrictionPressureLoss * d;
                        this.fluidAndProppantFrictionPressureLossTotal4 = this.fluidAndProppantFrictionPressureLoss4;

                        this.fluidAndProppantFrictionPressureLoss5 = this.fluidFrictionPressureLoss * e;
                        this.fluidAndProppantFrictionPressureLossTotal5 = this.fluidAndProppantFrictionPressureLoss5;

                        this.pressureProppCorr1 = surfacePressure + this.hydrostaticPressure - this.fluidAndProppantFrictionPressureLoss1;
                        this.pressureProppCorrTotal1 = this.pressureProppCorr1;

                        this.pressureProppCorr2 = surfacePressure + this.hydrostaticPressure - this.fluidAndProppantFrictionPressureLoss2;
                        this.pressureProppCorrTotal2 = this.pressureProppCorr2;

                        this.pressureProppCorr3 = surfacePressure + this.hydrostaticPressure - this.fluidAndProppantFrictionPressureLoss3;
                        this.pressureProppCorrTotal3 = this.pressureProppCorr3;

                        this.pressureProppCorr4 = surfacePressure + this.hydrostaticPressure - this.fluidAndProppantFrictionPressureLoss4;
                        this.pressureProppCorrTotal4 = this.pressureProppCorr4;

                        this.pressureProppCorr5 = surfacePressure + this.hydrostaticPressure - this.fluidAndProppantFrictionPressureLoss5;
                        this.pressureProppCorrTotal5 = this.pressureProppCorr5;
                    }
                    else {

                        // The totals chain onto the segment above. For example, previous
                        // hydrostatic total 50.0 plus this segment's 0.1 gives 50.1.
                        this.hydrostaticPressure = WellboreCalc.HydrostaticPressure_bar(record.slurryDensity, this.depth, Settings.EarthGravity);
                        this.hydrostaticPressureTotal = this.previousSegment.hydrostaticPressureTotal + this.hydrostaticPressure;

                        this.fluidFrictionPressureLoss = WellboreCalc.FluidPressureDrop_bar_m(this);
                        this.fluidFrictionPressureLossTotal = this.previousSegment.fluidFrictionPressureLossTotal + this.fluidFrictionPressureLoss;

                        // Surface pressure is excluded here because it is already inside
                        // previousSegment's total, so the total equals surface pressure plus all
                        // hydrostatic gains minus all losses down to here.
                        this.pressureNoProppCorr = this.hydrostaticPressure - this.fluidFrictionPressureLoss;
                        this.pressureNoProppCorrTotal = this.previousSegment.pressureNoProppCorrTotal + this.pressureNoProppCorr;


                        double s = 0;
                        FluidTableType.RheologyDataType rd = null;

                        if (record.stage.Fluid.Description == FluidTableType.FluidDescriptions.RheologyData)
                        {
                            rd = record.stage.Fluid.GetRheologyData(fluidLifetime);
                            s = WellboreCalc.ShearRate_1_s(flowRate, rd.Np, wellTubularDataPoint, this.pumpingMode);
                        }

                        WellboreCalc.ProppantCorrelationFactors(record.stage.Proppant, record.stage.Fluid, record.proppantConcentration, record.slurryDensity, s, rd, fluidLifetime, out a, out b, out c, out d, out e);

                        this.fluidAndProppantFrictionPressureLoss1 = this.fluidFrictionPressureLoss * a;
                        this.fluidAndProppantFrictionPressureLossTotal1 = this.previousSegment.fluidAndProppantFrictionPressureLossTotal1 + this.fluidAndProppantFrictionPressureLoss1;

                        this.fluidAndProppantFrictionPressureLoss2 = this.fluidFrictionPressureLoss * b;
                        this.fluidAndProppantFrictionPressureLossTotal2 = this.previousSegment.fluidAndProppantFrictionPressureLossTotal2 + this.fluidAndProppantFrictionPressureLoss2;

                        this.fluidAndProppantFrictionPressureLoss3 = this.fluidFrictionPressureLoss * c;
                        this.fluidAndProppantFrictionPressureLossTotal3 = this.previousSegment.fluidAndProppantFrictionPressureLossTotal3 + this.fluidAndProppantFrictionPressureLoss3;

                        this.fluidAndProppantFrictionPressureLoss4 = this.fluidFrictionPressureLoss * d;
                        this.fluidAndProppantFrictionPressureLossTotal4 = this.previousSegment.fluidAndProppantFrictionPressureLossTotal4 + this.fluidAndProppantFrictionPressureLoss4;

                        this.fluidAndProppantFrictionPressureLoss5 = this.fluidFrictionPressureLoss * e;
                        this.fluidAndProppantFrictionPressureLossTotal5 = this.previousSegment.fluidAndProppantFrictionPressureLossTotal5 + this.fluidAndProppantFrictionPressureLoss5;

                        this.pressureProppCorr1 = this.hydrostaticPressure - this.fluidAndProppantFrictionPressureLoss1;
                        this.pressureProppCorrTotal1 = this.previousSegment.pressureProppCorrTotal1 + this.pressureProppCorr1;

                        this.pressureProppCorr2 = this.hydrostaticPressure - this.fluidAndProppantFrictionPressureLoss2;
                        this.pressureProppCorrTotal2 = this.previousSegment.pressureProppCorrTotal2 + this.pressureProppCorr2;

                        this.pressureProppCorr3 = this.hydrostaticPressure - this.fluidAndProppantFrictionPressureLoss3;
                        this.pressureProppCorrTotal3 = this.previousSegment.pressureProppCorrTotal3 + this.pressureProppCorr3;

                        this.pressureProppCorr4 = this.hydrostaticPressure - this.fluidAndProppantFrictionPressureLoss4;
                        this.pressureProppCorrTotal4 = this.previousSegment.pressureProppCorrTotal4 + this.pressureProppCorr4;

                        this.pressureProppCorr5 = this.hydrostaticPressure - this.fluidAndProppantFrictionPressureLoss5;
                        this.pressureProppCorrTotal5 = this.previousSegment.pressureProppCorrTotal5 + this.pressureProppCorr5;
                    }
                }

                // Stored last so that the next call's comparison sees this call's record.
                this.previousRecord = record;
                this.previousFlowRate = flowRate;
            }
        }

        /// <summary>
        /// Stay at -1 until UpdateActiveSegments has run, which needs at least one deviation
        /// station.
        /// </summary>
        private double wellboreVolume = -1;
        private double tubingVolumeTotal = -1;
        private double annulusVolumeTotal = -1;

        public WellParameters WellParameters
        {
            get
            {
                return this.wellParameters;
            }
        }
        WellParameters wellParameters;
        public double WellboreVolume
        {
            get
            {
                return this.wellboreVolume;
            }
        }
        public double TubingVolumeTotal
        {
            get
            {
                return this.tubingVolumeTotal;
            }
        }
        public double AnnulusVolumeTotal
        {
            get
            {
                return this.annulusVolumeTotal;
            }
        }

        /// <summary>
        /// Zone whose injection point defines the active segments. UpdateActiveSegments may replace
        /// an unknown zone with the last injection point's zone.
        /// </summary>
        int injectionZone = -1;
        /// <summary>
        /// allSegments holds every generated segment. activeSegments holds the prefix down to the
        /// current injection point's bottom MD and is rebuilt on each zone change.
        /// </summary>
        List<WellSegment> activeSegments = new List<WellSegment>();
        List<WellSegment> allSegments = new List<WellSegment>();
        /// <summary>
        /// Records released by the surface buffer, oldest first. Each dischargeTotal is the
        /// cumulative volume out of the surface line at the time of release.
        /// </summary>
        List<InputRecord> inputRecords = new List<InputRecord>(INITIAL_SIZE_OF_RECORD_LIST);

        public List<WellSegment> ActiveSegments
        {
            get
            {
                return this.activeSegments;
            }
        }

        public List<WellSegment> AllSegments
        {
            get
            {
                return this.allSegments;
            }
        }

        public List<WellboreData.InputRecord> InputRecords
        {
            get
            {
                return this.inputRecords;
            }
        }

        /// <summary>
        /// Top and bottom MD of the current injection point, clipped to the last survey MD by
        /// GetInjectionLocation.
        /// </summary>
        double currentInjectionPointTopMD = 0.0;
        double currentInjectionPointBottomMD = 0.0;
        /// <summary>
        /// Keeps its previous value when the requested zone has no injection point.
        /// </summary>
        WellParameters.WellInjectionPoint currentInjectionPoint = new WellParameters.WellInjectionPoint();

        public double CurrentInjectionPointTopMD
        {
            get
            {
                return currentInjectionPointTopMD;
            }
        }

        public double CurrentInjectionPointBottomMD
        {
            get
            {
                return currentInjectionPointBottomMD;
            }
        }

        public WellParameters.WellInjectionPoint CurrentInjectionPoint
        {
            get
            {
                return currentInjectionPoint;
            }
        }

        private SurfaceVolumeBufferType surfaceVolumeBuffer;
        /// <summary>
        /// Cached result of GetBottomHoleSegmentIndex. -1 means not yet computed, and ChangeZone
        /// resets it.
        /// </summary>
        int bottomHoleSegmentIndex = -1;

        public int InjectionZone
        {
            get
            {
                return this.injectionZone;
            }
        }


        /// <summary>
        /// pumpingMode and injectionZone must be set before GenerateSegments, because every segment
        /// reads the mode and the active range depends on the zone.
        /// </summary>
        public WellboreData(WellParameters wellParameters, int injectionZone, double surfaceVolume, PumpingMode pumpingMode)
        {

            this.wellParameters = wellParameters;
            this.injectionZone = injectionZone;
            this.surfaceVolumeBuffer = new SurfaceVolumeBufferType(surfaceVolume);
            this.pumpingMode = pumpingMode;
            GenerateSegments();
        }

        public SurfaceVolumeBufferType SurfaceVolumeBuffer
        {
            get
            {
                return this.surfaceVolumeBuffer;
            }
        }

        /// <summary>
        /// Returns the index of the last active segment whose totalLength is at most md. For
        /// example, with segments at 0, 1, 2 and 3, md 2.5 gives 2 and md 9 gives 3. A negative md
        /// gives -1.
        /// </summary>
        public int GetSegmentIndex(double md)
        {
            int i = 0;
            for (i = 0; i < this.ActiveSegments.Count; i++)
            {
                if (this.ActiveSegments[i].totalLength > md) return i - 1;
            }
            return this.ActiveSegments.Count - 1;
        }

        /// <summary>
        /// Later calls return the cached index whatever zone and loc they pass, until ChangeZone
        /// clears the cache.
        /// </summary>
        public int GetBottomHoleSegmentIndex(int zone, WellboreData.InjectionLocations loc)

        {

            // If no injection point has this zone, i is -1 and indexing the list throws
            // ArgumentOutOfRangeException.
            int i = wellParameters.InjectionPoints.FindIndex(x => x.Zone == zone);
            if (bottomHoleSegmentIndex == -1)
            {
                double md = 0;

                if (loc == InjectionLocations.Top)
                    md = wellParameters.InjectionPoints[i].TopMD;
                else if (loc == InjectionLocations.Middle)
                {
                    double topMD = wellParameters.InjectionPoints[i].TopMD;
                    double bottomMD = wellParameters.InjectionPoints[i].BottomMD;
                    // Only the midpoint clips the bottom to the last survey MD. For example, top
                    // 2000 and bottom 2100 give md 2050.
                    if (bottomMD > wellParameters.DeviationData.Last().md)
                        bottomMD = wellParameters.DeviationData.Last().md;
                    md = topMD + (bottomMD - topMD) / 2;
                }
                else
                    md = wellParameters.InjectionPoints[i].BottomMD;

                // The chosen segment is the one just above the first segment that extends beyond
                // md, matching GetSegmentIndex.
                for (int b = 0; b < this.ActiveSegments.Count; b++)
                {
                    if (ActiveSegments[b].totalLength > md)
                    {
                        bottomHoleSegmentIndex = b - 1;

                        break;
                    }
                }
                // If no active segment reaches beyond md, the last active segment is used.
                if (bottomHoleSegmentIndex == -1) bottomHoleSegmentIndex = this.ActiveSegments.Count - 1;

            }

            return bottomHoleSegmentIndex;
        }

        /// <summary>
        /// The cache is cleared after the active list is rebuilt, so the next bottom-hole lookup
        /// uses the new zone.
        /// </summary>
        public void ChangeZone(int injectionZone)
        {
            this.UpdateActiveSegments(injectionZone);
            this.bottomHoleSegmentIndex = -1;
        }

        /// <summary>
        /// Rebuilds activeSegments and the wellbore, tubing and annulus volumes for a zone.
        /// Enumerable.Last throws if the injection point list or the rebuilt active list is empty.
        /// </summary>
        public void UpdateActiveSegments(int injectionZone)
        {

            int i = wellParameters.InjectionPoints.FindIndex(x => x.Zone == injectionZone);
            // An unknown zone is stored as the last injection point's zone, but
            // GetInjectionLocation still receives the requested value. Its MDs then stay at the
            // last survey MD, which activates every segment.
            if (i == -1)
            {
                this.injectionZone = wellParameters.InjectionPoints.Last().Zone;
            }
            else
            {
                this.injectionZone = injectionZone;
            }
            this.activeSegments.Clear();
            GetInjectionLocation(injectionZone);
            // A segment is active when its station MD is at or above the bottom MD. Segments
            // become inactive, with isUpdated false, but are never removed from allSegments.
            foreach (WellSegment a in this.allSegments)
            {
                if (a.wellDeviationDataPoint.md <= this.currentInjectionPointBottomMD)
                {
                    a.isUpdated = true;
                    this.activeSegments.Add(a);
                }
                else
                    a.isUpdated = false;

            }
            // The deepest active segment's running totals become the wellbore volumes used for the
            // initial-fluid records and the surface-plus-wellbore volume.
            this.wellboreVolume = this.activeSegments.Last<WellSegment>().totalVolume;
            this.tubingVolumeTotal = this.activeSegments.Last<WellSegment>().tubingVolumeTotal;
            this.annulusVolumeTotal = this.activeSegments.Last<WellSegment>().annulusVolumeTotal;
        }

        /// <summary>
        /// Both MDs default to the last survey MD. The first matching injection point replaces each
        /// MD only if that MD lies above the last survey MD.
        /// </summary>
        private void GetInjectionLocation(int zone)
        {
            this.currentInjectionPointTopMD = wellParameters.DeviationData.Last().md;
            this.currentInjectionPointBottomMD = wellParameters.DeviationData.Last().md;

            foreach (WellParameters.WellInjectionPoint a in wellParameters.InjectionPoints)
            {
                if (a.Zone == zone)
                {
                    if (a.TopMD < wellParameters.DeviationData.Last().md)
                        this.currentInjectionPointTopMD = a.TopMD;
                    if (a.BottomMD < wellParameters.DeviationData.Last().md)
                        this.currentInjectionPointBottomMD = a.BottomMD;

                    this.currentInjectionPoint = a;
                    return;
                }
            }
        }
        /// <summary>
        /// Finds the first tubular interval with topMD ≤ md &lt; bottomMD, so an MD on a boundary
        /// belongs to the deeper interval. An MD outside every interval falls back to the first
        /// entry.
        /// </summary>
        public double GetDiameter(double md)
        {
            foreach (WellParameters.WellTubularDataPoint a in wellParameters.WellTubularData)
            {
                if (md >= a.topMD && md < a.bottomMD) return a.innerDiameter;
            }
            return wellParameters.WellTubularData[0].innerDiameter;
        }

        /// <summary>
        /// Same half-open interval search as GetDiameter, returning the whole data point.
        /// </summary>
        public WellParameters.WellTubularDataPoint GetWellTubularDataPoint(double md)
        {
            foreach (WellParameters.WellTubularDataPoint a in wellParameters.WellTubularData)
            {
                if (md >= a.topMD && md < a.bottomMD) return a;
            }
            return wellParameters.WellTubularData[0];
        }

        /// <summary>
        /// Appends segments without clearing allSegments, so a second call adds a duplicate chain.
        /// It changes the shared DeviationData list in place.
        /// </summary>
        public void GenerateSegments()
        {

   
            if (this.wellParameters.DeviationData.Count > 0)
            {
                // A surface station at MD 0 is inserted when the survey starts deeper, so the
                // chain always begins at the surface.
                if (this.wellParameters.DeviationData[0].md > 0)
                {
                    WellParameters.WellDeviationDataPoint wdp = new WellParameters.WellDeviationDataPoint(0, 0, 0);

                    this.wellParameters.DeviationData.Insert(0, wdp);
   
                }

				// The surface station takes the inclination of the next station.
				if (this.wellParameters.DeviationData.Count > 1)
				{
                    this.wellParameters.DeviationData[0].inc = this.wellParameters.DeviationData[1].inc;
				}


	

			    // Each pair of stations adds a segment at the upper station and then one every
			    // SegmentLength strictly below the lower station. The last station gets no segment
			    // of its own.
			    for (int j = 0; j < this.wellParameters.DeviationData.Count - 1; j++)
				{
					WellParameters.WellDeviationDataPoint wellDeviationDataPoint = this.wellParameters.DeviationData[j];
					WellParameters.WellDeviationDataPoint wellDeviationDataPoint2 = this.wellParameters.DeviationData[j + 1];
					// The cast truncates. For example, station MD 10.7 with step 1 puts the first
					// interpolated segment at 11, only 0.3 below the station.
					int num = (int)wellDeviationDataPoint.md + WellboreData.Settings.SegmentLength;
					this.AddSegment(wellDeviationDataPoint);
					while ((double)num < wellDeviationDataPoint2.md)
					{
						// Interpolated points copy tvd, inc, azi, ns and ew from the lower
						// station, so a whole interval shares the lower station's direction.
						WellParameters.WellDeviationDataPoint wellDeviationDataPoint3 = new WellParameters.WellDeviationDataPoint((double)num, wellDeviationDataPoint2.tvd, wellDeviationDataPoint2.inc, wellDeviationDataPoint2.azi, wellDeviationDataPoint2.ns, wellDeviationDataPoint2.ew);

                        this.AddSegment(wellDeviationDataPoint3);
						num += WellboreData.Settings.SegmentLength;
					}
				}
                this.UpdateActiveSegments(injectionZone);

            }
        }

        /// <summary>
        /// Links the new segment to the last one added and picks its tubulars by the station MD.
        /// </summary>
        public void AddSegment(WellParameters.WellDeviationDataPoint wellDeviationDataPoint)
        {
            int num = this.allSegments.Count;
            if (num > 0)
            {
                WellSegment previousSegment = this.allSegments.Last<WellSegment>();
                this.allSegments.Add(new WellSegment(num, wellDeviationDataPoint, previousSegment, this.GetWellTubularDataPoint(wellDeviationDataPoint.md), this.pumpingMode));
                return;
            }
            this.allSegments.Add(new WellSegment(num, wellDeviationDataPoint, null, this.GetWellTubularDataPoint(wellDeviationDataPoint.md), this.pumpingMode));
        }

        /// <summary>
        /// Builds two records that bracket the initial fluid. r0 sits at the current cumulative
        /// volume and r1 sits one surface-plus-wellbore volume later, both with zero proppant and
        /// zeroed concentrations.
        /// </summary>
        private void CreateInitialRecord(FluidTableType.FluidType fluid, InputRecord inputRecord, out InputRecord r0, out InputRecord r1)
        {
            double[] concentrations = new double[inputRecord.concentrations.Length];
            // Branches on the incoming record's stage, not on the fluid. Without a stage, the
            // five-argument constructor leaves density at -1 and stage null, so the segments get
            // no pressures from these records.
            if (inputRecord.stage == null)
            {
                r0 = new InputRecord(DateTime.Now, inputRecord.dischargeTotal, 0, 0, concentrations);
                r1 = new InputRecord(DateTime.Now, inputRecord.dischargeTotal + this.WellboreVolume + this.SurfaceVolumeBuffer.SurfaceVolume, 0, 0, concentrations);

                r0.IsInitialFluid = true;
                r1.IsInitialFluid = true;
            }
            else
            {
                // A placeholder proppant with "-" as its name and zero-proppant stages, so
                // pressure calculations can run on the initial fluid.
                ProppantTableType.ProppantType p = new ProppantTableType.ProppantType("-", 1, 1, 0, 0, 0, 0, 0);

                PumpingScheduleType.PumpingStageType pp = new PumpingScheduleType.PumpingStageType(1, this.InjectionZone, 0, fluid, p);

                PumpingScheduleType.PumpingStageType pp1 = new PumpingScheduleType.PumpingStageType(1, this.InjectionZone, this.WellboreVolume + this.surfaceVolumeBuffer.SurfaceVolume, fluid, p);

                r0 = new InputRecord(System.DateTime.Now, inputRecord.dischargeTotal, 0, 0, concentrations, fluid.FluidDensity, pp);
                r1 = new InputRecord(System.DateTime.Now, inputRecord.dischargeTotal + this.WellboreVolume + this.surfaceVolumeBuffer.SurfaceVolume, 0, 0, concentrations, fluid.FluidDensity, pp1);

                r0.IsInitialFluid = true;
                r1.IsInitialFluid = true;
            }
        }


        /// <summary>
        /// Fluid assumed to fill the well before the first record. When set, AddRecord seeds the
        /// buffer with it once.
        /// </summary>
        private FluidTableType.FluidType initialFluid = null;

        public void InitialFluid(FluidTableType.FluidType initialFluid)
        {
            this.initialFluid = initialFluid;
        }

        /// <summary>
        /// Cumulative discharge from the previous AddRecord call. -1 means no call yet.
        /// </summary>
        double previousVolume = -1;

        /// <summary>
        /// Latest rate and pressures from AddRecord. FindAndUpdateSegments applies them to every
        /// segment it updates.
        /// </summary>
        public double dischargeFlowRate = 0;
        public double surfacePressure = 0;
        public double annulusPressure = 0;
        public int actualStage = 0;
        /// <summary>
        /// Field default, overwritten by the constructor before any segment is built.
        /// </summary>
        public PumpingMode pumpingMode = PumpingMode.DirectTC;

		/// <summary>
		/// Feeds one measured record into the surface buffer, moves every released record into
		/// inputRecords and optionally updates the segments. Passing false for updateWellboreData
		/// lets the caller batch several records before the segment walk.
		/// </summary>
		public void AddRecord(InputRecord inputRecord, double flowRate, double surfacePressure, double annulusPressure, bool updateWellboreData)
        {

            // The volume sum is taken before any clearing, from the buffer capacity and the
            // current active wellbore volume.
            if (inputRecord == null)
                return;


            this.dischargeFlowRate = flowRate;
            this.surfacePressure = surfacePressure;
            this.annulusPressure = annulusPressure;


            double surfaceAndWellboreVolume = surfaceVolumeBuffer.SurfaceVolume + this.wellboreVolume;

            // A cumulative discharge of zero is treated as the start of a new job, so all records
            // and buffered volume are discarded.
            if (inputRecord.dischargeTotal == 0)
            {
                this.ClearRecords(inputRecord.concentrations.Length);
                surfaceVolumeBuffer.Clear();
            }
            // Read before the buffer's AddRecord, which overwrites inputRecord.dischargeTotal with
            // the volume increment.
            double current = inputRecord.dischargeTotal;
            // Seeding example: r0 enters with volume 0 and r1 with surface volume S plus wellbore
            // volume W. The buffer releases r0 at cumulative 0 and r1 at W, which fills all active
            // segments with the initial fluid.
            if (this.inputRecords.Count == 0 && this.initialFluid != null)
            {
                InputRecord r0, r1;
   
                CreateInitialRecord(this.initialFluid, inputRecord, out r0,out r1);
                this.surfaceVolumeBuffer.AddRecord(r0, 0);
                this.surfaceVolumeBuffer.AddRecord(r1, surfaceAndWellboreVolume);

                InputRecord outputRecord3;

                while (this.surfaceVolumeBuffer.GetOutputRecord(out outputRecord3))
                {
                    inputRecords.Add(outputRecord3);
                }
                UpdateWellboreData();
                // Setting previousVolume here makes the current record's increment zero, so the
                // buffer receives it without volume and keeps only its timestamp.
                previousVolume = current;
            }


            // On the first call without initial fluid, the increment is zero. The buffer still
            // stores the record because it is empty.
            if (this.previousVolume == -1)
                this.previousVolume = current;

            // Example: previous 12.0 and current 12.5 add 0.5 to the surface line. A falling
            // counter adds nothing.
            double num = (current - this.previousVolume);

            if (num <= 0)
                num = 0;

            this.surfaceVolumeBuffer.AddRecord(inputRecord, num);

            InputRecord outputRecord;

            while (this.surfaceVolumeBuffer.GetOutputRecord(out outputRecord))
            {
                inputRecords.Add(outputRecord);
            }

            if (updateWellboreData)
                 UpdateWellboreData();


            previousVolume = current;
        }

        /// <summary>
        /// Replaces the concentrations array on every record still assigned to a segment with a new
        /// zeroed array. Segments keep their records and pressures.
        /// </summary>
        public void ClearRecords(int nrOfConcs)
        {
            this.surfaceVolumeBuffer.Clear();
            this.inputRecords.Clear();
            foreach (WellSegment a in this.AllSegments)
            {
                if (a.record != null)
                    a.record.concentrations = new double[nrOfConcs];
            }
            this.UpdateWellboreData();
        }

		/// <summary>
		/// One measured channel with its current and previous values and an optional smoothing
		/// depth.
		/// </summary>
		public class InputChannelType
		{
			/// <summary>
			/// Weighted moving average. For example, filter 3, previous 10 and current 14 give (30
			/// + 14) / 4 = 11. previousValue is not advanced here, so the caller must do that.
			/// </summary>
			public void FilterData()
			{
				if (this.filter != 0)
					this.currentValue = (this.previousValue * (double)this.filter + this.currentValue) / (double)(this.filter + 1);
			}

			public double currentSQLValue = 0;
			public double previousSQLValue = 0;
			public double currentValue = 0;
			public double previousValue = 0;
			public int filter = 0;
		}

		/// <summary>
		/// One channel object for each measured quantity. The constructor creates all of them, so
		/// none starts null.
		/// </summary>
		public class InputChannels
		{
			public InputChannelType slurryTotal;
            public InputChannelType currentStage;
			public InputChannelType proppantConcentration;
			public InputChannelType proppantTotal;
            public InputChannelType surfacePressure;
            public InputChannelType annulusPressure;

            public InputChannelType flowRate;
            public InputChannelType slurryDensity;
			public InputChannelType n2Rate;
			public InputChannelType n2Total;
			public InputChannelType co2Rate;
			public InputChannelType co2Total;

			public InputChannels()
			{
                this.slurryTotal = new InputChannelType();
                this.currentStage = new InputChannelType();
                this.proppantConcentration = new InputChannelType();
                this.proppantTotal = new InputChannelType();

                this.surfacePressure = new InputChannelType();
                this.annulusPressure = new InputChannelType();

                this.flowRate = new InputChannelType();
                this.slurryDensity = new InputChannelType();
				this.n2Rate = new InputChannelType();
				this.n2Total = new InputChannelType();
				this.co2Rate = new InputChannelType();
				this.co2Total = new InputChannelType();
            }
		}

		/// <summary>
		/// One pumped-volume sample. Inside the surface buffer its dischargeTotal is rewritten to
		/// the volume still on the surface. Released copies carry the cumulative volume out
		/// instead.
		/// </summary>
		public class InputRecord
        {

            public bool IsInitialFluid
            {
                get; set;
            }

            /// <summary>
            /// Proppant concentration used for the proppant totals in segments and in the buffer.
            /// proppantConcentration is what the correlation factors receive.
            /// </summary>
            public double proppantConcInSlurry = 0;

            public InputRecord(DateTime dateTime, double dischargeTotal, double proppantConcentration, double proppantConcInSlurry, double[] concentrations, double slurryDensity, PumpingScheduleType.PumpingStageType stage)
            {
                this.dateTime = dateTime;
                this.stage = stage;
                this.dischargeTotal = dischargeTotal;
                this.concentrations = concentrations;
                this.proppantConcInSlurry = proppantConcInSlurry;
                this.proppantConcentration = proppantConcentration;
                this.slurryDensity = slurryDensity;
            }
            /// <summary>
            /// Builds a record without a stage and with slurry density -1, which UpdateSegment
            /// treats as carrying no pressure data.
            /// </summary>
            public InputRecord(DateTime dateTime, double dischargeTotal, double proppantConcentration, double proppantConcInSlurry, double[] concentrations)
            {
                this.dateTime = dateTime;
                this.dischargeTotal = dischargeTotal;
                this.proppantConcentration = proppantConcentration;
                this.concentrations = concentrations;
                this.slurryDensity = -1;
                this.proppantConcInSlurry = proppantConcInSlurry;

            }

            public DateTime DateTime
            {
                get
                {
                    return this.dateTime;
                }
            }

            public DateTime dateTime;
            public double dischargeTotal;

            /// <summary>
            /// Stored by reference. The buffer's released copies share this array with the record
            /// they came from.
            /// </summary>
            public double[] concentrations;

            public double slurryDensity;

            public double proppantConcentration;

            public PumpingScheduleType.PumpingStageType stage;
        }

        /// <summary>
        /// First-in-first-out model of the fluid between the pumps and the wellhead, holding at
        /// most surfaceVolume. Adding volume beyond the capacity pushes the oldest records out as
        /// released copies, which GetOutputRecord then hands out one at a time.
        /// </summary>
        public class SurfaceVolumeBufferType
        {
            /// <summary>
            /// Records before startId have left the surface line. They stay in the list, and only
            /// records from startId onward are still buffered.
            /// </summary>
            private List<InputRecord> inputRecords = new List<InputRecord>();
            private List<InputRecord> outputRecords = new List<InputRecord>();
            private double surfaceVolume = 0;
            private double volumeTotalIn = 0;
            private double volumeTotalOut = 0;
            /// <summary>
            /// Number of released records handed out since the last cleanup. The next
            /// GetOutputRecord call removes them.
            /// </summary>
            private int readCounter = 0;
            /// <summary>
            /// Reset here when the list is empty rather than in Clear, so the first record after a
            /// clear starts at index 0.
            /// </summary>
            public int startId = 0;

            private double proppantTotal = 0;
            /// <summary>
            /// Proppant in the records that fit inside the capacity before trimming. Trimming
            /// leaves at most surfaceVolume buffered, so only the newly added record can cross it,
            /// and only its fitting part counts. For example, with capacity 10 and volumes 6, 4 and
            /// 3, only the 6 and the 4 count.
            /// </summary>
            private double proppantTotalOnSurface = 0;

            /// <summary>
            /// Timestamp of the last added record, used by segments as the current time for fluid
            /// lifetime.
            /// </summary>
            public DateTime ActualDateTime
            {
                get; set;
            }

            public List<InputRecord> InputRecords
            {
                get
                {
                    return this.inputRecords;
                }
            }

           public double SurfaceVolume
            {
                get
                {
                    return this.surfaceVolume;
                }
            }

            public double VolumeTotalIn
            {
                get
                {
                    return this.volumeTotalIn;
                }
            }

            public double ProppantTotal
            {
                get
                {
                    return this.proppantTotal;
                }
            }
            public double ProppantTotalOnSurface
            {
                get
                {
                    return this.proppantTotalOnSurface;
                }
            }

            public SurfaceVolumeBufferType(double surfaceVolume)
            {
                this.surfaceVolume = surfaceVolume;
            }

            /// <summary>
            /// A zero or negative increment is ignored unless the buffer is empty, apart from
            /// updating ActualDateTime. An empty buffer keeps the record as a starting marker.
            /// </summary>
            public void AddRecord(InputRecord inputRecord, double volumeDifference)
            {
                this.ActualDateTime = inputRecord.DateTime;

                if (inputRecords.Count == 0)
                    startId = 0;

                if ((volumeDifference > 0) || (inputRecords.Count == 0))
                {
                    this.volumeTotalIn += volumeDifference;
                    this.proppantTotal += inputRecord.proppantConcInSlurry * volumeDifference;
                    // From here on, the record's dischargeTotal is its volume still on the
                    // surface, not a cumulative reading.
                    inputRecord.dischargeTotal = volumeDifference;
                    this.inputRecords.Add(inputRecord);

                    double disTotal = 0;
                    double ppTotal = 0;
                    double disTotalBefore = 0;

                    for (int i = startId; i < inputRecords.Count; i++)
                    {
                        disTotalBefore = disTotal;
                        disTotal += inputRecords[i].dischargeTotal;
                        double disp;
                        if (disTotal > surfaceVolume)
                            disp = surfaceVolume - disTotalBefore;
                        else
                            disp = inputRecords[i].dischargeTotal;
                        ppTotal += inputRecords[i].proppantConcInSlurry * disp;
                    }
                    this.proppantTotalOnSurface = ppTotal;

                    // The excess over capacity is taken from the oldest records. For example, with
                    // capacity 10 and buffered 6 and 4, adding 3 trims the first record to 3 and
                    // releases a copy at cumulative out 3.
                    if (disTotal > surfaceVolume)
                    {
  

                        double rest = (disTotal - surfaceVolume);

                        while ((inputRecords.Count > startId) && (rest > 0))
                        {

                            // A partly pushed record stays buffered with its remaining volume, so
                            // it can be released again later at a higher cumulative volume.
                            if (inputRecords[startId].dischargeTotal > rest)
                            {
                                inputRecords[startId].dischargeTotal -= rest;
                                this.volumeTotalOut += rest;
                                rest = 0;
                                InputRecord doc = new InputRecord(this.inputRecords[startId].DateTime, this.volumeTotalOut, this.inputRecords[startId].proppantConcentration, this.inputRecords[startId].proppantConcInSlurry, this.inputRecords[startId].concentrations, this.inputRecords[startId].slurryDensity, this.inputRecords[startId].stage);
                                doc.IsInitialFluid = this.inputRecords[startId].IsInitialFluid;
                                outputRecords.Add(doc); 
                            }
                            else
                            {
                                // A fully pushed record is released at the cumulative volume out
                                // after its whole remainder, and startId moves past it.
                                this.volumeTotalOut += inputRecords[startId].dischargeTotal;
                                rest -= inputRecords[startId].dischargeTotal;
                                InputRecord doc = new InputRecord(this.inputRecords[startId].DateTime, this.volumeTotalOut, this.inputRecords[startId].proppantConcentration, this.inputRecords[startId].proppantConcInSlurry, this.inputRecords[startId].concentrations, this.inputRecords[startId].slurryDensity, this.inputRecords[startId].stage);
                                doc.IsInitialFluid = this.inputRecords[startId].IsInitialFluid;
                                outputRecords.Add(doc);
                                startId++;
                            }


                        }

                    }
                }
                else
                {

                }
            }

            /// <summary>
            /// Drain loop: each call drops the record handed out by the previous call and returns
            /// the next one. Calling until it returns false empties the released list.
            /// </summary>
            public bool GetOutputRecord(out InputRecord outputRecord)
            {
                if (this.readCounter > 0)
                {
                    this.outputRecords.RemoveRange(0, this.readCounter);
                    this.readCounter = 0;
                }

                if (this.outputRecords.Count > 0)
                {
                    outputRecord = this.outputRecords[this.readCounter++];
                    return true;
                }
                outputRecord = null;
                return false;
            }

            /// <summary>
            /// Resets volumes and proppant totals but not surfaceVolume. startId is reset on the
            /// next AddRecord.
            /// </summary>
            public void Clear()
            {
                this.inputRecords.Clear();
                this.outputRecords.Clear();
                this.volumeTotalIn = 0;
                this.volumeTotalOut = 0;
                this.readCounter = 0;
                this.proppantTotal = 0;
                this.proppantTotalOnSurface = 0;
            }
        }

        /// <summary>
        /// Assigns records to active segments from the newest backwards. Segments are filled from
        /// the top down until every active segment has a record or no records remain.
        /// </summary>
        public void UpdateWellboreData()
        {


            if (inputRecords.Count == 0)
                return;

            // Returns when nothing has left the surface line yet, so the wellbore keeps its
            // previous assignment.
            if (this.inputRecords.Last<InputRecord>().dischargeTotal <= 0)
                return;

            int startSegment = 0;
			bool allSegmentsDone = false;

 

            // A single record fills every segment whose cumulative volume is within its released
            // volume.
            if (this.inputRecords.Count == 1)
            {
                this.FindAndUpdateSegments(this.inputRecords[0].dischargeTotal, this.inputRecords[0], startSegment, out allSegmentsDone);
            }
            else
            {
                for (int num = this.inputRecords.Count; num >= 1; num--)
                {
                    // v is the volume released after record num-1. Record num fills the segments
                    // down to that volume, which puts newer fluid above older fluid. When num is
                    // Count, v is 0, so the out-of-range index is never read.
                    double v = this.inputRecords.LastOrDefault<InputRecord>().dischargeTotal - this.inputRecords[num - 1].dischargeTotal;
                    if (v > 0)
                    {
                        // Passing the returned index on means each record continues below the
                        // segments already assigned, and no segment is updated twice in one pass.
                        startSegment = this.FindAndUpdateSegments(v, this.inputRecords[num], startSegment, out allSegmentsDone);
                    }
                    if (allSegmentsDone)
                    {
                        break;
                    }
                }
            }
        }
    

        /// <summary>
        /// Updates consecutive segments from startSegment while their cumulative volume is at most
        /// volume. Because totalVolume never decreases down the chain, the first segment that fails
        /// ends the record's reach.
        /// </summary>
        private int FindAndUpdateSegments(double volume, InputRecord inputRecord, int startSegment, out bool allSegmentsDone)
        {
            if (startSegment >= this.activeSegments.Count)
            {
                allSegmentsDone = true;
                return startSegment;
            }
            int num = startSegment;
            // Example: cumulative volumes 0.01, 0.02 and 0.03 with volume 0.025 update the first
            // two segments and return index 2.
            while (num < this.activeSegments.Count && this.activeSegments[num].totalVolume <= volume)
            {
                

                this.activeSegments[num].UpdateSegment(inputRecord, this.dischargeFlowRate, this.surfacePressure, this.surfaceVolumeBuffer.ActualDateTime);
                num++;
            }
            if (num == this.activeSegments.Count)
            {
                allSegmentsDone = true;
            }
            else
            {
                allSegmentsDone = false;
            }
            return num;         
        }


    }
}

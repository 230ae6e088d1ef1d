/*
 * Serializable containers for one job's input: JobData bundles the well description, the pumping
 * schedule and a set of job-wide constants into one object graph. JobData's constructor creates
 * none of its three parts, so they stay null until a caller or a deserializer assigns them.
 */
using System;

namespace dravevo
{
    [Serializable]
    public class JobConstantData
    {
        public double SurfaceLineVolume { get; set; }
        public double ClossurePressure { get; set; }
        public FluidTableType.FluidType WellboreInitialFluid { get; set; }
        public int BHCInjectionZone { get; set; }
        /// <summary>
        /// Has no setter and returns true whatever else is set, so a control point is treated as
        /// enabled for every job.
        /// </summary>
        public bool ControlPointEnabled
        {
            get { return true; }
        }
        public double ControlPointDepth { get; set; }
        public WellboreData.InjectionLocations InjectionLocation { get; set; }
        public double ProppantSG { get; set; }
        public double PackerMD { get; set; }
        public double AnnulusPressure { get; set; }
        public WellboreData.PumpingMode PumpingMode { get; set; } = WellboreData.PumpingMode.DirectTC;
        public int ProppantCorrection { get; set; }
        public double PropFromDensityCalcThreshold { get; set; }
        public double PropFromDensityCalcFactor { get; set; }

        /// <summary>
        /// Fills non-zero defaults: zone 1, Middle injection location, ProppantCorrection 5, both
        /// density-calculation values 1 and DirectTC pumping. Every other numeric property stays 0.
        /// </summary>
        public JobConstantData()
        {
            this.SurfaceLineVolume = 0;
            this.BHCInjectionZone = 1;
            this.InjectionLocation = WellboreData.InjectionLocations.Middle;
            this.ProppantCorrection = 5;
            this.PropFromDensityCalcThreshold = 1;
            this.PropFromDensityCalcFactor = 1;
            this.PumpingMode = WellboreData.PumpingMode.DirectTC;
        }
    }
    [Serializable]
    public class JobData
    {

        public WellParameters WellParameters { get; set; }

        public PumpingScheduleType PumpingSchedule { get; set; }

        public JobConstantData Constants { get; set; }

        public JobData() { }

    }
}

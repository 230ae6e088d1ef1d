/*
 * Builds the same 1000 m vertical well, full of water, once for each WellboreData.PumpingMode.
 * PumpWater returns the WellboreData after a single pumped record, and the tests read its
 * ActiveSegments. The first test compares the flow-path volume and the bottom-segment pressures
 * across the modes. The second test uses bisection on the tubing rate to show that the bullheaded
 * split gives tubing and annulus the same friction loss.
 */
using System;
using System.Collections.Generic;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class PumpingModeTest
    {
        /// <summary>
        /// A vertical well, 1000 m, tubing 0.1/0.115 m in casing 0.15 m, zone 1 at 900-950 m, full
        /// of water pumped at 2 m3/min with 100 bar at surface.
        /// </summary>
        private static WellboreData PumpWater(WellboreData.PumpingMode pumpingMode)
        {
            // Both survey points have zero inclination, so measured depth equals vertical depth.
            WellParameters wellParameters = new WellParameters
            {
                DeviationData = new List<WellParameters.WellDeviationDataPoint> { new WellParameters.WellDeviationDataPoint(0, 0, 0), new WellParameters.WellDeviationDataPoint(1000, 0, 0) },
                WellTubularData = new List<WellParameters.WellTubularDataPoint> { new WellParameters.WellTubularDataPoint { topMD = 0, bottomMD = 1000, innerDiameter = 0.1, outerDiameter = 0.115, casingInnerDiameter = 0.15, casingOuterDiameter = 0.178 } },
                InjectionPoints = new List<WellParameters.WellInjectionPoint> { new WellParameters.WellInjectionPoint { Zone = 1, TopMD = 900, BottomMD = 950 } }
            };
            FluidTableType.FluidType water = new FluidTableType.FluidType("Water", FluidTableType.FluidDescriptions.RheologyData,
                new List<FluidTableType.RheologyDataType> { new FluidTableType.RheologyDataType(1, 1, 0.001, 0) }, new List<FluidTableType.FrictionDataType>(), 1, 1, 1000);
            PumpingScheduleType.PumpingStageType stage = new PumpingScheduleType.PumpingStageType(1, 1, 10, water, new ProppantTableType.ProppantType("-", 0, 0, 0, 0, 0, 0, 0));

            WellboreData wellboreData = new WellboreData(wellParameters, 1, 0, pumpingMode);
            // The well is filled with water before the record is added, so the first record pumps
            // water into water.
            wellboreData.InitialFluid(water);
            wellboreData.AddRecord(new WellboreData.InputRecord(DateTime.Now, 0, 0, 0, new double[0], 1000, stage), 2, 100, 0, true);
            return wellboreData;
        }

        [TestMethod]
        public void EachPumpingModeGivesItsOwnVolumeAndBottomholePressure()
        {
            Dictionary<WellboreData.PumpingMode, WellboreData> wells = new Dictionary<WellboreData.PumpingMode, WellboreData>();
            // Enum.GetValues covers every declared mode, so a new mode gets its own well here too.
            foreach (WellboreData.PumpingMode mode in Enum.GetValues(typeof(WellboreData.PumpingMode)))
                wells[mode] = PumpWater(mode);

            // Volumes run to the zone bottom at 950 m, not to 1000 m. Tubing radius 0.05 gives
            // about 7.461 m3, and the annulus between radii 0.075 and 0.0575 gives about 6.920 m3.
            Assert.AreEqual(Math.PI * 0.05 * 0.05 * 950, wells[WellboreData.PumpingMode.DirectTC].WellboreVolume, 1e-6);
            Assert.AreEqual(Math.PI * (0.075 * 0.075 - 0.0575 * 0.0575) * 950, wells[WellboreData.PumpingMode.ReversTC].WellboreVolume, 1e-6);
            // The full casing bore gives about 16.787 m3, and bullheaded pumping fills tubing plus
            // annulus, about 14.382 m3.
            Assert.AreEqual(Math.PI * 0.075 * 0.075 * 950, wells[WellboreData.PumpingMode.DirectC].WellboreVolume, 1e-6);
            Assert.AreEqual(wells[WellboreData.PumpingMode.DirectTC].WellboreVolume + wells[WellboreData.PumpingMode.ReversTC].WellboreVolume,
                wells[WellboreData.PumpingMode.Bullheaded].WellboreVolume, 1e-6);

            // same hydrostatic head in every mode, friction of its own flow path
            HashSet<double> pressures = new HashSet<double>();
            foreach (WellboreData well in wells.Values)
            {
                WellboreData.WellSegment bottom = well.ActiveSegments[well.ActiveSegments.Count - 1];
                // 1000 kg/m3 * 950 m * 9.80665 = 9316317.5 Pa = 93.163175 bar, whatever the flow
                // path.
                Assert.AreEqual(1000 * 950 * WellboreData.Settings.EarthGravity / 1e5, bottom.hydrostaticPressureTotal, 1e-6);
                Assert.IsTrue(bottom.fluidFrictionPressureLossTotal > 0);
                // Rounding to three decimals lets the set merge pressures that differ only by
                // floating-point noise.
                pressures.Add(Math.Round(bottom.pressureNoProppCorrTotal, 3));
            }
            // Four distinct values mean no two of the four modes share a bottomhole pressure.
            Assert.AreEqual(4, pressures.Count);
        }

        [TestMethod]
        public void BullheadedFlowSplitsSoBothPathsLoseTheSamePressure()
        {
            // Each segment comes from its own well, so changing tubing or annulus below leaves the
            // bullheaded segment unchanged.
            WellboreData.WellSegment tubing = PumpWater(WellboreData.PumpingMode.DirectTC).ActiveSegments[500];
            WellboreData.WellSegment annulus = PumpWater(WellboreData.PumpingMode.ReversTC).ActiveSegments[500];
            WellboreData.WellSegment both = PumpWater(WellboreData.PumpingMode.Bullheaded).ActiveSegments[500];

            // each path carries only part of the rate, so it loses less than with the whole rate
            Assert.IsTrue(both.fluidFrictionPressureLoss < tubing.fluidFrictionPressureLoss);
            Assert.IsTrue(both.fluidFrictionPressureLoss < annulus.fluidFrictionPressureLoss);

            // the tubing's share of the rate gives the annulus the same loss with the rest
            double tubingRate = 0, low = 0, high = 2;
            // Forty halvings of [0, 2] narrow the rate to about 2 / 2^40, roughly 1.8e-12 m3/min.
            for (int i = 0; i < 40; i++)
            {
                tubingRate = (low + high) / 2;
                tubing.flowRate = tubingRate;
                // A loss above the bullheaded one means the tubing rate is too high; this relies
                // on the loss rising with the rate.
                if (WellboreCalc.FluidPressureDrop_bar_m(tubing) > both.fluidFrictionPressureLoss) high = tubingRate; else low = tubingRate;
            }
            // The annulus carries the rest of the 2 m3/min.
            annulus.flowRate = 2 - tubingRate;
            // The tolerance is 0.1 % of the bullheaded loss.
            Assert.AreEqual(both.fluidFrictionPressureLoss, WellboreCalc.FluidPressureDrop_bar_m(annulus), both.fluidFrictionPressureLoss * 1e-3);
        }
    }
}

using System;
using System.Collections.Generic;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class WellboreHydraulicsTest
    {
        /// <summary>
        /// Survey points at md 0 and 100 (vertical) and 300 (60 degrees inclination), tubing 0.1 m
        /// all the way, zone 1 at 250-280 m. The well is full of a Newtonian fluid of 1 Pa s and
        /// 1000 kg/m3 pumped down the tubing at 0.6 m3/min with 100 bar at surface.
        /// Worked out by hand:
        /// - segments of 1 m from md 0 to the zone bottom 280: 281 segments; below 100 m each takes
        ///   the 60 degrees of the deeper survey point and drops cos(60) = 0.5 m, so the bottom lies
        ///   at 100 + 180 * 0.5 = 190 m true vertical depth;
        /// - hydrostatic head 1000 * 9.80665 * 190 Pa = 18.632635 bar;
        /// - Q = 0.01 m3/s in D = 0.1 m: v = 1.273 m/s, Re = rho v D / mu = 127, laminar, so the
        ///   loss is Hagen-Poiseuille's 128 mu Q / (pi D^4) = 4074.37 Pa per m, over 280 m 11.40822 bar;
        /// - bottom pressure 100 + 18.632635 - 11.40822 = 107.22441 bar.
        /// </summary>
        [TestMethod]
        public void DeviatedWellSegmentsGiveTheDepthHeadAndLaminarFrictionWorkedOutByHand()
        {
            WellParameters wellParameters = new WellParameters
            {
                DeviationData = new List<WellParameters.WellDeviationDataPoint> { new WellParameters.WellDeviationDataPoint(0, 0, 0), new WellParameters.WellDeviationDataPoint(100, 0, 0), new WellParameters.WellDeviationDataPoint(300, 60, 0) },
                WellTubularData = new List<WellParameters.WellTubularDataPoint> { new WellParameters.WellTubularDataPoint { topMD = 0, bottomMD = 300, innerDiameter = 0.1, outerDiameter = 0.115, casingInnerDiameter = 0.15, casingOuterDiameter = 0.178 } },
                InjectionPoints = new List<WellParameters.WellInjectionPoint> { new WellParameters.WellInjectionPoint { Zone = 1, TopMD = 250, BottomMD = 280 } }
            };
            FluidTableType.FluidType gel = new FluidTableType.FluidType("Gel", FluidTableType.FluidDescriptions.RheologyData,
                new List<FluidTableType.RheologyDataType> { new FluidTableType.RheologyDataType(1, 1, 1, 0) }, new List<FluidTableType.FrictionDataType>(), 1, 1, 1000);
            PumpingScheduleType.PumpingStageType stage = new PumpingScheduleType.PumpingStageType(1, 1, 10, gel, new ProppantTableType.ProppantType("-", 0, 0, 0, 0, 0, 0, 0));

            WellboreData wellboreData = new WellboreData(wellParameters, 1, 0, WellboreData.PumpingMode.DirectTC);
            wellboreData.InitialFluid(gel);
            wellboreData.AddRecord(new WellboreData.InputRecord(DateTime.Now, 0, 0, 0, new double[0], 1000, stage), 0.6, 100, 0, true);

            Assert.AreEqual(281, wellboreData.ActiveSegments.Count);
            WellboreData.WellSegment bottom = wellboreData.ActiveSegments[280];
            Assert.AreEqual(280, bottom.totalLength, 1e-9);
            Assert.AreEqual(190, bottom.totalDepth, 1e-6);
            Assert.AreEqual(18.632635, bottom.hydrostaticPressureTotal, 1e-6);
            Assert.AreEqual(11.40822, bottom.fluidFrictionPressureLossTotal, 1e-4);
            Assert.AreEqual(107.22441, bottom.pressureNoProppCorrTotal, 1e-4);
        }
    }
}

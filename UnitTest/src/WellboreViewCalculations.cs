using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class WellboreViewCalculations
    {
        [TestMethod]

        public void ProppantConcInSlurryGivesProppantMassPerSlurryVolume()
        {
            // These sample inputs go to ProppantConcInSlurry in order: 1 m3, 1 kg of proppant per
            // m3 of clean fluid, specific gravity 2.4 kg/l.
            double volume_m3 = 1;
            double propConc_kg_m3 = 1;
            double SG_kg_l = 2.4;
            double concentration = dravevo.WellboreCalc.ProppantConcInSlurry(volume_m3, propConc_kg_m3, SG_kg_l);
            // The result is proppant mass per m3 of slurry (callers multiply it by a slurry volume
            // to get kg). 1 kg of proppant at 2400 kg/m3 takes 1/2400 m3, so 1 m3 of fluid makes
            // 1 + 1/2400 m3 of slurry holding 1 kg: 1 / (2401/2400) = 2400/2401 = 0.99958 kg/m3.
            Assert.AreEqual(2400.0 / 2401.0, concentration, 1e-12);
            
        }
    }
}

using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class WellboreViewCalculations
    {
        [TestMethod]

        public void DownloadFile()
        {
            // These sample inputs go to ProppantConcInSlurry in order; the test passes whenever
            // the call does not throw.
            double a = 1;
            double b = 1;
            double c = 2.4;
            double d = dravevo.WellboreCalc.ProppantConcInSlurry(a, b, c);
            
        }
    }
}

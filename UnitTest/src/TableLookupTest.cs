/*
 * Checks lookups in the fluid and proppant tables, and the rheology of a fluid at a given time.
 * GetFluid matches the exact name, and GetProppant matches an Id or a name. A lookup that matches
 * nothing returns null.
 */
using System.Collections.Generic;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class TableLookupTest
    {
        [TestMethod]
        public void FluidIsFoundByItsExactName()
        {
            FluidTableType fluids = new FluidTableType();
            fluids.Fluids.Add(new FluidTableType.FluidType("Gel30", FluidTableType.FluidDescriptions.RheologyData, new List<FluidTableType.RheologyDataType>(), null, 1, 1, 1.02));
            fluids.Fluids.Add(new FluidTableType.FluidType("Slickwater", FluidTableType.FluidDescriptions.FrictionData, null, new List<FluidTableType.FrictionDataType>(), 1, 1, 1.0));

            Assert.AreSame(fluids.Fluids[1], fluids.GetFluid("Slickwater"));
            // Matching is case-sensitive, so a different case finds nothing.
            Assert.IsNull(fluids.GetFluid("slickwater"));
        }

        [TestMethod]
        public void RheologyBeforeTheFirstTimeIsExtrapolatedFromTheFirstPair()
        {
            // Taking the first constructor value as Cp and the last as time, the points are (10,
            // 10), (20, 20) and (30, 40).
            var rheology = new List<FluidTableType.RheologyDataType> { new FluidTableType.RheologyDataType(10, 1, 1, 10), new FluidTableType.RheologyDataType(20, 1, 1, 20), new FluidTableType.RheologyDataType(40, 1, 1, 30) };
            FluidTableType.FluidType gel = new FluidTableType.FluidType("Gel30", FluidTableType.FluidDescriptions.RheologyData, rheology, null, 1, 1, 1.02);

            // Time 5 lies before the first point; the line through the first two points gives Cp
            // 5.
            Assert.AreEqual(5, gel.GetRheologyData(5).Cp, 1e-9);
            // Time 25 lies halfway between times 20 and 30, so Cp is halfway between 20 and 40.
            Assert.AreEqual(30, gel.GetRheologyData(25).Cp, 1e-9);
        }

        [TestMethod]
        public void ProppantIsFoundByIdThenByName()
        {
            ProppantTableType proppants = new ProppantTableType();
            ProppantTableType.ProppantType sand = new ProppantTableType.ProppantType("Sand 20/40", 2.65, 1.6, 1, 1, 1, 1, 1) { Id = "SAND-2040" };
            ProppantTableType.ProppantType ceramic = new ProppantTableType.ProppantType("Ceramic 16/20", 3.27, 1.88, 1, 1, 1, 1, 1);
            proppants.Proppants.AddRange(new[] { sand, ceramic });

            Assert.AreSame(sand, proppants.GetProppant("SAND-2040"));
            // The sand is also found by its name, although it has an Id.
            Assert.AreSame(sand, proppants.GetProppant("Sand 20/40"));
            // a proppant without an Id of its own goes by its name, also as WITSML reference
            Assert.AreSame(ceramic, proppants.GetProppant("Ceramic 16/20"));
            // A name that matches neither an Id nor a name returns null.
            Assert.IsNull(proppants.GetProppant("Bauxite"));
        }
    }
}

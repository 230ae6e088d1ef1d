/*
 * Writes fluid, proppant and pipe tables to temp files with WriteToFile and reads the raw lines
 * back as UTF-16 (Encoding.Unicode). Fluid and proppant lines are parsed with the per-line
 * converters, and pipe lines are checked field by field. The proppant and pipe tests also check
 * the order in which the entries were written.
 */
using System.Collections.Generic;
using System.IO;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class TableFilesTest
    {
        [TestMethod]
        public void FluidTableIsWrittenAndReadBack()
        {
            // A random name keeps parallel runs apart.
            string path = Path.Combine(Path.GetTempPath(), "fluids_" + Path.GetRandomFileName() + ".txt");
            FluidTableType table = new FluidTableType();
            table.Fluids.Add(new FluidTableType.FluidType("Gel30", FluidTableType.FluidDescriptions.RheologyData,
                new List<FluidTableType.RheologyDataType> { new FluidTableType.RheologyDataType(12.5, 0.6, 0.02, 30) },
                new List<FluidTableType.FrictionDataType>(), 1.1, 0.9, 1.02));
            Assert.IsTrue(table.WriteToFile(path));

            // ReadFluidList reports errors through a MessageBox (no PresentationFramework under Mono):
            // read the file line by line through the parser it uses
            string[] lines = File.ReadAllLines(path, System.Text.Encoding.Unicode);
            // Deleting before the assertions leaves no file behind when one fails.
            File.Delete(path);
            // The table holds one fluid, so its line is the first.
            Assert.IsTrue(FluidTableType.ConvertFluidParameters(lines[0], out FluidTableType.FluidType fluid));
            Assert.AreEqual("Gel30", fluid.Name);
            // Np is the second rheology value given, 0.6.
            Assert.AreEqual(0.6, fluid.RheologyData[0].Np, 1e-9);
            // Density is the last constructor argument, 1.02.
            Assert.AreEqual(1.02, fluid.FluidDensity, 1e-9);
        }

        [TestMethod]
        public void ProppantTableIsWrittenSortedAndParsedBack()
        {
            string path = Path.Combine(Path.GetTempPath(), "proppants_" + Path.GetRandomFileName() + ".txt");
            ProppantTableType table = new ProppantTableType();
            table.Proppants.Add(new ProppantTableType.ProppantType("Sand 20/40", 2.65, 1.6, 1, 1, 1, 1, 1));
            table.Proppants.Add(new ProppantTableType.ProppantType("Ceramic 16/20", 3.27, 1.88, 1.1, 1, 1, 1, 0.9));
            Assert.IsTrue(table.WriteToFile(path));

            string[] lines = File.ReadAllLines(path, System.Text.Encoding.Unicode);
            File.Delete(path);
            // One line per proppant and no header line.
            Assert.AreEqual(2, lines.Length);
            Assert.IsTrue(ProppantTableType.ConvertProppantParameters(lines[0], out ProppantTableType.ProppantType first));
            // Ceramic comes first although it was added second.
            Assert.AreEqual("Ceramic 16/20", first.Name);
            Assert.AreEqual(3.27, first.SpecificGravity, 1e-9);
            Assert.AreEqual(1.88, first.BulkDensity, 1e-9);
            // DefaultFactorXC5 is the last constructor argument, 0.9.
            Assert.AreEqual(0.9, first.DefaultFactorXC5, 1e-9);
        }

        [TestMethod]
        public void PipeTableIsWrittenSortedByOuterDiameterInEitherUnit()
        {
            // PipeSizes.ReadFromFile names a MessageBox (no PresentationFramework under Mono): the
            // written lines are checked here
            string path = Path.Combine(Path.GetTempPath(), "pipes_" + Path.GetRandomFileName() + ".txt");
            PipeSizes pipes = new PipeSizes();
            // One pipe is given in inches only and the other in millimetres only.
            pipes.PipeList.Add(new PipeSizes.PipeSizeType { NominalPipeSize = "10 3/4", OD_inch = 10.75, ID_inch = 9.95, Weight_lb_ft = 45.5 });
            pipes.PipeList.Add(new PipeSizes.PipeSizeType { NominalPipeSize = "4 1/2", OD_mm = 114.3, ID_mm = 100.5, Weight_kg_m = 17.3 });
            Assert.IsTrue(pipes.WriteToFile(path));

            string[] lines = File.ReadAllLines(path, System.Text.Encoding.Unicode);
            File.Delete(path);
            Assert.AreEqual(2, lines.Length);
            string[] first = lines[0].Split(';');
            // Each pipe line has seven semicolon-separated fields.
            Assert.AreEqual(7, first.Length);
            // 4 1/2 (114.3 mm) comes before 10 3/4 (10.75 in = 273.05 mm), so the order follows
            // outer diameter across units.
            Assert.AreEqual("4 1/2", first[0]);
            // Field 2 holds the outer diameter in millimetres.
            Assert.AreEqual(114.3, double.Parse(first[2]), 1e-9);
            Assert.AreEqual("10 3/4", lines[1].Split(';')[0]);
            // a weight given in lb/ft only is taken in kg/m (1 lb/ft = 1.48816 kg/m)
            Assert.AreEqual(67.71, pipes.PipeList[1].Weight, 0.01);
        }
    }
}

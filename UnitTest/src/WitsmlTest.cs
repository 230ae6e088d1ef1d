/*
 * Builds one well and a two-step stage in DMS calculation units and exports them with
 * ConvertFromDms and WitsmlFile to a zip package. The export tests check the XML object files in
 * metric and imperial units. The import test reads the imperial package back with WitsmlFile and
 * Parser and compares the result with the input. The well, fluid, proppant and stage helpers build
 * new objects on each call, so no test sees another's changes. Export leaves a temporary zip that
 * its caller must delete, and a last test checks single Units conversions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using dravevo;
using Energistics.DataAccess.WITSML200.ComponentSchemas;
using Energistics.DataAccess.WITSML200.ReferenceData;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using WITSML;
using WITSML.dto;
using WITSML.enums;

namespace UnitTest
{
    [TestClass]
    public class WitsmlTest
    {
        /// <summary>
        /// LINQ to XML matches element names with their namespace, so every lookup below adds this
        /// namespace to the local name.
        /// </summary>
        static readonly XNamespace Witsml = "http://www.energistics.org/energyml/data/witsmlv2";

        // the unit file shipped with dravevo (units/UnitConverter.txt, copied to the output)
        static UnitConverter Converter()
        {
            // The path is resolved against the test assembly's base directory, not the working
            // directory, so a run from another folder still finds the file.
            return new UnitConverter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "units", "UnitConverter.txt"));
        }

        // One well in DMS calculation units (m, m³, m³/min, kg, kg/m³, l/m³)
        static WellParameters Well()
        {
            // The deviation points are listed deepest first on purpose: export writes stations by
            // depth, and after import the 1000 m point is back at index 1. The tubing's 0.062 m
            // inner diameter becomes 62 mm or about 2.441 in on export. The casing values on the
            // same row return through the wellbore geometry.
            return new WellParameters
            {
                Info = new WellParameters.WellInfo { WellUid = "w1", WellName = "Well 7", WellApi = "42-501-20130", WellboreUid = "wb1", WellboreName = "Wellbore 7", WellboreNumber = "7H", WellboreCompletionUid = "c1", GeometryUid = "g1", DownholeComponentUid = "d1", TrajectoryUid = "t1", StimJobUid = "s1", CustomerName = "ACME" },
                DeviationData = new List<WellParameters.WellDeviationDataPoint> { new WellParameters.WellDeviationDataPoint(1000, 980, 12, 45, 100, 100), new WellParameters.WellDeviationDataPoint(0, 0, 0, 0, 0, 0) },
                WellTubularData = new List<WellParameters.WellTubularDataPoint> { new WellParameters.WellTubularDataPoint { id = 0, topMD = 0, bottomMD = 1200, innerDiameter = 0.062, outerDiameter = 0.073, weight = 9.67, casingInnerDiameter = 0.1216, casingOuterDiameter = 0.1397, casingWeight = 25.3 } },
                InjectionPoints = new List<WellParameters.WellInjectionPoint> { new WellParameters.WellInjectionPoint { Zone = 1, TopMD = 1100, BottomMD = 1110, NrOfPerforation = 24, PerfDiameter = 0.01, Phasing = 60, PerfEfficiency = 0.8 } }
            };
        }

        static FluidTableType Fluids()
        {
            FluidTableType table = new FluidTableType();
            // This fluid object is the one ToStages must hand back, since the import test compares
            // by reference.
            table.Fluids.Add(new FluidTableType.FluidType("Slickwater", FluidTableType.FluidDescriptions.RheologyData, new List<FluidTableType.RheologyDataType>(), new List<FluidTableType.FrictionDataType>(), 1, 1, 1010));
            return table;
        }

        static ProppantTableType Proppants()
        {
            ProppantTableType table = new ProppantTableType();
            // The Ids are what matters here: "sand4070" is written as the step's MaterialReference
            // and matched on import, and "-" marks the pad's lack of proppant.
            table.Proppants.Add(new ProppantTableType.ProppantType("-", 0, 0, 1, 1, 1, 1, 1) { Id = "-" });
            table.Proppants.Add(new ProppantTableType.ProppantType("Sand 40/70", 2.65, 1600, 1, 1, 1, 1, 1) { Id = "sand4070" });
            return table;
        }

        // One stage: a pad step without proppant, then a sand step with a liquid additive
        static List<List<PumpingScheduleType.PumpingStageType>> Stages(FluidTableType fluids, ProppantTableType proppants)
        {
            // JobSlurryTotalDesign is the running total: 20 after the pad, then 20 + 32 = 52 after
            // the sand step.
            var pad = new PumpingScheduleType.PumpingStageType { StepNumber = 1, Name = "Pad", Fluid = fluids.Fluids[0], Proppant = proppants.Proppants[0], StepCleanVolumeDesign = 20, StepSlurryTotalDesign = 20, StepFluidTotalDesign = 20, SlurryFlowRateAverageDesign = 10, JobSlurryTotalDesign = 20, Additives = new List<PumpingScheduleType.AdditiveType>() };
            // The checked values are 32 m³ of slurry, 12 m³/min, an end concentration of 180, and
            // an additive with Id 7, total 45 and concentration 1.5.
            var sand = new PumpingScheduleType.PumpingStageType { StepNumber = 2, Name = "Sand", Fluid = fluids.Fluids[0], Proppant = proppants.Proppants[1], StepCleanVolumeDesign = 30, StepSlurryTotalDesign = 32, StepFluidTotalDesign = 30, SlurryFlowRateAverageDesign = 12, JobSlurryTotalDesign = 52, StepProppantTotalDesign = 3600, ProppantRateAverageDesign = 1350, ProppantConcentrationStartDesign = 60, ProppantConcentrationEndDesign = 180, ProppantConcentrationAverageDesign = 120,
                Additives = new List<PumpingScheduleType.AdditiveType> { new PumpingScheduleType.AdditiveType { Id = 7, Unit = PumpingScheduleType.AdditiveUnits.HydrationUnit, UnitId = 2, Type = PumpingScheduleType.AdditiveTypes.Liquid, ConcentrationDesign = 1.5, StageTotalDesign = 45, RateDesign = 18 } } };
            // The outer list holds one entry, so import must give one stage of two steps.
            return new List<List<PumpingScheduleType.PumpingStageType>> { new List<PumpingScheduleType.PumpingStageType> { pad, sand } };
        }

        static string Export(UnitSystems system)
        {
            // The Units object sets the unit system written to the XML; conversion must succeed
            // before the package is written.
            var exporter = new ConvertFromDms(Well(), Stages(Fluids(), Proppants()), new Units(Converter(), system));
            Assert.IsTrue(exporter.AllToWitsml(out WitsmlPackage package));
            // The random name keeps parallel exports apart; the file stays on disk until the
            // caller deletes it.
            string zip = Path.Combine(Path.GetTempPath(), "witsml_" + Path.GetRandomFileName() + ".zip");
            WitsmlFile.CreateWitsmlPackage(package, zip);
            return zip;
        }

        static XElement Read(ZipArchive archive, string entry)
        {
            // GetEntry returns null for a missing name, so a missing file fails the test at Open.
            using (Stream stream = archive.GetEntry(entry).Open())
                return XDocument.Load(stream).Root;
        }

        [TestMethod]
        public void ExportWritesTheObjectFilesInMetricAndImperialUnits()
        {
            // Expected values per system: 1000 m is 1000 / 0.3048 = 3280.84 ft, 0.062 m is 62 mm
            // or 0.062 / 0.0254 = 2.441 in, and 32 m³ is 32000 l / 158.987294928 l = 201.27 bbl.
            foreach (var (system, depthUom, depth, diameterUom, diameter, volumeUom, volume) in new[] { (UnitSystems.Metric, "m", 1000.0, "mm", 62.0, "m3", 32.0), (UnitSystems.Imperial, "ft", 1000 / 0.3048, "in", 0.062 / 0.0254, "bbl", 32000 / 158.987294928) })
            {
                string zip = Export(system);
                using (ZipArchive archive = ZipFile.OpenRead(zip))
                {
                    // AreEquivalent ignores order but fails on a missing or extra entry.
                    CollectionAssert.AreEquivalent(new[] { "Well.xml", "Wellbore.xml", "Trajectory.xml", "WellboreGeometry.xml", "WellboreCompletion.xml", "DownholeComponent.xml", "StimJob.xml" }, archive.Entries.Select(x => x.Name).ToArray());
                    XElement well = Read(archive, "Well.xml");
                    Assert.AreEqual(Witsml + "Well", well.Name);
                    // The well name goes into Citation/Title and the API number into NumAPI.
                    Assert.AreEqual("Well 7", (string)well.Element(Witsml + "Citation").Element(Witsml + "Title"));
                    Assert.AreEqual("42-501-20130", (string)well.Element(Witsml + "NumAPI"));

                    // stations are written by depth: the 1000 m station is the last
                    XElement md = Read(archive, "Trajectory.xml").Elements(Witsml + "TrajectoryStation").Last().Element(Witsml + "MD");
                    Assert.AreEqual(depthUom, (string)md.Attribute("uom"));
                    Assert.AreEqual(depth, (double)md, 1e-6);

                    // The first equipment entry carries the tubing's inner diameter.
                    XElement id = Read(archive, "DownholeComponent.xml").Element(Witsml + "EquipmentSet").Element(Witsml + "Equipment").Element(Witsml + "Id");
                    Assert.AreEqual(diameterUom, (string)id.Attribute("uom"));
                    Assert.AreEqual(diameter, (double)id, 1e-6);

                    // The last JobStep is the sand step, the second step of the stage.
                    XElement step = Read(archive, "StimJob.xml").Element(Witsml + "JobStage").Elements(Witsml + "JobStep").Last();
                    Assert.AreEqual("Sand", (string)step.Element(Witsml + "StepName"));
                    Assert.AreEqual(volumeUom, (string)step.Element(Witsml + "FluidVolSlurry").Attribute("uom"));
                    Assert.AreEqual(volume, (double)step.Element(Witsml + "FluidVolSlurry"), 1e-6);
                    Assert.AreEqual("sand4070", (string)step.Element(Witsml + "MaterialUsed").Element(Witsml + "MaterialReference"));
                }
                // The using block has already closed the archive, so the zip can be deleted here.
                File.Delete(zip);
            }
        }

        [TestMethod]
        public void ImportGivesBackWellTrajectoryTubularsPerforationsAndStages()
        {
            // an imperial package read back into DMS calculation units, as WellboreView3D loads a job design
            string zip = Export(UnitSystems.Imperial);
            // The extract folder is named after the unique zip, so it is unique too.
            string folder = zip + ".d";
            ZipFile.ExtractToDirectory(zip, folder);
            WitsmlPackage package = new WitsmlPackage();
            foreach (string file in Directory.GetFiles(folder))
            {
                // Every file must be recognized as a known object type; ReadFromFile then adds its
                // object to the same package through ref.
                Assert.AreNotEqual(WitsmlObjectType.Unknown, WitsmlFile.GetObjectType(file));
                WitsmlFile.ReadFromFile(file, ref package);
            }
            // The files are removed once the package is in memory, so a failing parse assertion
            // below leaves nothing behind.
            File.Delete(zip);
            Directory.Delete(folder, true);

            // The parser converts to metric, the DMS calculation units, so imperial values such as
            // 3280.84 ft come back as 1000 m.
            Parser parser = new Parser(new Units(Converter(), UnitSystems.Metric));
            WellParameters well = new WellParameters();
            Assert.IsTrue(parser.ToWellParameters(package, well, out string error));
            // A clean package reports an empty string, not null.
            Assert.AreEqual("", error);
            Assert.AreEqual("Well 7", well.Info.WellName);
            Assert.AreEqual("7H", well.Info.WellboreNumber);
            Assert.AreEqual(2, well.DeviationData.Count);
            Assert.AreEqual(1000, well.DeviationData[1].md, 1e-6);
            Assert.AreEqual(980, well.DeviationData[1].tvd, 1e-6);
            Assert.AreEqual(12, well.DeviationData[1].inc, 1e-9);
            Assert.AreEqual(1, well.WellTubularData.Count);
            Assert.AreEqual(1200, well.WellTubularData[0].bottomMD, 1e-6);
            Assert.AreEqual(0.062, well.WellTubularData[0].innerDiameter, 1e-9);
            // casing comes from the wellbore geometry, merged onto the tubing row of the same depths
            Assert.AreEqual(0.1397, well.WellTubularData[0].casingOuterDiameter, 1e-9);
            Assert.AreEqual(25.3, well.WellTubularData[0].casingWeight, 1e-6);
            Assert.AreEqual(1, well.InjectionPoints.Count);
            Assert.AreEqual(1100, well.InjectionPoints[0].TopMD, 1e-6);
            Assert.AreEqual(0.8, well.InjectionPoints[0].PerfEfficiency, 1e-9);

            // These are new tables, so the AreSame checks below pass only if the parser looks
            // fluids and proppants up in the tables it is given.
            FluidTableType fluids = Fluids();
            ProppantTableType proppants = Proppants();
            var stages = parser.ToStages(package.StimJob, fluids, proppants, well, out error);
            Assert.AreEqual("", error);
            Assert.AreEqual("ACME", well.Info.CustomerName);
            Assert.AreEqual(1, stages.Count);
            Assert.AreEqual(2, stages[0].Count);
            var sand = stages[0][1];
            Assert.AreEqual("Sand", sand.Name);
            Assert.AreSame(fluids.Fluids[0], sand.Fluid);
            Assert.AreSame(proppants.Proppants[1], sand.Proppant);
            Assert.AreSame(proppants.Proppants[0], stages[0][0].Proppant);
            // 201.27 bbl converts back to 32 m³, and the rate in bbl/min back to 12 m³/min.
            Assert.AreEqual(32, sand.StepSlurryTotalDesign, 1e-6);
            Assert.AreEqual(12, sand.SlurryFlowRateAverageDesign, 1e-6);
            // WITSML writes lb/gal with its own factor and reads it back with the unit file's
            Assert.AreEqual(180, sand.ProppantConcentrationEndDesign, 1e-4);
            // Single fails unless exactly one additive was read.
            var additive = sand.Additives.Single();
            Assert.AreEqual(PumpingScheduleType.AdditiveTypes.Liquid, additive.Type);
            Assert.AreEqual(PumpingScheduleType.AdditiveUnits.HydrationUnit, additive.Unit);
            Assert.AreEqual(7, additive.Id);
            Assert.AreEqual(45, additive.StageTotalDesign, 1e-6);
            Assert.AreEqual(1.5, additive.ConcentrationDesign, 1e-9);

            // a casing section with invalid diameters is reported; the other sections still load
            var casing = package.WellboreGeometry.WellboreGeometrySection[0];
            // With inner equal to outer diameter the section becomes invalid; parsing still
            // returns true, reports the error and drops only that casing, leaving
            // casingOuterDiameter at 0.
            casing.InnerDiameterSection = casing.OuterDiameterSection;
            // A new WellParameters keeps values from the first parse from hiding a casing that was
            // not loaded.
            well = new WellParameters();
            Assert.IsTrue(parser.ToWellParameters(package, well, out error));
            StringAssert.StartsWith(error, "Wellbore Geometry");
            Assert.AreEqual("Well 7", well.Info.WellName);
            Assert.AreEqual(0, well.WellTubularData[0].casingOuterDiameter);
        }

        [TestMethod]
        public void WitsmlUnitsConvertToDmsCalculationUnits()
        {
            // Made without a unit system; only explicit Convert calls are used here.
            Units units = new Units(Converter());
            // The WITSML spelling maps to the DMS unit name and is also handed back through the
            // out parameter.
            Assert.AreEqual("lb/gal", Units.WitsmlToDmsUnit("lbm/galUS", out string spelling));
            Assert.AreEqual("lbm/galUS", spelling);
            // 0.45359237 kg / 3.785411784 l = 0.119826 kg/l, which is 119.826 kg/m³.
            Assert.AreEqual(119.8264284, units.Convert(1, new MassPerVolumeMeasure(1, MassPerVolumeUom.lbgal), UnitGroups.MassPerVolumeUom_Density), 1e-3);
            // One barrel is 158.987294928 l, or 0.158987 m³.
            Assert.AreEqual(158.987294928 / 1000, units.Convert(1, "bbl", UnitGroups.VolumeUom_SlurryVolume), 1e-9);
            // a mil is a thousandth of an inch
            Assert.AreEqual(0.0254, units.Convert(1000, "mil", UnitGroups.LengthUom_Diameter), 1e-9);
            // a UK gallon is 4.54609 l, a US gallon 3.785411784 l
            Assert.AreEqual(4.54609 / 1000, units.Convert(1, "gal[UK]", UnitGroups.VolumeUom_SlurryVolume), 1e-9);
            // An unknown unit throws instead of returning a value.
            Assert.ThrowsException<InvalidOperationException>(() => units.Convert(1, "furlong", UnitGroups.LengthUom_LengthDepth));
        }
    }
}

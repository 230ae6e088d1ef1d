/*
 * Loads the shipped unit file, or small temp unit files, into UnitConverter. The tests check
 * conversions between units, default and main units, writing the list back to its file, and
 * merging in the units of a local folder. A unit line reads size;name;factor;offset, optionally
 * followed by a user size name and a user unit name.
 */
using System;
using System.IO;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class UnitConverterTest
    {
        // the unit file shipped with dravevo (units/UnitConverter.txt, copied to the output)
        static string ShippedFile()
        {
            // The base directory is where the test run loads its assemblies, to which the unit
            // file is copied.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "units", "UnitConverter.txt");
        }

        [TestMethod]
        public void ConvertsBetweenUnitsOfTheShippedFile()
        {
            UnitConverter converter = new UnitConverter(ShippedFile());

            // One barrel is 0.158987294928 m³, so 10 bbl/min gives 1.58987294928 m³/min.
            Assert.IsTrue(converter.TryCalculateValue(10, "bbl/min", "m³/min", out double rate));
            Assert.AreEqual(1.58987294928, rate, 1e-9);
            // offsets: 212 °F = 100 °C
            Assert.IsTrue(converter.TryCalculateValue(212, "°F", "°C", out double temperature));
            Assert.AreEqual(100, temperature, 1e-9);
            // units of different physical sizes are not converted
            Assert.IsFalse(converter.TryCalculateValue(1, "m", "kg", out double _));
            // An unknown unit name gives false.
            Assert.IsFalse(converter.TryGetUnitParameters("furlong", out UnitConverter.unitType _));
        }

        [TestMethod]
        public void DefaultUnitIsTheFirstOfItsSizeAndMainUnitHasFactorOne()
        {
            UnitConverter converter = new UnitConverter(ShippedFile());

            // the file's defaults are the calculation units of BottomHoleSettings.Units
            BottomHoleSettings.Units units = new BottomHoleSettings.Units(converter);
            Assert.AreEqual(BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, units.DepthLengthUnit);
            Assert.AreEqual(BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT, units.VolumeFlowRateUnit);
            Assert.AreEqual(BottomHoleSettings.Units.CALC_PRESSURE_DERIVATIVE_UNIT, units.PressureDerivativeUnit);
            Assert.AreEqual(BottomHoleSettings.Units.CALC_MASS_CONCENTRATION, units.AdditivesMassConcentration);
            // A size with no units gives an empty string.
            Assert.AreEqual("", converter.GetDefaultUnit("no such size"));
            Assert.IsTrue(converter.TryGetMainUnit("volume", out UnitConverter.unitType main));
            // The main unit of volume is the litre, the unit with factor 1.
            Assert.AreEqual("l", main.name);
        }

        [TestMethod]
        public void UnitListIsWrittenAndReadBack()
        {
            string path = Path.Combine(Path.GetTempPath(), "units_" + Path.GetRandomFileName() + ".txt");
            // The comment line and "bad line" are skipped, leaving m and ft; the ft line also
            // carries the user size and user unit names.
            File.WriteAllText(path, "// test\nlength;m;1;0\nlength;ft;0.3048;0;en:length,;en:feet,\nbad line\n");
            UnitConverter converter = new UnitConverter(path);
            Assert.AreEqual(2, converter.unitList.Count);
            converter.unitList.Add(new UnitConverter.unitType() { name = "yd", physicalSize = "length", factor = 0.9144, nameUser = "en:yard," });
            // The list is written back to the path it was read from, which is why a new converter
            // on the same path sees yd.
            converter.WriteUnitListToFile();

            UnitConverter read = new UnitConverter(path);
            File.Delete(path);
            Assert.AreEqual(3, read.unitList.Count);
            // The sixth field becomes nameUser and the fifth becomes physicalSizeUser.
            Assert.AreEqual("en:feet,", read.unitList[1].nameUser);
            Assert.AreEqual("en:length,", read.unitList[1].physicalSizeUser);
            Assert.IsTrue(read.TryCalculateValue(1, "yd", "ft", out double feet));
            // 0.9144 / 0.3048 = 3 ft per yd.
            Assert.AreEqual(3, feet, 1e-9);
        }

        [TestMethod]
        public void DefaultUnitsAndMissingUnitsComeFromTheLocalFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "dms_" + Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(folder, "units"));
            File.WriteAllText(Path.Combine(folder, "units", "UnitConverter.txt"), "pressure;psi;0.0689475729;0\npressure;bar;1;0\n");
            string table = Path.Combine(folder, "table.txt");
            File.WriteAllText(table, "pressure;bar;1;0\n");
            // ReadDefaultUnitsAndUpdate looks for units/UnitConverter.txt under this directory.
            MainData mainData = new MainData { mainDirectoryPath = folder };

            UnitConverter converter = new UnitConverter(table);
            // Before the update, bar is the only pressure unit, so it is the default.
            Assert.AreEqual("bar", converter.GetDefaultUnit("pressure"));
            converter.ReadDefaultUnitsAndUpdate(mainData);
            // The folder is removed before the checks, so the results below come from what the
            // converter already holds in memory.
            Directory.Delete(folder, true);

            // psi becomes the default because it is the first pressure unit in the local file.
            Assert.AreEqual("psi", converter.GetDefaultUnit("pressure"));
            // psi is added and bar is not added a second time.
            Assert.AreEqual(2, converter.unitList.Count);
            Assert.IsTrue(converter.TryCalculateValue(100, "psi", "bar", out double bar));
            // 100 * 0.0689475729 = 6.89475729 bar.
            Assert.AreEqual(6.89475729, bar, 1e-9);
        }
    }
}

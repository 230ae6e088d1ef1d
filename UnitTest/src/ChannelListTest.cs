/*
 * Tests how dravevo.UnitList and ChannelListType read channel list lines, and how the measuring
 * unit list file is written and read back. A channel line is split on ';' into name, unit,
 * nameUser and parameters. The parameters are then split on ',' and passed to UnitList's static
 * parsers, which give the channel type, offset and scaling, or the Modbus and output settings. The
 * file test writes two units to a temporary file and reads them back with an LngDictionary that
 * has an empty language list. It then compares the fields that were read.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.Serialization;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class ChannelListTest
    {
        // UnitList.ReadChannelList names a MessageBox (no PresentationFramework under Mono):
        // channel list lines are parsed here by the static parsers that it runs for each line,
        // into ChannelListType as it does.
        static ChannelListType ParseLine(string line)
        {
            // Fields are positional (name;unit;nameUser;parameters), so a line with fewer than
            // three ';' throws IndexOutOfRangeException at values[3].
            string[] values = line.Split(';');
            ChannelListType channel = new ChannelListType() { name = values[0], unit = values[1], nameUser = values[2], parameters = values[3] };
            // Only the first parameter picks the type: "Visible:True" gives Standard and "Modbus"
            // gives Modbus in the test below.
            string[] parameters = channel.parameters.Split(',');
            channel.channelType = UnitList.GetChannelType(parameters[0]);
            // Factor and ScalingPoints are asserted on the channel although only Offset and
            // Scaling are assigned here, so the tests expect both to follow from the Scaling
            // string.
            UnitList.GetFactorAndScalingFromParameters(parameters, out double offset, out string scaling);
            channel.Offset = offset;
            channel.Scaling = scaling;
            return channel;
        }

        [TestMethod]
        public void ScalingOfAChannelLineGivesFactorOrPoints()
        {
            // "Factor:1.5" is a linear scale with one factor and no points, and "Offset:2" comes
            // through the offset out value.
            ChannelListType linear = ParseLine("Flow;m³/min;;Visible:True,Factor:1.5,Offset:2");
            Assert.AreEqual(ChannelListType.TypeOfChannel.Standard, linear.channelType);
            Assert.AreEqual(1.5, linear.Factor, 1e-12);
            Assert.AreEqual(0, linear.ScalingPoints.Count);
            Assert.AreEqual(2, linear.Offset, 1e-12);

            // points given in any order are used sorted by X
            ChannelListType nonlinear = ParseLine("Pressure;bar;;Modbus,M_ID:1,M_F:3,M_R:10,DataType:real_2R,Scaling:10 100 0 0 20 400");
            // "10 100 0 0 20 400" is the pairs (10,100), (0,0) and (20,400); after sorting, the
            // first X is 0 and the last Y is 400, and Factor stays at 1.
            Assert.AreEqual(ChannelListType.TypeOfChannel.Modbus, nonlinear.channelType);
            Assert.AreEqual(1, nonlinear.Factor, 1e-12);
            Assert.AreEqual(3, nonlinear.ScalingPoints.Count);
            Assert.AreEqual(0, nonlinear.ScalingPoints[0].X);
            Assert.AreEqual(400, nonlinear.ScalingPoints[2].Y);

            // not a whole number of pairs: no points
            Assert.IsNull(ChannelListType.GetScalingPointsList("0 0 10"));
        }

        [TestMethod]
        public void ModbusFunctionAndOutputModesAreReadByTheirCodes()
        {
            // In this list, M_F:3 maps to ReadHoldingRegister and DataType:real_2R maps to
            // real_2R; a code outside the list makes the check return false.
            string[] modbus = "Modbus,M_ID:7,M_F:3,M_R:10,DataType:real_2R".Split(',');
            Assert.IsTrue(UnitList.CheckAndGetModbusParameters(modbus, out int id, out ChannelListType.ModbusFunctions function, out int register, out ChannelListType.DataTypes dataType));
            Assert.AreEqual(ChannelListType.ModbusFunctions.ReadHoldingRegister, function);
            Assert.AreEqual(ChannelListType.DataTypes.real_2R, dataType);
            // M_F:8 is no function code of the list
            Assert.IsFalse(UnitList.CheckAndGetModbusParameters("Modbus,M_ID:7,M_F:8,M_R:10,DataType:int16".Split(','), out id, out function, out register, out dataType));

            // The assertions expect OutputMode:3 to read as Window, NO_NC:1 as NormalClosed, and
            // MaxThreshold:5 as max.
            string[] output = "ModbusOutput,OutputMode:3,SourceChannel:Flow,NO_NC:1,MinThreshold:1,MaxThreshold:5".Split(',');
            Assert.IsTrue(UnitList.CheckIfIsOutputAndGetParameters(output, out string unit, out string source, out ChannelListType.OutputWorkModes mode,
                out ChannelListType.OutputStates state, out double min, out double max, out dataType, out bool latch));
            Assert.AreEqual(ChannelListType.OutputWorkModes.Window, mode);
            Assert.AreEqual(ChannelListType.OutputStates.NormalClosed, state);
            Assert.AreEqual(5, max, 1e-12);
        }

        [TestMethod]
        public void MeasuringUnitListIsWrittenAndReadBack()
        {
            // A random name under the temp folder keeps test runs apart, and the finally block
            // deletes the file even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), "units_" + Path.GetRandomFileName() + ".txt");
            // One ETH unit has two ports, and one COM unit has serial settings; its time format
            // contains ';', the same character as its separator.
            List<UnitListType> units = new List<UnitListType>
            {
                new UnitListType { connectionType = "ETH", id = "U1", protocol = "ModbusTCP", ethIP = "10.0.0.5", ethPorts = new List<int> { 502, 503 }, name = "Blender", timeout = 5000 },
                new UnitListType { connectionType = "COM", id = "U2", protocol = "Ascii", comPortName = "COM3", comPortBaudRate = 9600, comPortDataBits = 8,
                    comPortParity = Parity.Even, comPortStopBits = StopBits.Two, timeFormat = "HH:mm:ss;fff", separatorString = ";", dataTimeout = 200 },
            };
            // the reader names each unit in the dictionary's language; its constructor loads WPF
            // resources (not in Mono): an object made without it, with no languages
            dct.LngDictionary dictionary = (dct.LngDictionary)FormatterServices.GetUninitializedObject(typeof(dct.LngDictionary));
            // GetUninitializedObject runs no field initializers, so without this reflection call
            // the private languages field would stay null while the reader looks up names.
            typeof(dct.LngDictionary).GetField("languages", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dictionary, new List<dct.LangType>());
            List<UnitListType> read = new List<UnitListType>();
            try
            {
                Assert.IsTrue(new UnitList().WriteToFile(path, units));
                // ReadFromFile reports success as the string "true" and fills the list passed to
                // it.
                Assert.AreEqual("true", new UnitList().ReadFromFile(path, read, dictionary));
            }
            finally
            {
                File.Delete(path);
            }
            Assert.AreEqual(2, read.Count);
            CollectionAssert.AreEqual(new List<int> { 502, 503 }, read[0].ethPorts);
            Assert.AreEqual("10.0.0.5", read[0].ethIP);
            Assert.AreEqual(5000, read[0].timeout);
            // dataTimeout was never set on the ETH unit, and it reads back as -1.
            Assert.AreEqual(-1, read[0].dataTimeout);
            Assert.AreEqual("COM3", read[1].comPortName);
            Assert.AreEqual(Parity.Even, read[1].comPortParity);
            Assert.AreEqual(StopBits.Two, read[1].comPortStopBits);
            // the time format's ';' and the separator come back from their names
            Assert.AreEqual("HH:mm:ss;fff", read[1].timeFormat);
            Assert.AreEqual("Semicolon", read[1].separatorString);
            Assert.AreEqual(200, read[1].dataTimeout);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.Runtime.Serialization;
using System.Threading;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    /// <summary>
    /// The parts of dravevo.DB that need no SQL Server: identifiers, table names, connection
    /// strings, column lists and value conversion.
    /// </summary>
    [TestClass]
    public class DBTest
    {
        // MainData's defaults come from dravevo.Constants, whose static colours need PresentationCore
        // (not in Mono): the object is made without its initializers and given the SQL fields
        internal static MainData NewMainData(string mainDirectoryPath = "")
        {
            MainData mainData = (MainData)FormatterServices.GetUninitializedObject(typeof(MainData));
            mainData.mainDirectoryPath = mainDirectoryPath;
            mainData.configFolder = "cfg";
            mainData.logFolder = "log";
            mainData.SQLServerName = "DMSSERVER";
            mainData.SQLDatabaseName = "catabase";
            mainData.SQLAdminName = "sa";
            mainData.SQLAdminPassword = "pw";
            return mainData;
        }

        [TestMethod]
        public void IdentifierIsTheJobStartTimeAndReadsBack()
        {
            DateTime start = new DateTime(2024, 1, 31, 15, 45, 7);
            string identifier = DB.GetIdentifier(start);
            Assert.AreEqual("20240131154507", identifier);
            Assert.AreEqual(start, DB.DateTimeFromIdentifier(identifier));
            // DBArchive files backups under year and month taken from the identifier
            Assert.AreEqual("2024", identifier.Remove(4));
            Assert.AreEqual("01", identifier.Remove(6).Remove(0, 4));
        }

        [TestMethod]
        public void IdentifierThatIsNoTimeGivesDefaultDateTime()
        {
            Assert.AreEqual(default(DateTime), DB.DateTimeFromIdentifier("job"));
            Assert.AreEqual(default(DateTime), DB.DateTimeFromIdentifier("20241345000000"));
            Assert.AreEqual(default(DateTime), DB.DateTimeFromIdentifier(null));
        }

        [TestMethod]
        public void TablesOfAJobStartWithItsIdentifier()
        {
            Assert.AreEqual("20240131154507_ETH1_Data", DB.GetDataTableName("20240131154507", "ETH1"));
            Assert.AreEqual("20240131154507_ETH1_Channels", DB.GetChannelTableName("20240131154507", "ETH1"));
            Assert.AreEqual("20240131154507_ETH1_ModifiedData", DB.GetModifiedDataTableName(DB.GetDataTableName("20240131154507", "ETH1")));
            // WellboreView3D checks the unit list table by this name before CreateTableUnitList
            Assert.AreEqual("20240131154507" + "UnitList", DB.GetUnitListTableName("20240131154507"));
            // MergeJobs copies the events table by this name
            Assert.AreEqual("20240131154507" + "_Events", DB.GetEventTableName("20240131154507"));
        }

        [TestMethod]
        public void ConnectionStringFollowsMainData()
        {
            MainData mainData = NewMainData();
            string cs = DB.GetConnectionString("127.0.0.1", mainData);
            Assert.AreEqual("Server=127.0.0.1\\DMSSERVER;Initial Catalog=catabase;User=sa;Password=pw;Integrated Security=False", cs);
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(cs);
            Assert.AreEqual("127.0.0.1\\DMSSERVER", builder.DataSource);
            Assert.AreEqual("catabase", builder.InitialCatalog);
            Assert.AreEqual("sa", builder.UserID);
            Assert.IsFalse(builder.IntegratedSecurity);

            // without a catalog; DB then names every table with the MainData database
            string withoutCatalog = DB.CreateConnectionString("127.0.0.1", "DMSSERVER", "sa", "pw");
            Assert.AreEqual("", new SqlConnectionStringBuilder(withoutCatalog).InitialCatalog);
            Assert.AreEqual("catabase", new DB(withoutCatalog, mainData).DatabaseName);
            Assert.AreEqual(withoutCatalog, new DB(withoutCatalog, mainData).ConnectionString);
        }

        [TestMethod]
        public void ChannelNamesStringQuotesColumnNames()
        {
            List<ChannelListType> channels = new List<ChannelListType>
            {
                new ChannelListType() { name = "P1" },
                new ChannelListType() { name = "Flow rate" },
                new ChannelListType() { name = "a]b" }
            };
            Assert.AreEqual("[P1],[Flow rate],[a]]b]", DB.PrepareChannelNamesString(channels));

            DB db = new DB(DB.CreateConnectionString("127.0.0.1", "DMSSERVER", "sa", ""), NewMainData());
            List<string> columns = new List<string> { "P1", "Q1" };
            Assert.AreEqual("[P1],[Q1]", db.PrepareChannelNamesString(columns, false));
            Assert.AreEqual("[DateTime],[P1],[Q1]", db.PrepareChannelNamesString(columns, true));
        }

        [TestMethod]
        public void GetValueTurnsDBNullIntoDefault()
        {
            Assert.AreEqual(0, DB.GetValue<int>(DBNull.Value));
            Assert.IsNull(DB.GetValue<string>(DBNull.Value));
            Assert.AreEqual("NULL", DB.GetValue<string>(DBNull.Value, "NULL"));
            Assert.AreEqual(default(DateTime), DB.GetValue<DateTime>(DBNull.Value));
            Assert.AreEqual(42, DB.GetValue<int>(42));
        }

        [TestMethod]
        public void GetValueConvertsWithInvariantCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // DBArchive writes real columns through GetValue<string>
                Assert.AreEqual("1.5", DB.GetValue<string>(1.5f, "NULL"));
                // INFORMATION_SCHEMA gives CHARACTER_MAXIMUM_LENGTH as int
                Assert.AreEqual("50", DB.GetValue<string>(50, ""));
                // joblist.dataTablesExist is stored as text
                Assert.IsTrue(DB.GetValue<bool>("True"));
                Assert.IsFalse(DB.GetValue<bool>("False"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}

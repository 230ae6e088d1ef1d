/*
 * Tests the parts of dravevo.DB that work without a server: job identifiers, the table names built
 * from them, connection strings and bracket-quoted column lists. They also cover GetValue's
 * handling of DBNull and culture. NewMainData builds the fixed server settings used here, and the
 * DataReaderPort and EventLogger tests use it too.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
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
        /// <summary>
        /// The SQL values are fixed so that connection strings can be compared exactly;
        /// EventLoggerTest and DataReaderPortTest pass a temp folder as the main directory.
        /// </summary>
        internal static MainData NewMainData(string mainDirectoryPath = "")
        {
            return new MainData { mainDirectoryPath = mainDirectoryPath, SQLServerName = "DMSSERVER", SQLDatabaseName = "catabase", SQLAdminName = "sa", SQLAdminPassword = "pw" };
        }

        [TestMethod]
        public void IdentifierIsTheJobStartTimeAndReadsBack()
        {
            DateTime start = new DateTime(2024, 1, 31, 15, 45, 7);
            // 2024-01-31 15:45:07 becomes year, month, day, hour, minute and second with two
            // digits each after the year: "20240131154507".
            string identifier = DB.GetIdentifier(start);
            Assert.AreEqual("20240131154507", identifier);
            Assert.AreEqual(start, DB.DateTimeFromIdentifier(identifier));
            // an identifier that is no time gives no date
            Assert.AreEqual(default(DateTime), DB.DateTimeFromIdentifier("job"));
            // Month 13 cannot be parsed, so the test expects default(DateTime) rather than an
            // exception.
            Assert.AreEqual(default(DateTime), DB.DateTimeFromIdentifier("20241345000000"));
        }

        [TestMethod]
        public void TablesOfAJobStartWithItsIdentifier()
        {
            // Data and channel tables are identifier_unit_suffix; the unit list name below has no
            // underscore, while the events name has one.
            Assert.AreEqual("20240131154507_ETH1_Data", DB.GetDataTableName("20240131154507", "ETH1"));
            Assert.AreEqual("20240131154507_ETH1_Channels", DB.GetChannelTableName("20240131154507", "ETH1"));
            // The modified-data name is derived from the data table name: "_Data" becomes
            // "_ModifiedData".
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
            // Server is the IP, a backslash and the instance name; Integrated Security=False makes
            // the sa login and password from MainData apply.
            Assert.AreEqual("Server=127.0.0.1\\DMSSERVER;Initial Catalog=catabase;User=sa;Password=pw;Integrated Security=False", cs);

            // without a catalog; DB then names every table with the MainData database
            string withoutCatalog = DB.CreateConnectionString("127.0.0.1", "DMSSERVER", "sa", "pw");
            // Parsing the string back with SqlConnectionStringBuilder shows that no Initial
            // Catalog was set.
            Assert.AreEqual("", new SqlConnectionStringBuilder(withoutCatalog).InitialCatalog);
            // With no catalog, DatabaseName falls back to MainData.SQLDatabaseName.
            Assert.AreEqual("catabase", new DB(withoutCatalog, mainData).DatabaseName);
        }

        [TestMethod]
        public void ChannelNamesStringQuotesColumnNames()
        {
            List<ChannelListType> channels = new List<ChannelListType>
            {
                new ChannelListType() { name = "P1" },
                new ChannelListType() { name = "a]b" }
            };
            // A ']' inside a name is doubled, as SQL Server bracket quoting needs: "a]b" becomes
            // "[a]]b]".
            Assert.AreEqual("[P1],[a]]b]", DB.PrepareChannelNamesString(channels));

            DB db = new DB(DB.CreateConnectionString("127.0.0.1", "DMSSERVER", "sa", ""), NewMainData());
            List<string> columns = new List<string> { "P1", "Q1" };
            Assert.AreEqual("[P1],[Q1]", db.PrepareChannelNamesString(columns, false));
            // With true, [DateTime] is put before the channel columns.
            Assert.AreEqual("[DateTime],[P1],[Q1]", db.PrepareChannelNamesString(columns, true));
        }

        [TestMethod]
        public void GetValueTurnsDBNullIntoDefaultAndConvertsWithInvariantCulture()
        {
            // DBNull gives default(T), or the fallback when one is passed, as in the next line.
            Assert.AreEqual(0, DB.GetValue<int>(DBNull.Value));
            Assert.AreEqual("NULL", DB.GetValue<string>(DBNull.Value, "NULL"));
            Assert.AreEqual(42, DB.GetValue<int>(42));
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // de-DE writes decimals with a comma, so getting "1.5" shows that the conversion
                // ignores the thread culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                // DBArchive writes real columns through GetValue<string>
                Assert.AreEqual("1.5", DB.GetValue<string>(1.5f, "NULL"));
                // joblist.dataTablesExist is stored as text
                Assert.IsTrue(DB.GetValue<bool>("True"));
            }
            finally
            {
                // The culture is restored so that later tests on this thread are not run in de-DE.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}

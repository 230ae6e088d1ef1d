/*
 * Wraps the programs' SQL Server calls behind small helpers. Each helper opens its own connection,
 * runs one parameterised statement, logs any failure and reports it as false, so callers check
 * bool results instead of catching exceptions. A job's tables are found by name: the joblist row
 * holds the identifier, and the job's UnitList, per-unit channel and data tables, events, job
 * properties, well parameters and edited-sample tables are named from it. Reading a job means
 * ReadJobList, then ReadUnitList, then ReadChannelList for each unit, which ReadDatabases does for
 * a set of chart channels across several servers. Sample rows are addressed by ID, read with unit
 * conversion through ReadLine, and edited by appending copies to a _ModifiedData table.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows;
using Timer = System.Timers.Timer;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Linq;
using dct;
using Newtonsoft.Json;

namespace dravevo
{
    /// <summary>
    /// SQL Server access of the DMS programs (database MainData.SQLDatabaseName on instance
    /// MainData.SQLServerName). This class is the one place that knows the table names; every
    /// table it reads or creates is written down in dravevo/catabase.sql.
    /// Tables are always named as [database].[dbo].[table], because some callers pass a connection
    /// string without Initial Catalog.
    /// joblist.type holds the Constants.JOBTYPE_* numbers (0 job, 1 imported, 2 simulation, 3 unit,
    /// 4 location), not JobType.JobBasicTypes: WellboreView3D writes Constants.JOBTYPE_SIMULATION
    /// and reads the job back through isJobSimulation, as PumpingSchedule does.
    /// </summary>
    public class DB
    {
        private const string JOBLIST_TABLE = "joblist";
        /// <summary>
        /// Name of the time column of every data table; ReadLine selects it first, so reader column
        /// 0 is always the time.
        /// </summary>
        private const string DATETIME_COLUMN = "DateTime";

        /// <summary>
        /// Handed on to the logger; the database name is copied out of it once, in the constructor.
        /// </summary>
        private readonly MainData mainData;

        /// <summary>
        /// Used as is by every helper. When it has no Initial Catalog, the [database] prefix added
        /// by Table still points each statement at DatabaseName.
        /// </summary>
        public string ConnectionString { get; private set; }
        /// <summary>
        /// Taken from mainData even when the connection string names another catalog, because Table
        /// and the INFORMATION_SCHEMA queries put it in front of every name.
        /// </summary>
        public string DatabaseName { get; private set; }

        // local server
        public DB(MainData mainData) : this(GetConnectionString(mainData), mainData)
        {
        }

        /// <summary>
        /// Nothing is opened here. Each call opens and closes its own connection, so one instance
        /// can be kept and used for many calls.
        /// </summary>
        public DB(string connectionString, MainData mainData)
        {
            this.mainData = mainData;
            ConnectionString = connectionString;
            DatabaseName = mainData.SQLDatabaseName;
        }

        #region connection strings, identifiers, table names

        /// <summary>
        /// Connects to the named instance on this machine with the SQL login from mainData.
        /// </summary>
        public static string GetConnectionString(MainData mainData)
        {
            return GetConnectionString("localhost", mainData);
        }

        public static string GetConnectionString(string ip, MainData mainData)
        {
            return GetConnectionString(ip, mainData.SQLServerName, mainData.SQLDatabaseName, mainData.SQLAdminName, mainData.SQLAdminPassword);
        }

        public static string GetConnectionString(string ip, string sqlServerName, string databaseName, string user, string password)
        {
            // A named instance is always assumed, so ip must not already contain one; for example
            // host srv and instance inst give Server=srv\inst.
            return string.Format("Server={0}\\{1};Initial Catalog={2};User={3};Password={4};Integrated Security=False", ip, sqlServerName, databaseName, user, password);
        }

        // without Initial Catalog, as SelectingChannels builds it
        public static string CreateConnectionString(string ip, string sqlServerName, string user, string password)
        {
            return string.Format("Server={0}\\{1};User={2};Password={3};Integrated Security=False", ip, sqlServerName, user, password);
        }

        // job identifier = job start time, e.g. 20240131154500
        public static string GetIdentifier(DateTime dateTime)
        {
            // The invariant culture keeps the digits and format fixed whatever the machine's
            // settings, so DateTimeFromIdentifier can parse the text back.
            return dateTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        // default(DateTime) when the identifier does not start with a time
        public static DateTime DateTimeFromIdentifier(string identifier)
        {
            // Only the first 14 characters are parsed, so an identifier with text appended still
            // yields its start time. Shorter or non-time text gives default(DateTime), which
            // DbValue later stores as NULL.
            if (identifier == null || identifier.Length < 14) return default(DateTime);
            DateTime dt;
            if (DateTime.TryParseExact(identifier.Substring(0, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) return dt;
            return default(DateTime);
        }

        /// <summary>
        /// These suffixes must stay in step with GetTablesNames, which finds a job's tables by the
        /// identifier prefix alone. UnitList is appended without an underscore; identifier X and
        /// connection c1 give XUnitList, X_c1_Channels and X_c1_Data.
        /// </summary>
        public static string GetUnitListTableName(string identifier) { return identifier + "UnitList"; }
        public static string GetChannelTableName(string identifier, string connection) { return identifier + "_" + connection + "_Channels"; }
        public static string GetDataTableName(string identifier, string connection) { return identifier + "_" + connection + "_Data"; }
        public static string GetEventTableName(string identifier) { return identifier + "_Events"; }
        public static string GetJobPropertiesTableName(string identifier) { return identifier + "_JobProperties"; }
        private static string GetWellParametersTableName(string identifier) { return identifier + "_WellParameters"; }

        // edited samples of a data table ("<identifier>_<connection>_Data" -> "..._ModifiedData")
        public static string GetModifiedDataTableName(string dataTableName)
        {
            // Other names just get the suffix, so "abc" becomes "abc_ModifiedData". ReadLine and
            // WriteModifiedValue both derive the name here, so they meet on the same table.
            if (dataTableName.EndsWith("_Data")) return dataTableName.Remove(dataTableName.Length - "_Data".Length) + "_ModifiedData";
            return dataTableName + "_ModifiedData";
        }

        // [database].[dbo].[table]
        public string Table(string table)
        {
            // The table name is bracketed as one identifier, so a dot inside it does not split it;
            // table X_c1_Data in database D gives [D].[dbo].[X_c1_Data].
            return "[" + DatabaseName + "].[dbo]." + Column(table);
        }

        private static string Column(string name)
        {
            // Doubles each closing bracket so channel names can be used verbatim as column names;
            // a]b becomes [a]]b].
            return "[" + name.Replace("]", "]]") + "]";
        }

        #endregion

        #region values

        // DBNull or null gives default(T); other values are converted with the invariant culture
        public static T GetValue<T>(object value)
        {
            return GetValue<T>(value, default(T));
        }

        public static T GetValue<T>(object value, T defaultValue)
        {
            // A value already of type T is returned as it is. Anything else goes through
            // Convert.ChangeType, for example the text 'True' of joblist.dataTablesExist to bool,
            // or an int length to string. ChangeType throws for text it cannot parse; inside a
            // Read callback that ends the read and makes Read return false.
            if (value == null || value is DBNull) return defaultValue;
            if (value is T) return (T)value;
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        // "[a],[b],..." of the channels of a data reader (the data table column names)
        public static string PrepareChannelNamesString(List<ChannelListType> channels)
        {
            return string.Join(",", channels.Select(x => Column(x.name)));
        }

        // "[a],[b],..." for INSERT/SELECT; withDateTime puts the [DateTime] column first
        public string PrepareChannelNamesString(List<string> channelNames, bool withDateTime)
        {
            string names = string.Join(",", channelNames.Select(x => Column(x)));
            if (!withDateTime) return names;
            // An empty list gives [DateTime] alone, with no trailing comma; ["P","T"] with
            // withDateTime gives [DateTime],[P],[T].
            return channelNames.Count == 0 ? Column(DATETIME_COLUMN) : Column(DATETIME_COLUMN) + "," + names;
        }

        private static object DbValue(DateTime dateTime)
        {
            // A default(DateTime) is written as NULL, and GetValue turns NULL back into
            // default(DateTime), so "not set" survives a round trip. Year 1 could not be stored
            // anyway, since the SQL datetime type starts in 1753.
            return dateTime == default(DateTime) ? (object)DBNull.Value : dateTime;
        }

        #endregion

        #region execution helpers

        /// <summary>
        /// Runs one statement on a fresh connection without a transaction. Every error, including a
        /// failed connect, is logged and becomes false, so callers chain steps as if
        /// (!Execute(...)) return false.
        /// </summary>
        internal bool Execute(string sql, params SqlParameter[] parameters)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {
                        command.Parameters.AddRange(parameters);
                        command.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// value stays null on failure. ExecuteScalar also gives null when the query returns no
        /// rows, and an aggregate over no rows gives DBNull; GetValue maps both to its default.
        /// </summary>
        internal bool TryScalar(string sql, out object value, params SqlParameter[] parameters)
        {
            value = null;
            try
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {
                        command.Parameters.AddRange(parameters);
                        value = command.ExecuteScalar();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                return false;
            }
        }

        // calls read for every row; false on error
        internal bool Read(string sql, Action<SqlDataReader> read, params SqlParameter[] parameters)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    using (SqlCommand command = new SqlCommand(sql, connection))
                    {
                        command.Parameters.AddRange(parameters);
                        // read must copy what it needs out of the current row, because the reader
                        // is closed when this returns. An exception thrown inside read is caught
                        // below, so one bad row makes the whole call false while rows already
                        // handed over stay with the caller; that is why callers Clear their list
                        // on false.
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read()) read(reader);
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Exceptions from the logger are swallowed so that a logging failure never replaces the
        /// caller's false result with an exception.
        /// </summary>
        private void Log(string message)
        {
            try
            {
                MyLog.Write(mainData, "DB: " + message);
            }
            catch
            {
            }
        }

        // executes queries[start .. start+count-1] in one transaction; the number executed, 0 on error
        public int ExecuteQueries(List<string> queries, int start, int count)
        {
            // Clamps to the queries that exist: with 10 queries, start 8 and count 5, only queries
            // 8 and 9 run and 2 is returned.
            count = Math.Min(count, queries.Count - start);
            // With nothing to run, including a start past the end, 0 is returned without opening a
            // connection.
            if (count <= 0) return 0;
            try
            {
                using (SqlConnection connection = new SqlConnection(ConnectionString))
                {
                    connection.Open();
                    // The commit comes only after every query has run. If one throws, the
                    // transaction is disposed uncommitted, which rolls back the earlier ones, and
                    // 0 is returned.
                    using (SqlTransaction transaction = connection.BeginTransaction())
                    {
                        for (int i = start; i < start + count; i++)
                        {
                            using (SqlCommand command = new SqlCommand(queries[i], connection, transaction))
                            {
                                command.ExecuteNonQuery();
                            }
                        }
                        transaction.Commit();
                    }
                }
                return count;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                return 0;
            }
        }

        #endregion

        #region joblist

        // jobs with data tables, newest first; withArchived also gives jobs whose tables were removed
        public List<JobType> ReadJobList()
        {
            return ReadJobList(false);
        }

        public List<JobType> ReadJobList(bool withArchived)
        {
            List<JobType> jobs = new List<JobType>();
            // dataTablesExist holds the text 'True' or 'False' written by InsertIntoJobListTable
            // and UpdateJobListTable, so the filter compares text. Without withArchived, jobs
            // whose tables are being restored are hidden too, because
            // UpdateJobListTable(identifier) marks them 'False' first.
            string sql = "SELECT * FROM " + Table(JOBLIST_TABLE) + (withArchived ? "" : " WHERE dataTablesExist = 'True'") + " ORDER BY id DESC";
            // On any error the rows read so far are dropped, so callers get either the full list
            // or an empty one and cannot tell an error from an empty joblist.
            if (!Read(sql, r => jobs.Add(ReadJob(r)))) jobs.Clear();
            return jobs;
        }

        // the newest job; an empty JobType when there is none
        public JobType ReadLastJob()
        {
            JobType job = new JobType();
            // A failed read leaves the new empty JobType, the same as an empty table; callers can
            // recognise both by the null identifier.
            Read("SELECT TOP 1 * FROM " + Table(JOBLIST_TABLE) + " ORDER BY id DESC", r => job = ReadJob(r));
            return job;
        }

        private static JobType ReadJob(SqlDataReader r)
        {
            // NULL text columns become "" and NULL times become default(DateTime), so none of
            // these fields is null after a read; isVisible starts true for every job.
            JobType job = new JobType()
            {
                id = GetValue<int>(r["id"]),
                identifier = GetValue<string>(r["identifier"], ""),
                name = GetValue<string>(r["name"], ""),
                startJob = GetValue<DateTime>(r["startJob"]),
                stopJob = GetValue<DateTime>(r["stopJob"]),
                roleInSystem = GetValue<string>(r["roleInSystem"], ""),
                connectedUnits = GetValue<int>(r["connectedUnits"]),
                dataSize_kB = GetValue<int>(r["dataSize_kB"]),
                dataTablesExist = GetValue<bool>(r["dataTablesExist"]),
                type = GetValue<int>(r["type"]),
                isVisible = true
            };
            // isJobSimulation is not a column; it is set from type on every read.
            job.isJobSimulation = job.type == Constants.JOBTYPE_SIMULATION;
            return job;
        }

        public bool InsertIntoJobListTable(JobType job)
        {
            // job.id is not written. A null name or role is stored as "", and a default start or
            // stop time becomes NULL through DbValue.
            return Execute("INSERT INTO " + Table(JOBLIST_TABLE) + " (identifier, name, startJob, stopJob, roleInSystem, connectedUnits, dataSize_kB, dataTablesExist, type) " +
                "VALUES (@identifier, @name, @startJob, @stopJob, @roleInSystem, @connectedUnits, @dataSize_kB, @dataTablesExist, @type)",
                new SqlParameter("@identifier", job.identifier),
                new SqlParameter("@name", (object)job.name ?? ""),
                new SqlParameter("@startJob", DbValue(job.startJob)),
                new SqlParameter("@stopJob", DbValue(job.stopJob)),
                new SqlParameter("@roleInSystem", (object)job.roleInSystem ?? ""),
                new SqlParameter("@connectedUnits", job.connectedUnits),
                new SqlParameter("@dataSize_kB", job.dataSize_kB),
                new SqlParameter("@dataTablesExist", job.dataTablesExist.ToString()),
                new SqlParameter("@type", job.type));
        }

        // a new job starting at its identifier's time, with data tables
        public bool InsertIntoJobListTable(string identifier, string name, string roleInSystem, int connectedUnits, int type)
        {
            // stopJob and dataSize_kB keep their defaults, so the row starts with a NULL stopJob
            // and size 0 until the stopJob/dataSize_kB overload of UpdateJobListTable closes the
            // job. startJob is NULL when the identifier does not begin with a time.
            return InsertIntoJobListTable(new JobType()
            {
                identifier = identifier,
                name = name,
                roleInSystem = roleInSystem,
                connectedUnits = connectedUnits,
                type = type,
                startJob = DateTimeFromIdentifier(identifier),
                dataTablesExist = true
            });
        }

        private bool UpdateJob(string identifier, string set, params SqlParameter[] parameters)
        {
            // @identifier is added after the caller's parameters, so set must not use that name
            // itself. Every row carrying the identifier is updated.
            List<SqlParameter> list = parameters.ToList();
            list.Add(new SqlParameter("@identifier", identifier));
            return Execute("UPDATE " + Table(JOBLIST_TABLE) + " SET " + set + " WHERE identifier = @identifier", list.ToArray());
        }

        // the job's tables are about to be replaced (restore): marked as missing until done
        public bool UpdateJobListTable(string identifier)
        {
            return UpdateJobListTable(identifier, false);
        }

        public bool UpdateJobListTable(string identifier, bool dataTablesExist)
        {
            return UpdateJob(identifier, "dataTablesExist = @v", new SqlParameter("@v", dataTablesExist.ToString()));
        }

        public bool UpdateJobListTable(string identifier, string name)
        {
            return UpdateJob(identifier, "name = @v", new SqlParameter("@v", (object)name ?? ""));
        }

        public bool UpdateJobListTable(string identifier, DateTime startJob)
        {
            return UpdateJob(identifier, "startJob = @v", new SqlParameter("@v", DbValue(startJob)));
        }

        public bool UpdateJobListTable(string identifier, DateTime stopJob, double dataSize_kB)
        {
            // Math.Round rounds half to even, so 1234.5 kB is stored as 1234 and 1235.5 as 1236.
            return UpdateJob(identifier, "stopJob = @v, dataSize_kB = @s", new SqlParameter("@v", DbValue(stopJob)), new SqlParameter("@s", (int)Math.Round(dataSize_kB)));
        }

        #endregion

        #region units and channels

        public bool CreateTableUnitList(string identifier)
        {
            // ID is an identity, so ORDER BY ID in ReadUnitList returns units in the order they
            // were inserted.
            return Execute("CREATE TABLE " + Table(GetUnitListTableName(identifier)) + " ([ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL, " +
                "[connection] [nvarchar](50) NOT NULL, [name] [nvarchar](MAX) NULL, [nameUser] [nvarchar](MAX) NULL, [uid] [nvarchar](100) NULL)");
        }

        // units of a job; nameUser is the name in the current language
        public List<UnitType> ReadUnitList(string identifier, LngDictionary dictionary)
        {
            List<UnitType> units = new List<UnitType>();
            if (!Read("SELECT * FROM " + Table(GetUnitListTableName(identifier)) + " ORDER BY ID", r =>
            {
                UnitType unit = new UnitType()
                {
                    connection = GetValue<string>(r["connection"], ""),
                    name = GetValue<string>(r["name"], ""),
                    nameUser = GetValue<string>(r["nameUser"], ""),
                    uid = GetValue<string>(r["uid"], "")
                };
                // Without a dictionary nameUser is simply name. With one, the stored nameUser and
                // the name go to ExcludeTranslation, whose result becomes nameUser.
                unit.nameUser = dictionary != null ? dictionary.ExcludeTranslation(unit.nameUser, unit.name) : unit.name;
                units.Add(unit);
            })) units.Clear();
            return units;
        }

        // channels of one unit of a job, unit conversion 1:1, none placed yet (orderIndex -1)
        public List<ChannelType> ReadChannelList(string identifier, string connection, LngDictionary dictionary)
        {
            List<ChannelType> channels = new List<ChannelType>();
            if (!Read("SELECT * FROM " + Table(GetChannelTableName(identifier, connection)) + " ORDER BY ID", r =>
            {
                // These conversion pairs are what ConvertToChannelList copies into ChannelViewType
                // and what ReadLine later applies.
                ChannelType channel = new ChannelType()
                {
                    id = GetValue<int>(r["ID"]),
                    name = GetValue<string>(r["name"], ""),
                    unit = GetValue<string>(r["unit"], ""),
                    channelTranslations = GetValue<string>(r["translations"], ""),
                    Parameters = GetValue<string>(r["parameters"], ""),
                    A0 = 1,
                    B0 = 0,
                    A1 = 1,
                    B1 = 0,
                    orderIndex = -1
                };
                // unitOrigin and unitUser both start as the stored unit text.
                channel.unitOrigin = channel.unit;
                channel.unitUser = channel.unit;
                // The display name comes from the translations column, or from name when there is
                // no dictionary.
                channel.nameUser = dictionary != null ? dictionary.ExcludeTranslation(channel.channelTranslations, channel.name) : channel.name;
                channels.Add(channel);
            })) channels.Clear();
            return channels;
        }

        // a unit of a job with its channel and data tables (one real column per channel); unitName
        // null when the unit is already in the job's UnitList (WellboreView3D's job simulation)
        public bool CreateUnitTables(string identifier, string connection, string unitName, List<ChannelType> channels)
        {
            // The steps run as separate statements: unit row, channel table, one row per channel,
            // data table. A failure stops there and returns false, and the earlier steps stay in
            // the database. A new unit row gets unitName as both name and nameUser, and an empty
            // uid.
            if (unitName != null && !Execute("INSERT INTO " + Table(GetUnitListTableName(identifier)) + " (connection, name, nameUser, uid) VALUES (@c, @n, @n, '')",
                new SqlParameter("@c", connection), new SqlParameter("@n", unitName))) return false;
            if (!Execute("CREATE TABLE " + Table(GetChannelTableName(identifier, connection)) + " ([ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL, " +
                "[name] [nvarchar](100) NOT NULL, [unit] [nvarchar](100) NULL, [translations] [nvarchar](MAX) NULL, [parameters] [nvarchar](MAX) NULL)")) return false;
            foreach (ChannelType channel in channels)
            {
                if (!Execute("INSERT INTO " + Table(GetChannelTableName(identifier, connection)) + " (name, unit, translations, parameters) VALUES (@n, @u, @t, @p)",
                    new SqlParameter("@n", channel.name), new SqlParameter("@u", channel.unit ?? ""), new SqlParameter("@t", channel.channelTranslations ?? ""),
                    new SqlParameter("@p", channel.Parameters ?? ""))) return false;
            }
            // Columns follow the channel list order after ID and DateTime, so channels P and T
            // give [ID],[DateTime],[P],[T]. Two channels with the same name make this CREATE TABLE
            // fail. ReadLine relies on column names being the channel names.
            return Execute("CREATE TABLE " + Table(GetDataTableName(identifier, connection)) + " ([ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL, " +
                Column(DATETIME_COLUMN) + " [datetime] NOT NULL" + string.Concat(channels.Select(x => ", " + Column(x.name) + " [real] NULL")) + ")");
        }

        public bool UpdateTranslationInChannelNamesTable(string table, string channelName, string translations)
        {
            // table is a plain table name, such as the one from GetChannelTableName; every row
            // with that channel name is updated.
            return Execute("UPDATE " + Table(table) + " SET translations = @t WHERE name = @n",
                new SqlParameter("@t", (object)translations ?? ""), new SqlParameter("@n", channelName));
        }

        // every channel of a job (units and channels as loaded in job.unitList)
        public static List<ChannelViewType> ConvertToChannelList(JobType job, string ip, string port)
        {
            // orderIndex numbers channels 0, 1, 2, ... across all units in unit order; two units
            // with 2 and 3 channels give 0-1 and 2-4. job.unitList must already be loaded, as
            // ReadDatabases does, or the result is empty.
            List<ChannelViewType> list = new List<ChannelViewType>();
            foreach (UnitType unit in job.unitList)
            {
                foreach (ChannelType channel in unit.channelList)
                {
                    list.Add(new ChannelViewType()
                    {
                        orderIndex = list.Count,
                        serverIp = ip,
                        serverPort = port,
                        serverRoleInSystem = job.roleInSystem,
                        jobName = job.name,
                        identifier = job.identifier,
                        unitConnection = unit.connection,
                        unitName = unit.name,
                        unitNameUser = unit.nameUser,
                        channelName = channel.name,
                        channelNameUser = channel.nameUser,
                        channelUnitName = channel.unit,
                        channelUnitNameUser = channel.unitUser,
                        A0 = channel.A0,
                        B0 = channel.B0,
                        A1 = channel.A1,
                        B1 = channel.B1,
                        yAxisId = channel.AxisId,
                        Parameters = channel.Parameters
                    });
                }
            }
            return list;
        }

        public static void RenameServerAndJobIdInChannelList(List<ChannelViewType> channels, string server, string sqlServerName, string identifier)
        {
            foreach (ChannelViewType channel in channels)
            {
                // serverPort receives sqlServerName, so after this it holds an instance name.
                channel.serverIp = server;
                channel.serverPort = sqlServerName;
                channel.identifier = identifier;
            }
        }

        // the channel is in the channel table of its unit on its server
        public static bool CheckIfChannelExists(ChannelViewType channel, MainData mainData)
        {
            // Connects to the channel's server with mainData's instance, database and login.
            // ReadChannelList returns an empty list on error, so an unreachable server also gives
            // false.
            DB db = new DB(GetConnectionString(channel.serverIp, mainData), mainData);
            return db.ReadChannelList(channel.identifier, channel.unitConnection, null).Exists(x => x.name == channel.channelName);
        }

        // the servers of the channels with their job lists, the channels' jobs with units and
        // channels, each given channel marked selected there with its place and axis; the indexes
        // point at the job of the first channel found (-1 when none)
        public static List<DatabaseType> ReadDatabases(List<ChannelViewType> channels, MainData mainData, MyLog myLog, LngDictionary dictionary, ref int currentDbIndex, ref int currentJobIndex)
        {
            List<DatabaseType> databases = new List<DatabaseType>();
            currentDbIndex = -1;
            currentJobIndex = -1;
            foreach (ChannelViewType channel in channels)
            {
                // One DatabaseType is created per distinct serverIp, on first sight, so each
                // server's job list is read once however many channels use it.
                int dbIndex = databases.FindIndex(x => x.ip == channel.serverIp);
                if (dbIndex == -1)
                {
                    DatabaseType database = new DatabaseType() { ip = channel.serverIp, port = channel.serverPort };
                    database.jobList = new DB(GetConnectionString(channel.serverIp, mainData), mainData).ReadJobList();
                    if (myLog != null) myLog.Save(string.Format("ReadDatabases: {0}, jobs: {1}", channel.serverIp, database.jobList.Count));
                    databases.Add(database);
                    dbIndex = databases.Count - 1;
                }
                int jobIndex = databases[dbIndex].jobList.FindIndex(x => x.identifier == channel.identifier);
                // Channels whose job is not on their server are skipped and do not count for the
                // current indexes.
                if (jobIndex == -1) continue;
                JobType job = databases[dbIndex].jobList[jobIndex];
                // An empty unitList marks a job whose units are not loaded yet, so a job that
                // really has no units is read again for each of its channels.
                if (job.unitList.Count == 0)
                {
                    DB db = new DB(GetConnectionString(channel.serverIp, mainData), mainData);
                    job.unitList = db.ReadUnitList(job.identifier, dictionary);
                    foreach (UnitType unit in job.unitList) unit.channelList = db.ReadChannelList(job.identifier, unit.connection, dictionary);
                }
                UnitType u = job.unitList.Find(x => x.connection == channel.unitConnection);
                ChannelType ch = u == null ? null : u.channelList.Find(x => x.name == channel.channelName);
                // The chart's order and axis are copied onto the matching job channel; a channel
                // whose unit or name is no longer there is left unmarked.
                if (ch != null)
                {
                    ch.isSelected = true;
                    ch.orderIndex = channel.orderIndex;
                    ch.AxisId = channel.yAxisId;
                }
                // For example, channels on server S1 and then S2, with both jobs found, give
                // databases [S1, S2] and indexes pointing at the first channel's job on S1.
                if (currentDbIndex == -1)
                {
                    currentDbIndex = dbIndex;
                    currentJobIndex = jobIndex;
                }
            }
            return databases;
        }

        // job, unit and channel names of the channels in the current language, from databases
        public static void RenameChannelAcordingLanguage(List<ChannelViewType> channels, List<DatabaseType> databases, MainData mainData, LngDictionary dictionary)
        {
            // dictionary is used without a null check here, unlike in ReadUnitList. Channels with
            // no match in databases keep their names; jobName gets the stored name, not a
            // translation.
            foreach (ChannelViewType channel in channels)
            {
                DatabaseType database = databases.Find(x => x.ip == channel.serverIp);
                JobType job = database == null ? null : database.jobList.Find(x => x.identifier == channel.identifier);
                UnitType unit = job == null ? null : job.unitList.Find(x => x.connection == channel.unitConnection);
                ChannelType ch = unit == null ? null : unit.channelList.Find(x => x.name == channel.channelName);
                if (ch == null) continue;
                channel.jobName = job.name;
                channel.unitNameUser = unit.nameUser;
                channel.channelNameUser = dictionary.ExcludeTranslation(ch.channelTranslations, ch.name);
            }
        }

        #endregion

        #region tables

        // tables of a job: their names start with the identifier
        public bool GetTablesNames(string identifier, out List<string> tables)
        {
            List<string> list = new List<string>();
            // "[" is escaped first, so the brackets added for "_" and "%" are not escaped again;
            // "ab_c" becomes the pattern "ab[_]c%", where an unescaped _ would match any
            // character. The match is a prefix, so tables of a longer identifier starting with the
            // same characters are included, as are tables of every schema in the database.
            bool ok = Read("SELECT TABLE_NAME FROM [" + DatabaseName + "].INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME LIKE @p ORDER BY TABLE_NAME",
                r => list.Add(GetValue<string>(r[0])), new SqlParameter("@p", identifier.Replace("[", "[[]").Replace("_", "[_]").Replace("%", "[%]") + "%"));
            // tables is null on failure, so callers must check the result before using it.
            tables = ok ? list : null;
            return ok;
        }

        public bool RemoveTables(string identifier)
        {
            // Tables are dropped one at a time. The first failed drop stops the loop with the
            // earlier tables already gone, and a job with no tables gives true.
            if (!GetTablesNames(identifier, out List<string> tables)) return false;
            foreach (string table in tables)
            {
                if (!RemoveTable(table)) return false;
            }
            return true;
        }

        public bool RemoveTable(string table)
        {
            return Execute("DROP TABLE " + Table(table));
        }

        public bool CheckIfTableExists(string table, out bool exists)
        {
            exists = false;
            // Only TABLE_NAME is compared, so a table of that name in any schema counts. exists
            // stays false whenever the query itself fails.
            if (!TryScalar("SELECT COUNT(*) FROM [" + DatabaseName + "].INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @t", out object count, new SqlParameter("@t", table))) return false;
            exists = GetValue<int>(count) > 0;
            return true;
        }

        // any table of the job exists
        public bool CheckIfIdentifierExists(string identifier, out bool exists)
        {
            exists = false;
            if (!GetTablesNames(identifier, out List<string> tables)) return false;
            exists = tables.Count > 0;
            return true;
        }

        public bool CheckIfEventTableExists(string identifier, out bool exists)
        {
            return CheckIfTableExists(GetEventTableName(identifier), out exists);
        }

        public bool CreateTableEvents(string identifier)
        {
            // LastChange has no default, so every insert must supply it. The time column here is
            // spelled [Datetime].
            return Execute("CREATE TABLE " + Table(GetEventTableName(identifier)) + " ([ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL, " +
                "[Datetime] [datetime] NOT NULL, [Text] [nvarchar](MAX) NOT NULL, [SenderName] [nvarchar](100) NULL, [SenderUID] [nvarchar](100) NULL, " +
                "[MessageCode] [int] NOT NULL DEFAULT 0, [TypeOfEvent] [int] NOT NULL DEFAULT 0, [IsReadOnly] [bit] NOT NULL DEFAULT 0, " +
                "[Deleted] [bit] NOT NULL DEFAULT 0, [LastChange] [datetime] NOT NULL)");
        }

        // size of the database of connectionString (data and log files)
        public static bool GetDatabaseSizeinMB(string connectionString, out double sizeMB)
        {
            sizeMB = 0;
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // sys.database_files counts 8 KB pages, so ×8 gives KB and /1024.0 gives MB;
                    // 1280 pages make 10 MB. The cast to bigint keeps the sum and the product from
                    // overflowing int. The database measured is the one this connection string
                    // opens, and errors here are not logged.
                    using (SqlCommand command = new SqlCommand("SELECT SUM(CAST(size AS bigint)) * 8 / 1024.0 FROM sys.database_files", connection))
                    {
                        sizeMB = Convert.ToDouble(command.ExecuteScalar(), CultureInfo.InvariantCulture);
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool ReadWellParameters(string identifier, out WellParameters wellParameters)
        {
            wellParameters = null;
            string json = null;
            // Returns false without reading when the table does not exist yet, that is, before the
            // first WriteWellParameters for the job.
            if (!CheckIfTableExists(GetWellParametersTableName(identifier), out bool exists) || !exists) return false;
            // Every write appends a row, so the newest row (highest ID) is the current value and
            // older rows remain.
            if (!Read("SELECT TOP 1 [Data] FROM " + Table(GetWellParametersTableName(identifier)) + " ORDER BY ID DESC", r => json = GetValue<string>(r[0]))) return false;
            if (string.IsNullOrEmpty(json)) return false;
            try
            {
                wellParameters = JsonConvert.DeserializeObject<WellParameters>(json);
            }
            catch (Exception ex)
            {
                Log(ex.Message);
            }
            // A JSON error is logged and, like JSON that yields null, gives false.
            return wellParameters != null;
        }

        public bool WriteWellParameters(string identifier, WellParameters wellParameters)
        {
            string table = GetWellParametersTableName(identifier);
            if (!CheckIfTableExists(table, out bool exists)) return false;
            // The table is created on the first write. Each write inserts a new row rather than
            // updating one, which ReadWellParameters relies on by taking the highest ID.
            if (!exists && !Execute("CREATE TABLE " + Table(table) + " ([ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL, [Data] [nvarchar](MAX) NOT NULL)")) return false;
            return Execute("INSERT INTO " + Table(table) + " ([Data]) VALUES (@d)", new SqlParameter("@d", JsonConvert.SerializeObject(wellParameters)));
        }

        #endregion

        #region data tables

        // highest ID, -1 for an empty table
        public bool ReadTopId(string table, out int topId)
        {
            topId = -1;
            if (!TryScalar("SELECT MAX(ID) FROM " + Table(table), out object value)) return false;
            // MAX over an empty table gives NULL, which GetValue maps to -1.
            topId = GetValue<int>(value, -1);
            return true;
        }

        // number of samples, -1 on error
        public int ReadTopId2(string table)
        {
            // Counts rows, which differs from ReadTopId when IDs have gaps: IDs 1 to 10 with three
            // rows deleted give 7 here and 10 there.
            if (!TryScalar("SELECT COUNT(*) FROM " + Table(table), out object value)) return -1;
            return GetValue<int>(value);
        }

        // column names in table order, the first being ID
        public List<string> ReadColumnNames(string table)
        {
            List<string> names = new List<string>();
            // Filtered by table name only, in this database's INFORMATION_SCHEMA; an unknown table
            // or an error gives an empty list.
            if (!Read("SELECT COLUMN_NAME FROM [" + DatabaseName + "].INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @t ORDER BY ORDINAL_POSITION",
                r => names.Add(GetValue<string>(r[0])), new SqlParameter("@t", table))) names.Clear();
            return names;
        }

        // appends count records of source (from the offset-th in ID order) to target
        public bool CopyRecords(string sourceTable, string targetTable, string fields, int offset, int count)
        {
            // OFFSET is zero-based, so offset 100 and count 50 copy the 101st to 150th rows by ID.
            // fields is inserted as given and must name columns present in both tables. ID is an
            // identity in the tables made here, so fields normally leaves it out.
            return Execute("INSERT INTO " + Table(targetTable) + " (" + fields + ") SELECT " + fields + " FROM " + Table(sourceTable) +
                " ORDER BY ID OFFSET @offset ROWS FETCH NEXT @count ROWS ONLY",
                new SqlParameter("@offset", offset), new SqlParameter("@count", count));
        }

        public DateTime ReadDateTime(string table, int id)
        {
            DateTime dateTime = default(DateTime);
            // Unlike the other readers this throws on a query error. A missing row is not an error
            // and gives default(DateTime).
            if (!Read("SELECT " + Column(DATETIME_COLUMN) + " FROM " + Table(table) + " WHERE ID = @id", r => dateTime = GetValue<DateTime>(r[0]), new SqlParameter("@id", id)))
                throw new Exception("ReadDateTime " + table + " " + id);
            return dateTime;
        }

        // values of the channel columns at row id converted from unit A0/B0 to unit A1/B1 (NaN for
        // NULL); modified reads the edited row of the _ModifiedData table where there is one;
        // null on error or when there is no such row
        private float[] ReadLine(string table, int id, List<string> names, List<double[]> conversions, bool modified, out DateTime dateTime)
        {
            DateTime dt = default(DateTime);
            float[] values = null;
            // DateTime is selected first, so reader column i+1 belongs to names[i].
            string columns = Column(DATETIME_COLUMN) + (names.Count > 0 ? "," + string.Join(",", names.Select(x => Column(x))) : "");
            string sql = "SELECT " + columns + " FROM " + Table(table) + " WHERE ID = @id";
            if (modified)
            {
                // an IF branch that does not run is not compiled, so a missing table is no error
                string modifiedTable = Table(GetModifiedDataTableName(table));
                // @mod carries the bracketed full name of the _ModifiedData table for OBJECT_ID.
                // When that table has rows for this ID, the newest one (highest ID) is read;
                // otherwise the original row is read. A row 42 edited twice is therefore read from
                // its second edit.
                sql = "DECLARE @found bit = 0; IF OBJECT_ID(@mod) IS NOT NULL IF EXISTS (SELECT 1 FROM " + modifiedTable + " WHERE DataID = @id) SET @found = 1; " +
                    "IF @found = 1 SELECT TOP 1 " + columns + " FROM " + modifiedTable + " WHERE DataID = @id ORDER BY ID DESC ELSE " + sql;
            }
            bool ok = Read(sql, r =>
            {
                dt = GetValue<DateTime>(r[0]);
                values = new float[names.Count];
                for (int i = 0; i < names.Count; i++)
                {
                    // A NULL cell starts as NaN.
                    double v = GetValue<double>(r[i + 1], double.NaN);
                    double[] c = conversions[i];
                    // The conversion runs only when A0 and A1 are both non-zero; a zero in either
                    // keeps the raw value.
                    if (c[0] != 0 && c[2] != 0) v = UnitConverter.CalculateValue(v, c[0], c[1], c[2], c[3]);
                    values[i] = (float)v;
                }
            }, new SqlParameter("@id", id), new SqlParameter("@mod", Table(GetModifiedDataTableName(table))));
            dateTime = dt;
            // values stays null when no row has that ID, so both a missing row and an error return
            // null.
            return ok ? values : null;
        }

        public float[] ReadDataLine(string table, int id, List<ChannelViewType> channels, out DateTime dateTime)
        {
            // Names and conversion pairs are built in the same channel order, so names[i] and
            // conversions[i] belong together.
            return ReadLine(table, id, channels.Select(x => x.channelName).ToList(), channels.Select(x => new double[] { x.A0, x.B0, x.A1, x.B1 }).ToList(), false, out dateTime);
        }

        public float[] ReadDataLine(string table, int id, List<DTIChannelType> channels)
        {
            return ReadLine(table, id, channels.Select(x => x.name).ToList(), channels.Select(x => new double[] { x.A0, x.B0, x.A1, x.B1 }).ToList(), false, out DateTime dateTime);
        }

        public float[] ReadModifiedDataLine(string table, int id, List<DTIChannelType> channels)
        {
            // Like ReadDataLine, but it prefers the newest edit of the row as stored by
            // WriteModifiedValue.
            return ReadLine(table, id, channels.Select(x => x.name).ToList(), channels.Select(x => new double[] { x.A0, x.B0, x.A1, x.B1 }).ToList(), true, out DateTime dateTime);
        }

        // row id of the data table of each unit in turn (consecutive channels of the same job and
        // unit); values in channel order, dateTime of the first table
        public bool ReadDataLineAllChannelsAt(int id, List<ChannelViewType> channels, bool modified, ref List<float> values, ref DateTime dateTime)
        {
            List<float> result = new List<float>();
            DateTime first = default(DateTime);
            int start = 0;
            while (start < channels.Count)
            {
                // Takes the run of consecutive channels with the same job and unit. [u1.a, u1.b,
                // u2.c, u1.d] reads u1's table, then u2's, then u1's again, so a list sorted by
                // unit needs fewer reads.
                int end = start;
                while (end < channels.Count && channels[end].identifier == channels[start].identifier && channels[end].unitConnection == channels[start].unitConnection) end++;
                List<ChannelViewType> group = channels.GetRange(start, end - start);
                // The same ID is used in every unit's table, so the values line up by row number,
                // not by time.
                float[] line = ReadLine(GetDataTableName(group[0].identifier, group[0].unitConnection), id, group.Select(x => x.channelName).ToList(),
                    group.Select(x => new double[] { x.A0, x.B0, x.A1, x.B1 }).ToList(), modified, out DateTime dt);
                // The first failing group ends the call with false, and values and dateTime keep
                // what they held before.
                if (line == null) return false;
                if (start == 0) first = dt;
                result.AddRange(line);
                start = end;
            }
            // An empty channel list returns true with an empty list and default(DateTime).
            values = result;
            dateTime = first;
            return true;
        }

        // replaces the value of one channel in row id of a data table: a new row of its
        // _ModifiedData table (made like the data table plus DataID when missing), copied from the
        // newest edit of the row or from the row itself, with the new value
        public bool WriteModifiedValue(string table, int id, string channelName, double value)
        {
            string modified = GetModifiedDataTableName(table);
            // All columns except ID, in table order with DateTime included; the edited channel
            // must be one of them.
            List<string> columns = ReadColumnNames(table).Where(x => x != "ID").ToList();
            if (!columns.Contains(channelName) || !CheckIfTableExists(modified, out bool exists)) return false;
            // SELECT TOP 0 INTO copies the column layout without any rows. DataID can then be
            // added as NOT NULL without a default because the new table is still empty.
            if (!exists && !Execute("SELECT TOP 0 * INTO " + Table(modified) + " FROM " + Table(table) + "; ALTER TABLE " + Table(modified) + " ADD [DataID] [int] NOT NULL")) return false;
            string list = string.Join(",", columns.Select(x => Column(x)));
            // Every column is copied except the edited one, which takes @v; with columns DateTime,
            // P, T and channel T the select list is [DateTime],[P],@v.
            string values = string.Join(",", columns.Select(x => x == channelName ? "@v" : Column(x)));
            // Copying from the newest edit keeps earlier edits: changing P and then T on row 42
            // leaves a second edit row holding both new values. DataID holds the data row's ID.
            return Execute("IF EXISTS (SELECT 1 FROM " + Table(modified) + " WHERE DataID = @id) " +
                "INSERT INTO " + Table(modified) + " (DataID," + list + ") SELECT TOP 1 DataID," + values + " FROM " + Table(modified) + " WHERE DataID = @id ORDER BY ID DESC " +
                "ELSE INSERT INTO " + Table(modified) + " (DataID," + list + ") SELECT ID," + values + " FROM " + Table(table) + " WHERE ID = @id",
                new SqlParameter("@id", id), new SqlParameter("@v", value));
        }

        // start/end rows of a unit's data table, the rows inside filter's time range (whole table
        // for null), the sample time in seconds and the unit's channels
        public DataTableInfoType ReadTableInfo(UnitType unit, string identifier, ExportDataFilterType filter, LngDictionary dictionary)
        {
            string table = GetDataTableName(identifier, unit.connection);
            DataTableInfoType info = new DataTableInfoType()
            {
                dataTableName = table,
                unitName = unit.nameUser,
                unitConnection = unit.connection,
                startID = -1,
                endID = -1,
                startFilteredID = -1,
                endFilteredID = -1
            };
            string dt = Column(DATETIME_COLUMN);
            string sql = "SELECT MIN(ID), MAX(ID), MIN(" + dt + "), MAX(" + dt + ") FROM " + Table(table);
            Read(sql, r =>
            {
                // On an empty table MIN and MAX are NULL, so the IDs stay -1 and the times
                // default; a failed read also leaves the -1 values.
                info.startID = GetValue<int>(r[0], -1);
                info.endID = GetValue<int>(r[1], -1);
                info.startDateTime = GetValue<DateTime>(r[2]);
                info.endDateTime = GetValue<DateTime>(r[3]);
            });
            // Without a filter the filtered range is the whole table.
            info.startFilteredID = info.startID;
            info.endFilteredID = info.endID;
            info.startFilteredDateTime = info.startDateTime;
            info.endFilteredDateTime = info.endDateTime;
            // The filter is skipped for an empty table. When no row falls inside the range, the
            // filtered IDs become -1.
            if (filter != null && filter.dateTimeEnabled && info.startID != -1)
            {
                string range = " WHERE " + dt + " >= @s AND " + dt + " <= @e";
                Read("SELECT MIN(ID), MAX(ID), MIN(" + dt + "), MAX(" + dt + ") FROM " + Table(table) + range, r =>
                {
                    info.startFilteredID = GetValue<int>(r[0], -1);
                    info.endFilteredID = GetValue<int>(r[1], -1);
                    info.startFilteredDateTime = GetValue<DateTime>(r[2]);
                    info.endFilteredDateTime = GetValue<DateTime>(r[3]);
                }, new SqlParameter("@s", filter.startDateTime), new SqlParameter("@e", filter.endDateTime));
            }
            // Average seconds between rows, assuming consecutive IDs: IDs 1 to 121 over 600 s give
            // 600 / 120 = 5. With fewer than two rows, sampleTime stays 0.
            if (info.endID > info.startID)
                info.sampleTime = (int)Math.Round((info.endDateTime - info.startDateTime).TotalSeconds / (info.endID - info.startID));
            // The channels get identity conversion pairs, as in ReadChannelList, so ReadDataLine
            // returns raw values.
            foreach (ChannelType channel in ReadChannelList(identifier, unit.connection, dictionary))
                info.channels.Add(new DTIChannelType() { name = channel.name, nameUser = channel.nameUser, unit = channel.unit, A0 = 1, B0 = 0, A1 = 1, B1 = 0 });
            return info;
        }

        #endregion
    }

    public class ServerIpAndPortType
    {
        public string ip { get; set; }
        public string port { get; set; }
    }

    /// <summary>
    /// One server in ReadDatabases, matched to channels by ip; jobList holds its joblist rows.
    /// </summary>
    [Serializable]
    public class DatabaseType
    {
        public string ip { get; set; }
        public string port { get; set; }
        public List<JobType> jobList { get; set; }

        public DatabaseType()
        {
            jobList = new List<JobType>();
        }
    }

    /// <summary>
    /// JobType derives from DatabaseType, so each job also carries ip, port and a jobList of its
    /// own, which ReadJob does not fill.
    /// </summary>
    [Serializable]
    public class JobType : DatabaseType
    {
        /// <summary>
        /// In this code it is used by ParseJobInfo, which stores Unknown when a version 2 backup
        /// has no readable type.
        /// </summary>
        public enum JobBasicTypes
        {
            Unknown = 0,
            Job = 1,
            ImportedFromFile = 2,
            Simulation = 3,
            Unit = 4,
            Location = 5,
            JobImportedFromCloud = 6,
            UnitImportedFromCloud = 7,
            LocationImportedFromCloud = 8
        }

        public int id { get; set; }
        public string identifier { get; set; }
        public string name { get; set; }
        public DateTime startJob { get; set; }
        public DateTime stopJob { get; set; }
        public string roleInSystem { get; set; } // PrimaryServer, SecondaryServer
        public int connectedUnits { get; set; }
        public int dataSize_kB { get; set; } // in kB
        public bool dataTablesExist { get; set; }
        /// <summary>
        /// Stays empty until ReadDatabases loads the units and channels; an empty list is taken to
        /// mean "not loaded yet".
        /// </summary>
        public List<UnitType> unitList { get; set; }

        // windows specific ------------------
        public bool isVisible { get; set; }
        public bool isSelected { get; set; }
        public bool isJobSimulation { get; set; } // false - real; true - simulation
        // 0 - Unknown
        // 1 - Job
        // 2 - JobImportedFromFile
        // 3 - Simulation
        // 4 - Unit
        // 5 - Location
        // 6 - Job Imported From Cloud
        // 7 - Unit Imported From Cloud
        // 8 - Location Imported From Cloud
        public int type { get; set; }

        // ------------------------------------

        public JobType()
        {
            unitList = new List<UnitType>();
        }
    }

    [Serializable]
    public class UnitType
    {
        public string connection { get; set; }
        public string name { get; set; }
        public string nameUser { get; set; }
        /// <summary>
        /// Filled by ReadDatabases from the unit's channel table.
        /// </summary>
        public List<ChannelType> channelList { get; set; }
        public string uid { get; set; }

        public UnitType()
        {
            channelList = new List<ChannelType>();
            // uid starts empty rather than null, matching what ReadUnitList and CreateUnitTables
            // store.
            uid = string.Empty;
        }
    }

    [Serializable]
    public class ChannelViewType
    {
        /// <summary>
        /// Position in the chart list; ConvertToChannelList numbers it, and ReadDatabases copies it
        /// onto the job's channel.
        /// </summary>
        public int orderIndex { get; set; }
        public string serverIp { get; set; }
        public string serverPort { get; set; }
        public string serverRoleInSystem { get; set; }
        public string jobName { get; set; }
        public string identifier { get; set; }
        public string unitConnection { get; set; }
        public string unitName { get; set; }
        public string unitNameUser { get; set; }
        public string channelName { get; set; }
        public string channelNameUser { get; set; }
        public string channelUnitName { get; set; }
        public string channelUnitNameUser { get; set; }

        /// <summary>
        /// Conversion pair given to UnitConverter.CalculateValue by ReadLine, which skips the
        /// conversion when A0 or A1 is 0.
        /// </summary>
        public double A0 { get; set; }
        public double B0 { get; set; }
        public double A1 { get; set; }
        public double B1 { get; set; }

        public int yAxisId { get; set; }
        public string Parameters { get; set; }
        public double rangeMin { get; set; }
        public double rangeMax { get; set; }

        public ChannelViewType()
        {
            // New channels start with a 0 to 100 range.
            rangeMin = 0;
            rangeMax = 100;
        }

        public static int GetNumberOfUnits(List<ChannelViewType> channels)
        {
            string previousUnitname = "";
            int units = 0;
            foreach (var channel in channels)
            {
                // Counts changes of unitName between neighbours, so [u1, u1, u2, u1] gives 3. A
                // first channel whose unitName is "" is not counted; null is counted, because it
                // differs from "".
                if (channel.unitName != previousUnitname)
                {
                    units++;
                    previousUnitname = channel.unitName;
                }
            }

            return units;
        }
    }

    public class ChannelViewTypeWithId : ChannelViewType
    {
        public int ID { get; set; }
    }

    // SHOW DATA DESKTOP APP
    public class SQLFilter
    {
        public bool showAll { get; set; }
        public SQLRoleInSystem roleInSystem { get; set; }
        public SQLDateTimeFilterType startDateTime { get; set; }
        public SQLDateTimeFilterType stopDateTime { get; set; }

        public enum SQLRoleInSystem
        {
            PrimaryServer,
            SecondaryServer,
            Both
        };
    }

    public class SQLDateTimeFilterType
    {
        public bool isEnabled { get; set; }
        public DateTime dateTime { get; set; }
    }
}

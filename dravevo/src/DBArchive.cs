/*
 * Writes one job to a text backup and plays such a backup back into SQL Server. A backup starts
 * with a version line and a semicolon-separated job info line. Then, for each table whose name
 * starts with the job identifier, come a CREATE TABLE line built from INFORMATION_SCHEMA and one
 * INSERT line per row without its ID. RetrieveJob checks the two header lines, marks the joblist
 * row as lacking tables, drops the job's tables, runs every later line in large batches, and then
 * marks the row again or inserts a new one. Progress goes to the status event as a table or file
 * name plus a percent.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace dravevo
{
    public class DBArchive
    {
        public delegate void Status(string tableName, double percentDone);
        public event Status status;

        /// <summary>
        /// Supplies the connection string and the table lookups; its DatabaseName is written into
        /// every CREATE TABLE line of the backup.
        /// </summary>
        DB db = null;
        const string BACKUP_FILE_VERSION = "Backup file version: ";
        const string JOB_INFO = "Job info: ";

        public DBArchive(DB db)
        {
            this.db = db;
            // The debug handler keeps status non-null, so the status(...) calls below need no null
            // check.
            status += DBArchive_status;
        }

        private void DBArchive_status(string tableName, double percentDone)
        {
            Debug.WriteLine(tableName + ": " + percentDone + "%");
        }

        /// <summary>
        /// Disposes the connection it is given, and writes the metadata of the query's result
        /// columns, not the rows, to the debug output.
        /// </summary>
        public static void GetSchemaInfo(SqlConnection connection)
        {
            using (connection)
            {
                string commandStr = "select * from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME='joblist'";
                SqlCommand command = new SqlCommand(commandStr, connection);

                connection.Open();
                SqlDataReader reader = command.ExecuteReader();

                var schema = reader.GetSchemaTable();
                foreach (DataRow row in schema.Rows)
                {
                    foreach (DataColumn col in schema.Columns)
                    {
                        Debug.WriteLine($"{col.ColumnName} = {row[col]}");
                    }
                }
            }
        }

        public bool ArchiveJob(JobType job, string backupFolder, bool createSubfolders, out string errorMessage, CancellationToken token)
        {
            // A folder that cannot be created ends the archive before any file is written.
            if (!Directory.Exists(backupFolder))
            {
                try
                {
                    Directory.CreateDirectory(backupFolder);
                }
                catch
                {
                    errorMessage = "Backup folder does not exist!";
                    return false;
                }
            }

            string filepath;
            // Subfolders follow generateBackupFilepath, which is the only path
            // CheckIfBackupFileAlreadyExists looks at.
            if (createSubfolders)
                filepath = generateBackupFilepath(backupFolder, job);
            else
                filepath = generateBackupFilepathWithoutSubfolders(backupFolder, job);

            string directory = Path.GetDirectoryName(filepath);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            string errString;
            // An existing backup of the same identifier is overwritten, starting with the two
            // header lines that CheckBackupFile expects.
            File.WriteAllText(filepath, GenerateJobInfoString(job));

            List<string> tableList = null;
            if (!db.GetTablesNames(job.identifier, out tableList))
            {
                errorMessage = "GetTablesNames fault";
                // RemoveFile deletes the partial backup and returns false, so a failed archive
                // leaves no file behind.
                return RemoveFile(filepath, false);
            }

            string queryCreateTable;

            if (tableList != null)
            {
                // Each table's CREATE TABLE line comes before its INSERT lines, so the restore
                // creates a table before filling it.
                foreach (var table in tableList)
                {
                    // create table---------------------------------------------------
                    if (!GetCreateTableQuery(table, out queryCreateTable, out errString))
                    {
                        errorMessage = "CreateTableQuery fault" + Environment.NewLine + errString;
                        return RemoveFile(filepath, false);
                    }
                    File.AppendAllText(filepath, queryCreateTable);
                    //----------------------------------------------------------------

                    // append data to file--------------------------------------------
                    errString = "";
                    // Cancellation also ends here, with an empty errString, and the partial file
                    // is removed.
                    if (!AppendDataFromTableToFile(table, filepath, out errString, token))
                    {
                        errorMessage = $"Append data to file fault.{Environment.NewLine}{errString}";
                        return RemoveFile(filepath, false);
                    }
                    //----------------------------------------------------------------
                }
            }

            errorMessage = "";
            return true;
        }

        private bool RemoveFile(string filepath, bool returnValue)
        {
            if (File.Exists(filepath))
                File.Delete(filepath);
            return returnValue;
        }

        /// <summary>
        /// Drops the job's tables without checking whether that worked, then returns returnValue.
        /// </summary>
        private bool RemoveTables(string identifier, bool returnValue)
        {
            db.RemoveTables(identifier);
            return returnValue;
        }

        public static string generateBackupFilepath(string backupFolder, JobType job)
        {
            // The folders are the first four characters and the next two of the identifier, so
            // "ABCDEFG..." goes to ABCD\EF\. An identifier shorter than six characters makes
            // Remove throw.
            string level1 = job.identifier.Remove(4);
            string level2 = job.identifier.Remove(6).Remove(0, 4);
            return Path.Combine(backupFolder, level1, level2, job.identifier + ".txt");
        }

        public static string generateBackupFilepathWithoutSubfolders(string backupFolder, JobType job)
        {
            return Path.Combine(backupFolder, job.identifier + ".txt");
        }

        static string ConvertJobName(string name)
        {
            return CheckSpelling.ReplaceForbiddenChars(name);
        }

        string GenerateJobInfoString(JobType job)
        {
            // Version 2 added the eighth field, type; ParseJobInfo still reads version 1 lines
            // with seven fields.
            int version = 2;

            string backupFileVersion = BACKUP_FILE_VERSION + version + Environment.NewLine;
            // 01: identifier
            // 02: name
            // 03: role in system
            // 04: start job
            // 05: stop job
            // 06: connected units
            // 07: data size
            // 08: type
            string jobInfo = JOB_INFO + string.Format("{0};{1};{2};{3};{4};{5};{6};{7}{8}", job.identifier, job.name, job.roleInSystem, DateTimeFunction.ConvertToSqlFormat(job.startJob), DateTimeFunction.ConvertToSqlFormat(job.stopJob), job.connectedUnits, job.dataSize_kB, job.type, Environment.NewLine);
            // Read-back splits the fields on ';' and checks their count, so a name or role
            // containing ';' makes the backup unreadable.
            return backupFileVersion + jobInfo;
        }

        bool GetCreateTableQuery(string tableName, out string queryCreateTable, out string errorMessage)
        {
            // ID is always re-created first as an identity, and the schema loop below skips it so
            // it is not listed twice.
            string queryStart = $"CREATE TABLE [{db.DatabaseName}].[dbo].[{tableName}](" +
                "[ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL, ";
            queryCreateTable = queryStart;

            try
            {
                status(tableName, 0);
                string schemaReadCommand =
                    "select COLUMN_NAME, IS_NULLABLE, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH " +
                            "from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME=@tableName";

                using (SqlConnection connection = new SqlConnection(db.ConnectionString))
                {
                    connection.Open();

                    using (SqlCommand sqlCommand = new SqlCommand(schemaReadCommand, connection))
                    {
                        // Only the table name is filtered, within the connection's database.
                        sqlCommand.Parameters.AddWithValue("@tableName", tableName);

                        using (SqlDataReader reader = sqlCommand.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    string columnName = DB.GetValue<string>(reader["COLUMN_NAME"]);
                                    string columnDataType = DB.GetValue<string>(reader["DATA_TYPE"]);

                                    if (columnName != "ID")
                                    {
                                        // CHARACTER_MAXIMUM_LENGTH is NULL for types without a
                                        // length and -1 for MAX, which tells nvarchar(MAX) apart
                                        // from nvarchar(100).
                                        string columnLength = DB.GetValue<string>(reader["CHARACTER_MAXIMUM_LENGTH"], "");
                                        string columnNullable = DB.GetValue<string>(reader["IS_NULLABLE"]);

                                        queryCreateTable += "[" + columnName + "] [" + columnDataType + "] ";

                                        if (!string.IsNullOrEmpty(columnLength))
                                        {
                                            if (columnLength == "-1")
                                                queryCreateTable += "(MAX) ";
                                            else
                                                queryCreateTable += "(" + columnLength + ") ";
                                        }

                                        // IS_NULLABLE holds the text YES or NO.
                                        if (columnNullable == "YES")
                                            queryCreateTable += "NULL,";
                                        else
                                            queryCreateTable += "NOT NULL,";
                                    }
                                }

                                // remove last character with finish brackets
                                queryCreateTable = queryCreateTable.Remove(queryCreateTable.Length - 1, 1);

                                // A data table with DateTime and P yields ...([ID] [int] PRIMARY
                                // KEY IDENTITY(1,1) NOT NULL, [DateTime] [datetime] NOT NULL,[P]
                                // [real] NULL) on one line.
                                queryCreateTable += ")" + Environment.NewLine;
                                status(tableName, 100);
                            }
                            else
                            {
                                errorMessage = "cannot read table schema (no rows)";
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }

            errorMessage = "";
            return true;
        }

        public bool AppendDataFromTableToFile(string tableName, string filepath, out string errorMessage, CancellationToken token)
        {
            string command = "";
            // About 10 million characters are buffered before each append to the file.
            StringBuilder sb = new StringBuilder(10000000);

            status(tableName, 0);

            double percentCounter = 0;

            int topId = -1;
            // When the top ID cannot be read, the table contributes only its CREATE TABLE line.
            if (!db.ReadTopId(tableName, out topId))
            {
                errorMessage = "";
                return true;
            }

            // An empty table gets no INSERT lines.
            if (topId == -1)
            {
                status(tableName, 100);
            }
            else
            {
                // read table and save data to the file ----------------------------
                string schemaReadCommand = $"select * FROM [{tableName.Replace("]", "]]")}]";

                using (SqlConnection connection = new SqlConnection(db.ConnectionString))
                {
                    connection.Open();

                    using (SqlCommand sqlCommand = new SqlCommand(schemaReadCommand, connection))
                    {
                        using (SqlDataReader reader = sqlCommand.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    if (token.IsCancellationRequested)
                                    {
                                        errorMessage = "";
                                        return false;
                                    }

                                    // There is no column list, so values go in table order from
                                    // column 1. This fits the restored table, whose CREATE TABLE
                                    // keeps the same order with ID first as an identity.
                                    command = $"INSERT INTO [{tableName}] VALUES (";
                                    int numberOfColumns = reader.VisibleFieldCount;
                                    if (numberOfColumns > 1)
                                    {
                                        // Column 0 is ID and is skipped. The restored table
                                        // numbers its rows anew, so IDs can differ after a restore
                                        // when the original had gaps.
                                        for (int i = 1; i < numberOfColumns; i++)
                                        {
                                            string fieldDataType = reader.GetDataTypeName(i);

                                            // A default(DateTime) is written as NULL; other times
                                            // go through DateTimeFunction.ConvertToSqlFormat.
                                            if (fieldDataType == "datetime")
                                            {
                                                DateTime dt = DB.GetValue<DateTime>(reader[i]);
                                                if (dt != default(DateTime))
                                                    command += "'" + DateTimeFunction.ConvertToSqlFormat(dt) + "',";
                                                else
                                                    command += "NULL,";
                                            }
                                            else if (fieldDataType == "real")
                                            {
                                                // GetValue turns real values into text with the
                                                // invariant culture; NULL stays NULL.
                                                command += DB.GetValue<string>(reader[i], "NULL").Replace(',', '.') + ",";
                                            }
                                            else if (fieldDataType == "bit")
                                            {
                                                // bit becomes 'True' or 'False', which SQL Server
                                                // converts back to 1 or 0; NULL is written as
                                                // 'False'.
                                                command += "'" + DB.GetValue<bool>(reader[i], false).ToString() + "',";
                                            }
                                            else
                                            {
                                                // Everything else becomes a Unicode literal with
                                                // quotes doubled, so it's becomes N'it''s'.
                                                command += reader.IsDBNull(i) ? "NULL," : "N'" + (DB.GetValue<string>(reader[i], "") ?? "").Replace("'", "''") + "',";
                                            }
                                        }
                                    }

                                    // remove last character with ','
                                    command = command.Remove(command.Length - 1, 1);
                                    command += ")";

                                    // add comand to the StringBuilder and save result to the disk
                                    string query = command;

                                    // The buffer is written to disk before it would pass the
                                    // limit, so each write holds whole lines.
                                    if (sb.Length + query.Length > 10000000)
                                    {
                                        File.AppendAllText(filepath, sb.ToString());
                                        sb.Clear();
                                    }

                                    sb.AppendLine(query);

                                    int readValue = DB.GetValue<int>(reader["Id"]);

                                    // Progress is the row's ID over the top ID, so ID 250 of 1000
                                    // gives 25%; status fires only when the rounded percent grows.
                                    double percent = Math.Round(((double)readValue / (double)topId * 100), 0);
                                    if (percent > percentCounter)
                                    {
                                        percentCounter = percent;
                                        status(tableName, Math.Round(percent, 1));
                                    }
                                }
                            }
                        }
                    }
                }

                if (sb.Length > 0)
                {
                    File.AppendAllText(filepath, sb.ToString());
                }
            }

            errorMessage = "";

            return true;
        }

        public bool CheckBackupFile(string backupFilepath, out int backupFileVersion, out bool identifierExists, out JobType job, out string errorMessage)
        {
            identifierExists = false;
            job = new JobType();
            backupFileVersion = -1;
            errorMessage = "";

            if (!File.Exists(backupFilepath))
            {
                errorMessage = "Sample data file does not exist!";
                return false;
            }

            // ReadLines is lazy and the loop breaks after the second line, so only the header is
            // read, even from a large backup.
            var lines = File.ReadLines(backupFilepath);

            int counter = 0;
            foreach (var line in lines)
            {
                // first line should be a backup file version
                if (counter == 0)
                {
                    if (!line.StartsWith(BACKUP_FILE_VERSION))
                    {
                        errorMessage = "It is not a backup file!";
                        return false;
                    }

                    if (!int.TryParse(line.Remove(0, BACKUP_FILE_VERSION.Length), out backupFileVersion))
                    {
                        errorMessage = "It is not a backup file. Cannot parse file version!";
                        return false;
                    }
                }
                else
                {
                    // second line should be a job info
                    if (!line.StartsWith(JOB_INFO))
                    {
                        errorMessage = "It is not a backup file. Cannot find job info!";
                        return false;
                    }

                    if (!ParseJobInfo(line, out job, backupFileVersion))
                    {
                        errorMessage = "Cannot parse job info! Version " + backupFileVersion;
                        return false;
                    }

                    break;
                }

                counter++;
            }

            // identifierExists tells whether any table starting with the identifier is already in
            // the database.
            if (!db.CheckIfIdentifierExists(job.identifier, out identifierExists))
            {
                errorMessage = "Check if identifier exists error!";
                return false;
            }

            return true;
        }

        public static bool CheckIfBackupFileAlreadyExists(string backupFolder, JobType jobToBackup)
        {
            if (!Directory.Exists(backupFolder))
                return false;

            // Only the subfolder layout is checked.
            string backupFilepath = generateBackupFilepath(backupFolder, jobToBackup);

            if (!File.Exists(backupFilepath))
                return false;

            var lines = File.ReadLines(backupFilepath);

            int counter = 0;
            int backupFileVersion = -1;
            foreach (var line in lines)
            {
                // first line should be a backup file version
                if (counter == 0)
                {
                    if (!line.StartsWith(BACKUP_FILE_VERSION))
                    {
                        return false;
                    }

                    if (!int.TryParse(line.Remove(0, BACKUP_FILE_VERSION.Length), out backupFileVersion))
                    {
                        return false;
                    }
                }
                else
                {
                    // second line should be a job info
                    if (!line.StartsWith(JOB_INFO))
                    {
                        return false;
                    }

                    JobType job;
                    if (ParseJobInfo(line, out job, backupFileVersion))
                    {
                        // A backup counts as present when name, identifier, role and data size
                        // match; the times and the unit count are not compared.
                        if (job.name == jobToBackup.name &&
                            job.identifier == jobToBackup.identifier &&
                            job.roleInSystem == jobToBackup.roleInSystem &&
                            job.dataSize_kB == jobToBackup.dataSize_kB)
                            return true;
                    }

                    break;
                }

                counter++;
            }

            return false;
        }

        static bool ParseJobInfo(string jobInfo, out JobType job, int version)
        {
            job = null;
            try
            {
                jobInfo = jobInfo.Remove(0, JOB_INFO.Length);
                if (jobInfo.Length == 0)
                    return false;

                // After the prefix, a version 2 line such as "X;name;role;start;stop;3;120;1"
                // splits into eight fields.
                string[] columns = jobInfo.Split(";".ToArray());

                // version 1 - 7 columns
                if (version == 1 && columns.Length != 7)
                    return false;

                // version 2 - 8 columns
                if (version == 2 && columns.Length != 8)
                    return false;

                // Other versions skip the count check; fewer than seven fields then throw, which
                // the catch below reports.
                job = new JobType();
                job.identifier = columns[0];
                job.name = columns[1];
                job.roleInSystem = columns[2];
                DateTime dt;
                if (!DateTimeFunction.ParseFromSQLFormat(columns[3], out dt))
                    return false;
                job.startJob = dt;
                if (!DateTimeFunction.ParseFromSQLFormat(columns[4], out dt))
                    return false;
                job.stopJob = dt;
                int i = 0;
                if (!int.TryParse(columns[5], out i))
                    return false;
                job.connectedUnits = i;
                if (!int.TryParse(columns[6], out i))
                    return false;
                job.dataSize_kB = i;

                // Version 1 leaves type at 0. An unreadable type in version 2 becomes Unknown,
                // which is also 0.
                if (version == 2)
                {
                    if (!int.TryParse(columns[7], out i))
                        job.type = (int)JobType.JobBasicTypes.Unknown;
                    else
                        job.type = i;
                }
            }
            catch (Exception e)
            {
                // Errors are shown in a message box and reported as a parse failure.
                System.Windows.MessageBox.Show(e.Message);
                return false;
            }
            return true;
        }

        public bool RetrieveJob(string backupFilepath, out string errorMessage, CancellationToken token)
        {
            status(backupFilepath, 0);

            int backupFileVersion = -1;
            bool identifierExists = false;
            JobType job = null;
            errorMessage = "";

            if (!CheckBackupFile(backupFilepath, out backupFileVersion, out identifierExists, out job, out errorMessage))
            {
                return false;
            }

            // Archived rows are included, so a job whose tables were removed is found again and
            // its row is reused instead of duplicated.
            var jobList = db.ReadJobList(true);
            string jobId = job.identifier;
            int index = jobList.FindIndex(x => x.identifier == jobId);
            if (index != -1)
            {
                // The existing row is marked as having no tables before anything is dropped, so
                // ReadJobList(false) hides it while it is incomplete.
                if (!db.UpdateJobListTable(job.identifier))
                {
                    errorMessage = "Update job list error!";
                    return false;
                }
            }

            if (identifierExists)
            {
                // Tables left from an earlier copy are dropped so that the CREATE TABLE lines do
                // not fail.
                if (!db.RemoveTables(job.identifier))
                {
                    errorMessage = "Remove tables error!";
                    return false;
                }
            }

            if (!ExecuteBackupFile(backupFilepath, out errorMessage, token))
            {
                // A failed or cancelled restore leaves the row marked without tables, and any
                // tables already created stay.
                if (index != -1)
                {
                    if (!db.UpdateJobListTable(job.identifier, false))
                        errorMessage += Environment.NewLine + "Update job list error!";
                }

                return false;
            }

            if (index != -1)
            {
                if (!db.UpdateJobListTable(job.identifier, true))
                {
                    errorMessage = "Update job list error!";
                    return false;
                }
            }
            else
            {
                // A job new to this database gets a fresh joblist row built from the backup's job
                // info.
                job.dataTablesExist = true;
                if (!db.InsertIntoJobListTable(job))
                {
                    errorMessage = "Insert into job list error!";
                    return false;
                }
            }

            return true;
        }
        private bool ExecuteBackupFile(string backupFilepath, out string message, CancellationToken token)
        {
            message = "";
            FileInfo fi = new FileInfo(backupFilepath);
            long fileSize = fi.Length;
            long executedCommands = 0;

            StringBuilder sb = new StringBuilder(100000);
            var lines = File.ReadLines(backupFilepath);

            int lineCounter = 0;
            try
            {
                // All batches run on one connection without a transaction, so a failure keeps what
                // earlier batches inserted.
                using (SqlConnection connection = new SqlConnection(db.ConnectionString))
                {
                    connection.Open();
                    foreach (var line in lines)
                    {
                        if (token.IsCancellationRequested)
                        {
                            message = "task canceled";
                            return false;
                        }

                        if (lineCounter > 1)
                        {
                            // A batch is sent once adding the line would pass 100000 characters
                            // and the line ends with ')'; otherwise lines keep collecting, so a
                            // batch can grow past the limit. Before sending, the quoted literal
                            // '0001-01-01T00:00:00.000' is replaced by NULL.
                            if (sb.Length + line.Length > 100000 && line.EndsWith(")"))
                            {
                                // execute command
                                var command = sb.ToString().Replace("'0001-01-01T00:00:00.000'", "NULL");
                                using (SqlCommand sqlCommand = new SqlCommand(command, connection))
                                {
                                    sqlCommand.ExecuteNonQuery();
                                }

                                // Progress compares characters sent with the file size in bytes,
                                // so it is approximate.
                                executedCommands += sb.Length;
                                sb.Clear();

                                status(backupFilepath, Math.Round((double)executedCommands / (double)fileSize * 100, 1));
                            }

                            sb.AppendLine(line);
                        }

                        lineCounter++;
                    }

                    if (sb.Length > 0)
                    {
                        // execute command
                        var command = sb.ToString().Replace("'0001-01-01T00:00:00.000'", "NULL");
                        using (SqlCommand sqlCommand = new SqlCommand(command, connection))
                        {
                            sqlCommand.ExecuteNonQuery();
                        }
                    }

                    status(backupFilepath, 100);
                }
            }
            catch (Exception e)
            {
                // The error is shown in a message box and also returned in message.
                System.Windows.MessageBox.Show(e.Message);
                message = e.Message;
                return false;
            }
            return true;
        }
    }
}

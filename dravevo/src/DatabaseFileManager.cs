/*
 * Creates and fills a Jet database file holding one logData table of coiled tubing readings. The
 * constructor fixes the file path and the Jet OLE DB connection string. CreateDatabaseFile builds
 * the file through ADOX and adds logData with Date, Time and one Real column per enabled channel.
 * AddRecordToDbFile and CreateQuery then insert rows whose column list follows the same channel
 * flags, so inserts must use settings with the same enabled channels, or they name columns that do
 * not exist. ClearDataInDbFile empties the table, and errors while opening or executing come back
 * as false plus errorMessage.
 */
using System;
using System.Data.OleDb;
using System.Runtime.InteropServices;
using System.Windows;
using ADOX;


namespace dravevo
{
    public class DatabaseFileManager
    {
        private string dbFilepath = "";
        /// <summary>
        /// Jet 4.0 OLE DB connection string shared by every connection this instance opens and by
        /// the ADOX create call; the path is inserted as is.
        /// </summary>
        private string connString = "";

        public DatabaseFileManager(string dbFilepath)
        {
            this.dbFilepath = dbFilepath;
            connString = "provider=Microsoft.Jet.OleDb.4.0;Data Source=" + dbFilepath + ";";
        }

        /// <summary>
        /// Without overwrite, an existing file makes cat.Create fail and the message comes back
        /// through errorMessage. The channel indices are not in column order: Channels[3] adds
        /// Weight before Channels[1] adds Tube Pressure, and index 4 adds no column here.
        /// </summary>
        public bool CreateDatabaseFile(out string errorMessage, bool overwrite, CoiledTubingSettings ctsettings)
        {
            if (overwrite)
            {
                try
                {
                    // Deleting first lets Catalog.Create make a fresh file; a locked or read-only
                    // file lands in the catch and returns before anything is created.
                    if (System.IO.File.Exists(dbFilepath))
                        System.IO.File.Delete(dbFilepath);
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                    return false;
                }
            }
            

            try
            {
                // Creates the ADOX catalog late-bound from its COM class id and casts it to
                // Catalog; Create then makes the empty database file named in connString.
                Type adoxType = Type.GetTypeFromCLSID(new Guid("00000602-0000-0010-8000-00AA006D2EA4"));
                Catalog cat = (Catalog)Activator.CreateInstance(adoxType);
                cat.Create(connString);

                // ID is an AUTOINCREMENT key that inserts leave out; Date and Time are always
                // present, and each channel column uses the same name and Channels index as in
                // CreateQuery, so a change must be made in both places.
                string sql = "CREATE TABLE [logData] (ID AUTOINCREMENT, [Date] Date, [Time] Time";
                if (ctsettings.Channels[0].isEnabled) sql += ",[Depth] Real";
                if (ctsettings.Channels[3].isEnabled) sql += ",[Weight] Real";
                if (ctsettings.Channels[1].isEnabled) sql += ",[Tube Pressure] Real";
                if (ctsettings.Channels[2].isEnabled) sql += ",[Well Head Pressure] Real";
                if (ctsettings.Channels[5].isEnabled) sql += ",[Pump Rate] Real";
                if (ctsettings.Channels[6].isEnabled) sql += ",[Pump Total] Real";
                if (ctsettings.Channels[7].isEnabled) sql += ",[N2 Rate] Real";
                if (ctsettings.Channels[8].isEnabled) sql += ",[N2 Total] Real";
                if (ctsettings.Channels[9].isEnabled) sql += ",[Flowback Rate] Real";
                if (ctsettings.Channels[10].isEnabled) sql += ",[Speed] Real";



                sql += ")";

                using (OleDbConnection conn = new OleDbConnection(connString))
                {
                    OleDbCommand cmd = new OleDbCommand();

                    try
                    {
                        cmd.CommandText = sql;
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.Connection = conn;
                        conn.Open();
                        cmd.ExecuteNonQuery();
                        conn.Close();
                    }
                    catch (Exception e)
                    {
                        errorMessage = e.Message;
                        return false;
                    }
                    finally
                    {
                        // Close runs again in finally so the connection is closed when
                        // ExecuteNonQuery throws; closing an already closed OleDbConnection does
                        // nothing.
                        conn.Close();
                        cmd.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("0");
                errorMessage = e.Message;
                return false;
            }
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Sends one INSERT per record over a single open connection with no transaction: if the
        /// third record fails, the first two stay in the table, the rest are skipped, and false is
        /// returned. An empty list just opens and closes the connection and returns true.
        /// </summary>
        public bool AddRecordToDbFile(System.Collections.Generic.List<BrasatraDataFormat> newRecords, CoiledTubingSettings ctsettings, out string errorMessage)
        {
            using (OleDbConnection conn = new OleDbConnection(connString))
            {
                try
                {
                    conn.Open();
                    foreach (var item in newRecords)
                    {
                        string sqlString = CreateQuery(item, ctsettings);
                        OleDbCommand cmd = new OleDbCommand(sqlString, conn);
                        cmd.ExecuteNonQuery();
                    }
                    conn.Close();
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                    return false;
                }
                finally
                {
                    conn.Close();
                }
            }
            errorMessage = "";
            return true;
        }

        /// <summary>
        /// CreateQuery runs before the try, so an exception from it, such as a Channels list too
        /// short for index 10, reaches the caller instead of errorMessage.
        /// </summary>
        public bool AddRecordToDbFile(BrasatraDataFormat newRecord, CoiledTubingSettings ctsettings, out string errorMessage)
        {
            using (OleDbConnection conn = new OleDbConnection(connString))
            {
                string sqlString = CreateQuery(newRecord, ctsettings);
                OleDbCommand cmd = new OleDbCommand(sqlString, conn);
                try
                {
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                    return false;
                }
                finally
                {
                    conn.Close();
                    cmd.Dispose();
                }
            }
            errorMessage = "";
            return true;
        }


        /// <summary>
        /// One row of readings; each float is written only when its channel is enabled, and
        /// dateTime is split into the Date and Time columns.
        /// </summary>
        public struct BrasatraDataFormat
        {
            public DateTime dateTime;
            public float depth;
            public float weight;
            public float tubePressure;
            public float wellHeadPressure;
            public float pumpRate;
            public float pumpTotal;
            public float n2Rate;
            public float n2Total;
            public float flowbackRate;
            public float speed;
        }

        /// <summary>
        /// Builds the column list in temp1 and the value list in temp2 together, so the nth name
        /// always pairs with the nth value. Values are inlined as text: a depth of 12.5 under a
        /// culture with a comma decimal separator prints 12,5, which Replace turns into 12.5 so it
        /// is not read as two values.
        /// </summary>
        public string CreateQuery(BrasatraDataFormat newRecord, CoiledTubingSettings ctsettings)
        {
            string temp1 = "";
            string temp2 = "";

            temp1 += "[Date], [Time]";
            // Date and time go in as quoted text formatted yyyy-MM-dd and HH:mm:ss, so fractions
            // of a second are dropped.
            temp2 += "'" + ConvertDateTimeToDate(newRecord.dateTime) + "', '" + ConvertDateTimeToTime(newRecord.dateTime) + "'";

            if (ctsettings.Channels[0].isEnabled)
            {
                temp1 += ", [Depth]";
                temp2 += "," + newRecord.depth.ToString().Replace(",", ".");
            }

            if (ctsettings.Channels[3].isEnabled)
            {
                temp1 += ", [Weight]";
                temp2 += "," + newRecord.weight.ToString().Replace(",", ".");
            }

            if (ctsettings.Channels[1].isEnabled)
            {
                temp1 += ", [Tube Pressure]";
                temp2 += "," + newRecord.tubePressure.ToString().Replace(",", ".");
            }

            if (ctsettings.Channels[2].isEnabled)
            {
                temp1 += ", [Well Head Pressure]";
                temp2 += "," + newRecord.wellHeadPressure.ToString().Replace(",", ".");
            }

            if (ctsettings.Channels[5].isEnabled)
            {
                temp1 += ", [Pump Rate]";
                temp2 += "," + newRecord.pumpRate.ToString().Replace(",", ".");
            }

            if (ctsettings.Channels[6].isEnabled)
            {
                temp1 += ", [Pump Total]";
                temp2 += "," + newRecord.pumpTotal.ToString().Replace(",", ".");
            }

            if (ctsettings.Channels[7].isEnabled)
            {
                temp1 += ", [N2 Rate]";
                temp2 += "," + newRecord.n2Rate.ToString().Replace(",", ".");
            }

            if (ctsettings.Channels[8].isEnabled)
            {
                temp1 += ", [N2 Total]";
                temp2 += "," + newRecord.n2Total.ToString().Replace(",", ".");
            }

            if (ctsettings.Channels[9].isEnabled)
            {
                temp1 += ", [Flowback Rate]";
                temp2 += "," + newRecord.flowbackRate.ToString().Replace(",", ".");
            }

            if (ctsettings.Channels[10].isEnabled)
            {
                temp1 += ", [Speed]";
                temp2 += "," + newRecord.speed.ToString().Replace(",", ".");
            }

            // With no channel enabled the statement sets only Date and Time.
            return string.Format("INSERT INTO [logData] ({0}) VALUES ({1})", temp1, temp2);
        }

        /// <summary>
        /// DELETE * FROM is Jet SQL syntax; it removes every row but leaves the table and its
        /// columns in place.
        /// </summary>
        public bool ClearDataInDbFile(out string errorMessage)
        {
            using (OleDbConnection conn = new OleDbConnection(connString))
            {
                string sqlString = string.Format("DELETE * FROM [logData]");
                OleDbCommand cmd = new OleDbCommand(sqlString, conn);
                try
                {
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                    return false;
                }
                finally
                {
                    conn.Close();
                    cmd.Dispose();
                }
            }
            errorMessage = "";
            return true;
        }


        private string ConvertDateTimeToDate(DateTime date)
        {
            return date.ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// HH is the 24-hour clock, so 14:05:09 stays 14:05:09 rather than 02:05:09.
        /// </summary>
        private string ConvertDateTimeToTime(DateTime time)
        {
            return time.ToString("HH:mm:ss");
        }
    }
}

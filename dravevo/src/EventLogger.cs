/*
 * Keeps the events of one job. SaveEvent, UpdateEvent and DeleteEvent write rows of the job's
 * events table, and TryGetSavedEvents reads them back with optional filters, all through one DB
 * built from the server and mainData. SaveEvent first calls CheckData, which creates the table
 * when it is missing. Deleting only sets the Deleted flag, and each insert or update stamps
 * LastChange with the current time, so a reader can ask for the rows changed since its last read.
 * Two UTF-8 text files in the configuration folder hold event texts for reuse, one text a line:
 * the common list grows only by new texts, and the recent list keeps the newest 20.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;

namespace dravevo
{
    /// <summary>
    /// Events of one job, kept in the job's events table (DB.GetEventTableName) on the given
    /// server, plus two text files of event texts offered for reuse: the common events (edited by
    /// the user) and the recent events (the last texts saved, oldest first).
    /// </summary>
    public class EventLogger
    {
        public const int MAX_RECENT_EVENTS = 20;

        private readonly string jobIdentifier;
        private readonly MainData mainData;
        private readonly DB db;

        public class EventType
        {
            // a plain event (the default) is "none" to the view filter (LDData.IsHidden) and "Event" to
            // the job simulation; information, warning and alarm rank above it
            public enum Types { Event = 0, none = 0, information, warning, alarm }

            public int eventNumber { get; set; } // ID in the events table
            public DateTime Datetime { get; set; }
            public string DatetimeString { get { return Datetime.ToString("yyyy-MM-dd HH:mm:ss"); } }
            public string Text { get; set; }
            public string SenderName { get; set; }
            public string SenderUID { get; set; }
            public int MessageCode { get; set; } // 0 user event; 2 job end; 1000 + n pumping stage n
            public Types TypeOfEvent { get; set; }
            public bool IsReadOnly { get; set; }
            public bool Deleted { get; set; }
        }

        public EventLogger(string jobIdentifier, MainData mainData, string server)
        {
            this.jobIdentifier = jobIdentifier;
            this.mainData = mainData;
            db = new DB(DB.GetConnectionString(server, mainData), mainData);
        }

        public string CommonEventsFilepath
        {
            get { return Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, "CommonEvents.txt"); }
        }

        private string RecentEventsFilepath
        {
            get { return Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, "RecentEvents.txt"); }
        }

        // a job is given and its events table exists (it is created when missing)
        public bool CheckData()
        {
            if (string.IsNullOrWhiteSpace(jobIdentifier)) return false;
            // False when the existence check itself fails, so a database error is not taken for a
            // missing table.
            if (!db.CheckIfEventTableExists(jobIdentifier, out bool exists)) return false;
            return exists || db.CreateTableEvents(jobIdentifier);
        }

        #region common and recent event texts (files, one text a line)

        private static bool TryReadLines(string filepath, out List<string> lines)
        {
            lines = new List<string>();
            try
            {
                if (!File.Exists(filepath)) return false;
                // Blank lines are dropped. A missing file gives false and an empty list, which the
                // Add methods below treat as a list to start from.
                lines = File.ReadAllLines(filepath, Encoding.UTF8).Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
                return true;
            }
            catch
            {
                return false;
            }
        }

        // a text is one line
        private static string OneLine(string text)
        {
            // Environment.NewLine is replaced first, so a "\r\n" pair becomes one space, not two.
            return text.Replace(Environment.NewLine, " ").Replace("\n", " ").Replace("\r", " ");
        }

        private static void WriteLines(string filepath, List<string> lines)
        {
            // Creates the configuration folder when it is missing, so the first write does not
            // fail.
            Directory.CreateDirectory(Path.GetDirectoryName(filepath));
            File.WriteAllLines(filepath, lines.Select(x => OneLine(x)), Encoding.UTF8);
        }

        public bool TryGetCommonEvents(out List<string> commonEvents)
        {
            return TryReadLines(CommonEventsFilepath, out commonEvents);
        }

        public void WriteCommonEvents(List<string> commonEvents)
        {
            WriteLines(CommonEventsFilepath, commonEvents);
        }

        // oldest first
        public void WriteRecentEvents(List<string> recentEvents)
        {
            WriteLines(RecentEventsFilepath, recentEvents);
        }

        public void AddEventToCommonEvents(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            text = OneLine(text);
            TryGetCommonEvents(out List<string> commonEvents);
            // The text is compared in its one-line form, which is the form it is stored in, so a
            // text with line breaks is not added twice.
            if (commonEvents.Contains(text)) return;
            commonEvents.Add(text);
            WriteCommonEvents(commonEvents);
        }

        // oldest first, or newest first
        public bool TryGetRecentEvents(bool newestFirst, out List<string> recentEvents)
        {
            bool ok = TryReadLines(RecentEventsFilepath, out recentEvents);
            // The reverse is done in memory only; the file stays oldest first.
            if (newestFirst) recentEvents.Reverse();
            return ok;
        }

        // the text moves to the end (newest); only the last MAX_RECENT_EVENTS texts are kept
        public void AddEventToRecentEvents(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            text = OneLine(text);
            TryGetRecentEvents(false, out List<string> recentEvents);
            // Remove takes out the earlier copy, so Add moves a repeated text to the end. With 21
            // texts, RemoveRange(0, 1) drops the oldest and 20 remain.
            recentEvents.Remove(text);
            recentEvents.Add(text);
            if (recentEvents.Count > MAX_RECENT_EVENTS) recentEvents.RemoveRange(0, recentEvents.Count - MAX_RECENT_EVENTS);
            WriteLines(RecentEventsFilepath, recentEvents);
        }

        #endregion

        #region saved events (SQL)

        private string Table { get { return db.Table(DB.GetEventTableName(jobIdentifier)); } }

        /// <summary>
        /// Null strings go in as "". LastChange is always the current time, which is what the
        /// changedAfter filter of TryGetSavedEvents compares against.
        /// </summary>
        private SqlParameter[] EventParameters(EventType e)
        {
            return new SqlParameter[]
            {
                new SqlParameter("@Datetime", e.Datetime),
                new SqlParameter("@Text", (object)e.Text ?? ""),
                new SqlParameter("@SenderName", (object)e.SenderName ?? ""),
                new SqlParameter("@SenderUID", (object)e.SenderUID ?? ""),
                new SqlParameter("@MessageCode", e.MessageCode),
                new SqlParameter("@TypeOfEvent", (int)e.TypeOfEvent),
                new SqlParameter("@IsReadOnly", e.IsReadOnly),
                new SqlParameter("@Deleted", e.Deleted),
                new SqlParameter("@LastChange", DateTime.Now),
                new SqlParameter("@ID", e.eventNumber)
            };
        }

        // onlyIfNew: nothing is saved when an event with the same time and text is there already;
        // lockObject, when given, keeps savers of several threads apart
        public bool SaveEvent(EventType newEvent, bool onlyIfNew = false, object lockObject = null)
        {
            lock (lockObject ?? new object())
            {
                if (!CheckData()) return false;
                if (onlyIfNew)
                {
                    List<EventType> events = null;
                    // Reads the events that are not deleted and whose time equals the new event's
                    // time exactly. One with the same text counts as already saved and returns
                    // true without adding a row.
                    if (!TryGetSavedEvents(ref events, default(DateTime), false, newEvent.Datetime, newEvent.Datetime)) return false;
                    if (events.Exists(x => x.Text == newEvent.Text)) return true;
                }
                // @ID is left out because the INSERT names no ID column. The table assigns the ID,
                // and SCOPE_IDENTITY returns it in the same batch.
                if (!db.TryScalar("INSERT INTO " + Table + " (Datetime, Text, SenderName, SenderUID, MessageCode, TypeOfEvent, IsReadOnly, Deleted, LastChange) " +
                    "VALUES (@Datetime, @Text, @SenderName, @SenderUID, @MessageCode, @TypeOfEvent, @IsReadOnly, @Deleted, @LastChange); SELECT CAST(SCOPE_IDENTITY() AS int)",
                    out object id, EventParameters(newEvent).Where(x => x.ParameterName != "@ID").ToArray())) return false;
                // The new ID goes into the event, so a later UpdateEvent or DeleteEvent finds this
                // row.
                newEvent.eventNumber = DB.GetValue<int>(id);
                return true;
            }
        }

        public bool UpdateEvent(EventType eventToUpdate)
        {
            // Every column is overwritten from the event. The row is found by eventNumber, so the
            // event must have come from SaveEvent or TryGetSavedEvents.
            return db.Execute("UPDATE " + Table + " SET Datetime = @Datetime, Text = @Text, SenderName = @SenderName, SenderUID = @SenderUID, MessageCode = @MessageCode, " +
                "TypeOfEvent = @TypeOfEvent, IsReadOnly = @IsReadOnly, Deleted = @Deleted, LastChange = @LastChange WHERE ID = @ID", EventParameters(eventToUpdate));
        }

        // the event stays in the table marked as deleted
        public void DeleteEvent(EventType eventToDelete)
        {
            // The flag is set on the caller's object too, so the event already shows as deleted
            // before the row is read again.
            eventToDelete.Deleted = true;
            UpdateEvent(eventToDelete);
        }

        // events not deleted, in time order
        public bool TryGetSavedEvents(out List<EventType> events)
        {
            events = null;
            // Default values leave out the time filters, and withDeleted false keeps deleted rows
            // out.
            return TryGetSavedEvents(ref events, default(DateTime), false, default(DateTime), default(DateTime));
        }

        // changedAfter: only events saved/changed after it; from/to: event time range; a default
        // DateTime leaves that limit out
        public bool TryGetSavedEvents(ref List<EventType> events, DateTime changedAfter, bool withDeleted, DateTime from, DateTime to)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            List<string> where = new List<string>();
            // For example, withDeleted false with only from set gives "WHERE Deleted = 0 AND
            // Datetime >= @from". With nothing to filter, the WHERE is left out.
            if (!withDeleted) where.Add("Deleted = 0");
            if (changedAfter != default(DateTime)) { where.Add("LastChange > @changedAfter"); parameters.Add(new SqlParameter("@changedAfter", changedAfter)); }
            if (from != default(DateTime)) { where.Add("Datetime >= @from"); parameters.Add(new SqlParameter("@from", from)); }
            if (to != default(DateTime)) { where.Add("Datetime <= @to"); parameters.Add(new SqlParameter("@to", to)); }
            List<EventType> list = new List<EventType>();
            // Ordering by ID after Datetime gives events with the same time a fixed order.
            bool ok = db.Read("SELECT * FROM " + Table + (where.Count > 0 ? " WHERE " + string.Join(" AND ", where) : "") + " ORDER BY Datetime, ID", r => list.Add(new EventType()
            {
                eventNumber = DB.GetValue<int>(r["ID"]),
                Datetime = DB.GetValue<DateTime>(r["Datetime"]),
                Text = DB.GetValue<string>(r["Text"], ""),
                SenderName = DB.GetValue<string>(r["SenderName"], ""),
                SenderUID = DB.GetValue<string>(r["SenderUID"], ""),
                MessageCode = DB.GetValue<int>(r["MessageCode"]),
                TypeOfEvent = (EventType.Types)DB.GetValue<int>(r["TypeOfEvent"]),
                IsReadOnly = DB.GetValue<bool>(r["IsReadOnly"]),
                Deleted = DB.GetValue<bool>(r["Deleted"])
            }), parameters.ToArray());
            // On a failed read the caller's list is left as it was.
            if (ok) events = list;
            return ok;
        }

        #endregion
    }
}

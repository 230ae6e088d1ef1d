/*
 * Reads and writes the properties of one job as rows of key, name and value in the job's
 * properties table. Reading treats a missing table as a job with no properties, while writing
 * creates the table first. Each written property either updates its row by ID or is inserted and
 * then carries its new ID. Writing the same list again therefore updates the rows instead of
 * adding new ones.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

namespace dravevo
{
    /// <summary>
    /// Key/value properties of one job (position, job planner id, job constants ...), kept in the
    /// job's properties table (DB.GetJobPropertiesTableName) on the given server.
    /// </summary>
    public class JobProperties
    {
        private readonly string jobIdentifier;
        private readonly DB db;

        public class PropertyType
        {
            /// <summary>
            /// IDs come from the table's identity column, which starts at 1.
            /// </summary>
            public int ID { get; set; } // 0 = not saved yet
            public string PropertyKey { get; set; }
            public string PropertyName { get; set; }
            public string PropertyValue { get; set; }
        }

        public JobProperties(string jobIdentifier, MainData mainData, string ip)
        {
            this.jobIdentifier = jobIdentifier;
            db = new DB(DB.GetConnectionString(ip, mainData), mainData);
        }

        private string Table { get { return db.Table(DB.GetJobPropertiesTableName(jobIdentifier)); } }

        // empty list when the job has no properties; false on a database error
        public bool TryReadJobProperties(out List<PropertyType> properties)
        {
            properties = new List<PropertyType>();
            if (!db.CheckIfTableExists(DB.GetJobPropertiesTableName(jobIdentifier), out bool exists)) return false;
            if (!exists) return true;
            // An out parameter cannot be used inside a lambda, so the list is reached through this
            // local; it is the same object as properties.
            List<PropertyType> list = properties;
            return db.Read("SELECT * FROM " + Table + " ORDER BY ID", r => list.Add(new PropertyType()
            {
                ID = DB.GetValue<int>(r["ID"]),
                PropertyKey = DB.GetValue<string>(r["PropertyKey"], ""),
                PropertyName = DB.GetValue<string>(r["PropertyName"], ""),
                PropertyValue = DB.GetValue<string>(r["PropertyValue"], "")
            }));
        }

        // a property with an ID updates that row, one without is added (and gets its ID)
        public void WriteJobProperties(List<PropertyType> properties)
        {
            // A failed existence check writes nothing.
            if (!db.CheckIfTableExists(DB.GetJobPropertiesTableName(jobIdentifier), out bool exists)) return;
            // PropertyKey holds at most 100 characters; name and value have no set limit.
            if (!exists && !db.Execute("CREATE TABLE " + Table + " ([ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL, [PropertyKey] [nvarchar](100) NOT NULL, " +
                "[PropertyName] [nvarchar](MAX) NULL, [PropertyValue] [nvarchar](MAX) NULL)")) return;
            foreach (PropertyType property in properties)
            {
                SqlParameter[] parameters = new SqlParameter[]
                {
                    new SqlParameter("@k", (object)property.PropertyKey ?? ""),
                    new SqlParameter("@n", (object)property.PropertyName ?? ""),
                    new SqlParameter("@v", (object)property.PropertyValue ?? ""),
                    new SqlParameter("@id", property.ID)
                };
                // Only an ID above 0 is updated; an ID of 0 or below is inserted. A failed update
                // or insert is passed over, and the next property is still written.
                if (property.ID > 0)
                    db.Execute("UPDATE " + Table + " SET PropertyKey = @k, PropertyName = @n, PropertyValue = @v WHERE ID = @id", parameters);
                else if (db.TryScalar("INSERT INTO " + Table + " (PropertyKey, PropertyName, PropertyValue) VALUES (@k, @n, @v); SELECT CAST(SCOPE_IDENTITY() AS int)", out object id, parameters))
                    property.ID = DB.GetValue<int>(id);
            }
        }
    }
}

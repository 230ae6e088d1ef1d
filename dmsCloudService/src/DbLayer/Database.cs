/*
 * Chooses SQL Server or SQLite from the Database:Provider setting and opens connections of that
 * kind with the configured connection string. Repositories build their SQL from the table-name
 * helpers, Quote, and the dialect fragments IdColumn and LongText. They run it through Command,
 * Execute and TableExists, which bind values by position as @p0, @p1 and so on. Only values become
 * parameters; table and column names are spliced into the SQL text through Quote.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using System;
using System.Data.Common;
using System.Threading.Tasks;

namespace dmsCloudService.DbLayer
{
    /// <summary>
    /// The DMS database (catabase): SQL Server, or SQLite as its stand-in (Database:Provider).
    /// Knows the names of the per-job tables, which follow the desktop's:
    /// "{identifier}UnitList", "{identifier}_{connection}_Channels", "{identifier}_{connection}_Data".
    /// Names are written in [brackets], which both dialects take.
    /// </summary>
    public class Database
    {
        public Database(IConfiguration configuration)
        {
            // Any other provider value, including a missing one, selects SQL Server. The
            // comparison ignores case.
            IsSqlite = string.Equals(configuration["Database:Provider"], "Sqlite", StringComparison.OrdinalIgnoreCase);
            ConnectionString = configuration["Database:ConnectionString"];
        }

        public bool IsSqlite { get; }
        public string ConnectionString { get; }

        // Column of an auto-numbered key, and the type of long text, per dialect
        public string IdColumn => IsSqlite ? "[ID] INTEGER PRIMARY KEY AUTOINCREMENT" : "[ID] int IDENTITY(1,1) PRIMARY KEY";
        public string LongText => IsSqlite ? "text" : "nvarchar(MAX)";

        /// <summary>
        /// Parts are joined as given. For example, "J1" and "COM3" give "J1UnitList",
        /// "J1_COM3_Channels" and "J1_COM3_Data".
        /// </summary>
        public static string UnitTableName(string identifier) => identifier + "UnitList";
        public static string ChannelTableName(string identifier, string connection) => identifier + "_" + connection + "_Channels";
        public static string DataTableName(string identifier, string connection) => identifier + "_" + connection + "_Data";

        /// <summary>
        /// Doubling "]" keeps a bracket inside one identifier, so "a]b" becomes "[a]]b]".
        /// </summary>
        public static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";

        public async Task<DbConnection> OpenAsync()
        {
            // The caller owns the open connection and must dispose it.
            DbConnection connection = IsSqlite ? new SqliteConnection(ConnectionString) : new SqlConnection(ConnectionString);
            await connection.OpenAsync();
            return connection;
        }

        public static DbCommand Command(DbConnection connection, string sql, params object[] values)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                var parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        public async Task<bool> TableExists(DbConnection connection, string table)
        {
            // The SQL Server query matches the table name in any schema.
            var sql = IsSqlite ? "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@p0"
                : "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME=@p0";
            using var command = Command(connection, sql, table);
            // COUNT(*) comes back as a long from SQLite and an int from SQL Server, so the result
            // goes through Convert.
            return Convert.ToInt32(await command.ExecuteScalarAsync()) > 0;
        }

        public static async Task Execute(DbConnection connection, string sql, params object[] values)
        {
            using var command = Command(connection, sql, values);
            await command.ExecuteNonQueryAsync();
        }
    }
}

/*
 * Reads, writes and removes a job's per-unit data tables. GetChannelValues returns one channel's
 * samples in insertion order, or an empty list when the data table does not exist. InsertRows
 * creates the data table and fills it. DropJobTables removes the channel and data tables of the
 * given connections and then the unit table, skipping any that are missing. Each method opens its
 * own connection and disposes it on return.
 */
using dmsCloudService.DbLayer.Entities;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace dmsCloudService.DbLayer.Repositories
{
    /// <summary>
    /// The samples of a job's unit, in its table "{identifier}_{connection}_Data": ID, DateTime and
    /// one real column per channel.
    /// </summary>
    public class AggregationRepository : IAggregationRepository
    {
        private readonly Database database;

        public AggregationRepository(Database database)
        {
            this.database = database;
        }

        public async Task<IEnumerable<ChannelValue>> GetChannelValues(string identifier, string connection, string channelName)
        {
            var values = new List<ChannelValue>();
            var table = Database.DataTableName(identifier, connection);
            using var dbConnection = await database.OpenAsync();
            if (!await database.TableExists(dbConnection, table))
            {
                return values;
            }
            // The channel name goes in as a quoted column name, not as a parameter, so a name that
            // is not a column makes the query fail instead of returning nothing. Ordering by the
            // auto-numbered ID gives insertion order, which need not be time order.
            using var command = Database.Command(dbConnection, "SELECT [DateTime], " + Database.Quote(channelName) + " FROM " + Database.Quote(table) + " ORDER BY ID");
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                values.Add(new ChannelValue
                {
                    DateTime = reader.GetDateTime(0),
                    Value = reader.IsDBNull(1) ? null : Convert.ToDouble(reader.GetValue(1)),
                });
            }
            return values;
        }

        /// <summary>
        /// Creates the data table with one column per channel and writes the rows in one transaction.
        /// </summary>
        public async Task InsertRows(string identifier, string connection, IList<string> channelNames, IEnumerable<KeyValuePair<DateTime, double?[]>> rows)
        {
            var table = Database.Quote(Database.DataTableName(identifier, connection));
            var columns = channelNames.Select(Database.Quote).ToList();
            using var dbConnection = await database.OpenAsync();
            // CREATE TABLE has no existence check, so a second call for the same identifier and
            // connection fails before any row is written. On SQL Server, real holds single
            // precision, about 7 significant digits.
            await Database.Execute(dbConnection, "CREATE TABLE " + table + " (" + database.IdColumn + ", [DateTime] datetime NOT NULL" + string.Concat(columns.Select(c => ", " + c + " real NULL")) + ")");
            // For channels A and B this gives "INSERT INTO [t] ([DateTime], [A], [B]) VALUES (@p0,
            // @p1, @p2)". @p0 is the time and @p(i+1) is the value of channel i.
            var insert = "INSERT INTO " + table + " ([DateTime]" + string.Concat(columns.Select(c => ", " + c)) + ") VALUES (@p0" + string.Concat(columns.Select((_, i) => ", @p" + (i + 1))) + ")";
            // Only the inserts are in the transaction. If an insert fails, the rows are rolled
            // back but the table created above stays.
            using var transaction = await dbConnection.BeginTransactionAsync();
            foreach (var row in rows)
            {
                // Each row's array must hold one value per channel name, in the same order, or the
                // parameters will not match the statement. Null entries become DBNull through
                // Command.
                using var command = Database.Command(dbConnection, insert, new object[] { row.Key }.Concat(row.Value.Cast<object>()).ToArray());
                command.Transaction = transaction;
                await command.ExecuteNonQueryAsync();
            }
            await transaction.CommitAsync();
        }

        /// <summary>
        /// Drops the unit, channel and data tables of a job (those that exist).
        /// </summary>
        public async Task DropJobTables(string identifier, IEnumerable<string> connections)
        {
            // For identifier J and connections C1 and C2, the order is J_C1_Channels, J_C1_Data,
            // J_C2_Channels, J_C2_Data, and then JUnitList.
            var tables = connections.SelectMany(c => new[] { Database.ChannelTableName(identifier, c), Database.DataTableName(identifier, c) })
                .Append(Database.UnitTableName(identifier));
            using var dbConnection = await database.OpenAsync();
            foreach (var table in tables)
            {
                // Each table is checked before it is dropped, so a repeated call does nothing.
                if (await database.TableExists(dbConnection, table))
                {
                    await Database.Execute(dbConnection, "DROP TABLE " + Database.Quote(table));
                }
            }
        }
    }
}

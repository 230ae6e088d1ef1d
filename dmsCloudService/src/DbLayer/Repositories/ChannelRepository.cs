/*
 * Reads and creates the channel table of one unit of a job. GetChannels returns the rows in ID
 * order, mapping the column name to Name, translations to NameUser and unit to Unit, or an empty
 * list when the table is absent. InsertChannels creates the table and adds one row per channel.
 * Both methods open and dispose their own connection.
 */
using dmsCloudService.DbLayer.Entities;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace dmsCloudService.DbLayer.Repositories
{
    /// <summary>
    /// The channels of a job's unit, in its table "{identifier}_{connection}_Channels".
    /// </summary>
    public class ChannelRepository : IChannelRepository
    {
        private readonly Database database;

        public ChannelRepository(Database database)
        {
            this.database = database;
        }

        public async Task<IEnumerable<Channel>> GetChannels(string identifier, string connection)
        {
            var channels = new List<Channel>();
            var table = Database.ChannelTableName(identifier, connection);
            using var dbConnection = await database.OpenAsync();
            if (!await database.TableExists(dbConnection, table))
            {
                return channels;
            }
            // Columns are read by position in the order of this SELECT, so the column list and the
            // reader indexes must change together.
            using var command = Database.Command(dbConnection, "SELECT name, translations, unit FROM " + Database.Quote(table) + " ORDER BY ID");
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                channels.Add(new Channel
                {
                    Name = reader.GetValue(0) as string,
                    NameUser = reader.GetValue(1) as string,
                    Unit = reader.GetValue(2) as string,
                });
            }
            return channels;
        }

        public async Task InsertChannels(string identifier, string connection, IEnumerable<Channel> channels)
        {
            var table = Database.Quote(Database.ChannelTableName(identifier, connection));
            using var dbConnection = await database.OpenAsync();
            // No existence check is made, so a second call for the same table fails. The
            // parameters column is created but not filled by this code, so it stays NULL.
            await Database.Execute(dbConnection, "CREATE TABLE " + table + " (" + database.IdColumn + ", [name] nvarchar(100) NOT NULL, [unit] nvarchar(100) NULL, [translations] " + database.LongText + " NULL, [parameters] " + database.LongText + " NULL)");
            foreach (var channel in channels)
            {
                // Rows are inserted one at a time without a transaction, so an error partway
                // leaves the earlier rows in place. Because name is NOT NULL, a channel with a
                // null Name fails its insert.
                await Database.Execute(dbConnection, "INSERT INTO " + table + " ([name], [translations], [unit]) VALUES (@p0, @p1, @p2)",
                    channel.Name, channel.NameUser, channel.Unit);
            }
        }
    }
}

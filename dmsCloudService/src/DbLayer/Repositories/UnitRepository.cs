/*
 * Reads and creates the per-job unit tables, whose names Database.UnitTableName derives from a job
 * identifier. GetUnitsByJobIdentifier reads one job's table, GetAllUnits walks joblist newest
 * first and merges the units of every job, and InsertUnits creates a job's table and fills it.
 * Each method opens its own connection, and GetAllUnits calls GetUnitsByJobIdentifier once per
 * job, so it opens one further connection per job.
 */
using dmsCloudService.DbLayer.Entities;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace dmsCloudService.DbLayer.Repositories
{
    /// <summary>
    /// The units of a job, in its table "{identifier}UnitList".
    /// </summary>
    public class UnitRepository : IUnitRepository
    {
        private readonly Database database;

        public UnitRepository(Database database)
        {
            this.database = database;
        }

        public async Task<IEnumerable<Unit>> GetUnitsByJobIdentifier(string identifier)
        {
            var units = new List<Unit>();
            var table = Database.UnitTableName(identifier);
            using var connection = await database.OpenAsync();
            // a job without a unit table has no units
            if (!await database.TableExists(connection, table))
            {
                return units;
            }
            // A table name can't be a parameter, so it is quoted with Database.Quote and put into
            // the text; rows come back in ID order, which is the order they were inserted.
            using var command = Database.Command(connection, "SELECT connection, name, nameUser, uid FROM " + Database.Quote(table) + " ORDER BY ID");
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                units.Add(new Unit
                {
                    Connection = reader.GetValue(0) as string,
                    Name = reader.GetValue(1) as string,
                    NameUser = reader.GetValue(2) as string,
                    Uid = reader.GetValue(3) as string,
                });
            }
            return units;
        }

        /// <summary>
        /// The units of every job in joblist, once per connection (the newest job's entry).
        /// </summary>
        public async Task<IEnumerable<Unit>> GetAllUnits()
        {
            var identifiers = new List<string>();
            // The identifiers are read in full and this connection is closed before the per-job
            // reads, each of which opens a connection of its own.
            using (var connection = await database.OpenAsync())
            using (var command = Database.Command(connection, "SELECT identifier FROM joblist ORDER BY startJob DESC, id DESC"))
            using (var reader = await command.ExecuteReaderAsync())
            {
                while (await reader.ReadAsync())
                {
                    identifiers.Add(reader.GetString(0));
                }
            }

            var units = new List<Unit>();
            foreach (var identifier in identifiers)
            {
                // A unit is added only if no unit with the same connection is already in the list;
                // as jobs come newest first, the newest job's entry wins. Example: connection "A"
                // in a newer and an older job keeps the newer job's row. Each check scans the
                // whole list built so far.
                units.AddRange((await GetUnitsByJobIdentifier(identifier)).Where(c => !units.Any(u => u.Connection == c.Connection)));
            }
            return units;
        }

        public async Task InsertUnits(string identifier, IEnumerable<Unit> units)
        {
            var table = Database.Quote(Database.UnitTableName(identifier));
            using var connection = await database.OpenAsync();
            // The table must not exist yet, as the CREATE has no existence check; the ID column
            // and long text type come from Database so they suit the provider in use.
            await Database.Execute(connection, "CREATE TABLE " + table + " (" + database.IdColumn + ", [connection] nvarchar(50) NOT NULL, [name] " + database.LongText + " NULL, [nameUser] " + database.LongText + " NULL, [uid] nvarchar(100) NULL)");
            foreach (var unit in units)
            {
                // A null Uid is stored as an empty string; each unit is its own INSERT, so units
                // inserted before a failing one stay in the table.
                await Database.Execute(connection, "INSERT INTO " + table + " ([connection], [name], [nameUser], [uid]) VALUES (@p0, @p1, @p2, @p3)",
                    unit.Connection, unit.Name, unit.NameUser, unit.Uid ?? string.Empty);
            }
        }
    }
}

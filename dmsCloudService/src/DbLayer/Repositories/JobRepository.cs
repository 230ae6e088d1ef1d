/*
 * Reads and writes rows of the joblist table through the shared Database helper. Each query reuses
 * one column list and goes through Read, which opens its own connection, binds positional values
 * to @p0, @p1 and so on, and maps each row to a Job by column position. InsertJob opens a separate
 * connection and binds the same columns in the same order. No state is kept between calls except
 * the injected Database.
 */
using dmsCloudService.DbLayer.Entities;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;

namespace dmsCloudService.DbLayer.Repositories
{
    /// <summary>
    /// The jobs of the table joblist.
    /// </summary>
    public class JobRepository : IJobRepository
    {
        /// <summary>
        /// The column order here is the ordinal order Read relies on: id is 0 and type is 9, so
        /// adding or moving a column means changing the indexes in Read too.
        /// </summary>
        private const string SelectJobs = "SELECT id, identifier, name, startJob, stopJob, roleInSystem, connectedUnits, dataSize_kB, dataTablesExist, type FROM joblist";
        private readonly Database database;

        public JobRepository(Database database)
        {
            this.database = database;
        }

        public Task<IEnumerable<Job>> GetAllJobs()
        {
            return Read(SelectJobs);
        }

        public Task<IEnumerable<Job>> GetAllJobsDescendingOrder()
        {
            // Rows with the same startJob are ordered by the higher id first, so the order is
            // stable for ties.
            return Read(SelectJobs + " ORDER BY startJob DESC, id DESC");
        }

        public Task<IEnumerable<Job>> GetJobsByIdentifiersDescendingOrder(IEnumerable<string> identifiers)
        {
            // The strings are cast to object so the array can be passed as the params values of
            // Read.
            var values = identifiers.Cast<object>().ToArray();
            // An empty IN () list is not valid SQL, so no query is sent and an empty result is
            // returned instead.
            if (values.Length == 0)
            {
                return Task.FromResult(Enumerable.Empty<Job>());
            }
            // One placeholder per value, by position: three identifiers give "@p0, @p1, @p2",
            // which line up with the values array passed along.
            var list = string.Join(", ", values.Select((_, i) => "@p" + i));
            return Read(SelectJobs + " WHERE identifier IN (" + list + ") ORDER BY startJob DESC, id DESC", values);
        }

        public async Task<Job> GetJobByIdentifier(string identifier)
        {
            // Only the first matching row is kept, and null is returned when no row matches.
            return (await Read(SelectJobs + " WHERE identifier = @p0", identifier)).FirstOrDefault();
        }

        public async Task InsertJob(Job job)
        {
            using var connection = await database.OpenAsync();
            // Values are bound by position, so Identifier fills @p0 and JobType fills @p8; the id
            // column is not written here.
            await Database.Execute(connection,
                "INSERT INTO joblist (identifier, name, startJob, stopJob, roleInSystem, connectedUnits, dataSize_kB, dataTablesExist, type) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                job.Identifier, job.Name, job.StartDateTime, job.StopDateTime, job.RoleInSystem, job.ConnectedUnits, job.DataSizeKb, job.DataTablesExist, job.JobType);
        }

        /// <summary>
        /// Each call opens and disposes its own connection, command and reader, and buffers every
        /// row into a list, so the connection is closed before callers enumerate the result.
        /// </summary>
        private async Task<IEnumerable<Job>> Read(string sql, params object[] values)
        {
            var jobs = new List<Job>();
            using var connection = await database.OpenAsync();
            using var command = Database.Command(connection, sql, values);
            using var reader = await command.ExecuteReaderAsync();
            while (await reader.ReadAsync())
            {
                // Text columns use "as string", so a NULL becomes null; the integer columns go
                // through Convert.ToInt32, which accepts any numeric type the provider returns but
                // throws on DBNull, so those columns must hold a value.
                jobs.Add(new Job
                {
                    Id = Convert.ToInt32(reader.GetValue(0)),
                    Identifier = reader.GetValue(1) as string,
                    Name = reader.GetValue(2) as string,
                    StartDateTime = ReadDateTime(reader, 3),
                    StopDateTime = ReadDateTime(reader, 4),
                    RoleInSystem = reader.GetValue(5) as string,
                    ConnectedUnits = Convert.ToInt32(reader.GetValue(6)),
                    DataSizeKb = Convert.ToInt32(reader.GetValue(7)),
                    DataTablesExist = reader.GetValue(8) as string,
                    JobType = Convert.ToInt32(reader.GetValue(9)),
                });
            }
            return jobs;
        }

        private static DateTime? ReadDateTime(DbDataReader reader, int i)
        {
            // A NULL start or stop time becomes null instead of reaching GetDateTime, which would
            // throw on DBNull.
            return reader.IsDBNull(i) ? null : reader.GetDateTime(i);
        }
    }
}

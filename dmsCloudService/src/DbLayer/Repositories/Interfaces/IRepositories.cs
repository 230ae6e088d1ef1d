/*
 * Declares the asynchronous repository contracts over the job list and the per-job unit, channel
 * and data tables. Units are addressed by the job's identifier, while channels and samples are
 * addressed by the identifier and the unit's connection. These match the table names that Database
 * builds.
 */
using dmsCloudService.DbLayer.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace dmsCloudService.DbLayer.Repositories.Interfaces
{
    public interface IJobRepository
    {
        Task<IEnumerable<Job>> GetAllJobs();
        Task<IEnumerable<Job>> GetAllJobsDescendingOrder();
        Task<IEnumerable<Job>> GetJobsByIdentifiersDescendingOrder(IEnumerable<string> identifiers);
        Task<Job> GetJobByIdentifier(string identifier);
        Task InsertJob(Job job);
    }

    public interface IUnitRepository
    {
        Task<IEnumerable<Unit>> GetUnitsByJobIdentifier(string identifier);
        /// <summary>
        /// Returns the units of every job; UnitsCache keeps the mapped result.
        /// </summary>
        Task<IEnumerable<Unit>> GetAllUnits();
        Task InsertUnits(string identifier, IEnumerable<Unit> units);
    }

    public interface IChannelRepository
    {
        Task<IEnumerable<Channel>> GetChannels(string identifier, string connection);
        Task InsertChannels(string identifier, string connection, IEnumerable<Channel> channels);
    }

    /// <summary>
    /// The data tables: one row per sample time, one column per channel.
    /// </summary>
    public interface IAggregationRepository
    {
        Task<IEnumerable<ChannelValue>> GetChannelValues(string identifier, string connection, string channelName);
        /// <summary>
        /// Each row pairs a sample time with one value per channel name, in the order of
        /// channelNames.
        /// </summary>
        Task InsertRows(string identifier, string connection, IList<string> channelNames, IEnumerable<KeyValuePair<DateTime, double?[]>> rows);
        Task DropJobTables(string identifier, IEnumerable<string> connections);
    }
}

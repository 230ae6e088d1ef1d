/*
 * Imports jobs from the DMS Cloud into the local database. ImportJobsFromCloudAsync records a
 * state per job in the shared ImportMonitor and returns at once, while a background task runs
 * Import for each job in turn. Import fetches the cloud job and its channel data, creates the unit
 * table and each unit's channel and data tables, and inserts the joblist row last. On failure or
 * cancellation it drops the tables it made and records the outcome in the job's state.
 */
using dmsCloudService.ApiClient;
using dmsCloudService.DbLayer.Entities;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Responses;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace dmsCloudService.Services
{
    /// <summary>
    /// Downloads cloud jobs into the local database (joblist row, unit, channel and data tables),
    /// one after another in the background, each with its progress in the import monitor.
    /// </summary>
    public class DataImportService : IDataImportService
    {
        // joblist.type of an imported job: Constants.JOBTYPE_IMPORTED, the numbering dravevo.DB reads
        private const int JobImportedFromCloud = 1;

        private readonly IJobRepository jobRepository;
        private readonly IUnitRepository unitRepository;
        private readonly IChannelRepository channelRepository;
        private readonly IAggregationRepository aggregationRepository;
        private readonly IDmsCloudApiClient dmsCloudApiClient;
        private readonly ExportMonitor exportMonitor;
        private readonly ImportMonitor importMonitor;
        private readonly ILogger<DataImportService> log;

        public DataImportService(IJobRepository jobRepository, IUnitRepository unitRepository, IChannelRepository channelRepository,
            IAggregationRepository aggregationRepository, IDmsCloudApiClient dmsCloudApiClient, ExportMonitor exportMonitor,
            ImportMonitor importMonitor, ILogger<DataImportService> log)
        {
            this.jobRepository = jobRepository;
            this.unitRepository = unitRepository;
            this.channelRepository = channelRepository;
            this.aggregationRepository = aggregationRepository;
            this.dmsCloudApiClient = dmsCloudApiClient;
            this.exportMonitor = exportMonitor;
            this.importMonitor = importMonitor;
            this.log = log;
        }

        public Task<ImportResponse> ImportJobsFromCloudAsync(List<ImportJobResponse> jobs)
        {
            // Each state is put in the monitor before the background task starts, so callers see
            // every job as InProgress right away; a repeated identifier replaces the earlier entry
            // in the monitor, but both are still run.
            var states = new List<ImportJobStatusResponse>();
            foreach (var job in jobs ?? new List<ImportJobResponse>())
            {
                var state = new ImportJobStatusResponse
                {
                    Identifier = job.Identifier,
                    Name = job.Name,
                    Status = ImportStatus.InProgress,
                    CancellationTokenSource = new CancellationTokenSource(),
                };
                importMonitor.ImportResponse.Jobs[job.Identifier] = state;
                states.Add(state);
            }
            // one job after another: the jobs share the API client, whose every call sets its default headers
            _ = Task.Run(async () =>
            {
                // Jobs run strictly in order, and a cancelled job still gets its turn and stops at
                // its first cancellation check.
                foreach (var state in states)
                {
                    await Import(state.Identifier, state);
                }
            });
            // The shared monitor response is returned, so its Jobs hold these states together with
            // any entries it already had.
            return Task.FromResult(importMonitor.ImportResponse);
        }

        private async Task Import(string identifier, ImportJobStatusResponse state)
        {
            var token = state.CancellationTokenSource.Token;
            var connections = new List<string>();
            // Set just before the first table is created, so only failures from then on drop
            // tables.
            var tablesCreated = false;
            try
            {
                // An existing joblist row stops the import before anything is written, and as no
                // tables were created, the catch leaves the local job alone.
                if (await jobRepository.GetJobByIdentifier(identifier) != null)
                {
                    throw new InvalidOperationException("The job is already in the database");
                }
                var cloudJob = await dmsCloudApiClient.GetJobByIdentifierShort(identifier, exportMonitor.AccessToken, exportMonitor.Headers)
                    ?? throw new InvalidOperationException("The job is not in the DMS Cloud");
                var data = (await dmsCloudApiClient.GetJobChannelData(cloudJob.Id, exportMonitor.AccessToken, exportMonitor.Headers))?.ToList()
                    ?? throw new InvalidOperationException("The DMS Cloud sent no data of the job");
                // The first cancellation check comes after the existence check and the download.
                token.ThrowIfCancellationRequested();

                // One group per unit connection, in the order the connections first appear in the
                // data.
                var units = data.GroupBy(c => c.UnitConnection).ToList();
                tablesCreated = true;
                // A unit's names are taken from the first channel of its group.
                await unitRepository.InsertUnits(identifier, units.Select(c => new Unit { Connection = c.Key, Name = c.First().UnitName, NameUser = c.First().UnitNameUser }));
                // bytes of the data rows: ID int, DateTime datetime and a real a channel
                long dataSize = 0;
                foreach (var unit in units)
                {
                    token.ThrowIfCancellationRequested();
                    // The connection is recorded before its tables are created, so a failure part
                    // way through a unit still drops that unit's tables.
                    connections.Add(unit.Key);
                    var channels = unit.ToList();
                    await channelRepository.InsertChannels(identifier, unit.Key, channels.Select(c => new Channel { Name = c.Name, NameUser = c.NameUser, Unit = c.Unit }));

                    // one row per sample time, one column per channel
                    var rows = new SortedDictionary<DateTime, double?[]>();
                    // Merges the channels into rows: each distinct time is one row, column i is
                    // channel i, and a channel without a sample at that time leaves null. Example:
                    // channel 0 at t1 and t2 and channel 1 at t2 give t1 [v, null] and t2 [v, v];
                    // the SortedDictionary keeps rows in time order.
                    for (int i = 0; i < channels.Count; i++)
                    {
                        for (int k = 0; k < channels[i].Times.Count; k++)
                        {
                            if (!rows.TryGetValue(channels[i].Times[k], out var row))
                            {
                                rows[channels[i].Times[k]] = row = new double?[channels.Count];
                            }
                            // Values[k] belongs to Times[k]; a time repeated within one channel
                            // keeps its last value.
                            row[i] = channels[i].Values[k];
                        }
                    }
                    await aggregationRepository.InsertRows(identifier, unit.Key, channels.Select(c => c.Name).ToList(), rows);
                    // Estimated bytes per row: 4 for the int ID, 8 for the datetime and 4 per
                    // channel. Example: 1000 rows with 3 channels add 1000 × 24 = 24000.
                    dataSize += rows.Count * (4 + 8 + 4 * channels.Count);
                    // Finished units out of units plus one, leaving the last share for the joblist
                    // row: with 3 units progress goes 25, 50, 75, then 100 after the insert.
                    state.Progress = connections.Count * 100 / (units.Count + 1);
                }
                // The last cancellation check before the job is listed; a cancel during a unit's
                // inserts is seen here or at the next unit.
                token.ThrowIfCancellationRequested();

                // The joblist row is written last, so the job is only listed once all its tables
                // are filled; the size is divided by 1000 into kB.
                await jobRepository.InsertJob(new Job
                {
                    Identifier = identifier,
                    Name = cloudJob.Name,
                    StartDateTime = cloudJob.StartTime,
                    StopDateTime = cloudJob.StopTime,
                    RoleInSystem = "PrimaryServer",
                    ConnectedUnits = units.Count,
                    DataSizeKb = (int)(dataSize / 1000),
                    DataTablesExist = "True",
                    JobType = JobImportedFromCloud,
                });
                state.Progress = 100;
                state.Status = ImportStatus.Completed;
            }
            catch (Exception ex)
            {
                log.LogError(ex, "Import of job {Identifier} ended", identifier);
                if (tablesCreated)
                {
                    // Drops the job's tables for the connections reached so far.
                    await aggregationRepository.DropJobTables(identifier, connections);
                }
                // Only ThrowIfCancellationRequested's OperationCanceledException marks the job
                // Cancelled; any other exception marks it Failed, and the message is kept in the
                // state either way.
                state.Status = ex is OperationCanceledException ? ImportStatus.Cancelled : ImportStatus.Failed;
                state.Message = ex.Message;
            }
        }
    }
}

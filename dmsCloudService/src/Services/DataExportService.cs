/*
 * Checks export requests and uploads local job data to the DMS Cloud. ValidateExportRequest reads
 * joblist, the unit tables and the current export settings to collect problems.
 * ExportJobChannelData then works job by job on the selected channels, using the token and headers
 * held in ExportMonitor and writing progress into the monitor's per-job state, whose pause and
 * completed flags it also reads. GetDatabaseInfo reports the provider and totals from joblist.
 */
using dmsCloudService.ApiClient;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Common.Enums;
using dmsCloudService.DbLayer;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using dmsCloudService.Services.Encapsulation;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Responses;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace dmsCloudService.Services
{
    /// <summary>
    /// Uploads the channel data of local jobs to their cloud jobs, with the progress kept in the
    /// export monitor.
    /// </summary>
    public class DataExportService : IDataExportService
    {
        private readonly IJobRepository jobRepository;
        private readonly IUnitRepository unitRepository;
        private readonly IAggregationRepository aggregationRepository;
        private readonly IDmsCloudApiClient dmsCloudApiClient;
        private readonly IJobService jobService;
        private readonly ExportMonitor exportMonitor;
        private readonly Database database;
        private readonly ILogger<DataExportService> log;

        public DataExportService(IJobRepository jobRepository, IUnitRepository unitRepository, IAggregationRepository aggregationRepository,
            IDmsCloudApiClient dmsCloudApiClient, IJobService jobService, ExportMonitor exportMonitor, Database database, ILogger<DataExportService> log)
        {
            this.jobRepository = jobRepository;
            this.unitRepository = unitRepository;
            this.aggregationRepository = aggregationRepository;
            this.dmsCloudApiClient = dmsCloudApiClient;
            this.jobService = jobService;
            this.exportMonitor = exportMonitor;
            this.database = database;
            this.log = log;
        }

        /// <summary>
        /// Every job must be in the database with its data tables and units, and not every unit
        /// may be set to None.
        /// </summary>
        public async Task<(bool, List<string>)> ValidateExportRequest(ExportJobDataRequest request)
        {
            var messages = new List<string>();
            // A null request or a null list counts as empty, giving the message below instead of
            // throwing.
            var identifiers = request?.JobIdentifiers?.ToList() ?? new List<string>();
            if (identifiers.Count == 0)
            {
                messages.Add("No job was selected for export");
            }

            // The settings are only used to find units set to None.
            var settings = exportMonitor.GetCurrentExportSetting();
            foreach (var identifier in identifiers)
            {
                var job = await jobRepository.GetJobByIdentifier(identifier);
                if (job == null)
                {
                    messages.Add($"Job '{identifier}' is not in the database");
                    // A missing job gets one message and none of the checks below.
                    continue;
                }
                // DataTablesExist is text: "True", "true" or "TRUE" pass, and any other value,
                // null included, adds a message.
                if (!string.Equals(job.DataTablesExist, "true", StringComparison.OrdinalIgnoreCase))
                {
                    messages.Add($"Job '{job.Name}' has no data tables");
                }
                var units = await unitRepository.GetUnitsByJobIdentifier(identifier);
                if (!units.Any())
                {
                    messages.Add($"Job '{job.Name}' has no units");
                }
                else if (units.All(u => settings?.Units?.Any(s => s.Connection == u.Connection && s.None) == true))
                {
                    messages.Add($"Every unit of job '{job.Name}' is set to None in the export settings");
                }
            }
            // All messages are collected rather than stopping at the first, and the request is
            // valid only when there are none.
            return (messages.Count == 0, messages);
        }

        /// <summary>
        /// Per job: finds or creates the cloud job, uploads each channel's samples, then gives the
        /// cloud job its stop time. A paused job waits; a stopped or cancelled job ends. A failure
        /// marks the job failed and is kept in the monitor's errors.
        /// </summary>
        public async Task ExportJobChannelData(List<ExportChannel> channels, string licenseId, Guid companyId)
        {
            // The token is read once, so a new token stored in the monitor during this run is not
            // used by it.
            var accessToken = exportMonitor.AccessToken;
            var headers = exportMonitor.Headers;

            // Jobs are handled one at a time, in the order their first channel appears in the
            // list.
            foreach (var group in channels.GroupBy(c => c.JobIdentifier))
            {
                // An existing entry for the job is reused and only its counters are reset, so a
                // completed flag already on it makes the loop below stop at its first channel.
                var state = exportMonitor.Jobs.GetOrAdd(group.Key, _ => new ExportJobResponse(false, false));
                state.ChannelsTotal = group.Count();
                state.ChannelsExported = 0;
                try
                {
                    // The local row is only needed when the cloud has no such job; if it is
                    // missing too, the property access throws and the catch marks the job failed.
                    var job = await jobRepository.GetJobByIdentifier(group.Key);
                    // Looking up first reuses a cloud job from an earlier export instead of
                    // creating another; a null from both calls ends in the exception.
                    var cloudJob = await dmsCloudApiClient.GetJobByIdentifierShort(group.Key, accessToken, headers)
                        ?? await dmsCloudApiClient.CreateJob(new JobShortResponse { Identifier = job.Identifier, Name = job.Name, StartTime = job.StartDateTime, LicenseId = licenseId, JobType = JobType.GeneralExport },
                            companyId, accessToken, headers)
                        ?? throw new InvalidOperationException("The DMS Cloud did not create the job");

                    foreach (var channel in group)
                    {
                        // Polls every 500 ms while paused; marking the job completed during a
                        // pause ends the wait.
                        while (state.IsPaused && !state.IsCompleted)
                        {
                            await Task.Delay(500);
                        }
                        // Completed set from outside stops the job: the remaining channels are
                        // skipped.
                        if (state.IsCompleted)
                        {
                            break;
                        }
                        // All samples of the channel are read at once; Times and Values are built
                        // as parallel lists, so index k of each is the same sample.
                        var values = (await aggregationRepository.GetChannelValues(group.Key, channel.UnitConnection, channel.Channel.Name)).ToList();
                        var data = new JobChannelData
                        {
                            UnitConnection = channel.UnitConnection,
                            UnitName = channel.UnitName,
                            UnitNameUser = channel.UnitNameUser,
                            Name = channel.Channel.Name,
                            NameUser = channel.Channel.NameUser,
                            Unit = channel.Channel.Unit,
                            Times = values.Select(c => c.DateTime).ToList(),
                            Values = values.Select(c => c.Value).ToList(),
                        };
                        // A refused upload throws, so the rest of this job's channels are not
                        // sent, while the next job still runs.
                        if (!await dmsCloudApiClient.UploadChannelData(cloudJob.Id, data, accessToken, headers))
                        {
                            throw new InvalidOperationException($"The DMS Cloud refused the data of channel '{channel.Channel.Name}' of unit '{channel.UnitConnection}'");
                        }
                        // Counted only after the cloud accepted the data, so ChannelsExported
                        // against ChannelsTotal shows progress.
                        state.ChannelsExported++;
                    }

                    // When the loop stopped on completed, the stop time is not set.
                    if (!state.IsCompleted)
                    {
                        await jobService.UpdateCloudJobStopTimeOnCompletion(group.Key, accessToken);
                        state.IsCompleted = true;
                    }
                }
                catch (Exception ex)
                {
                    log.LogError(ex, "Export of job {Identifier} failed", group.Key);
                    state.IsFailed = true;
                    state.IsCompleted = true;
                    // Each failed job adds an error with its identifier in the header and the
                    // exception message.
                    exportMonitor.AddErrorResponse("SystemError", new ErrorResponse
                    {
                        Type = ErrorResponseType.SystemError,
                        Header = $"Export of job '{group.Key}' failed",
                        Messages = new List<string> { ex.Message }
                    });
                }
            }
        }

        /// <summary>
        /// The database the service works on, with its number of jobs and their data size; null
        /// when it can't be read.
        /// </summary>
        public async Task<object> GetDatabaseInfo()
        {
            try
            {
                // The connection is opened for its DataSource and Database names; GetAllJobs opens
                // one of its own.
                using var connection = await database.OpenAsync();
                var jobs = (await jobRepository.GetAllJobs()).ToList();
                return new DatabaseInfoResponse
                {
                    Provider = database.IsSqlite ? "Sqlite" : "SqlServer",
                    DataSource = connection.DataSource,
                    Database = connection.Database,
                    Jobs = jobs.Count,
                    DataSizeKb = jobs.Sum(c => c.DataSizeKb),
                };
            }
            catch (Exception ex)
            {
                log.LogError(ex, "Database can not be read");
                // Null is the only sign to the caller that the database could not be read.
                return null;
            }
        }
    }
}

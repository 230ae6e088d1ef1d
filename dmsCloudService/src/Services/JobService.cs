/*
 * Builds job views for callers by reading local job records from the repositories, mapping them to
 * JobResponse, and filling in status flags. The flags come from ExportMonitor, the unit export
 * settings and the cloud copy of each job, which is fetched with the monitor's access token and
 * headers. Cloud jobs are also listed as import jobs and marked Completed when a matching local
 * job has finished. A local stop time can be pushed to a cloud job that still lacks one. GetJobs
 * raises JobsListStatusesRequested on a background task after mapping, so subscribers receive the
 * listed identifiers asynchronously.
 */
using dmsCloudService.ApiClient;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Common.Enums;
using dmsCloudService.DbLayer.Repositories.Interfaces;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Responses;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Monitors;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Attribute = dmsCloudService.Common.Models.Attribute;
using dmsCloudService.Services.Settings;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using System;

namespace dmsCloudService.Services
{
    /// <summary>
    /// Combines repository data with live export state; several methods wait synchronously on task
    /// results, so callers on those paths block until the repository and cloud calls finish.
    /// </summary>
    public class JobService : IJobService
    {
        private readonly IJobRepository jobRepository;
        private readonly IUnitRepository unitRepository;
        private readonly IChannelRepository channelRepository;
        private readonly IAggregationRepository aggregationRepository;
        private readonly IDmsCloudApiClient dmsCloudApiClient;
        private readonly IAuthApiClient authApiClient;
        /// <summary>
        /// Shared export state: per-job failed, started and paused flags, the current export
        /// setting, and the access token and headers used for every cloud call except
        /// UpdateCloudJobStopTimeOnCompletion's token.
        /// </summary>
        private readonly ExportMonitor exportMonitor;
        /// <summary>
        /// Read only for AvailableLicenses when naming licenses in the paged cloud listing.
        /// </summary>
        private readonly ImportMonitor importMonitor;
        private readonly IMapper mapper;
        private readonly ILogger<IJobService> log;

        public JobService(
            IJobRepository jobRepository,
            IUnitRepository unitRepository,
            IChannelRepository channelRepository,
            IAggregationRepository aggregationRepository,
            IDmsCloudApiClient dmsCloudApiClient,
            IAuthApiClient authApiClient,
            ExportMonitor exportMonitor,
            ImportMonitor importMonitor,
            IMapper mapper,
            ILogger<IJobService> log)
        {
            this.jobRepository = jobRepository;
            this.unitRepository = unitRepository;
            this.channelRepository = channelRepository;
            this.aggregationRepository = aggregationRepository;
            this.dmsCloudApiClient = dmsCloudApiClient;
            this.authApiClient = authApiClient;
            this.exportMonitor = exportMonitor;
            this.importMonitor = importMonitor;
            this.mapper = mapper;
            this.log = log;
        }

        /// <summary>
        /// Raised by GetJobs with the identifiers of the jobs it just listed; handlers run on a
        /// thread-pool task, not on the caller's thread.
        /// </summary>
        public event EventHandler<IEnumerable<string>> JobsListStatusesRequested;

        public async Task<IEnumerable<JobResponse>> GetJobs()
        {
            log.LogWarning("GetJobs: fetching all jobs from repository");
            var jobs = await jobRepository.GetAllJobsDescendingOrder();
            // A null or empty repository result returns an empty sequence, and in that case the
            // event is never raised.
            if (jobs == null || jobs.Count() == 0)
            {
                log.LogWarning("GetJobs: no jobs found in repository");
                return Enumerable.Empty<JobResponse>();
            }
            log.LogWarning("GetJobs: found {Count} jobs, identifiers: {Identifiers}",
                jobs.Count(), string.Join(", ", jobs.Select(c => c.Identifier)));

            var result = mapper.Map<IEnumerable<JobResponse>>(jobs);

            // The task is discarded, so GetJobs returns without waiting for handlers, and an
            // exception thrown by a handler does not reach the caller.
            _ = Task.Run(() =>
            {
                JobsListStatusesRequested?.Invoke(this, jobs.Select(c => c.Identifier));
            });

            return result;
        }

        /// <summary>
        /// Iterator method: nothing in the body runs until the caller enumerates, and each job's
        /// statuses, including one cloud request per job, are computed as that item is reached.
        /// Enumerating twice repeats the query and all cloud calls. Null loads all jobs, while an
        /// empty list yields nothing.
        /// </summary>
        public IEnumerable<JobResponse> GetJobsWithStatuses(IEnumerable<string> jobIdentifiers = null)
        {
            log.LogWarning("GetJobsWithStatuses: called with identifiers={Identifiers}",
                jobIdentifiers == null ? "null (all jobs)" : string.Join(", ", jobIdentifiers));

            IEnumerable<dmsCloudService.DbLayer.Entities.Job> jobs;
            if (jobIdentifiers == null)
            {
                jobs = jobRepository.GetAllJobsDescendingOrder().Result;
            }
            else if (jobIdentifiers.Count() == 0)
            {
                jobs = Enumerable.Empty<dmsCloudService.DbLayer.Entities.Job>();
            }
            else
            {
                jobs = jobRepository.GetJobsByIdentifiersDescendingOrder(jobIdentifiers).Result;
            }

            log.LogWarning("GetJobsWithStatuses: found {Count} jobs from repository", jobs.Count());

            var result = mapper.Map<IEnumerable<JobResponse>>(jobs);
            var setting = exportMonitor.GetCurrentExportSetting();
            foreach (var job in result)
            {
                yield return GetJobWithStatuses(job);
            }
        }

        public async Task<JobResponse> GetByIdentifier(string jobIdentifier)
        {
            log.LogWarning("GetByIdentifier: fetching job with identifier={Identifier}", jobIdentifier);
            var job = await jobRepository.GetJobByIdentifier(jobIdentifier);
            log.LogWarning("GetByIdentifier: job found={Found}, name={Name}", job != null, job?.Name);
            return mapper.Map<JobResponse>(job);
        }

        public async Task<JobResponse> GetByIdentifierWithStatuses(string jobIdentifier)
        {
            log.LogWarning("GetByIdentifierWithStatuses: fetching job with identifier={Identifier}", jobIdentifier);
            var job = await jobRepository.GetJobByIdentifier(jobIdentifier);
            log.LogWarning("GetByIdentifierWithStatuses: job found={Found}, name={Name}", job != null, job?.Name);
            // If no job matches, the mapped response may be null, and it is returned as is
            // without reading statuses.
            var response = mapper.Map<JobResponse>(job);
            return response == null ? null : GetJobWithStatuses(response);
        }

        /// <summary>
        /// Sets the status flags on the given instance and returns that same object, so callers see
        /// the changes on their reference.
        /// </summary>
        private JobResponse GetJobWithStatuses(JobResponse job)
        {
            log.LogWarning("GetJobWithStatuses: processing job identifier={Identifier}, name={Name}",
                job.Identifier, job.Name);

            job.IsFailed = exportMonitor.IsJobFailed(job.Identifier);
            job.IsStarted = exportMonitor.IsJobStarted(job.Identifier);
            job.IsPaused = exportMonitor.IsJobPaused(job.Identifier);

            log.LogWarning("GetJobWithStatuses: job {Identifier} - IsFailed={IsFailed}, IsStarted={IsStarted}, IsPaused={IsPaused}",
                job.Identifier, job.IsFailed, job.IsStarted, job.IsPaused);

            // Blocks until the repository returns the job's units; the unit loop below needs the
            // complete list.
            var units = unitRepository.GetUnitsByJobIdentifier(job.Identifier).Result;
            log.LogWarning("GetJobWithStatuses: job {Identifier} has {UnitCount} units", job.Identifier, units.Count());

            // Both flags start true, so a job with zero units keeps both true. For example, with
            // units A (setting None) and B (no matching setting), B clears allSettingsNone. A unit
            // whose setting is not None, has AllChannels unselected and zero channels clears
            // allUnitsHaveChannels.
            var allUnitsHaveChannels = true;
            var allSettingsNone = true;
            var setting = exportMonitor.GetCurrentExportSetting();
            foreach (var unit in units)
            {
                // Settings are matched to units by Connection, and the first match wins. When
                // there is no current export setting, every unit takes the else branch below.
                var unitSetting = setting?.Units.FirstOrDefault(c => c.Connection == unit.Connection);
                if (unitSetting != null)
                {
                    if (!unitSetting.None)
                    {
                        allSettingsNone = false;
                        if (!unitSetting.AllChannels.Selected && unitSetting.Channels.Count == 0)
                        {
                            allUnitsHaveChannels = false;
                        }
                    }
                }
                else
                {
                    // A unit with no setting counts as not None, but it does not affect
                    // allUnitsHaveChannels.
                    allSettingsNone = false;
                }
            }

            // Blocking cloud lookup; a null result means the cloud has no such job, which keeps
            // IsCompleted false.
            var cloudJob = dmsCloudApiClient
                .GetJobByIdentifierShort(job.Identifier, exportMonitor.AccessToken, exportMonitor.Headers).Result;

            log.LogWarning("GetJobWithStatuses: job {Identifier} - cloudJob found={Found}, cloudJob.StopTime={StopTime}",
                job.Identifier, cloudJob != null, cloudJob?.StopTime);

            job.AllSettingsNone = allSettingsNone;
            // All four conditions must hold. For example, if the cloud StopTime is set but the
            // export monitor reports the job as started, IsCompleted stays false.
            job.IsCompleted = allUnitsHaveChannels && cloudJob != null && cloudJob.StopTime.HasValue && !job.IsStarted;
            // Always reset to false here, whatever value the mapping produced.
            job.IsDisabled = false;

            log.LogWarning("GetJobWithStatuses: job {Identifier} final state - IsCompleted={IsCompleted}, AllSettingsNone={AllSettingsNone}",
                job.Identifier, job.IsCompleted, job.AllSettingsNone);

            return job;
        }

        /// <summary>
        /// Unlike GetJobsWithStatuses, there is no null or empty shortcut; string.Join throws on a
        /// null jobIdentifiers, so the caller must pass a sequence.
        /// </summary>
        public async Task<IEnumerable<JobResponse>> GetJobsByIdentifiers(IEnumerable<string> jobIdentifiers)
        {
            log.LogWarning("GetJobsByIdentifiers: fetching jobs for identifiers={Identifiers}",
                string.Join(", ", jobIdentifiers));
            var jobs = await jobRepository.GetJobsByIdentifiersDescendingOrder(jobIdentifiers);
            log.LogWarning("GetJobsByIdentifiers: found {Count} jobs", jobs.Count());
            return mapper.Map<IEnumerable<JobResponse>>(jobs);
        }

        /// <summary>
        /// Uses the caller's accessToken but the monitor's headers. It returns true when no update
        /// is needed, and otherwise returns whether the cloud job reports a stop time after the
        /// update.
        /// </summary>
        public async Task<bool> UpdateCloudJobStopTimeOnCompletion(string identifier, string accessToken)
        {
            log.LogWarning("UpdateCloudJobStopTimeOnCompletion: called for identifier={Identifier}", identifier);
            var cloudJob = await dmsCloudApiClient.GetJobByIdentifierShort(identifier, accessToken, exportMonitor.Headers);
            var job = await jobRepository.GetJobByIdentifier(identifier);

            log.LogWarning("UpdateCloudJobStopTimeOnCompletion: identifier={Identifier}, cloudJob found={CloudFound}, cloudJob.StopTime={CloudStopTime}, dmsJob.StopDateTime={DmsStopTime}",
                identifier, cloudJob != null, cloudJob?.StopTime, job?.StopDateTime);

            // An update is sent only when the cloud job exists without a stop time and the local
            // job has one; every other combination falls through to the no-update path.
            if (cloudJob != null && !cloudJob.StopTime.HasValue && job.StopDateTime.HasValue)
            {
                log.LogWarning("UpdateCloudJobStopTimeOnCompletion: updating cloud job {Identifier} with StartDateTime={Start}, StopDateTime={Stop}, Name={Name}",
                    identifier, job.StartDateTime, job.StopDateTime, job.Name);

                await dmsCloudApiClient.UpdateJobById(cloudJob.Id, job.StartDateTime, job.StopDateTime, job.Name,
                    accessToken, exportMonitor.Headers, true);

                // The job is read again from the cloud, so success reflects the stored state
                // rather than the update call itself.
                var result = await dmsCloudApiClient.GetJobByIdentifierShort(identifier, accessToken, exportMonitor.Headers);
                var success = result != null && result.StopTime.HasValue;
                log.LogWarning("UpdateCloudJobStopTimeOnCompletion: identifier={Identifier}, update success={Success}", identifier, success);
                return success;
            }

            log.LogWarning("UpdateCloudJobStopTimeOnCompletion: identifier={Identifier}, no update needed", identifier);
            return true;
        }

        /// <summary>
        /// Cloud jobs become import jobs; one is marked Completed when any local job has the same
        /// identifier and a stop time, and all others keep their mapped status.
        /// </summary>
        public async Task<IEnumerable<ImportJobResponse>> GetCloudJobWithStatuses()
        {
            log.LogWarning("GetCloudJobWithStatuses: fetching cloud jobs");
            var cloudJobs = await dmsCloudApiClient.GetCloudJobsShort(exportMonitor.AccessToken, exportMonitor.Headers);
            log.LogWarning("GetCloudJobWithStatuses: got {Count} cloud jobs", cloudJobs?.Count());

            var importJobs = mapper.Map<IEnumerable<ImportJobResponse>>(cloudJobs);
            var jobs = await jobRepository.GetAllJobs();
            log.LogWarning("GetCloudJobWithStatuses: got {Count} local dms jobs for status matching", jobs.Count());

            foreach (var importJob in importJobs)
            {
                if (jobs.Any(c => c.Identifier == importJob.Identifier && c.StopDateTime.HasValue))
                {
                    importJob.Status = ImportStatus.Completed;
                }
            }

            // Newest StartTime first. The ordering is lazy, so Count() sorts once here and every
            // later enumeration by the caller sorts again.
            var result = importJobs.OrderByDescending(c => c.StartTime);
            log.LogWarning("GetCloudJobWithStatuses: returning {Count} import jobs", result.Count());
            return result;
        }

        /// <summary>
        /// skip and take go to the cloud API, so paging is done remotely and local matching covers
        /// only the returned page.
        /// </summary>
        public async Task<IEnumerable<ImportJobResponse>> GetCloudJobWithStatusesPaged(int skip, int take, IEnumerable<JobType> jobTypes = null)
        {
            log.LogWarning("GetCloudJobWithStatusesPaged: called with skip={Skip}, take={Take}, jobTypes={JobTypes}",
                skip, take, jobTypes != null ? string.Join(",", jobTypes) : "null");

            // A null or empty filter is replaced by the six export job types listed below.
            if (jobTypes == null || !jobTypes.Any())
            {
                jobTypes = new List<JobType>
                {
                    JobType.MultipleExport,
                    JobType.GeneralExport,
                    JobType.NewConnectionExport,
                    JobType.FilesExport,
                    JobType.TransformationExport,
                    JobType.QueryExport,
                };
                log.LogWarning("GetCloudJobWithStatusesPaged: using default jobTypes={JobTypes}",
                    string.Join(",", jobTypes));
            }

            var cloudJobs = await dmsCloudApiClient.GetCloudJobsShortPaged(jobTypes, skip, take, exportMonitor.AccessToken, exportMonitor.Headers);
            // An empty page returns early, so the local job list is not loaded for it.
            if (cloudJobs == null || !cloudJobs.Any())
            {
                log.LogWarning("GetCloudJobWithStatusesPaged: no cloud jobs returned");
                return Enumerable.Empty<ImportJobResponse>();
            }
            log.LogWarning("GetCloudJobWithStatusesPaged: got {Count} cloud jobs", cloudJobs.Count());

            var importJobs = mapper.Map<IEnumerable<ImportJobResponse>>(cloudJobs);
            var jobs = await jobRepository.GetAllJobs();
            log.LogWarning("GetCloudJobWithStatusesPaged: got {Count} local dms jobs for status matching", jobs.Count());

            foreach (var importJob in importJobs)
            {
                // Uses the name of the matching available license, or falls back to the raw
                // LicenseId when none matches.
                importJob.LicenseName = importMonitor.AvailableLicenses.Any(c => c.LicenseId == importJob.LicenseId) ?
                    importMonitor.AvailableLicenses.First(c => c.LicenseId == importJob.LicenseId).Name : importJob.LicenseId;
                foreach (var job in jobs)
                {
                    if (job.Identifier == importJob.Identifier)
                    {
                        // DataTablesExist is compared as lowercase text, so "True" and "true" both
                        // count. A stopped job with any other value keeps its mapped status, and
                        // LocalJobType is copied only when the job is marked Completed.
                        if (job.StopDateTime.HasValue && job.DataTablesExist.ToLower() == "true")
                        {
                            importJob.Status = ImportStatus.Completed;
                            importJob.LocalJobType = job.JobType;
                        }
                    }
                }
            }

            // Sorting applies only within the page returned by the cloud, not across pages.
            var result = importJobs.OrderByDescending(c => c.StartTime);
            log.LogWarning("GetCloudJobWithStatusesPaged: returning {Count} import jobs", result.Count());
            return result;
        }
    }
}

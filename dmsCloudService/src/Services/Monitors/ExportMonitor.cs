/*
 * Holds the shared export state and pushes export status to the SignalR clients. The constructor
 * reads the licence id, adds it to the cloud headers when present, and starts with a failed
 * licence result until a check replaces it. StartExport pushes a status and starts a one-second
 * timer that keeps pushing the export id and paused flag; UpdateExportStatus and UpdateExportJobs
 * stop it. Errors, ExportChannels and the timer field are guarded by one lock, while ExportId and
 * the job flags are set without it.
 */
using dmsCloudService.Hubs;
using dmsCloudService.Services.Encapsulation;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Responses;
using dmsCloudService.Services.Settings;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace dmsCloudService.Services.Monitors
{
    /// <summary>
    /// State of the export across requests (a singleton): the cloud token, company and licence
    /// found at start, the current export settings, the jobs and channels of the running export
    /// and its errors. While an export runs a timer pushes its status to the clients.
    /// </summary>
    public class ExportMonitor
    {
        private readonly IHubContext<NotificationsHub> hub;
        /// <summary>
        /// Guards Errors, ExportChannels and the timer field; Jobs is a concurrent dictionary and
        /// is read without this lock.
        /// </summary>
        private readonly object sync = new object();
        private ExportSettings currentExportSetting;
        /// <summary>
        /// Created by StartExport and disposed by StopTimer; null while no periodic push runs.
        /// </summary>
        private Timer timer;

        public ExportMonitor(IConfiguration configuration, IHubContext<NotificationsHub> hub)
        {
            this.hub = hub;
            LicenseId = configuration["DmsCloud:LicenseId"] ?? string.Empty;
            Headers = new Dictionary<string, string>();
            // An empty licence id adds no LicenseId header.
            if (LicenseId != string.Empty)
            {
                Headers["LicenseId"] = LicenseId;
            }
            // No export until the cloud has accepted the licence
            LicenseResponse = new LicenseCheckResponse
            {
                IsSuccessful = false,
                Error = new ErrorResponse { Type = ErrorResponseType.SystemError, Header = "Export can not be started", Messages = new List<string> { "The licence has not been checked" } }
            };
        }

        // headers sent with every cloud call
        public IDictionary<string, string> Headers { get; }
        public string AccessToken { get; set; }
        public LicenseCheckResponse LicenseResponse { get; set; }
        public bool IsCompanyNotActivated { get; set; }
        public string LicenseId { get; set; }
        public Guid CompanyId { get; set; }
        public List<ErrorResponse> Errors { get; } = new List<ErrorResponse>();
        public ConcurrentDictionary<string, ExportJobResponse> Jobs { get; set; } = new ConcurrentDictionary<string, ExportJobResponse>();
        public Guid ExportId { get; set; }
        public List<ExportChannel> ExportChannels { get; } = new List<ExportChannel>();

        /// <summary>
        /// key: the group of the error (e.g. "SystemError"); an error already kept is not added again.
        /// </summary>
        public void AddErrorResponse(string key, ErrorResponse error)
        {
            lock (sync)
            {
                // Two errors count as the same when their headers match and their messages match
                // element by element in order; Type is not compared.
                if (!Errors.Any(c => c.Header == error.Header && c.Messages.SequenceEqual(error.Messages)))
                {
                    Errors.Add(error);
                }
            }
        }

        public ExportSettings GetCurrentExportSetting()
        {
            return currentExportSetting;
        }

        public void SetCurrentExportSetting(ExportSettings settings)
        {
            currentExportSetting = settings;
        }

        public bool IsExportStarted()
        {
            // ExportId doubles as the running flag, and CompleteExport resets it to Guid.Empty.
            return ExportId != Guid.Empty;
        }

        public bool IsJobFailed(string jobIdentifier)
        {
            return Jobs.TryGetValue(jobIdentifier, out var job) && job.IsFailed;
        }

        public bool IsJobStarted(string jobIdentifier)
        {
            // A job counts as started only while an export runs and the job is known and not
            // completed.
            return IsExportStarted() && Jobs.TryGetValue(jobIdentifier, out var job) && !job.IsCompleted;
        }

        public bool IsJobPaused(string jobIdentifier)
        {
            return Jobs.TryGetValue(jobIdentifier, out var job) && job.IsPaused && !job.IsCompleted;
        }

        public void StartExport(ExportResponse response)
        {
            Push(response);
            lock (sync)
            {
                // The ??= inside the lock keeps a repeated StartExport from creating a second
                // timer; the first tick comes after 1000 ms and then every 1000 ms.
                timer ??= new Timer(_ => Push(new ExportResponse { ExportId = ExportId, IsPaused = AllChannelsPaused() }), null, 1000, 1000);
            }
        }

        /// <summary>
        /// Ends the export: the jobs not yet done are stopped (cancelled) or left as they are.
        /// </summary>
        public void CompleteExport(bool cancelled)
        {
            // Only unfinished jobs change: cancelled true marks them stopped, false completes them
            // without the stop flag, and completed jobs keep their flags.
            foreach (var job in Jobs.Values.Where(c => !c.IsCompleted))
            {
                job.IsStopped = cancelled;
                job.IsCompleted = true;
            }
            lock (sync)
            {
                ExportChannels.Clear();
            }
            // CompleteExport does not stop the timer; UpdateExportJobs stops it right after
            // calling this.
            ExportId = Guid.Empty;
        }

        public void UpdateExportStatus(ExportResponse response)
        {
            // The timer is stopped before the push, so clients get no further periodic status
            // until StartExport creates a new timer.
            StopTimer();
            Push(response);
        }

        public void StopExport(string jobIdentifier)
        {
            // A finished or unknown job keeps its flags, but its channels are still removed below.
            if (Jobs.TryGetValue(jobIdentifier, out var job) && !job.IsCompleted)
            {
                job.IsStopped = true;
                job.IsCompleted = true;
            }
            lock (sync)
            {
                ExportChannels.RemoveAll(c => c.JobIdentifier == jobIdentifier);
            }
        }

        public void PauseExport(ExportResponse response)
        {
            // Every unfinished job is marked paused; completed jobs keep IsPaused as it was.
            foreach (var job in Jobs.Values.Where(c => !c.IsCompleted))
            {
                job.IsPaused = true;
            }
            Push(response);
        }

        public bool AllChannelsPaused()
        {
            var open = Jobs.Values.Where(c => !c.IsCompleted).ToList();
            // With no open jobs this is false; with open job A paused and B running it is also
            // false.
            return open.Count > 0 && open.All(c => c.IsPaused);
        }

        /// <summary>
        /// Drops the channels of finished jobs; once every job is done the export ends.
        /// </summary>
        public void UpdateExportJobs()
        {
            lock (sync)
            {
                // Channels whose job is unknown or completed are dropped: with A completed and C
                // unknown their channels go, while running job B's stay.
                ExportChannels.RemoveAll(c => !Jobs.TryGetValue(c.JobIdentifier, out var job) || job.IsCompleted);
            }
            // All on an empty Jobs is true, so with no jobs at all the export completes and the
            // timer stops.
            if (Jobs.Values.All(c => c.IsCompleted))
            {
                CompleteExport(false);
                StopTimer();
            }
        }

        private void StopTimer()
        {
            lock (sync)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        private void Push(ExportResponse response)
        {
            // The send is not awaited, so callers and timer ticks return without waiting for
            // delivery; each push carries the whole Jobs dictionary as a second argument.
            hub.Clients.All.SendAsync("ExportStatus", response, Jobs);
        }
    }
}

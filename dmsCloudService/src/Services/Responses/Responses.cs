/*
 * Defines the data shapes the services return and the monitors keep: job listings, cloud jobs
 * offered for import and their import progress, export status per job, units, errors, the licence
 * check result, database statistics and a file payload. The classes only carry data. ExportMonitor
 * keeps ExportJobResponse instances in its Jobs dictionary and changes their flags as jobs finish,
 * pause or stop, while the licence service and the monitor build the ErrorResponse and
 * LicenseCheckResponse values.
 */
using dmsCloudService.Common.Enums;
using dmsCloudService.Services.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Serialization;
using System.Threading;

namespace dmsCloudService.Services.Responses
{
    public class JobResponse
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public DateTime? StartDateTime { get; set; }
        public DateTime? StopDateTime { get; set; }
        /// <summary>
        /// Held as a plain int here, while ImportJobResponse uses the JobType enum.
        /// </summary>
        public int JobType { get; set; }
        public bool IsFailed { get; set; }
        public bool IsStarted { get; set; }
        public bool IsPaused { get; set; }
        public bool AllSettingsNone { get; set; }
        public bool IsCompleted { get; set; }
        public bool IsDisabled { get; set; }
    }

    /// <summary>
    /// A cloud job offered for import, with its local state.
    /// </summary>
    public class ImportJobResponse
    {
        public int Id { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? StopTime { get; set; }
        public string LicenseId { get; set; }
        public string LicenseName { get; set; }
        public JobType JobType { get; set; }
        public ImportStatus Status { get; set; }
        // the local job's type (joblist.type) once it is in the database
        public int? LocalJobType { get; set; }
    }

    public class ImportResponse
    {
        /// <summary>
        /// A concurrent dictionary lets entries be added and updated while other threads read them.
        /// </summary>
        public ConcurrentDictionary<string, ImportJobStatusResponse> Jobs { get; set; } = new ConcurrentDictionary<string, ImportJobStatusResponse>();
    }

    /// <summary>
    /// Progress of the import of one cloud job.
    /// </summary>
    public class ImportJobStatusResponse
    {
        public string Identifier { get; set; }
        public string Name { get; set; }
        public ImportStatus Status { get; set; }
        public int Progress { get; set; }
        public string Message { get; set; }
        // cancels this job's import; not serialised
        [JsonIgnore]
        public CancellationTokenSource CancellationTokenSource { get; set; }
    }

    public class ExportResponse
    {
        /// <summary>
        /// The timer push in ExportMonitor fills this with the current ExportId, which is
        /// Guid.Empty rather than null once the export has ended.
        /// </summary>
        public Guid? ExportId { get; set; }
        /// <summary>
        /// The timer push in ExportMonitor leaves this null and sends the monitor's own Jobs
        /// dictionary alongside instead.
        /// </summary>
        public IDictionary<string, ExportJobResponseShort> Jobs { get; set; }
        public bool IsPaused { get; set; }
    }

    /// <summary>
    /// State of the export of one job, kept by the export monitor.
    /// </summary>
    public class ExportJobResponse
    {
        /// <summary>
        /// Only completion and failure are set here; paused, stopped and the channel counts start
        /// as false and zero.
        /// </summary>
        public ExportJobResponse(bool isCompleted, bool isFailed)
        {
            IsCompleted = isCompleted;
            IsFailed = isFailed;
        }

        /// <summary>
        /// In ExportMonitor a completed job no longer counts as started, paused or open, and its
        /// channels are dropped.
        /// </summary>
        public bool IsCompleted { get; set; }
        public bool IsFailed { get; set; }
        public bool IsPaused { get; set; }
        /// <summary>
        /// Set together with IsCompleted when a single job is stopped or a whole export is
        /// cancelled.
        /// </summary>
        public bool IsStopped { get; set; }
        public int ChannelsTotal { get; set; }
        public int ChannelsExported { get; set; }
    }

    /// <summary>
    /// The same fields as ExportJobResponse without the constructor; it is the value type of
    /// ExportResponse.Jobs.
    /// </summary>
    public class ExportJobResponseShort
    {
        public bool IsCompleted { get; set; }
        public bool IsFailed { get; set; }
        public bool IsPaused { get; set; }
        // completed by a cancel or stop, not by its end
        public bool IsStopped { get; set; }
        public int ChannelsTotal { get; set; }
        public int ChannelsExported { get; set; }
    }

    public class UnitResponse
    {
        public string Connection { get; set; }
        public string Name { get; set; }
        public string NameUser { get; set; }
        public string Uid { get; set; }
    }

    public class ErrorResponse
    {
        public ErrorResponseType Type { get; set; }
        public string Header { get; set; }
        public List<string> Messages { get; set; }
    }

    /// <summary>
    /// Result of the cloud's licence check.
    /// </summary>
    public class LicenseCheckResponse
    {
        /// <summary>
        /// ExportMonitor starts with false here, and LicenseService sets true only for a 2xx reply
        /// from the cloud.
        /// </summary>
        public bool IsSuccessful { get; set; }
        /// <summary>
        /// Left null on success; a refusal carries a SystemError with one message.
        /// </summary>
        public ErrorResponse Error { get; set; }
    }

    public class DatabaseInfoResponse
    {
        public string Provider { get; set; }
        public string DataSource { get; set; }
        public string Database { get; set; }
        public int Jobs { get; set; }
        public int DataSizeKb { get; set; }
    }

    public class FileDto
    {
        /// <summary>
        /// SettingsService reads an imported settings file from this stream and, on export, sets it
        /// to a MemoryStream of UTF-8 JSON.
        /// </summary>
        public Stream ContentStream { get; set; }
        public string ContentType { get; set; }
    }
}

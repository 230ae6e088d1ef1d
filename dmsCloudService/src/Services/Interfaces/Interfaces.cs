/*
 * Declares the contracts the cloud service works through: getting an access token, listing and
 * looking up jobs with their statuses, checking the licence, importing cloud jobs, validating and
 * running an export of channel data, reading export channels, and storing, importing, exporting
 * and broadcasting the export settings. Only signatures live here; behaviour comes from the
 * implementing classes, such as the licence, settings and notification services.
 */
using dmsCloudService.Common.Enums;
using dmsCloudService.Services.Encapsulation;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Requests;
using dmsCloudService.Services.Responses;
using dmsCloudService.Services.Settings;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace dmsCloudService.Services.Interfaces
{
    public interface IAuthService
    {
        Task<string> GetAccessToken();
    }

    public interface IJobService
    {
        event EventHandler<IEnumerable<string>> JobsListStatusesRequested;
        Task<IEnumerable<JobResponse>> GetJobs();
        /// <summary>
        /// Unlike the other job lookups this one is synchronous, and the identifier list may be
        /// left out as null.
        /// </summary>
        IEnumerable<JobResponse> GetJobsWithStatuses(IEnumerable<string> jobIdentifiers = null);
        Task<JobResponse> GetByIdentifier(string jobIdentifier);
        Task<JobResponse> GetByIdentifierWithStatuses(string jobIdentifier);
        Task<IEnumerable<JobResponse>> GetJobsByIdentifiers(IEnumerable<string> jobIdentifiers);
        Task<bool> UpdateCloudJobStopTimeOnCompletion(string identifier, string accessToken);
        Task<IEnumerable<ImportJobResponse>> GetCloudJobWithStatuses();
        Task<IEnumerable<ImportJobResponse>> GetCloudJobWithStatusesPaged(int skip, int take, IEnumerable<JobType> jobTypes = null);
    }

    public interface ILicenseService
    {
        Task<LicenseCheckResponse> CheckLicense();
    }

    public interface IDataImportService
    {
        Task<ImportResponse> ImportJobsFromCloudAsync(List<ImportJobResponse> jobs);
    }

    public interface IDataExportService
    {
        Task<(bool, List<string>)> ValidateExportRequest(ExportJobDataRequest request);
        Task ExportJobChannelData(List<ExportChannel> channels, string licenseId, Guid companyId);
        Task<object> GetDatabaseInfo();
    }

    public interface IChannelService
    {
        Task<List<ExportChannel>> GetExportChannelsByJobIdentifiers(List<string> jobIdentifiers);
    }

    public interface ISettingsService
    {
        Task<ExportSettings> SetExportSetting(ExportSettings settings);
        Task<bool> Import(FileDto file);
        Task<FileDto> Export();
        /// <summary>
        /// In SettingsService this always returns the saved settings, whereas SetExportSetting can
        /// return null for a refused input.
        /// </summary>
        Task<ExportSettings?> SetLanguage(Language language);
    }

    public interface ISettingNotificationsService
    {
        Task Notify();
    }
}

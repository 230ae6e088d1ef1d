/*
 * Declares the cloud calls that DmsCloudApiClient implements, each returning a task. Every call
 * except none takes the access token and a header dictionary, which the implementation passes on
 * unchanged. Five calls return a plain string, others return typed response objects, and
 * UpdateJobById and UploadChannelData return only a success flag. Two paging styles exist side by
 * side: pageNumber and pageSize for the catalog and planner lists, and skip and take for job
 * lists.
 */
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Common.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace dmsCloudService.ApiClient
{
    /// <summary>
    /// The DMS Cloud calls: catalog, files, jobs planner, cloud jobs, channel data and licence check.
    /// </summary>
    public interface IDmsCloudApiClient
    {
        Task<string> GetCatalogFeed(string entity, int pageNumber, int pageSize, DateTime? updatedAfter, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers);
        Task<string> GetCatalogFeedById(string entity, Guid id, string accessToken, IDictionary<string, string> headers);
        Task<string> GetCatalogTables(int pageNumber, int pageSize, string searchTerm, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// The two strings of the tuple are unnamed here. Their meaning comes from the base class's
        /// GetStream.
        /// </summary>
        Task<(Stream, string, string)> DownloadFile(string fileUrl, string accessToken, IDictionary<string, string> headers);
        Task<string> GetJobsPlannerPaged(int pageNumber, int pageSize, string searchTerm, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers);
        Task<string> GetJobsShortPagedWithPlanner(int skip, int take, string searchTerm, string jobPlannerId, string accessToken, IDictionary<string, string> headers);
        Task<(bool, string)> UploadFileToJobsPlanner(Guid id, Stream stream, string fileName, string accessToken, IDictionary<string, string> headers);
        Task<JobShortResponse> GetJobByIdentifierShort(string identifier, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// setStopTime comes after headers, unlike the order of the other calls, so positional
        /// callers must put it last.
        /// </summary>
        Task<bool> UpdateJobById(int id, DateTime? startTime, DateTime? stopTime, string name, string accessToken, IDictionary<string, string> headers, bool setStopTime);
        Task<IEnumerable<JobShortResponse>> GetCloudJobsShort(string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// jobTypes must not be null because the implementation enumerates it. An empty sequence
        /// sends no type filter.
        /// </summary>
        Task<IEnumerable<JobShortResponse>> GetCloudJobsShortPaged(IEnumerable<JobType> jobTypes, int skip, int take, string accessToken, IDictionary<string, string> headers);
        Task<JobShortResponse> CreateJob(JobShortResponse job, Guid companyId, string accessToken, IDictionary<string, string> headers);
        Task<bool> UploadChannelData(int jobId, JobChannelData data, string accessToken, IDictionary<string, string> headers);
        Task<IEnumerable<JobChannelData>> GetJobChannelData(int jobId, string accessToken, IDictionary<string, string> headers);
        /// <summary>
        /// Returns a reference Tuple, not a value tuple as DownloadFile and the upload call do.
        /// </summary>
        Task<Tuple<HttpStatusCode, LicenseResponse>> CheckLicense(string licenseId, Guid companyId, string accessToken, IDictionary<string, string> headers);
    }
}

/*
 * Builds request paths and JSON bodies for the cloud API and hands them to the base ApiClient
 * helpers (Get, GetStream, Put, Post, PostMultipart, PostWithResult), returning what those helpers
 * give. Paths are relative format templates filled with page, sort and id values. Free text such
 * as entity names, sort fields, search terms and identifiers is escaped with Uri.EscapeDataString
 * so it cannot break the path or query. Optional filters are added as extra "&name=value" pairs
 * only when present, which works because each template they follow already has a '?'. Each call
 * passes its access token and headers through unchanged.
 */
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Common.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace dmsCloudService.ApiClient
{
    /// <summary>
    /// Client for the DMS Cloud API. The paths are relative, so the client's BaseAddress must end
    /// with "/". The stand-in cloud (stubs/DmsCloud) serves the same paths.
    /// </summary>
    public class DmsCloudApiClient : ApiClient, IDmsCloudApiClient
    {
        /// <summary>
        /// Placeholders are string.Format indices. Templates with a query take further optional
        /// pairs beginning with '&amp;'.
        /// </summary>
        private const string CatalogFeedUrl = "catalog/{0}/feed?pageNumber={1}&pageSize={2}&sortBy={3}&sortOrder={4}";
        private const string CatalogFeedByIdUrl = "catalog/{0}/feed/{1}";
        private const string CatalogTablesUrl = "catalog/tables?pageNumber={0}&pageSize={1}&sortBy={2}&sortOrder={3}";
        private const string JobsPlannerUrl = "jobsplanner?pageNumber={0}&pageSize={1}&sortBy={2}&sortOrder={3}";
        private const string JobsPlannerJobsUrl = "jobs/planner?skip={0}&take={1}";
        private const string JobsPlannerFilesUrl = "jobsplanner/{0}/files";
        private const string JobByIdentifierShortUrl = "jobs/by-identifier/{0}/short";
        private const string JobsUrl = "jobs";
        private const string JobByIdUrl = "jobs/{0}";
        private const string JobsShortUrl = "jobs/short";
        private const string JobsShortPagedUrl = "jobs/short/paged?skip={0}&take={1}";
        private const string JobChannelsUrl = "jobs/{0}/channels";
        private const string LicenseCheckUrl = "licenses/check";

        public DmsCloudApiClient(HttpClient client) : base(client)
        {
        }

        public async Task<string> GetCatalogFeed(string entity, int pageNumber, int pageSize, DateTime? updatedAfter, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers)
        {
            // A null sortBy or sortOrder is sent as an empty value, so all four keys are always
            // present. For example, entity "a b", page 2, size 50 and a null sortBy give
            // "catalog/a%20b/feed?pageNumber=2&pageSize=50&sortBy=&sortOrder=".
            var path = string.Format(CatalogFeedUrl, Uri.EscapeDataString(entity), pageNumber, pageSize, Uri.EscapeDataString(sortBy ?? ""), Uri.EscapeDataString(sortOrder ?? ""));
            if (updatedAfter.HasValue)
            {
                // The "o" round-trip format keeps the fractional seconds and the date's kind as
                // "Z", an offset, or nothing. Its ':' and '+' are escaped so the value survives in
                // the query.
                path += "&updatedAfter=" + Uri.EscapeDataString(updatedAfter.Value.ToString("o"));
            }
            return await Get(path, accessToken, headers);
        }

        public async Task<string> GetCatalogFeedById(string entity, Guid id, string accessToken, IDictionary<string, string> headers)
        {
            // The Guid is written in its default hyphenated form, which needs no escaping.
            return await Get(string.Format(CatalogFeedByIdUrl, Uri.EscapeDataString(entity), id), accessToken, headers);
        }

        public async Task<string> GetCatalogTables(int pageNumber, int pageSize, string searchTerm, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers)
        {
            var path = string.Format(CatalogTablesUrl, pageNumber, pageSize, Uri.EscapeDataString(sortBy ?? ""), Uri.EscapeDataString(sortOrder ?? ""));
            // SearchTerm adds nothing for null or empty text, so an empty search sends no
            // searchTerm key.
            return await Get(path + SearchTerm(searchTerm), accessToken, headers);
        }

        /// <summary>
        /// fileUrl may be absolute or relative to the cloud address.
        /// </summary>
        public async Task<(Stream, string, string)> DownloadFile(string fileUrl, string accessToken, IDictionary<string, string> headers)
        {
            // The URL goes through as given, with no escaping, so it must already be a valid
            // absolute or relative URL.
            return await GetStream(fileUrl, accessToken, headers);
        }

        public async Task<string> GetJobsPlannerPaged(int pageNumber, int pageSize, string searchTerm, string sortBy, string sortOrder, string accessToken, IDictionary<string, string> headers)
        {
            var path = string.Format(JobsPlannerUrl, pageNumber, pageSize, Uri.EscapeDataString(sortBy ?? ""), Uri.EscapeDataString(sortOrder ?? ""));
            return await Get(path + SearchTerm(searchTerm), accessToken, headers);
        }

        public async Task<string> GetJobsShortPagedWithPlanner(int skip, int take, string searchTerm, string jobPlannerId, string accessToken, IDictionary<string, string> headers)
        {
            // This list pages by skip and take, not by page number. Null and empty planner ids
            // both send no jobPlannerId key.
            var path = string.Format(JobsPlannerJobsUrl, skip, take) + SearchTerm(searchTerm);
            if (!string.IsNullOrEmpty(jobPlannerId))
            {
                path += "&jobPlannerId=" + Uri.EscapeDataString(jobPlannerId);
            }
            return await Get(path, accessToken, headers);
        }

        public async Task<(bool, string)> UploadFileToJobsPlanner(Guid id, Stream stream, string fileName, string accessToken, IDictionary<string, string> headers)
        {
            var content = new MultipartFormDataContent();
            // The stream is sent as the form field "file", with fileName as the file name of that
            // part.
            content.Add(new StreamContent(stream), "file", fileName);
            return await PostMultipart(string.Format(JobsPlannerFilesUrl, id), content, accessToken, headers);
        }

        public async Task<JobShortResponse> GetJobByIdentifierShort(string identifier, string accessToken, IDictionary<string, string> headers)
        {
            return await Get<JobShortResponse>(string.Format(JobByIdentifierShortUrl, Uri.EscapeDataString(identifier)), accessToken, headers);
        }

        /// <summary>
        /// setStopTime false leaves the cloud's stop time as it is.
        /// </summary>
        public async Task<bool> UpdateJobById(int id, DateTime? startTime, DateTime? stopTime, string name, string accessToken, IDictionary<string, string> headers, bool setStopTime)
        {
            // The anonymous object serializes with the property names as written. A null stopTime
            // is sent as null either way, and only setStopTime separates clearing it from keeping
            // it.
            return await Put(string.Format(JobByIdUrl, id), Json(new { startTime, stopTime, name, setStopTime }), accessToken, headers);
        }

        public async Task<IEnumerable<JobShortResponse>> GetCloudJobsShort(string accessToken, IDictionary<string, string> headers)
        {
            return await Get<IEnumerable<JobShortResponse>>(JobsShortUrl, accessToken, headers);
        }

        public async Task<IEnumerable<JobShortResponse>> GetCloudJobsShortPaged(IEnumerable<JobType> jobTypes, int skip, int take, string accessToken, IDictionary<string, string> headers)
        {
            // Each job type adds one "&jobTypes=" pair holding the enum member's name, because
            // string concatenation calls ToString. For example, GeneralExport and FilesExport give
            // "...&jobTypes=GeneralExport&jobTypes=FilesExport". An empty sequence adds nothing.
            var path = string.Format(JobsShortPagedUrl, skip, take) + string.Concat(jobTypes.Select(c => "&jobTypes=" + c));
            return await Get<IEnumerable<JobShortResponse>>(path, accessToken, headers);
        }

        /// <summary>
        /// Gives the job as the cloud stored it (with its id), or null.
        /// </summary>
        public async Task<JobShortResponse> CreateJob(JobShortResponse job, Guid companyId, string accessToken, IDictionary<string, string> headers)
        {
            // The job's Id is left out of the body because the returned job carries the cloud's
            // id. companyId comes from the argument, not from the job.
            return await PostWithResult<JobShortResponse>(JobsUrl, Json(new { job.Identifier, job.Name, job.StartTime, job.StopTime, job.LicenseId, job.JobType, companyId }), accessToken, headers);
        }

        public async Task<bool> UploadChannelData(int jobId, JobChannelData data, string accessToken, IDictionary<string, string> headers)
        {
            // The whole record, with its parallel Times and Values lists, becomes the JSON body.
            return await Post(string.Format(JobChannelsUrl, jobId), Json(data), accessToken, headers);
        }

        public async Task<IEnumerable<JobChannelData>> GetJobChannelData(int jobId, string accessToken, IDictionary<string, string> headers)
        {
            return await Get<IEnumerable<JobChannelData>>(string.Format(JobChannelsUrl, jobId), accessToken, headers);
        }

        /// <summary>
        /// The status code tells a refused licence (4xx) from an unreachable check.
        /// </summary>
        public async Task<Tuple<HttpStatusCode, LicenseResponse>> CheckLicense(string licenseId, Guid companyId, string accessToken, IDictionary<string, string> headers)
        {
            return await PostWithResultAndStatusCode<LicenseResponse>(LicenseCheckUrl, Json(new { licenseId, companyId }), accessToken, headers);
        }

        private static string SearchTerm(string searchTerm)
        {
            // The result always begins with '&', so it may only follow a path that already has a
            // query.
            return string.IsNullOrEmpty(searchTerm) ? string.Empty : "&searchTerm=" + Uri.EscapeDataString(searchTerm);
        }

        private static StringContent Json(object value)
        {
            // The content is sent with the content type application/json and a utf-8 charset.
            return new StringContent(JsonConvert.SerializeObject(value), Encoding.UTF8, "application/json");
        }
    }
}

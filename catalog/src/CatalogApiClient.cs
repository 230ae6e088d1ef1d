/*
 * Calls the catalog, file and job planner endpoints of a service at a fixed local address through
 * the ApiClient helpers. Each method builds a relative URL from a template and escapes the parts
 * that come from callers. Query parameters are added only for arguments that have a value.
 * Failures come back as null from the typed reads; the download and upload calls ignore the
 * response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using catalog.dto;

namespace catalog
{
    public class CatalogApiClient : ApiClient
    {
        /// <summary>
        /// The base address is the fixed local URL, so every call in this client goes to the same
        /// local service.
        /// </summary>
        public CatalogApiClient() : base(BaseUrl) { }

        private const string BaseUrl = "http://localhost:7001/";
        private const string GetCatalogTableUrl = "api/catalog/{0}/feed";
        private const string GetCatalogTableRowByIdUrl = "api/catalog/{0}/feed/{1}";
        private const string GetCatalogTablesMetadataUrl = "api/catalog/tables";
        private const string GetDownloadFileUrl = "api/file/download";
        private const string GetJobPlannerJobsUrl = "api/JobsPlanner/jobs";
        private const string UploadFileUrl = "api/JobsPlanner/{0}/upload";
        public async Task<catalog.dto.Table> GetFromCatalogByIdAsync(string entity, string id)
        {
            // Both values are escaped, so an id containing "/" or a space stays within one path
            // segment.
            string url = string.Format(
              GetCatalogTableRowByIdUrl,
               Uri.EscapeDataString(entity),
               Uri.EscapeDataString(id)
            );
            return await Get<catalog.dto.Table>(url);
        }
        /// <summary>
        /// Only supplied arguments appear in the query. For entity "wells", page 2 and size 50, the
        /// URL is api/catalog/wells/feed?pageNumber=2&amp;pageSize=50.
        /// </summary>
        public async Task<catalog.dto.Table> GetTableFromCatalogAsync(string entity, int? pageNumber = null, int? pageSize = null, DateTime? updatedAfter = null)
        {
            var qs = new List<string>();
            if (pageNumber.HasValue) qs.Add($"pageNumber={pageNumber.Value}");
            if (pageSize.HasValue) qs.Add($"pageSize={pageSize.Value}");
            if (updatedAfter.HasValue)
            {
                // The timestamp is sent to millisecond precision and escaped, because it contains
                // a space and colons.
                var updatedAt = updatedAfter.Value.ToString("yyyy-MM-dd HH:mm:ss.fff");
                qs.Add("updatedAfter=" + Uri.EscapeDataString(updatedAt));
            }
            string url = string.Format(
                GetCatalogTableUrl,  
                Uri.EscapeDataString(entity)
            );
            if (qs.Count > 0) url += "?" + string.Join("&", qs);
            return await Get<catalog.dto.Table>(url);
        }

        public async Task<catalog.dto.TablesMetadata> GetTablesMetadataFromCatalogAsync(int? pageNumber = null, int? pageSize = null)
        {
            var qs = new List<string>();
            if (pageNumber.HasValue) qs.Add($"pageNumber={pageNumber.Value}");
            if (pageSize.HasValue) qs.Add($"pageSize={pageSize.Value}");
            string url = GetCatalogTablesMetadataUrl;
            if (qs.Count > 0) url += "?" + string.Join("&", qs);
            return await Get<catalog.dto.TablesMetadata>(url);
        }

        public async Task DownloadFileAsync(string fileUrl, string localPath)
        {
            // The service receives both the remote URL and the local destination, and the returned
            // body is discarded. A non-success status therefore passes silently, while a timeout
            // still throws.
            string url = GetDownloadFileUrl + "?fileUrl=" + Uri.EscapeDataString(fileUrl) + "&localPath=" + Uri.EscapeDataString(localPath);
            await Get(url);
        }

        /// <summary>
        /// Gets planned jobs list by job planner id
        /// </summary>
        /// <param name="id">Job plsnner id</param>
        /// <param name="skip"></param>
        /// <param name="take"></param>
        /// <returns>job planner planned jobs list</returns>
        public async Task<List<JobPlannerJob>> GetJobsByJobPlannerId(string id, int skip = 0, int take = 100)
        {
            try
            {
                // With skip 0, take 100 and id "a b", this gives
                // api/JobsPlanner/jobs?skip=0&take=100&jobPlannerId=a%20b. Errors, timeouts and a
                // null body all yield an empty list.
                string url = GetJobPlannerJobsUrl + $"?skip={skip}" + $"&take={take}" + "&jobPlannerId=" + Uri.EscapeDataString(id);
                var jobs = await Get<List<JobPlannerJob>>(url);
                return jobs ?? new List<JobPlannerJob>();
            }
            catch { }
            return new List<JobPlannerJob>();
        }
        public async Task UploadFileAsync(string jobPlannerId, string localPath)
        {
            string url = string.Format(UploadFileUrl,
                jobPlannerId) + "?localFilePath=" + Uri.EscapeDataString(localPath);
            // No body is sent, because the local file path travels in the query string. The
            // response and its status are ignored.
            await Post(url, null);
        }
    
    }
}

using dmsCloudService.Services.Responses;
using System.Collections.Generic;

namespace dmsCloudService.Services.Requests
{
    /// <summary>
    /// The cloud jobs picked from GET /api/jobs/import.
    /// </summary>
    public class ImportRequest
    {
        public List<ImportJobResponse> Jobs { get; set; }
    }

    public class ExportJobDataRequest
    {
        public IEnumerable<string> JobIdentifiers { get; set; }
    }
}

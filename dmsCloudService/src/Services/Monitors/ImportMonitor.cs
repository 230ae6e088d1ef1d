using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Services.Responses;
using System.Collections.Generic;

namespace dmsCloudService.Services.Monitors
{
    /// <summary>
    /// State of the imports across requests (a singleton), and the company's licences (for their
    /// names).
    /// </summary>
    public class ImportMonitor
    {
        public ImportResponse ImportResponse { get; } = new ImportResponse();
        public IEnumerable<LicenseResponse> AvailableLicenses { get; set; } = new List<LicenseResponse>();
    }
}

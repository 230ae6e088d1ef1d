/*
 * Runs the start-up licence check against the cloud and records each result in the shared
 * monitors. CheckLicense fetches an access token, resolves the company of the configured root user
 * email, loads that company's licences into the import monitor, and then asks the cloud to check
 * the configured licence. Each step uses values the step before stored in the export monitor, so
 * the order matters. An exception in any step leaves a refused result, so the export monitor ends
 * up holding the same LicenseCheckResponse the caller receives.
 */
using dmsCloudService.ApiClient;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Services.Enums;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Responses;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace dmsCloudService.Services
{
    /// <summary>
    /// Run at start: the access token, the company of the root user, the cloud's licence check
    /// and the company's licences, kept in the monitors. Export starts only when the cloud has
    /// accepted the licence.
    /// </summary>
    public class LicenseService : ILicenseService
    {
        private readonly IAuthApiClient authApiClient;
        private readonly IDmsCloudApiClient dmsCloudApiClient;
        private readonly IAuthService authService;
        private readonly ExportMonitor exportMonitor;
        private readonly ImportMonitor importMonitor;
        private readonly IConfiguration configuration;
        private readonly ILogger<LicenseService> log;

        public LicenseService(IAuthApiClient authApiClient, IDmsCloudApiClient dmsCloudApiClient, IAuthService authService,
            ExportMonitor exportMonitor, ImportMonitor importMonitor, IConfiguration configuration, ILogger<LicenseService> log)
        {
            this.authApiClient = authApiClient;
            this.dmsCloudApiClient = dmsCloudApiClient;
            this.authService = authService;
            this.exportMonitor = exportMonitor;
            this.importMonitor = importMonitor;
            this.configuration = configuration;
            this.log = log;
        }

        public async Task<LicenseCheckResponse> CheckLicense()
        {
            try
            {
                exportMonitor.AccessToken = await authService.GetAccessToken();

                var company = await authApiClient.GetCompanyIdIfRootUserActivated(configuration["DmsCloud:RootUserEmail"]);
                exportMonitor.CompanyId = company.Item;
                // The company counts as not activated when the lookup failed or returned an empty
                // Guid, but CompanyId is stored either way, so the calls below still run with that
                // id.
                exportMonitor.IsCompanyNotActivated = !company.IsSuccessful || company.Item == Guid.Empty;

                // A null licence list from the client becomes an empty list, so AvailableLicenses
                // is not null once this step succeeds.
                importMonitor.AvailableLicenses = (await authApiClient.GetLicensesByCompanyId(exportMonitor.CompanyId, exportMonitor.AccessToken, exportMonitor.Headers))?.ToList()
                    ?? new List<LicenseResponse>();

                var (status, _) = await dmsCloudApiClient.CheckLicense(exportMonitor.LicenseId, exportMonitor.CompanyId, exportMonitor.AccessToken, exportMonitor.Headers);
                // Any 2xx status accepts the licence: 200 or 204 pass, while 401 gives a refused
                // result whose message names both the code and the enum name.
                exportMonitor.LicenseResponse = (int)status >= 200 && (int)status < 300
                    ? new LicenseCheckResponse { IsSuccessful = true }
                    : Refused($"The DMS Cloud refused the licence ({(int)status} {status})");
            }
            catch (Exception ex)
            {
                // Failures from any step land here, including the token fetch, and the stored
                // result is replaced, so an earlier success does not survive a failed recheck.
                log.LogError(ex, "Licence check failed");
                exportMonitor.LicenseResponse = Refused("The DMS Cloud could not be reached: " + ex.Message);
            }
            return exportMonitor.LicenseResponse;
        }

        /// <summary>
        /// Builds a refusal as a SystemError under the shared header, with the given text as its
        /// only message.
        /// </summary>
        private static LicenseCheckResponse Refused(string message)
        {
            return new LicenseCheckResponse
            {
                IsSuccessful = false,
                Error = new ErrorResponse { Type = ErrorResponseType.SystemError, Header = "Licence is not valid", Messages = new List<string> { message } }
            };
        }
    }
}

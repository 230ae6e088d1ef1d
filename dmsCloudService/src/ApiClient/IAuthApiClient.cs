/*
 * Declares the auth-side cloud calls: access token, company lookup, licence upload and listing,
 * and one-job passwords. Only GetLicensesByCompanyId takes an access token,
 * GetOneJobPasswordByJobId takes headers alone, and the rest take neither. Three of the results
 * come wrapped in ResponseItem.
 */
using dmsCloudService.ApiClient.Responses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace dmsCloudService.ApiClient
{
    /// <summary>
    /// The auth calls of the DMS Cloud (tokens, companies, licences, job passwords).
    /// </summary>
    public interface IAuthApiClient
    {
        Task<ResponseItem<Guid>> GetCompanyIdIfRootUserActivated(string email);
        Task UploadLicenseFile(string email, byte[] fileBytes);
        Task<string> GetOneJobPasswordByJobId(int jobId, IDictionary<string, string> headers);
        Task<ResponseItem<OneJobPasswordResponse>> CreateOneJobPassword(int jobId, Guid companyId);
        Task<ResponseItem<string>> GetAccessTokenByClientCredentials();
        Task<IEnumerable<LicenseResponse>> GetLicensesByCompanyId(Guid companyId, string accessToken, IDictionary<string, string> headers);
    }
}

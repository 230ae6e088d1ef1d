/*
 * Calls the authentication API for this service: it obtains an access token through an OAuth
 * client-credentials form post, then uses that token for company lookup, license upload and
 * job-password requests. Apart from the license listing, which takes a token from its caller, each
 * operation requests a new token first rather than reusing one. URL templates are filled with
 * string.Format before being passed to the ApiClient helpers.
 */
using dmsCloudService.ApiClient.Responses;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace dmsCloudService.ApiClient
{
    public class AuthApiClient : ApiClient, IAuthApiClient
    {
        // the client credentials of this service, from its settings DmsCloud:ClientId and DmsCloud:ClientSecret
        private readonly string clientId;
        private readonly string clientSecret;
        /// <summary>
        /// Paths are relative to the HttpClient's BaseAddress; {0} is replaced by an email, job id
        /// or company id.
        /// </summary>
        private const string AccessTokensUrl = "auth/tokens";
        private const string GetCompanyIdUrl = "auth/companies/by-email/{0}/v2";
        private const string UploadLicenseUrl = "auth/licenses/{0}";
        private const string JobPasswordMapUrl = "auth/jobpasswords";
        private const string GetOneJobPasswordByJobIdUrl = "auth/jobpasswords/by-jobid/{0}";

        private const string GetLicensesByCompanyIdUrl = "auth/licenses/by-companyid/{0}";

        /// <summary>
        /// The credentials are read once at construction and reused for every token request.
        /// </summary>
        public AuthApiClient(HttpClient client, IConfiguration configuration) : base(client)
        {
            clientId = configuration["DmsCloud:ClientId"];
            clientSecret = configuration["DmsCloud:ClientSecret"];
        }

        /// <summary>
        /// Item is read dynamically from the companyId property of the response JSON; on failure it
        /// is Guid.Empty, and the call's Message is not copied over.
        /// </summary>
        public async Task<ResponseItem<Guid>> GetCompanyIdIfRootUserActivated(string email)
        {
            var accessToken = await GetAccessTokenByClientCredentials();

            var companyIdResponse = await GetResponseItem<dynamic>(string.Format(GetCompanyIdUrl, email), accessToken.Item);

            var result = new ResponseItem<Guid>
            {
                IsSuccessful = companyIdResponse.IsSuccessful,
                Item = companyIdResponse.IsSuccessful ? companyIdResponse.Item.companyId : Guid.Empty
            };
            return result;
        }

        /// <summary>
        /// The file is sent as one multipart part named file with filename license.json; the bool
        /// from Post is discarded, so a failed upload is not reported to the caller.
        /// </summary>
        public async Task UploadLicenseFile(string email, byte[] fileBytes)
        {
            var accessToken = await GetAccessTokenByClientCredentials();

            var formContent = new MultipartFormDataContent();

            var file = new ByteArrayContent(fileBytes);

            formContent.Add(file, "file", "license.json");

            await Post(string.Format(UploadLicenseUrl, email), formContent, accessToken.Item);
        }

        /// <summary>
        /// Returns the raw body, or an empty string on a non-success status.
        /// </summary>
        public async Task<string> GetOneJobPasswordByJobId(int jobId, IDictionary<string, string> headers)
        {
            var accessToken = await GetAccessTokenByClientCredentials();
            return await Get(string.Format(GetOneJobPasswordByJobIdUrl, jobId), accessToken.Item, headers: headers);
        }

        /// <summary>
        /// The job id and company id are sent as a JSON body.
        /// </summary>
        public async Task<ResponseItem<OneJobPasswordResponse>> CreateOneJobPassword(int jobId, Guid companyId)
        {
            var accessToken = await GetAccessTokenByClientCredentials();
            var content = new StringContent(JsonConvert.SerializeObject(
                new
                {
                    JobId = jobId,
                    CompanyId = companyId,
                }), Encoding.UTF8, "application/json"
                );

            return await Post<OneJobPasswordResponse>(JobPasswordMapUrl, content, accessToken.Item);
        }

        /// <summary>
        /// Sent without an access token, so any Authorization header already on the shared client
        /// stays as an earlier call left it.
        /// </summary>
        public async Task<ResponseItem<string>> GetAccessTokenByClientCredentials()
        {
            var requestForm = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", "client_credentials"),
                new KeyValuePair<string, string>("client_id", clientId),
                new KeyValuePair<string, string>("client_secret", clientSecret),
                new KeyValuePair<string, string>("resource", "api://dms-cloud")
            });

            var responseItem = await PostFormUrlEncoded<dynamic>(AccessTokensUrl, requestForm).ConfigureAwait(false);
            // On success the token is the access_token field of the JSON; on failure Item is empty
            // and Message carries the error text.
            var result = new ResponseItem<string>
            {
                IsSuccessful = responseItem.IsSuccessful,
                Item = responseItem.IsSuccessful ? responseItem.Item.access_token : string.Empty,
                Message = responseItem.Message
            };
            return result;
        }

        /// <summary>
        /// Goes through Get&lt;T&gt;, so any failure returns null instead of throwing.
        /// </summary>
        public async Task<IEnumerable<LicenseResponse>> GetLicensesByCompanyId(Guid companyId, string accessToken, IDictionary<string, string> headers)
        {
            return await Get<IEnumerable<LicenseResponse>>(string.Format(GetLicensesByCompanyIdUrl, companyId), accessToken, headers);
        }
    }
}

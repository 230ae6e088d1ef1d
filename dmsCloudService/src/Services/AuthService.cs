using dmsCloudService.ApiClient;
using dmsCloudService.Services.Interfaces;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace dmsCloudService.Services
{
    /// <summary>
    /// Gets the cloud access token (client credentials).
    /// </summary>
    public class AuthService : IAuthService
    {
        private readonly IAuthApiClient authApiClient;
        private readonly ILogger<AuthService> log;

        public AuthService(IAuthApiClient authApiClient, ILogger<AuthService> log)
        {
            this.authApiClient = authApiClient;
            this.log = log;
        }

        /// <summary>
        /// An empty token when the cloud refuses or can't be reached.
        /// </summary>
        public async Task<string> GetAccessToken()
        {
            var response = await authApiClient.GetAccessTokenByClientCredentials();
            if (!response.IsSuccessful)
            {
                log.LogError("No access token from the cloud: {Message}", response.Message);
            }
            return response.Item ?? string.Empty;
        }
    }
}

/*
 * Adds HttpClient extension methods that write a bearer token and extra headers to
 * DefaultRequestHeaders, where they then apply to every later request through that client.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;

namespace dmsCloudService.Extensions
{
    public static class HttpClientExtensions
    {
        public static void SetAuthorizationHeader(this HttpClient client, string accessToken)
        {
            if (client == null)
            { 
                throw new ArgumentNullException(nameof(client));
            }

            // Each time a token is applied, any Accept header set earlier on the client is
            // removed.
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }

        public static void AddCustomHeader(this HttpClient client, IDictionary<string, string> headers)
        {
            if (client == null)
            {
                throw new ArgumentNullException(nameof(client));
            }

            foreach (var header in headers)
            {
                // Existing keys are kept, so a later value for a header name already present is
                // ignored rather than replacing the first.
                if (!client.DefaultRequestHeaders.Contains(header.Key))
                {
                    client.DefaultRequestHeaders.Add(header.Key, header.Value);
                }
            }
        }
    }
}

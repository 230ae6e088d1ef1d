/*
 * Sends HTTP requests for derived clients through one HttpClient that has a fixed base address and
 * a 3-second timeout. The GET helpers return the deserialized or raw body on a success status, and
 * default or an empty string on any other status. Transport errors and timeouts are not caught
 * here; they reach the caller.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace catalog
{
    public class ApiClient
    {
        private readonly HttpClient client;
        private JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver()
        };
        /// <summary>
        /// Relative paths in Get and Post resolve against baseAddress, which must be an absolute
        /// URI or the Uri constructor throws.
        /// </summary>
        protected ApiClient(string baseAddress)
        {
            client = new HttpClient
            {
                BaseAddress = new Uri(baseAddress),
                Timeout = TimeSpan.FromSeconds(3)
            };
        }
        /// <summary>
        /// A non-success status yields default(T), which is null for reference types, so callers
        /// must handle null. Bodies are read with the camelCase settings.
        /// </summary>
        protected async Task<T> Get<T>(string path)
        {
            HttpResponseMessage res = await client.GetAsync(path).ConfigureAwait(false);
            if (res.IsSuccessStatusCode)
            {
                string json = await res.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonConvert.DeserializeObject<T>(json, jsonSettings);
            }
            return default;
        }

        /// <summary>
        /// Failure and an empty success body both return string.Empty, so callers cannot tell them
        /// apart.
        /// </summary>
        protected async Task<string> Get(string path)
        {
            HttpResponseMessage res = await client.GetAsync(path).ConfigureAwait(false);
            if (res.IsSuccessStatusCode)
            {
                return await res.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the response without checking its status, so callers decide what a failure
        /// means.
        /// </summary>
        protected async Task<HttpResponseMessage> Post(string path, HttpContent content)
        {
            return await client.PostAsync(path, content).ConfigureAwait(false);
        }
    }
}

/*
 * Provides a base class of protected helpers that send GET, POST and PUT requests through one
 * injected HttpClient and turn the responses into a bool, a raw string, a deserialized object, a
 * stream or a ResponseItem wrapper. Every helper first writes an optional bearer token and extra
 * headers onto the client's DefaultRequestHeaders, so they stay on all later requests made through
 * that same client rather than applying to one call. Success is judged by IsSuccessStatusCode
 * throughout, and the private BuildApiItemResponse builds the wrapper for the helpers that return
 * a ResponseItem. Failure handling differs by helper: some return default values, two catch
 * exceptions into a message, and the rest let exceptions propagate.
 */
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using dmsCloudService.ApiClient.Responses;
using dmsCloudService.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace dmsCloudService.ApiClient
{
    /// <summary>
    /// Derived clients pass paths relative to the HttpClient's BaseAddress; the injected client is
    /// the only state this class holds.
    /// </summary>
    public abstract class ApiClient
    {
        protected readonly HttpClient client;

        protected ApiClient(HttpClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Deserializes a successful JSON body into T. A non-success status, a JSON error, or any
        /// exception from the header setup or the request is caught and yields default(T), so
        /// callers cannot tell a failed call from an empty result.
        /// </summary>
        protected async Task<T> Get<T>(string path, string accessToken = null, IDictionary<string, string> headers = null)
        {
            try
            {
                if (accessToken != null)
                {
                    client.SetAuthorizationHeader(accessToken);
                }

                if (headers != null && headers.Any())
                {
                    client.AddCustomHeader(headers);
                }

                HttpResponseMessage response = await client.GetAsync(path).ConfigureAwait(false);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                }
            }
            catch (Exception)
            {

            }
            return default(T);
        }

        /// <summary>
        /// Unlike Get&lt;T&gt;, exceptions from the request are not caught here; the status and
        /// body are turned into a ResponseItem by BuildApiItemResponse.
        /// </summary>
        protected async Task<ResponseItem<T>> GetResponseItem<T>(string path, string accessToken = null, IDictionary<string, string> headers = null)
        {
            if (accessToken != null)
            {
                client.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                client.AddCustomHeader(headers);
            }

            HttpResponseMessage response = await client.GetAsync(path).ConfigureAwait(false);
            return await BuildApiItemResponse<T>(response);            
        }

        /// <summary>
        /// Returns the raw body on success and string.Empty on any non-success status; request
        /// exceptions propagate.
        /// </summary>
        protected async Task<string> Get(string path, string accessToken = null, IDictionary<string, string> headers = null)
        {
            if (accessToken != null)
            {
                client.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                client.AddCustomHeader(headers);
            }

            HttpResponseMessage response = await client.GetAsync(path).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return result;
            }

            return string.Empty;
        }

        /// <summary>
        /// Only the status matters here; the body is never read.
        /// </summary>
        protected async Task<bool> PingGet(string path, string accessToken = null, IDictionary<string, string> headers = null)
        {
            if (accessToken != null)
            {
                client.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                client.AddCustomHeader(headers);
            }

            HttpResponseMessage response = await client.GetAsync(path).ConfigureAwait(false);

            return response.IsSuccessStatusCode;
        }
        
        /// <summary>
        /// The response body is ignored and only the success flag is returned.
        /// </summary>
        protected async Task<bool> Post(string path, HttpContent content, string accessToken = null, IDictionary<string, string> headers = null)
        {
            if (accessToken != null)
            {
                client.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                client.AddCustomHeader(headers);
            }

            var response = await client.PostAsync(path, content).ConfigureAwait(false);

            return response.IsSuccessStatusCode;
        }

        protected async Task<ResponseItem<T>> Post<T>(string path, HttpContent content, string accessToken = null, IDictionary<string, string> headers = null)
        {
            if (accessToken != null)
            {
                client.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                client.AddCustomHeader(headers);
            }

            try
            {
                HttpResponseMessage response = await client.PostAsync(path, content);

                return await BuildApiItemResponse<T>(response);
            }
            catch (Exception ex)
            {
                // IsSuccessful and Item are left unset; the message names the base address and
                // path so the caller can see which call threw.
                return new ResponseItem<T>
                {
                    Message = $"Exception occured while calling POST {client.BaseAddress}/{path}: {ex.Message}"
                };                
            }
        }

        /// <summary>
        /// Returns default(T) on a non-success status; exceptions from the request propagate.
        /// </summary>
        protected async Task<T> PostWithResult<T>(string path, HttpContent content, string accessToken = null, IDictionary<string, string> headers = null)
        {
            if (accessToken != null)
            {
                client.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                client.AddCustomHeader(headers);
            }

            HttpResponseMessage response = await client.PostAsync(path, content).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }

            return default(T);
        }

        /// <summary>
        /// The status code is returned in both branches, so a caller can tell a 404 from a 500 even
        /// when the value is default(T).
        /// </summary>
        protected async Task<Tuple<HttpStatusCode, T>> PostWithResultAndStatusCode<T>(string path, HttpContent content, string accessToken = null, IDictionary<string, string> headers = null)
        {
            if (accessToken != null)
            {
                client.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                client.AddCustomHeader(headers);
            }
            HttpResponseMessage response = await client.PostAsync(path, content).ConfigureAwait(false);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadAsStringAsync();
                return Tuple.Create(response.StatusCode, JsonConvert.DeserializeObject<T>(result));
            }
            return Tuple.Create(response.StatusCode, default(T));
        }

        protected async Task<bool> Put(string path, HttpContent content, string accessToken = null, IDictionary<string, string> headers = null)
        {
            if (accessToken != null)
            {
                client.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                client.AddCustomHeader(headers);
            }

            HttpResponseMessage response = await client.PutAsync(path, content).ConfigureAwait(false);

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Same flow as Post&lt;T&gt;, typed to form-encoded content; AuthApiClient uses it for the
        /// token request.
        /// </summary>
        protected async Task<ResponseItem<T>> PostFormUrlEncoded<T>(string path, FormUrlEncodedContent form, string accessToken = null, IDictionary<string, string> headers = null)
        {
            if (accessToken != null)
            {
                client.SetAuthorizationHeader(accessToken);
            }

            if (headers != null && headers.Any())
            {
                client.AddCustomHeader(headers);
            }

            try
            {
                HttpResponseMessage response = await client.PostAsync(path, form);
                return await BuildApiItemResponse<T>(response);
            }
            catch (Exception ex)
            {
                return new ResponseItem<T>
                {
                    Message = $"Exception occured while calling POST {client.BaseAddress}/{path}: {ex.Message}"
                }; ;
            }
        }

        /// <summary>
        /// The body is read whatever the status, so server error text reaches the caller alongside
        /// the flag.
        /// </summary>
        protected async Task<(bool success, string response)> PostMultipart(string path, HttpContent content, string accessToken = null, IDictionary<string, string> headers = null)
        {
            if (accessToken != null)
                client.SetAuthorizationHeader(accessToken);

            if (headers != null && headers.Any())
                client.AddCustomHeader(headers);

            var response = await client.PostAsync(path, content).ConfigureAwait(false);
            var str = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            return (response.IsSuccessStatusCode, str);
        }

        /// <summary>
        /// ResponseHeadersRead lets the call return once headers arrive, so the body is handed back
        /// as an open stream instead of being buffered first.
        /// </summary>
        protected async Task<(Stream, string, string)> GetStream(string path, string accessToken = null, IDictionary<string, string> headers = null)
        {
            if (accessToken != null)
                client.SetAuthorizationHeader(accessToken);

            if (headers != null && headers.Any())
                client.AddCustomHeader(headers);

            HttpResponseMessage response = await client.GetAsync(path, HttpCompletionOption.ResponseHeadersRead)
                .ConfigureAwait(false);
                
            if (response.IsSuccessStatusCode) {
                Stream stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);

                // Falls back to the generic binary media type when the response has no
                // Content-Type.
                string mimeType =
                    response.Content.Headers.ContentType?.MediaType ?? 
                    "application/octet-stream";

                // A Content-Disposition filename may arrive quoted, so the quotes are trimmed;
                // without one the last path segment is used, e.g. path files/a.pdf gives a.pdf.
                string fileName = 
                    response.Content.Headers.ContentDisposition?.FileName?.Trim('"') ?? 
                    Path.GetFileName(path);

                return (stream, mimeType, fileName);
            }
            
            // On a non-success status all three tuple items are null.
            return default;
        }

        /// <summary>
        /// Reads the body before checking the status so it can serve as the error message. Example:
        /// a 400 with body "Bad id" gives IsSuccessful false, Item default and Message Bad id with
        /// the quotes stripped; a 404 with an empty body gives the reason phrase instead.
        /// </summary>
        private async Task<ResponseItem<T>> BuildApiItemResponse<T>(HttpResponseMessage response)
        {
            T item = default;
            var responseString = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                item = JsonConvert.DeserializeObject<T>(responseString);
            }

            return new ResponseItem<T>
            {
                IsSuccessful = response.IsSuccessStatusCode,
                Message = response.IsSuccessStatusCode ? string.Empty : string.IsNullOrEmpty(responseString) ? response.ReasonPhrase : responseString.Replace("\"",""),
                Item = item
            };
        }
    }
}

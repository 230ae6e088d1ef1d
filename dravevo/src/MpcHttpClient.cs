using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace dravevo
{
    /// <summary>
    /// HTTP client of an MPC unit: GET readings/&lt;unit&gt;/&lt;index&gt; answers the unit's
    /// current readings as JSON (ReadingsShort with short=true).
    /// </summary>
    public class MpcHttpClient
    {
        public class Sample
        {
            public string Id { get; set; }
            public double Value { get; set; }
        }

        public class ReadingsShort
        {
            public string Unit { get; set; }
            public string UnitUId { get; set; }
            public List<Sample> Samples { get; set; } = new List<Sample>();
        }

        private HttpClient client;

        public MpcHttpClient(string baseUrl, TimeSpan timeout)
        {
            client = new HttpClient() { BaseAddress = new Uri(baseUrl), Timeout = timeout };
        }

        /// <summary>
        /// The answer of the unit, or null when it does not answer or answers with an error.
        /// </summary>
        public async Task<string> GetReadingsAsync(string unit, int unitIndex, bool shortForm)
        {
            try
            {
                string path = "readings/" + Uri.EscapeDataString(unit) + "/" + unitIndex + (shortForm ? "?short=true" : "");
                using (HttpResponseMessage response = await client.GetAsync(path))
                {
                    if (!response.IsSuccessStatusCode)
                        return null;
                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Readings of an answer, null when it is not one.
        /// </summary>
        public static ReadingsShort ParseReadingsShort(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return null;
            try
            {
                ReadingsShort readings = JsonConvert.DeserializeObject<ReadingsShort>(json);
                if (readings != null && readings.Samples == null)
                    readings.Samples = new List<Sample>();
                return readings;
            }
            catch
            {
                return null;
            }
        }
    }
}

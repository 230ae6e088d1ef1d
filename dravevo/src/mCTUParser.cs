/*
 * Asks a device over HTTP for its current calculated readings, and turns a readings JSON string
 * into Data, Time and Sensor objects. SendPutRequestAsync and ParseJson are separate static steps
 * and neither calls the other. The first returns null if the request throws, and the second
 * returns null on malformed JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace dravevo
{
    public class mCTUParser
    {
        /// <summary>
        /// Mirrors the JSON shape; Json.NET maps fields by property name, ignoring case by default.
        /// </summary>
        public class Data
        {
            public Time time { get; set; }
            public int status { get; set; }
            public List<Sensor> sensors { get; set; }
        }

        public class Time
        {
            public int sec { get; set; }
            public int ms { get; set; }
        }

        public class Sensor
        {
            public string sensorIdentifier
            {
                get
                {
                    // Uses sensor unless it is null, empty or whitespace, then falls back to
                    // sensorId; e.g. {"sensorId":"t1"} gives "t1".
                    return string.IsNullOrWhiteSpace(sensor) ? sensorId : sensor;
                }
            }

            public string sensor { get; set; }
            public string sensorId { get; set; }
            public Time time { get; set; }
            public double value { get; set; }
        }

        public static async Task<HttpResponseMessage> SendPutRequestAsync(HttpClient client, string ipAndPort)
        {
            HttpResponseMessage response = null;

            try
            {
                string url = string.Format("http://{0}{1}", ipAndPort, "/control/commands");
                string body = "{\"command\":{\"commandId\":\"REQUEST_CURRENT_CALCULATED_READINGS\",\"sensors\":[]}}";

                HttpContent content = new StringContent(body, Encoding.UTF8, "application/json");

                CancellationTokenSource cts = new CancellationTokenSource();
                // Cancellation after client.Timeout throws inside the try, so a slow device yields
                // null.
                cts.CancelAfter(client.Timeout);

                response = await client.PutAsync(url, content, cts.Token);
            }
            catch { } //Nothing useful to do here if PUT fails.

            // Null only when an exception occurred; a non-success status code still comes back as
            // a response, so callers must check both.
            return response;
        }

        public static Data ParseJson(string jsonString)
        {
            try
            {
                return JsonConvert.DeserializeObject<Data>(jsonString);
            }
            catch (JsonException e)
            {
                // Only JsonException is caught; other exceptions propagate to the caller.
                Console.WriteLine(e.Message);
                return null;
            }
        }
    }
}

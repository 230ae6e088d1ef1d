/*
 * Static helpers that test network reachability. CheckAvaillability first tries an HTTP API
 * endpoint, then pings two hosts in turn, and returns true at the first success. Each helper turns
 * any exception into false.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;

namespace dravevo
{
    public static class InternetConnection
    {
        public static bool CheckAvaillability()
        {
            if (IsAPIAvailable("https://test.vendor-portal.example/api/home")) return true;
            else if (Ping("www.vendor-portal.example")) return true;
            else if (Ping("www.google.com")) return true;
            else return false;
        }

        public static bool Ping(string url)
        {
            try
            {
                var ping = new Ping();
                // 500 ms timeout; any status other than Success, such as TimedOut, gives false.
                var result = ping.Send(url, 500);
                return result.Status == IPStatus.Success;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// HEAD request with a 2000 ms timeout; only status 200 counts, and error statuses raised
        /// as exceptions by GetResponse become false.
        /// </summary>
        public static bool IsUrlAvailable(string url)
        {
            try
            {
                var request = WebRequest.Create(url);
                request.Timeout = 2000;
                request.Method = "HEAD";
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    bool isOk = (response.StatusCode == HttpStatusCode.OK);
                    response.Close();
                    return isOk;
                }
            }
           
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsAPIAvailable(string url)
        {
            try
            {
                MyWebClient client = new MyWebClient();
                string content = client.DownloadString(url);
                // Any non-blank response body counts as available, whatever it contains.
                return !string.IsNullOrWhiteSpace(content);
            }
            catch
            {
                return false;
            }
            

        }
        internal class MyWebClient : WebClient
        {
            internal int Timeout { get; set; }

            /// <summary>
            /// Every request made by this client gets a fixed 1000 ms timeout.
            /// </summary>
            protected override WebRequest GetWebRequest(Uri Address)
            {
                var lWebRequest = base.GetWebRequest(Address);
                lWebRequest.Timeout = 1000;
                return lWebRequest;
            }
        }


    }
}

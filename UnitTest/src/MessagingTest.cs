/*
 * Exercises two messaging paths. In the first, a NamedPipes client sends to a NamedPipes listener
 * on a fresh pipe name. In the second, mCTUParser sends a PUT request to a local HttpListener on a
 * free loopback port that answers as the device. The test then checks the request that arrived and
 * parses the JSON reply.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class MessagingTest
    {
        [TestMethod]
        public void NamedPipeMessageReachesTheListener()
        {
            // Eight hex digits of a new GUID give a pipe name no other run uses.
            string name = "test" + Guid.NewGuid().ToString("N").Substring(0, 8);
            NamedPipes server = new NamedPipes();
            server.Listen(name, 1);
            NamedPipes client = new NamedPipes();

            // the listener keeps only messages that start with the awaited text while it waits:
            // sent until the wait takes one (at most its 5 s)
            Task<bool> wait = Task.Run(() => server.WaitForMessage(NamedPipes.MESSAGE_LANGUAGE, 5000));
            // Each send blocks for up to 2 s; the loop also ends when the wait returns false after
            // its 5 s, and the assertion below then fails.
            do client.Send(NamedPipes.MESSAGE_LANGUAGE + ":en-GB", name, 2000);
            while (!wait.Wait(100));

            Assert.IsTrue(wait.Result);
            // The first kept message is the one the wait accepted.
            Assert.AreEqual(NamedPipes.MESSAGE_LANGUAGE + ":en-GB", server.Messages[0].text);
        }

        [TestMethod]
        public void McTuReadingsAreRequestedAndParsed()
        {
            // The port is chosen by the system so the listener does not clash with a port already
            // in use.
            int port = FreePort();
            using (HttpListener device = new HttpListener())
            {
                // HttpListener prefixes must end with a slash.
                device.Prefixes.Add("http://127.0.0.1:" + port + "/");
                device.Start();
                string method = null, body = null;
                // Serves exactly one request, records its method, path and body, and answers with
                // a fixed JSON reading.
                Task serve = Task.Run(() =>
                {
                    HttpListenerContext ctx = device.GetContext();
                    method = ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath;
                    body = new System.IO.StreamReader(ctx.Request.InputStream).ReadToEnd();
                    // The first sensor has an empty "sensor" and sensorId P1, the second has
                    // sensor T1 and sensorId x; the assertions expect identifiers P1 and T1.
                    byte[] answer = Encoding.UTF8.GetBytes("{\"time\":{\"sec\":100,\"ms\":5},\"status\":0,\"sensors\":[" +
                        "{\"sensor\":\"\",\"sensorId\":\"P1\",\"time\":{\"sec\":100,\"ms\":0},\"value\":12.5}," +
                        "{\"sensor\":\"T1\",\"sensorId\":\"x\",\"time\":{\"sec\":100,\"ms\":0},\"value\":-3}]}");
                    ctx.Response.OutputStream.Write(answer, 0, answer.Length);
                    ctx.Response.Close();
                });

                HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                HttpResponseMessage response = mCTUParser.SendPutRequestAsync(client, "127.0.0.1:" + port).Result;
                // Waiting here ensures method and body are set before they are checked.
                serve.Wait();
                mCTUParser.Data data = mCTUParser.ParseJson(response.Content.ReadAsStringAsync().Result);

                Assert.AreEqual("PUT /control/commands", method);
                StringAssert.Contains(body, "REQUEST_CURRENT_CALCULATED_READINGS");
                Assert.AreEqual(2, data.sensors.Count);
                Assert.AreEqual("P1", data.sensors[0].sensorIdentifier);
                Assert.AreEqual("T1", data.sensors[1].sensorIdentifier);
                Assert.AreEqual(-3, data.sensors[1].value);
                // Malformed JSON gives null instead of an exception.
                Assert.IsNull(mCTUParser.ParseJson("{not json"));
            }
        }

        /// <summary>
        /// Binding to port 0 lets the system pick a free port, which is read back before the
        /// listener is stopped.
        /// </summary>
        internal static int FreePort()
        {
            var l = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}

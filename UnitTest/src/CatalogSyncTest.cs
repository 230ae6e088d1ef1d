/*
 * Tests run the catalog sync against an HttpListener on a free loopback port. Init fills the
 * server's table list and rows before each test, and each test builds its Catalog in a fresh
 * temporary folder that Cleanup deletes after disposing the server. NewService and one test point
 * the client's private HttpClient at that server through reflection. Tests also change the
 * server's shared rows between two syncs to simulate updates and deletions on the service.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using catalog;
using catalog.dto;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnitTest
{
    /// <summary>
    /// The catalog sync (CatalogService, CatalogApiClient) against a server on 127.0.0.1 that
    /// answers as dmsCloudService does: tables and feed 20 rows a page, newest first, and a file
    /// download written by the server into the folder it is given.
    /// </summary>
    [TestClass]
    public class CatalogSyncTest
    {
        private const string FILE_URL = "/files/design1.zip";
        /// <summary>
        /// Yesterday's UTC midnight; every timestamp of the fake data is relative to it.
        /// </summary>
        private DateTime t0 = DateTime.UtcNow.Date.AddDays(-1);
        private string folder;
        private CatalogServer server;

        [TestInitialize]
        public void Init()
        {
            // A unique folder per test, so catalogs and downloaded files never carry over between
            // tests.
            folder = Path.Combine(Path.GetTempPath(), "catalogtest_" + Guid.NewGuid().ToString("N"));
            server = new CatalogServer();
            // 18 tables the desktop keeps no copy of, newer than the three it keeps, so
            // "jobsplanner" comes only on the second page of the listing.
            for (int i = 0; i < 18; i++)
                server.tables.Add(TableMeta("t" + i, t0.AddDays(1), false));
            server.tables.Add(TableMeta("wells", t0, true));
            server.tables.Add(TableMeta("pads", t0, true));
            // One second older than wells and pads, so it is 21st in the newest-first listing: the
            // 18 newer tables plus wells and pads fill the first page of 20.
            server.tables.Add(TableMeta("jobsplanner", t0.AddSeconds(-1), true));
            server.rows["wells"] = new List<JObject>
            {
                Row("w1", "Well 1", t0, Detail("apiNumber", "string", "42-001"), Detail("stages", "int", 12)),
            };
            server.rows["pads"] = new List<JObject>
            {
                Row("p1", "Pad 1", t0, Detail("area", "areas", Ref("Area 1", "a1"))),
            };
            // 25 planned jobs within the retention window and one older
            var jobs = new List<JObject>();
            for (int i = 0; i < 25; i++)
            {
                // Job i is updated 1 + i minutes before t0, so j0 is the newest and j24 the oldest
                // of the 25. Even i go to ClientA (13 jobs: 0, 2, …, 24) and odd i to ClientB;
                // only j0 carries a file.
                jobs.Add(Job("j" + i, "Job " + i, t0.AddMinutes(-1 - i), i % 2 == 0 ? "ClientA" : "ClientB",
                    i == 0 ? new JArray(JObject.FromObject(new { name = "design1.zip", url = FILE_URL })) : null));
            }
            // With this row there are 26 jobs, so the feed needs two pages (20 + 6).
            jobs.Add(Job("old", "Old job", t0.AddDays(-200), "ClientA", null));
            server.rows["jobsplanner"] = jobs;
        }

        [TestCleanup]
        public void Cleanup()
        {
            server.Dispose();
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [TestMethod]
        public void UpdateCatalog_FetchesAllPages_UpdatesAndRemovesRows_DownloadsFileOnce()
        {
            var catalog = new Catalog(folder);
            var service = NewService(catalog);

            Assert.IsTrue(service.UpdateCatalogAsync().Result);
            // All 26 rows are stored, the 200-day-old one included; the retention filter only
            // applies when the job list is read.
            Assert.AreEqual(26, catalog.GetItemsAsync("jobsplanner").Result.Count);
            Assert.AreEqual(1, server.Downloads(FILE_URL));
            Assert.IsTrue(catalog.GetFilelLocalPath(new FileItem { Url = FILE_URL }, out _));

            // j0 (the row with the file) is renamed and j1 deleted on the service
            var changed = t0.AddHours(1);
            var jobs = server.rows["jobsplanner"];
            jobs[0]["name"] = "Job 0 renamed";
            // changed is newer than every other row, so these two rows lead the newest-first feed.
            jobs[0]["updatedAt"] = changed;
            jobs[1]["deletedAt"] = changed;
            jobs[1]["updatedAt"] = changed;
            // The table's own metadata moves to the same time as its changed rows.
            server.tables.Find(x => (string)x["name"] == "jobsplanner")["updatedAt"] = changed;

            Assert.IsTrue(service.UpdateCatalogAsync().Result);
            Assert.AreEqual("Job 0 renamed", catalog.GetItemByIdAsync("jobsplanner", "j0").Result.Name);
            Assert.IsNull(catalog.GetItemByIdAsync("jobsplanner", "j1").Result);
            // 26 rows minus the deleted j1.
            Assert.AreEqual(25, catalog.GetItemsAsync("jobsplanner").Result.Count);
            // Still one download: renaming the row that holds the file does not fetch it again.
            Assert.AreEqual(1, server.Downloads(FILE_URL));
        }

        [TestMethod]
        public void GetJobPlannerList_FiltersByClientAndRetention()
        {
            var catalog = new Catalog(folder);
            Assert.IsTrue(NewService(catalog).UpdateCatalogAsync().Result);

            var list = catalog.GetJobPlannerList(new JobFilter { ClientName = "ClientA" }).Result;

            // 13 ClientA jobs from the last 90 days, oldest first; the 200-day-old one is left out
            Assert.AreEqual(13, list.Count);
            Assert.IsTrue(list.All(x => x.ClientName == "ClientA"));
            // j24 comes first because it is the oldest ClientA job (t0 minus 25 minutes), and the
            // list runs oldest first.
            Assert.AreEqual("j24", list[0].Id);
            var j0 = list.Last();
            Assert.AreEqual("j0", j0.Id);
            // The well number and stages come from well w1 and the area from pad p1, which every
            // job references.
            Assert.AreEqual("42-001", j0.WellApiNumber);
            Assert.AreEqual(12, j0.Stages);
            Assert.AreEqual("Area 1", j0.AreaName);
            Assert.AreEqual("design1.zip", j0.FileNames);
        }

        [TestMethod]
        public void GetJobsByJobPlannerId_ListsARunningJob()
        {
            // Rows kept under "j0" are what the JobsPlanner route returns for jobPlannerId=j0.
            server.rows["j0"] = new List<JObject>
            {
                new JObject { ["name"] = "Stage 1", ["startTime"] = t0, ["stopTime"] = t0.AddHours(1), ["jobsPlannerStage"] = "1" },
                new JObject { ["name"] = "Stage 2", ["startTime"] = t0.AddHours(2), ["stopTime"] = null, ["jobsPlannerStage"] = "2" },
            };
            var apiClient = new CatalogApiClient();
            ((HttpClient)typeof(ApiClient).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(apiClient)).BaseAddress = new Uri(server.prefix);

            var jobs = apiClient.GetJobsByJobPlannerId("j0").Result;

            Assert.AreEqual(2, jobs.Count);
            // A null stopTime, meaning the job is still running, comes back as DateTime.MinValue.
            Assert.AreEqual(DateTime.MinValue, jobs.Single(x => x.Name == "Stage 2").StopTime);
        }

        [TestMethod]
        public void FilesColumnGivesItsFileList()
        {
            // The detail's value is the file array itself; GetFiles reads each entry's name.
            var files = new TableItemDetail { Type = "files", Value = new JArray(JObject.FromObject(new { name = "design1.zip", url = FILE_URL })) }.GetFiles();

            Assert.AreEqual("design1.zip", files.Single().Name);
        }

        /// <summary>
        /// CatalogApiClient has the service address built in (localhost:7001); the test points
        /// its HttpClient at the test server before the first request.
        /// </summary>
        private CatalogService NewService(Catalog catalog)
        {
            var service = new CatalogService(null, catalog);
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            // The private field names are read by reflection; if either is renamed, GetField
            // returns null and the test fails before any request is made.
            var apiClient = typeof(CatalogService).GetField("_catalogApiClient", flags).GetValue(service);
            var httpClient = (HttpClient)typeof(ApiClient).GetField("client", flags).GetValue(apiClient);
            httpClient.BaseAddress = new Uri(server.prefix);
            return service;
        }

        private static JObject TableMeta(string name, DateTime updatedAt, bool keepLocalCopy)
        {
            // Each table gets a new id on every call; all are marked to show in DMS.
            return JObject.FromObject(new { id = Guid.NewGuid().ToString(), name, updatedAt, keepLocalCopy, showInDms = true });
        }

        private static JObject Row(string id, string name, DateTime updatedAt, params JObject[] details)
        {
            return new JObject
            {
                ["id"] = id,
                ["name"] = name,
                ["updatedAt"] = updatedAt,
                ["deletedAt"] = null,
                ["details"] = new JArray(details),
            };
        }

        private static JObject Detail(string colName, string type, object value)
        {
            // JToken.FromObject lets the value be a string, a number or a reference object.
            return new JObject { ["colName"] = colName, ["type"] = type, ["value"] = JToken.FromObject(value) };
        }

        private static JObject Ref(string name, string refId)
        {
            return new JObject { ["name"] = name, ["refId"] = refId };
        }

        private static JObject Job(string id, string name, DateTime updatedAt, string client, JArray files)
        {
            // Every job references Fleet 1, Pad 1 and Well 1, plus a client reference whose refId
            // is "c" followed by the client name, e.g. "cClientA".
            var row = Row(id, name, updatedAt,
                Detail("client", "Clients", Ref(client, "c" + client)),
                Detail("fleet", "Fleets", Ref("Fleet 1", "f1")),
                Detail("pad", "pads", Ref("Pad 1", "p1")),
                Detail("well", "wells", Ref("Well 1", "w1")));
            // A files detail of type "file[]" is appended only when files are given.
            if (files != null)
                ((JArray)row["details"]).Add(Detail("files", "file[]", files));
            return row;
        }

        /// <summary>
        /// Answers api/catalog/tables, api/catalog/{table}/feed (pageNumber, pageSize 20 by
        /// default, updatedAfter; newest first), api/JobsPlanner/jobs (the rows kept under the
        /// jobPlannerId) and api/file/download (writes the file into localPath under the URL's
        /// file name and counts the downloads).
        /// </summary>
        private class CatalogServer : IDisposable
        {
            /// <summary>
            /// The tests fill and change these lists and the server thread reads them; tests change
            /// them only between syncs, while no request is running.
            /// </summary>
            public readonly List<JObject> tables = new List<JObject>();
            public readonly Dictionary<string, List<JObject>> rows = new Dictionary<string, List<JObject>>();
            public readonly string prefix;
            private readonly Dictionary<string, int> downloads = new Dictionary<string, int>();
            private readonly HttpListener listener = new HttpListener();

            public CatalogServer()
            {
                // Binding port 0 lets the system choose a free port, which is then released so the
                // HttpListener can take it.
                var tcp = new TcpListener(IPAddress.Loopback, 0);
                tcp.Start();
                int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
                tcp.Stop();
                prefix = $"http://127.0.0.1:{port}/";
                listener.Prefixes.Add(prefix);
                listener.Start();
                // The thread is a background thread, so it never keeps the test process alive.
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public int Downloads(string url)
            {
                // Locked because the server thread writes the counts while the test thread reads
                // them.
                lock (downloads)
                    return downloads.TryGetValue(url, out int n) ? n : 0;
            }

            private void Serve()
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try
                    {
                        // GetContext throws once Dispose closes the listener, which ends the
                        // thread.
                        ctx = listener.GetContext();
                    }
                    catch
                    {
                        return;
                    }
                    var q = ctx.Request.QueryString;
                    // E.g. "api/catalog/tables" splits into 3 parts and "api/catalog/wells/feed"
                    // into 4, with the table name at [2]; "api/JobsPlanner/…" is matched on [1],
                    // and any other path is treated as a download.
                    var path = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
                    object answer;
                    if (path.Length == 3 && path[2] == "tables")
                        answer = Page(tables, q, null);
                    else if (path.Length == 4 && path[3] == "feed")
                        answer = Page(rows[path[2]], q, q["updatedAfter"]);
                    else if (path[1] == "JobsPlanner")
                        answer = new JArray(rows[q["jobPlannerId"]]);
                    else
                        answer = Download(q["fileUrl"], q["localPath"]);
                    // Every answer, including the download message, is sent as JSON.
                    var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
                    ctx.Response.ContentType = "application/json";
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
            }

            private static object Page(List<JObject> items, System.Collections.Specialized.NameValueCollection q, string updatedAfter)
            {
                // Missing parameters give page 1 of 20; e.g. page 2 of jobsplanner skips 20 rows
                // and returns the remaining 6.
                int pageNumber = int.Parse(q["pageNumber"] ?? "1");
                int pageSize = int.Parse(q["pageSize"] ?? "20");
                var after = updatedAfter == null
                    ? DateTime.MinValue
                    : DateTime.ParseExact(updatedAfter, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                // Strictly newer only: a row updated exactly at updatedAfter is not returned
                // again.
                var page = items.Where(x => (DateTime)x["updatedAt"] > after)
                    .OrderByDescending(x => (DateTime)x["updatedAt"])
                    .Skip((pageNumber - 1) * pageSize).Take(pageSize);
                return new JObject { ["items"] = new JArray(page) };
            }

            private object Download(string fileUrl, string localPath)
            {
                var targetPath = Path.Combine(localPath, Path.GetFileName(fileUrl));
                // The content does not matter; only the file's presence and the count are checked.
                File.WriteAllBytes(targetPath, new byte[] { 1, 2, 3 });
                lock (downloads)
                    downloads[fileUrl] = Downloads(fileUrl) + 1;
                return new { message = "File downloaded successfully", path = targetPath };
            }

            public void Dispose()
            {
                // Closing stops the listener, so GetContext in Serve throws and the server thread
                // returns.
                listener.Close();
            }
        }
    }
}

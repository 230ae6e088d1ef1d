/*
 * Runs the service in memory through WebApplicationFactory against a DmsCloudServer on a loopback
 * port and a SQLite catabase file, both kept in a fresh temp folder, and checks its HTTP endpoints
 * and some services taken from its container. Start must run first: it finds the solution root,
 * copies the example data, builds the schema and seed rows, starts the cloud server and points the
 * service's settings at it. Every test shares the static client, factory and database, so rows
 * that one test writes stay visible to the others unless it removes them. GateHandler sits in the
 * service's cloud HttpClient pipeline so a test can hold one cloud request while it is in flight.
 * Stop disposes the factory, stops the cloud server, clears the SQLite pools and deletes the
 * folder.
 */
using dmsCloudService.ApiClient;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using dmsCloudService.Services.Requests;
using DmsCloud;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;

namespace CloudServiceTest
{
    /// <summary>
    /// dmsCloudService through its own pipeline, against the stand-in DMS Cloud on 127.0.0.1 (a
    /// copy of its example data) and a SQLite catabase with the rows written here.
    /// </summary>
    [TestClass]
    public class CloudServiceTests
    {
        // local job with a stop time, whose identifier is cloud job 3's
        private const string Stopped = "J20260310080000";
        /// <summary>
        /// Local job with no stop time, no connected units and no data tables, and no matching
        /// cloud job.
        /// </summary>
        private const string Running = "L20260401080000";
        private static string folder;
        private static string dbConnection;
        private static WebApplication cloud;
        private static WebApplicationFactory<Program> factory;
        private static HttpClient client;

        [ClassInitialize]
        public static async Task Start(TestContext context)
        {
            // Walks up from the test output folder to the folder that holds Dms.sln; if none is
            // found, GetDirectoryName ends at null and Path.Combine then throws
            // ArgumentNullException.
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Dms.sln")))
            {
                root = Path.GetDirectoryName(root);
            }
            // A new GUID in "N" form (32 hex digits, no dashes) gives each run its own folder.
            folder = Path.Combine(Path.GetTempPath(), "dmscloudtest-" + Guid.NewGuid().ToString("N"));
            // The cloud server gets a copy of the example data, so the files it writes, such as
            // planner uploads, land in the temp folder and not in the repository.
            CopyFolder(Path.Combine(root, "stubs", "DmsCloud", "example-data"), Path.Combine(folder, "data"));

            // Keeping the database inside the temp folder lets Stop remove it with everything
            // else.
            dbConnection = "Data Source=" + Path.Combine(folder, "catabase.db");
            // The whole schema script runs as one command; Microsoft.Data.Sqlite executes each
            // statement in the text in turn.
            Sql(File.ReadAllText(Path.Combine(root, "stubs", "catabase-sqlite.sql")));
            // @p0 and @p1 are bound by Sql from the trailing arguments; only Stopped gets a stop
            // time, one connected unit and 'True' for dataTablesExist.
            Sql(@"INSERT INTO joblist (identifier, name, startJob, stopJob, roleInSystem, connectedUnits, dataSize_kB, dataTablesExist, type) VALUES
                (@p0, 'Stopped job', '2026-03-10 08:00:00', '2026-03-10 09:00:00', 'PrimaryServer', 1, 1, 'True', 0),
                (@p1, 'Running job', '2026-04-01 08:00:00', NULL, 'PrimaryServer', 0, 0, 'False', 0)", Stopped, Running);
            // Per-job tables are named from the identifier plus UnitList, or plus the unit
            // connection (ETH1) and _Channels or _Data; the second data row leaves Density NULL,
            // which the export test expects back as null.
            Sql($@"CREATE TABLE [{Stopped}UnitList] (ID INTEGER PRIMARY KEY, connection TEXT, name TEXT, nameUser TEXT, uid TEXT);
                INSERT INTO [{Stopped}UnitList] (connection, name, nameUser, uid) VALUES ('ETH1', 'MPC', 'Pump 1', 'u1');
                CREATE TABLE [{Stopped}_ETH1_Channels] (ID INTEGER PRIMARY KEY, name TEXT, unit TEXT, translations TEXT, parameters TEXT);
                INSERT INTO [{Stopped}_ETH1_Channels] (name, translations, unit) VALUES ('Rate', 'Rate', 'm3/min'), ('Density', 'Density', 'kg/m3');
                CREATE TABLE [{Stopped}_ETH1_Data] (ID INTEGER PRIMARY KEY, DateTime datetime, Rate real, Density real);
                INSERT INTO [{Stopped}_ETH1_Data] (DateTime, Rate, Density) VALUES ('2026-03-10 08:00:00', 1.5, 1000), ('2026-03-10 08:00:01', 2.5, NULL);");

            // Port 0 lets the OS choose a free port; the bound address is read from cloud.Urls
            // after the start.
            cloud = DmsCloudServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", Path.Combine(folder, "data") });
            // Must finish before cloud.Urls is read for the service's base address.
            await cloud.StartAsync();
            // The UseSetting values override the service's own configuration for this host only.
            factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b =>
            {
                b.UseSetting("DmsCloud:BaseAddress", cloud.Urls.First());
                b.UseSetting("Database:Provider", "Sqlite");
                b.UseSetting("Database:ConnectionString", dbConnection);
                b.UseSetting("Settings:File", Path.Combine(folder, "settings.json"));
                // Adds GateHandler to the typed cloud client's handler chain; the delegate creates
                // a new handler each time, which is why the gate state is static.
                b.ConfigureTestServices(s => s.AddHttpClient<IDmsCloudApiClient, DmsCloudApiClient>().AddHttpMessageHandler(() => new GateHandler()));
            });
            // The client sends its requests to the in-memory test server, not to a network port.
            client = factory.CreateClient();
        }

        [ClassCleanup]
        public static async Task Stop()
        {
            // The service is disposed before the cloud server stops, so it makes no further cloud
            // calls.
            factory.Dispose();
            await cloud.StopAsync();
            // Pooled connections keep the database file open, which can make the folder deletion
            // fail.
            SqliteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        [TestMethod]
        public async Task Home()
        {
            var home = await Get("home");
            Assert.AreEqual("dms-cloud-service", (string)home["service"]);
            // the start sets the startup time
            Assert.AreNotEqual(default(DateTime).ToString("dd MMM yyyy HH:mm:ss"), (string)home["startupTime"]);
        }

        [TestMethod]
        public async Task CatalogTablesFeedAndFeedById()
        {
            // The cloud example data is expected to list three catalog tables.
            Assert.AreEqual(3, (await Get("api/Catalog/tables")).AsObject()["items"].AsArray().Count);
            // pageSize=2 keeps only the first two feed items, which must come in this order.
            var feed = (await Get("api/Catalog/well/feed?pageSize=2"))["items"].AsArray();
            CollectionAssert.AreEqual(new[] { "Well B-1", "Well A-2" }, feed.Select(c => (string)c["name"]).ToArray());
            var row = await Get("api/Catalog/well/feed/b0000000-0000-0000-0000-000000000001");
            Assert.AreEqual("42-123-00001", (string)row["items"][0]["details"][0]["value"]);
        }

        [TestMethod]
        public async Task FeedByUnknownIdIsNotFound()
        {
            // A freshly generated GUID matches no feed row.
            var response = await client.GetAsync("api/Catalog/well/feed/" + Guid.NewGuid());
            Assert.AreEqual(HttpStatusCode.NotFound, response.StatusCode);
        }

        [TestMethod]
        public async Task FileDownloadToLocalPath()
        {
            // The trailing separator marks localPath as a folder; the response's path names the
            // file that was written into it.
            var target = Path.Combine(folder, "downloads") + Path.DirectorySeparatorChar;
            var result = await Get("api/file/download?fileUrl=files/wells/a1-survey.txt&localPath=" + Uri.EscapeDataString(target));
            Assert.AreEqual(File.ReadAllText(Path.Combine(folder, "data", "files", "wells", "a1-survey.txt")), File.ReadAllText((string)result["path"]));

            // a localPath that names a file, or no full folder path, is refused and nothing is written
            var notes = Path.Combine(folder, "notes.txt");
            File.WriteAllText(notes, "notes");
            // One path names an existing file and the other is a relative folder name; each must
            // give 400.
            foreach (var path in new[] { notes, "downloads" })
            {
                var response = await client.GetAsync("api/file/download?fileUrl=files/wells/a1-survey.txt&localPath=" + Uri.EscapeDataString(path));
                Assert.AreEqual(HttpStatusCode.BadRequest, response.StatusCode, path);
            }
            // The file's content is unchanged, so the refused request did not write over it.
            Assert.AreEqual("notes", File.ReadAllText(notes));
        }

        [TestMethod]
        public async Task JobsPlannerListJobsAndUpload()
        {
            // The same planner id is used as the jobs query value and in the upload route.
            const string planner = "d0000000-0000-0000-0000-000000000001";
            Assert.AreEqual(2, (await Get("api/JobsPlanner"))["items"].AsArray().Count);
            var jobs = (await Get("api/JobsPlanner/jobs?jobPlannerId=" + planner)).AsArray();
            CollectionAssert.AreEqual(new[] { "Stage 1", "Stage 2" }, jobs.Select(c => (string)c["jobsPlannerStage"]).ToArray());

            var local = Path.Combine(folder, "report.txt");
            File.WriteAllText(local, "stage report");
            var response = await client.PostAsync($"api/JobsPlanner/{planner}/upload?localFilePath=" + Uri.EscapeDataString(local), null);
            Assert.AreEqual(HttpStatusCode.OK, response.StatusCode);
            Assert.AreEqual("stage report", File.ReadAllText(Path.Combine(folder, "data", "uploads", "jobsplanner", planner, "report.txt")));
        }

        [TestMethod]
        public async Task PlannerUploadOfMissingFileIsNotFound()
        {
            // The local file does not exist, so the upload answers 404 instead of sending
            // anything.
            var response = await client.PostAsync("api/JobsPlanner/d0000000-0000-0000-0000-000000000001/upload?localFilePath=" + Uri.EscapeDataString(Path.Combine(folder, "none.txt")), null);
            Assert.AreEqual(HttpStatusCode.NotFound, response.StatusCode);
        }

        [TestMethod]
        public async Task SettingsSetGetExportImportAndLanguages()
        {
            // PostAsJsonAsync uses camelCase web defaults; this posts language 1 and one unit on
            // COM9.
            var settings = new { language = 1, units = new[] { new { connection = "COM9", none = true } } };
            Assert.AreEqual(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/Settings", settings)).StatusCode);
            Assert.AreEqual("COM9", (string)(await Get("api/Settings"))["units"][0]["connection"]);

            // The export is taken while language is 1, so importing it later brings 1 back after
            // German has set it to 2.
            var exported = await client.GetStringAsync("api/Settings/export/settings.json");
            Assert.AreEqual(HttpStatusCode.OK, (await client.PutAsync("api/Settings/languages/German", null)).StatusCode);
            Assert.AreEqual(2, (int)(await Get("api/Settings"))["language"]);

            // The multipart part must be named "file" and carry a file name; the next test shows
            // that a part named "other" gives 400.
            var form = new MultipartFormDataContent { { new StringContent(exported, Encoding.UTF8, "application/json"), "file", "settings.json" } };
            var imported = JsonNode.Parse(await (await client.PostAsync("api/Settings/import", form)).Content.ReadAsStringAsync());
            Assert.AreEqual(1, (int)imported["language"]);
            Assert.AreEqual(3, (await Get("api/Settings/languages")).AsArray().Count);
        }

        [TestMethod]
        public async Task SettingsImportWithoutFileIsBadRequest()
        {
            var response = await client.PostAsync("api/Settings/import", new MultipartFormDataContent { { new StringContent("x"), "other" } });
            Assert.AreEqual(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [TestMethod]
        public async Task JobsAndJobsWithStatuses()
        {
            // IndexOf gives -1 for a missing job, so the check passes only if both jobs are listed
            // and Running comes before Stopped.
            var jobs = (await Get("api/Jobs")).AsArray().Select(c => (string)c["identifier"]).ToList();
            Assert.IsTrue(jobs.IndexOf(Running) < jobs.IndexOf(Stopped) && jobs.IndexOf(Running) >= 0);
            var withStatuses = (await Get("api/Jobs/with-statuses")).AsArray();
            // no cloud job, no units
            var running = withStatuses.First(c => (string)c["identifier"] == Running);
            Assert.IsTrue((bool)running["allSettingsNone"] && !(bool)running["isCompleted"]);
        }

        [TestMethod]
        public async Task JobByIdentifier()
        {
            // The job is looked up by the local identifier in the route.
            var job = await Get($"api/Jobs/{Stopped}/with-statuses");
            Assert.AreEqual("Stopped job", (string)job["name"]);
            Assert.IsNotNull((string)job["stopDateTime"]);
            // an identifier without a local job gives no content
            Assert.AreEqual(HttpStatusCode.NoContent, (await client.GetAsync("api/Jobs/NONE/with-statuses")).StatusCode);
        }

        [TestMethod]
        public async Task Units()
        {
            var units = (await Get("api/Units")).AsArray();
            Assert.IsTrue(units.Any(c => (string)c["connection"] == "ETH1" && (string)c["nameUser"] == "Pump 1"));
        }

        [TestMethod]
        public async Task CloudJobsForImportPlainAndPaged()
        {
            // The first cloud job for import has the same identifier as the local Stopped job.
            var plain = (await Get("api/Jobs/import")).AsArray();
            Assert.AreEqual(Stopped, (string)plain[0]["identifier"]);
            // Completed: the local job has a stop time
            Assert.AreEqual(2, (int)plain[0]["status"]);
            // Repeating jobTypes in the query binds both values; skip=0 and take=5 ask for the
            // first page.
            var paged = (await Get("api/Jobs/import/paged?skip=0&take=5&jobTypes=MultipleExport&jobTypes=FilesExport")).AsArray();
            CollectionAssert.AreEqual(new[] { Stopped, "J20260210080000" }, paged.Select(c => (string)c["identifier"]).ToArray());
            Assert.AreEqual(2, (int)paged[0]["status"]);
            // Matches the type 0 written into the Stopped seed row.
            Assert.AreEqual(0, (int)paged[0]["localJobType"]);
        }

        [TestMethod]
        public async Task ImportStartAndProgress()
        {
            // two jobs in one request, repeated: the jobs share the service's cloud client, so while the
            // first job's request is held the second job sends none
            for (int i = 0; i < 10; i++)
            {
                // Holds cloud requests whose path ends in "/short" and resets the count and both
                // signals for this round.
                GateHandler.Gate("/short");
                await client.PostAsJsonAsync("api/Import/start", new { jobs = new[] { new { identifier = "J20260110080000" }, new { identifier = "J20260210080000" } } });
                // Throws TimeoutException if no gated request arrives within 10 seconds.
                await GateHandler.Entered.Task.WaitAsync(TimeSpan.FromSeconds(10));
                // The pause gives the second job time to send its own request if it could; the
                // count stays 1 only if none arrived.
                await Task.Delay(100);
                Assert.AreEqual(1, GateHandler.Entries, "round " + i);
                GateHandler.Release.SetResult();
                // ImportStatus polls until each job's status leaves 1.
                Assert.AreEqual(2, await ImportStatus("J20260110080000"), "round " + i);
                Assert.AreEqual(2, await ImportStatus("J20260210080000"), "round " + i);
                Assert.AreEqual(100, (int)(await Get("api/Import"))["jobs"]["J20260110080000"]["progress"]);
                var job = (await Get("api/Jobs/J20260110080000/with-statuses"));
                Assert.AreEqual(1, (int)job["jobType"]);
                // ifnull turns NULL into an empty string, so rows 101.5, 102.25 and NULL join to
                // "101.5;102.25;".
                Assert.AreEqual("101.5;102.25;", Sql("SELECT group_concat(ifnull(Pressure, ''), ';') FROM [J20260110080000_COM1_Data]"));
                // the next round (and ImportCancel) imports both jobs again; the service's pooled
                // connections would keep the dropped tables in their schema
                Sql(@"DELETE FROM joblist WHERE identifier IN ('J20260110080000', 'J20260210080000');
                    DROP TABLE [J20260110080000UnitList]; DROP TABLE [J20260110080000_COM1_Channels]; DROP TABLE [J20260110080000_COM1_Data]; DROP TABLE [J20260210080000UnitList]");
                SqliteConnection.ClearAllPools();
            }
        }

        [TestMethod]
        public async Task ImportCancel()
        {
            // Holds the import at the channels request for cloud job 2.
            GateHandler.Gate("jobs/2/channels");
            await client.PostAsJsonAsync("api/Import/start", new { jobs = new[] { new { identifier = "J20260210080000" } } });
            await GateHandler.Entered.Task.WaitAsync(TimeSpan.FromSeconds(10));
            // Not awaited yet, so the cancel runs while the channels request is held.
            var cancel = client.PostAsync("api/Import/cancel", null);
            // The ImportMonitor from the service's container holds this job's state by the time
            // its request reaches the gate.
            var state = factory.Services.GetRequiredService<ImportMonitor>().ImportResponse.Jobs["J20260210080000"];
            // Releasing only after the token is cancelled makes sure the import sees the cancel
            // before its held request completes.
            while (!state.CancellationTokenSource.IsCancellationRequested)
            {
                await Task.Delay(20);
            }
            GateHandler.Release.SetResult();
            await cancel;
            Assert.AreEqual(4, await ImportStatus("J20260210080000"));
            // Sql returns the count as text; no joblist row stays behind for the cancelled job.
            Assert.AreEqual("0", Sql("SELECT COUNT(*) FROM joblist WHERE identifier = 'J20260210080000'"));
        }

        [TestMethod]
        public async Task ExportBehindTheLicenceGate()
        {
            // A scope is needed to resolve the service's scoped services outside a request.
            using var scope = factory.Services.CreateScope();
            var channels = await scope.ServiceProvider.GetRequiredService<IChannelService>().GetExportChannelsByJobIdentifiers(new List<string> { Stopped });
            var monitor = scope.ServiceProvider.GetRequiredService<ExportMonitor>();
            // Calls the export service directly, not the endpoint that the next test shows
            // refusing the licence.
            await scope.ServiceProvider.GetRequiredService<IDataExportService>().ExportJobChannelData(channels, "L-200", monitor.CompanyId);

            var cloudApi = scope.ServiceProvider.GetRequiredService<IDmsCloudApiClient>();
            // Cloud job 3 carries the Stopped identifier, so this reads back the channel data just
            // exported.
            var data = (await cloudApi.GetJobChannelData(3, monitor.AccessToken, monitor.Headers)).ToList();
            CollectionAssert.AreEqual(new double?[] { 1000, null }, data.Single(c => c.Name == "Density").Values);
            // 09:00 is the stopJob value from the Stopped seed row.
            Assert.AreEqual(new DateTime(2026, 3, 10, 9, 0, 0), (await cloudApi.GetJobByIdentifierShort(Stopped, monitor.AccessToken, monitor.Headers)).StopTime);
            Assert.IsTrue(monitor.Jobs[Stopped].IsCompleted && !monitor.Jobs[Stopped].IsFailed);
        }

        [TestMethod]
        public async Task ExportStartRefusedByLicence()
        {
            var response = await client.PostAsJsonAsync("api/Export/start", new { jobIdentifiers = new[] { Stopped } });
            Assert.AreEqual(HttpStatusCode.BadRequest, response.StatusCode);
            StringAssert.Contains(await response.Content.ReadAsStringAsync(), "refused the licence");
        }

        [TestMethod]
        public async Task DatabaseInfo()
        {
            var info = await Get("api/system/database");
            Assert.AreEqual("Sqlite", (string)info["provider"]);
            // At least the two seed rows; imports by other tests can add more.
            Assert.IsTrue((int)info["jobs"] >= 2);
        }

        [TestMethod]
        public async Task ExportValidationMessages()
        {
            using var scope = factory.Services.CreateScope();
            var export = scope.ServiceProvider.GetRequiredService<IDataExportService>();
            // Running's seed row has dataTablesExist 'False' and connectedUnits 0, and NONE has no
            // joblist row.
            var (valid, messages) = await export.ValidateExportRequest(new ExportJobDataRequest { JobIdentifiers = new[] { Running, "NONE" } });
            Assert.IsFalse(valid);
            CollectionAssert.AreEqual(new[] { "Job 'Running job' has no data tables", "Job 'Running job' has no units", "Job 'NONE' is not in the database" }, messages);
        }

        [TestMethod]
        public async Task ExportOfEmptyJobList()
        {
            using var scope = factory.Services.CreateScope();
            var (valid, messages) = await scope.ServiceProvider.GetRequiredService<IDataExportService>().ValidateExportRequest(new ExportJobDataRequest { JobIdentifiers = new string[0] });
            Assert.IsFalse(valid);
            CollectionAssert.AreEqual(new[] { "No job was selected for export" }, messages);
        }

        private static async Task<JsonNode> Get(string path)
        {
            // A response other than 200 fails the test, with the path as the message, before the
            // body is parsed.
            var response = await client.GetAsync(path);
            Assert.AreEqual(HttpStatusCode.OK, response.StatusCode, path);
            return JsonNode.Parse(await response.Content.ReadAsStringAsync());
        }

        // status of an import once it has ended
        private static async Task<int> ImportStatus(string identifier)
        {
            // At most 200 polls 50 ms apart, about 10 seconds plus request time, before giving up.
            for (int i = 0; i < 200; i++)
            {
                var status = (int)(await Get("api/Import"))["jobs"][identifier]["status"];
                // Status 1 is treated as still running; any other value is returned.
                if (status != 1)
                {
                    return status;
                }
                await Task.Delay(50);
            }
            // The identifier becomes the exception message.
            throw new TimeoutException(identifier);
        }

        private static string Sql(string sql, params object[] values)
        {
            // Opens a new connection on each call; pooling stays on, which is why the tests clear
            // the pools after dropping tables and before deleting the folder.
            using var connection = new SqliteConnection(dbConnection);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = sql;
            // Values bind by position as @p0, @p1 and so on.
            for (int i = 0; i < values.Length; i++)
            {
                command.Parameters.AddWithValue("@p" + i, values[i]);
            }
            // Returns the first column of the first row as text, or an empty string when the
            // statements return no rows.
            return Convert.ToString(command.ExecuteScalar());
        }

        private static void CopyFolder(string source, string target)
        {
            // Copies every file in every subfolder; empty folders are not recreated, and the fresh
            // target means File.Copy never finds an existing file.
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }
        }

        /// <summary>
        /// Holds the service's cloud requests to one path until released, counting them, so that an
        /// import can be cancelled while it runs and its jobs seen one at a time.
        /// </summary>
        private class GateHandler : DelegatingHandler
        {
            /// <summary>
            /// Static, because the client factory creates new handler instances and a test must
            /// reach the one gate they all share.
            /// </summary>
            private static string path;
            public static int Entries;
            /// <summary>
            /// Completed when the first matching request arrives.
            /// </summary>
            public static TaskCompletionSource Entered;
            /// <summary>
            /// The test completes it to let held requests go on; once completed, later matching
            /// requests pass straight through until the next Gate call.
            /// </summary>
            public static TaskCompletionSource Release;

            public static void Gate(string gatedPath)
            {
                // A completed TaskCompletionSource cannot be reset, so each gate gets new ones.
                Entered = new TaskCompletionSource();
                Release = new TaskCompletionSource();
                path = gatedPath;
                Entries = 0;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Before the first Gate call path is null and nothing is held; otherwise the
                // request's absolute path must end with the gated text.
                if (path != null && request.RequestUri.AbsolutePath.EndsWith(path))
                {
                    // Interlocked keeps the count right when several requests arrive at once.
                    Interlocked.Increment(ref Entries);
                    // TrySetResult, because a second matching request finds Entered already
                    // completed.
                    Entered.TrySetResult();
                    // The wait ignores cancellationToken, so a held request continues only when
                    // Release completes.
                    await Release.Task;
                }
                return await base.SendAsync(request, cancellationToken);
            }
        }
    }
}

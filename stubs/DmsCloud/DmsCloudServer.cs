// STAND-IN for the remote DMS Cloud HTTP API (auth, catalog, files, jobs planner, cloud jobs,
// channel data, licences), so that dmsCloudService can run and be tested without the real cloud.
// Start: dotnet run --project stubs/DmsCloud -- --urls http://127.0.0.1:9100 --data <absolute folder>
// The data folder holds companies.json, catalog/tables.json, catalog/<entity>.json, files/...,
// jobsplanner.json, jobs.json and channels/<jobId>.json (see example-data); uploads are kept in
// its uploads/ folder, jobs and channel data sent to it in memory. Tokens are given for the client
// id and secret that dmsCloudService sends; every other call needs one. The licence endpoints
// always refuse.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace DmsCloud
{
    public enum CloudJobType
    {
        MultipleExport,
        GeneralExport,
        NewConnectionExport,
        FilesExport,
        TransformationExport,
        QueryExport
    }

    public class CloudJob
    {
        public int Id { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? StopTime { get; set; }
        public string LicenseId { get; set; }
        public string LicenseName { get; set; }
        public CloudJobType JobType { get; set; }
        public Guid? CompanyId { get; set; }
        public Guid? JobsPlannerId { get; set; }
        public string JobsPlannerStage { get; set; }
    }

    public class ChannelData
    {
        public string UnitConnection { get; set; }
        public string UnitName { get; set; }
        public string UnitNameUser { get; set; }
        public string Name { get; set; }
        public string NameUser { get; set; }
        public string Unit { get; set; }
        public List<DateTime> Times { get; set; } = new List<DateTime>();
        public List<double?> Values { get; set; } = new List<double?>();
    }

    public class JobUpdate
    {
        public DateTime? StartTime { get; set; }
        public DateTime? StopTime { get; set; }
        public string Name { get; set; }
        public bool SetStopTime { get; set; }
    }

    public class JobPasswordRequest
    {
        public int JobId { get; set; }
        public Guid CompanyId { get; set; }
    }

    public static class DmsCloudServer
    {
        public const string ClientId = "YOUR_CLIENT_ID";
        public const string ClientSecret = "YOUR_CLIENT_SECRET";
        private const string LicenceRefused = "Licences are refused by the stand-in DMS Cloud";

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// The server, bound where --urls says, serving the folder --data.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Converters.Add(new JsonStringEnumConverter()));
            var app = builder.Build();

            var dataFolder = Path.GetFullPath(app.Configuration["data"] ?? "data");
            var json = new JsonSerializerOptions(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
            var jobs = new List<CloudJob>(Read<List<CloudJob>>(dataFolder, "jobs.json", json) ?? new List<CloudJob>());
            var channels = new ConcurrentDictionary<int, List<ChannelData>>();
            foreach (var job in jobs)
            {
                channels[job.Id] = Read<List<ChannelData>>(dataFolder, Path.Combine("channels", job.Id + ".json"), json) ?? new List<ChannelData>();
            }
            var tokens = new ConcurrentDictionary<string, bool>();
            var passwords = new ConcurrentDictionary<int, string>();

            // every call but the token request needs a token given here
            app.Use(async (context, next) =>
            {
                var header = context.Request.Headers.Authorization.ToString();
                if (context.Request.Path != "/auth/tokens" && !(header.StartsWith("Bearer ") && tokens.ContainsKey(header.Substring(7))))
                {
                    context.Response.StatusCode = 401;
                    return;
                }
                await next();
            });

            app.MapPost("/auth/tokens", (HttpRequest request) =>
            {
                var form = request.Form;
                if (form["grant_type"] != "client_credentials" || form["client_id"] != ClientId || form["client_secret"] != ClientSecret || form["resource"] != "api://dms-cloud")
                {
                    return Results.Json(new { error = "invalid_client" }, statusCode: 401);
                }
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = true;
                return Results.Json(new { access_token = token });
            });
            app.MapGet("/auth/companies/by-email/{email}/v2", (string email) =>
            {
                var company = (Read<JsonArray>(dataFolder, "companies.json", json) ?? new JsonArray())
                    .FirstOrDefault(c => string.Equals((string)c["email"], email, StringComparison.OrdinalIgnoreCase));
                return company == null ? Results.NotFound("No company has this root user") : Results.Json(new { companyId = (string)company["companyId"] });
            });
            app.MapPost("/auth/licenses/{email}", () => Results.Json(LicenceRefused, statusCode: 403));
            app.MapGet("/auth/licenses/by-companyid/{companyId}", () => Results.Json(LicenceRefused, statusCode: 403));
            app.MapPost("/licenses/check", () => Results.Json(LicenceRefused, statusCode: 403));
            app.MapPost("/auth/jobpasswords", (JobPasswordRequest request) =>
            {
                if (!jobs.Any(c => c.Id == request.JobId))
                {
                    return Results.NotFound("No such job");
                }
                var password = passwords.GetOrAdd(request.JobId, _ => Guid.NewGuid().ToString("N").Substring(0, 12));
                return Results.Json(new { jobId = request.JobId, companyId = request.CompanyId, password });
            });
            app.MapGet("/auth/jobpasswords/by-jobid/{jobId:int}", (int jobId) =>
                passwords.TryGetValue(jobId, out var password) ? Results.Text(password) : Results.NotFound());

            // catalog: tables and rows from the data folder, paged and sorted
            app.MapGet("/catalog/tables", (int? pageNumber, int? pageSize, string searchTerm, string sortBy, string sortOrder) =>
                Results.Json(Page(Items(dataFolder, "tables", json), pageNumber, pageSize, searchTerm, sortBy, sortOrder, null)));
            app.MapGet("/catalog/{entity}/feed", (string entity, int? pageNumber, int? pageSize, DateTime? updatedAfter, string sortBy, string sortOrder) =>
                Results.Json(Page(Items(dataFolder, entity, json), pageNumber, pageSize, null, sortBy, sortOrder, updatedAfter)));
            app.MapGet("/catalog/{entity}/feed/{id:guid}", (string entity, Guid id) =>
            {
                var row = Items(dataFolder, entity, json).FirstOrDefault(c => Guid.TryParse((string)c["id"], out var rowId) && rowId == id);
                return row == null ? Results.NotFound() : Results.Json(new JsonObject { ["items"] = new JsonArray(row.DeepClone()) });
            });
            app.MapGet("/files/{**path}", (string path) =>
            {
                var file = Path.GetFullPath(Path.Combine(dataFolder, "files", path));
                return file.StartsWith(Path.Combine(dataFolder, "files")) && File.Exists(file)
                    ? Results.File(file, "application/octet-stream", Path.GetFileName(file)) : Results.NotFound();
            });

            // jobs planner
            app.MapGet("/jobsplanner", (int? pageNumber, int? pageSize, string searchTerm, string sortBy, string sortOrder) =>
                Results.Json(Page(Read<JsonArray>(dataFolder, "jobsplanner.json", json) ?? new JsonArray(), pageNumber, pageSize, searchTerm, sortBy, sortOrder, null)));
            app.MapGet("/jobs/planner", (int? skip, int? take, string searchTerm, Guid? jobPlannerId) =>
            {
                lock (jobs)
                {
                    return Results.Json(jobs.Where(c => jobPlannerId == null || c.JobsPlannerId == jobPlannerId)
                        .Where(c => string.IsNullOrEmpty(searchTerm) || (c.Name ?? "").Contains(searchTerm, StringComparison.OrdinalIgnoreCase))
                        .Skip(skip ?? 0).Take(take ?? 20).ToList(), json);
                }
            });
            app.MapPost("/jobsplanner/{id:guid}/files", async (Guid id, HttpRequest request) =>
            {
                var planners = Read<JsonArray>(dataFolder, "jobsplanner.json", json) ?? new JsonArray();
                if (!planners.Any(c => Guid.TryParse((string)c["id"], out var plannerId) && plannerId == id))
                {
                    return Results.NotFound("No such jobs planner");
                }
                var file = request.HasFormContentType ? request.Form.Files["file"] : null;
                if (file == null)
                {
                    return Results.BadRequest("No file");
                }
                var folder = Path.Combine(dataFolder, "uploads", "jobsplanner", id.ToString());
                Directory.CreateDirectory(folder);
                using (var stream = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName))))
                {
                    await file.CopyToAsync(stream);
                }
                return Results.Json(new { fileName = Path.GetFileName(file.FileName), size = file.Length });
            });

            // cloud jobs and their channel data
            app.MapGet("/jobs/by-identifier/{identifier}/short", (string identifier) =>
            {
                lock (jobs)
                {
                    var job = jobs.FirstOrDefault(c => c.Identifier == identifier);
                    return job == null ? Results.NotFound() : Results.Json(job, json);
                }
            });
            app.MapGet("/jobs/short", () =>
            {
                lock (jobs)
                {
                    return Results.Json(jobs.ToList(), json);
                }
            });
            app.MapGet("/jobs/short/paged", (int? skip, int? take, string[] jobTypes) =>
            {
                lock (jobs)
                {
                    return Results.Json(jobs.Where(c => jobTypes == null || jobTypes.Length == 0 || jobTypes.Contains(c.JobType.ToString()))
                        .OrderByDescending(c => c.StartTime).Skip(skip ?? 0).Take(take ?? 20).ToList(), json);
                }
            });
            app.MapPost("/jobs", (CloudJob job) =>
            {
                lock (jobs)
                {
                    if (string.IsNullOrEmpty(job.Identifier) || jobs.Any(c => c.Identifier == job.Identifier))
                    {
                        return Results.Conflict("The job exists or has no identifier");
                    }
                    job.Id = jobs.Count == 0 ? 1 : jobs.Max(c => c.Id) + 1;
                    jobs.Add(job);
                    channels[job.Id] = new List<ChannelData>();
                    return Results.Json(job, json, statusCode: 201);
                }
            });
            app.MapPut("/jobs/{id:int}", (int id, JobUpdate update) =>
            {
                lock (jobs)
                {
                    var job = jobs.FirstOrDefault(c => c.Id == id);
                    if (job == null)
                    {
                        return Results.NotFound();
                    }
                    job.StartTime = update.StartTime ?? job.StartTime;
                    job.Name = update.Name ?? job.Name;
                    if (update.SetStopTime)
                    {
                        job.StopTime = update.StopTime;
                    }
                    return Results.NoContent();
                }
            });
            app.MapPost("/jobs/{id:int}/channels", (int id, ChannelData data) =>
            {
                if (!channels.TryGetValue(id, out var list) || data.Times.Count != data.Values.Count)
                {
                    return Results.BadRequest("No such job, or times and values differ in number");
                }
                lock (list)
                {
                    list.RemoveAll(c => c.UnitConnection == data.UnitConnection && c.Name == data.Name);
                    list.Add(data);
                }
                return Results.Ok();
            });
            app.MapGet("/jobs/{id:int}/channels", (int id) =>
            {
                if (!channels.TryGetValue(id, out var list))
                {
                    return Results.NotFound();
                }
                lock (list)
                {
                    return Results.Json(list.ToList(), json);
                }
            });
            return app;
        }

        private static T Read<T>(string folder, string file, JsonSerializerOptions json)
        {
            var path = Path.Combine(folder, file);
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), json) : default;
        }

        // rows of a catalog file {"items":[...]}
        private static JsonArray Items(string folder, string entity, JsonSerializerOptions json)
        {
            return Read<JsonObject>(folder, Path.Combine("catalog", Path.GetFileName(entity) + ".json"), json)?["items"]?.AsArray() ?? new JsonArray();
        }

        private static JsonObject Page(JsonArray items, int? pageNumber, int? pageSize, string searchTerm, string sortBy, string sortOrder, DateTime? updatedAfter)
        {
            var rows = items.Select(c => c.AsObject())
                .Where(c => string.IsNullOrEmpty(searchTerm) || ((string)c["name"] ?? "").Contains(searchTerm, StringComparison.OrdinalIgnoreCase))
                .Where(c => updatedAfter == null || (c["updatedAt"] != null && DateTime.Parse((string)c["updatedAt"]).ToUniversalTime() > updatedAfter.Value.ToUniversalTime()));
            var key = sortBy ?? "updatedAt";
            rows = string.Equals(sortOrder, "asc", StringComparison.OrdinalIgnoreCase)
                ? rows.OrderBy(c => c[key]?.ToString(), StringComparer.Ordinal)
                : rows.OrderByDescending(c => c[key]?.ToString(), StringComparer.Ordinal);
            var size = pageSize ?? 20;
            var page = rows.Skip(((pageNumber ?? 1) - 1) * size).Take(size).Select(c => c.DeepClone()).ToArray();
            return new JsonObject { ["items"] = new JsonArray(page) };
        }
    }
}

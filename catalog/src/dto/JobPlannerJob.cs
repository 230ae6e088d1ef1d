/*
 * One recorded run of a job: name, start and stop times, license id and name, and stage label.
 */
using System;
using Newtonsoft.Json;

namespace catalog.dto
{
    public class JobPlannerJob
    {
        public string? Name { get; set; }
        public DateTime StartTime { get; set; }
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)] // null while the job runs
        public DateTime StopTime { get; set; }
        public string? LicenseId { get; set; }
        public string? LicenseName { get; set; }
        public string? JobsPlannerStage { get; set; }
    }
}

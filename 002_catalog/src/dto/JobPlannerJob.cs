using System;

namespace catalog.dto
{
    /// <summary>
    /// StartTime and StopTime are DateTime.MinValue until they are set.
    /// </summary>
    public class JobPlannerJob
    {
        public string? Name { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime StopTime { get; set; }
        public string? LicenseId { get; set; }
        public string? LicenseName { get; set; }
        public string? JobsPlannerStage { get; set; }
    }
}

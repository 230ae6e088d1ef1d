/*
 * Optional client, fleet, pad and well names, with a RetentionPeriod flag starting true.
 */
namespace catalog.dto
{
    public class JobFilter
    {
        public string? ClientName { get; set; }
        public string? FleetName { get; set; }
        public string? PadName { get; set; }
        public string? WellName { get; set; }
        public bool RetentionPeriod { get; set; } = true;
    }

}

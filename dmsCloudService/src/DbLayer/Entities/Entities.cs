using System;

namespace dmsCloudService.DbLayer.Entities
{
    /// <summary>
    /// A row of joblist.
    /// </summary>
    public class Job
    {
        public int Id { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public DateTime? StartDateTime { get; set; }
        // null while the job runs
        public DateTime? StopDateTime { get; set; }
        public string RoleInSystem { get; set; }
        public int ConnectedUnits { get; set; }
        public int DataSizeKb { get; set; }
        // "True"/"False", as the desktop writes it
        public string DataTablesExist { get; set; }
        // Constants.JOBTYPE_*: 0 job, 1 imported, 2 simulation, 3 unit, 4 location
        public int JobType { get; set; }
    }

    /// <summary>
    /// A row of a job's unit table.
    /// </summary>
    public class Unit
    {
        public string Connection { get; set; }
        public string Name { get; set; }
        public string NameUser { get; set; }
        public string Uid { get; set; }
    }

    /// <summary>
    /// A row of a unit's channel table; the channel's samples are the column Name of the unit's
    /// data table.
    /// </summary>
    public class Channel
    {
        public string Name { get; set; }
        public string NameUser { get; set; }
        public string Unit { get; set; }
    }

    /// <summary>
    /// One sample of a channel.
    /// </summary>
    public class ChannelValue
    {
        public DateTime DateTime { get; set; }
        public double? Value { get; set; }
    }
}

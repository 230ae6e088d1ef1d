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
        // null while the job runs (the desktop writes 0001-01-01 or NULL then)
        public DateTime? StopDateTime { get; set; }
        public string RoleInSystem { get; set; }
        public int ConnectedUnits { get; set; }
        public int DataSizeKb { get; set; }
        // "True"/"False", as the desktop writes it
        public string DataTablesExist { get; set; }
        // desktop codes: 1 Job, 2 ImportedFromFile, 3 Simulation, ... 6 JobImportedFromCloud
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

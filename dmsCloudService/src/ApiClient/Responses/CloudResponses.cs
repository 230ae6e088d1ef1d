using dmsCloudService.Common.Enums;
using System;
using System.Collections.Generic;

namespace dmsCloudService.ApiClient.Responses
{
    public class OneJobPasswordResponse
    {
        public int JobId { get; set; }
        public Guid CompanyId { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// A licence of the company, as the cloud lists it.
    /// </summary>
    public class LicenseResponse
    {
        public string LicenseId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A cloud job in short form (no data).
    /// </summary>
    public class JobShortResponse
    {
        public int Id { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? StopTime { get; set; }
        public string LicenseId { get; set; }
        public JobType JobType { get; set; }
    }

    /// <summary>
    /// The samples of one channel of a job's unit, as they are sent to and read from the cloud.
    /// Times[i] is the time of Values[i].
    /// </summary>
    public class JobChannelData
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
}

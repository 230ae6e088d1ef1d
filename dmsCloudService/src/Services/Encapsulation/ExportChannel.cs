using dmsCloudService.DbLayer.Entities;

namespace dmsCloudService.Services.Encapsulation
{
    /// <summary>
    /// A channel of a job's unit that is to be exported.
    /// </summary>
    public class ExportChannel
    {
        public string JobIdentifier { get; set; }
        public string UnitConnection { get; set; }
        public string UnitName { get; set; }
        public string UnitNameUser { get; set; }
        public Channel Channel { get; set; }
    }
}

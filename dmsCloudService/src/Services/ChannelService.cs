/*
 * Builds the list of channels to export for a set of jobs. For each job it reads the units, then
 * each unit's channels, keeps only the channels the current export settings select, and wraps each
 * one with its job and unit details for DataExportService.
 */
using dmsCloudService.DbLayer.Repositories.Interfaces;
using dmsCloudService.Services.Encapsulation;
using dmsCloudService.Services.Helpers;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace dmsCloudService.Services
{
    public class ChannelService : IChannelService
    {
        private readonly IUnitRepository unitRepository;
        private readonly IChannelRepository channelRepository;
        private readonly ExportMonitor exportMonitor;

        public ChannelService(IUnitRepository unitRepository, IChannelRepository channelRepository, ExportMonitor exportMonitor)
        {
            this.unitRepository = unitRepository;
            this.channelRepository = channelRepository;
            this.exportMonitor = exportMonitor;
        }

        /// <summary>
        /// The channels of every unit of the jobs that the export settings select.
        /// </summary>
        public async Task<List<ExportChannel>> GetExportChannelsByJobIdentifiers(List<string> jobIdentifiers)
        {
            // The settings are fetched once and used for every unit and channel below.
            var settings = exportMonitor.GetCurrentExportSetting();
            var result = new List<ExportChannel>();
            foreach (var identifier in jobIdentifiers)
            {
                // A job without a unit table yields no units and so adds nothing; jobs and units
                // are read one after another.
                foreach (var unit in await unitRepository.GetUnitsByJobIdentifier(identifier))
                {
                    var channels = await channelRepository.GetChannels(identifier, unit.Connection);
                    // IsChannelSelected decides per channel: a unit with no entry in the settings
                    // keeps all its channels, and a unit set to None keeps none.
                    result.AddRange(channels
                        .Where(c => ExportSettingsHelper.IsChannelSelected(settings, unit.Connection, c.Name))
                        .Select(c => new ExportChannel { JobIdentifier = identifier, UnitConnection = unit.Connection, UnitName = unit.Name, UnitNameUser = unit.NameUser, Channel = c }));
                }
            }
            // The result is ordered by job as given, then by unit ID order, then by the order
            // GetChannels returns.
            return result;
        }
    }
}

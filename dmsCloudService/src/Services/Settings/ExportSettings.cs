using dmsCloudService.Services.Enums;
using System.Collections.Generic;

namespace dmsCloudService.Services.Settings
{
    /// <summary>
    /// What is exported of each unit (matched by connection), and the language of the clients.
    /// A unit without an entry is exported whole.
    /// </summary>
    public class ExportSettings
    {
        public Language Language { get; set; }
        public List<UnitExportSetting> Units { get; set; } = new List<UnitExportSetting>();
    }

    public class UnitExportSetting
    {
        public string Connection { get; set; }
        // nothing of the unit is exported
        public bool None { get; set; }
        public ChannelSetting AllChannels { get; set; } = new ChannelSetting();
        public List<ChannelSetting> Channels { get; set; } = new List<ChannelSetting>();
    }

    public class ChannelSetting
    {
        public string Name { get; set; }
        public bool Selected { get; set; }
    }
}

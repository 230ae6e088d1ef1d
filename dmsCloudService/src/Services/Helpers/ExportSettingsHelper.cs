using dmsCloudService.Services.Settings;
using System.Linq;

namespace dmsCloudService.Services.Helpers
{
    public static class ExportSettingsHelper
    {
        /// <summary>
        /// A unit without a setting (or no settings at all) exports every channel; "None" exports
        /// nothing; otherwise "all channels" or the selected channels.
        /// </summary>
        public static bool IsChannelSelected(ExportSettings settings, string connection, string channelName)
        {
            var unitSetting = settings?.Units?.FirstOrDefault(c => c.Connection == connection);
            if (unitSetting == null)
            {
                return true;
            }
            if (unitSetting.None)
            {
                return false;
            }
            return (unitSetting.AllChannels?.Selected ?? false) || unitSetting.Channels.Any(c => c.Selected && c.Name == channelName);
        }
    }
}

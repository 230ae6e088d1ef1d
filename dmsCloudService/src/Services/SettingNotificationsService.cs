/*
 * Broadcasts the export settings held by the export monitor to every connected SignalR client as a
 * "SettingsChanged" message. The monitor is read when Notify runs, so clients get whatever was
 * last loaded or saved, or null if nothing was.
 */
using dmsCloudService.Hubs;
using dmsCloudService.Services.Interfaces;
using dmsCloudService.Services.Monitors;
using Microsoft.AspNetCore.SignalR;
using System.Threading.Tasks;

namespace dmsCloudService.Services
{
    /// <summary>
    /// Tells the connected clients that the settings changed, with the new settings.
    /// </summary>
    public class SettingNotificationsService : ISettingNotificationsService
    {
        private readonly IHubContext<NotificationsHub> hub;
        private readonly ExportMonitor exportMonitor;

        public SettingNotificationsService(IHubContext<NotificationsHub> hub, ExportMonitor exportMonitor)
        {
            this.hub = hub;
            this.exportMonitor = exportMonitor;
        }

        public Task Notify()
        {
            // The send task is returned, not awaited here, so the caller decides whether to wait
            // for delivery.
            return hub.Clients.All.SendAsync("SettingsChanged", exportMonitor.GetCurrentExportSetting());
        }
    }
}

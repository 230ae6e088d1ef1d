using Microsoft.AspNetCore.SignalR;

namespace dmsCloudService.Hubs
{
    /// <summary>
    /// Push channel to the desktop clients (/hubs/notifications): "SettingsChanged" and
    /// "ExportStatus".
    /// </summary>
    public class NotificationsHub : Hub
    {
    }
}

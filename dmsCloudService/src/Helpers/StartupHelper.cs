using System;

namespace dmsCloudService.Helpers
{
    public static class StartupHelper
    {
        /// <summary>
        /// UTC time the service started (GET /home).
        /// </summary>
        public static DateTime StartupTime { get; set; }
    }
}

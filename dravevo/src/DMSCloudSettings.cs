/*
 * Serializable public-server and offline-job export settings. The constructor enables the server
 * and disables both auto-exports.
 */
using System;

namespace dravevo
{
    [Serializable]
    public class DMSCloudSettings
    {
        /// <summary>
        /// Static, so it is shared by every instance and is not part of an instance's serialized
        /// state.
        /// </summary>
        public static int[] LAST_DAYS = new int[] { 3, 7, 14, 30, 90, 180, 365 };

        public DMSCloudSettings()
        {
            PublicServerEnabled = true;
            PublicServerAutoExport = false;
            PublicServerAutoExportOfflineJobs = false;
            PublicServerExportOfflineJobsMaxDays = 30;
        }

        public bool PublicServerEnabled { get; set; }
        public bool PublicServerAutoExport { get; set; }
        public bool PublicServerAutoExportOfflineJobs { get; set; }
        private int publicServerExportOfflineJobsMaxDays = 30;
        public int PublicServerExportOfflineJobsMaxDays {
            get
            {
                // A stored 0, including the int default, reads as 30 and is also written back into
                // the field on that first read.
                if (publicServerExportOfflineJobsMaxDays == 0)
                    publicServerExportOfflineJobsMaxDays = 30;
                return publicServerExportOfflineJobsMaxDays;
            }
            set
            {
                publicServerExportOfflineJobsMaxDays = value;
            }
        }
    }
}

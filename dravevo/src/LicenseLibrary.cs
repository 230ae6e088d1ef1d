using System.IO;

namespace DMSL
{
    /// <summary>
    /// Licence id of this DMS installation (licenseId.txt).
    /// </summary>
    public static class LicenseLibrary
    {
        /// <summary>
        /// The trimmed id in the file, or "-1" when the file is missing, unreadable or empty.
        /// </summary>
        public static string ReadLicenseIdFromFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    string id = File.ReadAllText(path).Trim();
                    if (id != "")
                        return id;
                }
            }
            catch
            {
            }
            return "-1";
        }
    }
}

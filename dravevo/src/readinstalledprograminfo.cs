/*
 * Looks up an installed product by exact display name among the Windows Installer product keys
 * under LocalMachine and returns version information for it. All three methods walk the same
 * subkeys. For each product subkey they re-open the path from the root, check for
 * InstallProperties and its DisplayName, and read one value on the first exact match. ReadVersion
 * returns the DisplayVersion string, ReadVersionOLMFormat returns it with single-digit parts
 * zero-padded, and ReadVersionNumber returns the Version value as an int. An exception or no match
 * yields false, "" or 0.
 */
using System.Windows;

namespace dravevo
{
    /// <summary>
    /// Reads the version of a program installed in Windows. The register is read in HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products
    /// </summary>
    public class ReadInstalledProgramInfo
    {
        /// <summary>
        /// The path is relative to HKEY_LOCAL_MACHINE; S-1-5-18 is the well-known LocalSystem SID.
        /// </summary>
        private static string softwareKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products";


        /// <summary>
        /// Reads the version of a program installed in Windows.
        /// </summary>
        public static bool ReadVersion(string programName, out string version)
        {
            try
            {
                // If the key is absent, OpenSubKey returns null, GetSubKeyNames then throws, and
                // the catch turns that into false with an empty version.
                Microsoft.Win32.RegistryKey packagesKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey);
                foreach (string subKeyName in packagesKey.GetSubKeyNames())
                {
                    // Each check re-opens the chain from LocalMachine, so a null at any level ends
                    // the test before the next call is made on it.
                    if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName) != null)
                    {
                        if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName).OpenSubKey("InstallProperties") != null)
                        {
                            if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName).OpenSubKey("InstallProperties").GetValue("DisplayName") != null)
                            {
                                // The comparison is exact and case-sensitive, and the first
                                // matching subkey in enumeration order wins.
                                if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName).OpenSubKey("InstallProperties").GetValue("DisplayName").ToString() == programName)
                                {
                                    // A match without DisplayVersion makes GetValue return null,
                                    // ToString throws, and the result becomes false with "".
                                    version = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName).OpenSubKey("InstallProperties").GetValue("DisplayVersion").ToString();
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                version = "";
                return false;
            }

            version = "";
            return false;
        }

        /// <summary>
        /// Reads the version of a program installed in Windows.
        /// </summary>
        public static string ReadVersionOLMFormat(string programName)
        {
            try
            {
                Microsoft.Win32.RegistryKey packagesKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey);
                foreach (string subKeyName in packagesKey.GetSubKeyNames())
                {
                    if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName) != null)
                    {
                        if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName).OpenSubKey("InstallProperties") != null)
                        {
                            if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName).OpenSubKey("InstallProperties").GetValue("DisplayName") != null)
                            {
                                if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName).OpenSubKey("InstallProperties").GetValue("DisplayName").ToString() == programName)
                                {
                                    string version = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName).OpenSubKey("InstallProperties").GetValue("DisplayVersion").ToString();
                                    string[] items = version.Split('.');
                                    string retVal = "";
                                    if (items.Length == 4)
                                    {
                                        for (int i = 0; i < 4; i++)
                                        {
                                            // Only one-character parts get a leading zero; "123"
                                            // stays as it is and an empty part stays empty.
                                            if (items[i].Length == 1) retVal += "0";
                                            retVal += items[i];

                                            if (i < 3) retVal += ".";
                                        }
                                    }
                                    return retVal;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                return "";
            }
            return "";
        }

        public static bool ReadVersionNumber(string programName, out int version)
        {
            try
            {
                Microsoft.Win32.RegistryKey packagesKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey);
                foreach (string subKeyName in packagesKey.GetSubKeyNames())
                {
                    if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName) != null)
                    {
                        if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName).OpenSubKey("InstallProperties") != null)
                        {
                            if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName).OpenSubKey("InstallProperties").GetValue("DisplayName") != null)
                            {
                                if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName).OpenSubKey("InstallProperties").GetValue("DisplayName").ToString() == programName)
                                {
                                    // The unboxing cast succeeds when Version is stored as a
                                    // DWORD, which the registry returns as an int. A string value
                                    // throws InvalidCastException, which the catch turns into
                                    // false and 0.
                                    version = (int)Microsoft.Win32.Registry.LocalMachine.OpenSubKey(softwareKey).OpenSubKey(subKeyName).OpenSubKey("InstallProperties").GetValue("Version");
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                version = 0;
                return false;
            }

            // Reached when no subkey has a matching DisplayName.
            version = 0;
            return false;
        }
    }
}

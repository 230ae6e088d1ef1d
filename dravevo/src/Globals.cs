/*
 * Program-wide names and helpers: the version stamp, executable and process names of the DMS
 * modules, the UDP port, config folder and file names, and functions that find and read the
 * license id. The license id is looked up first in a fixed folder under ProgramData, chosen as
 * soon as that folder exists, and otherwise in the config folder below the program's main
 * directory. WriteLicenseWarningDays rewrites the deserialized settings file with one changed
 * field, while ReadLicenseWarningDays does not read that file.
 */
using System;
using System.Data.OleDb;
using System.IO;
using System.Management;

namespace dravevo
{
    public class Globals
    {
        public static DateTime VersionReleaseDate = new DateTime(2026, 07, 20); 
        public static string VersionNumberOLMFormat = "DMS:04.01.06.01";

        public static string serverProcessName = "cm2";
        public static string serverProgramName = "cm2.exe";
        public static string dataViewerProcessName = "DataViewer";
        public static string dataViewerProgramName = "DataViewer.exe";
        public static string imexProgramName = "Imex.exe";
        public static string dataSenderName = "DataSender.exe";
        public static string dataCreatorName = "DataCreator.exe";
        public static string jobReportName = "JobReport.exe";
        public static string bottomHoleName = "BottomHole.exe";
        public static string DMHConfigTool = "DMH.exe";
        public static string EventLoggerName = "EventLogger.exe";
        public static string JobProperties = "jp.exe";
        /// <summary>
        /// The BHC, BHP and job simulation views all run wv2.exe, so they cannot be told apart by
        /// process name alone.
        /// </summary>
        public static string BHCProcessName = "wv2.exe";
        public static string BHPProcessName = "wv2.exe";
        public static string JobSimProcessName = "wv2.exe";
        public static string WirelineProcessName = "Wireline.exe";
        public static string PumpingScheduleProgramName = "PumpingSchedule.exe";
        public static string TorqueTestingProgramName = "TorqueTesting.exe";
        public static string ImportFromCloudProgramName = "ImportFromCloud.exe";

        public static int DMSUdpPort = 50000;
    
        public static string language = "en-GB";
    
        public static string configFolder = "cfg";
        ///<summary> This name is for backwards capability </summary>
        public static string dmsConfigFileNameOld = "dms.cfg";
        ///<summary> This is the current name </summary>
        public static string dmsConfigFileName = "dms.json";
        public static string LSFolder = "ls";
        public static string LSTempFolder = "lst";
        public static string logFolder = "log";
        public static string unitsFolder = "units";
        public static string defaultLicenseFileName = "Request License File.lic";
        public static string serverConfigFileName = "srv.cfg";
        public static string dmsSettingsFileName = "dmss.cfg";
        public static string dmsSettingsFileNameTemp = "_dmss.cfg";
        public static string dmsCloudSettings = "dmsc.cfg";
        public static string dmhSettings = "dmhs.cfg";
        /// <summary>
        /// An absolute path, unlike the relative names around it, fixed at type initialization from
        /// Constants.DMS_MAIN_FOLDER.
        /// </summary>
        public static string SQLBackupFolder = Path.Combine(Constants.DMS_MAIN_FOLDER, "Backup");
        public static string JobSettingsFolder = "Job Settings";
        public static string WellboreViewDataFolder = "wv";
        public static string TubularDataFilename = "td.txt";
        public static string ProppantDataFilename = "pd.txt";
        public static string FluidDataFilename = "fd.txt";

        /// <summary>
        /// Private, so the license and license id paths are reached only through the helpers below.
        /// </summary>
        private static string licenseFilename = "license.json";
        private static string licenseIdFilename = "licenseId.txt";

        /// <summary>
        /// Returns the trimmed text of the id file in the fixed ProgramData folder, or an empty
        /// string when the file is absent or any read error occurs.
        /// </summary>
        public static string GetLicenseIdFromVelriTor()
        {
            try
            {
                string velriTorPath = @"C:\ProgramData\VelriTor\LicenseId.txt";
            
                if (File.Exists(velriTorPath))
                {
                    string licenseId = File.ReadAllText(velriTorPath).Trim();
                    return licenseId;
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Uses mainData.configFolder, not Globals.configFolder, to place license.json under the
        /// main directory.
        /// </summary>
        public static string GetLicenseFilepath(MainData mainData)
        {
            return Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, licenseFilename);
        }
    
        /// <summary>
        /// Goes through the overload with the out flag, so the ProgramData folder wins whenever it
        /// exists; a "-1" result from the library becomes an empty string.
        /// </summary>
        public static string GetLicenseId(MainData mainData)
        {
            bool notImportant;
            string filepath = GetLicenseIdFilepath(mainData, out notImportant);
            string readId = DMSL.LicenseLibrary.ReadLicenseIdFromFile(filepath);
            if (readId != "-1")
                return readId;

            return "";
        }

        /// <summary>
        /// Prefixes the id with DMS, so an id of 1234 gives DMS1234; no id gives an empty string.
        /// </summary>
        public static string GetSenderUID(MainData mainData)
        {
            string licenceId = GetLicenseId(mainData);
            if(licenceId != "-1" && !string.IsNullOrEmpty(licenceId))
                return "DMS" + licenceId;
            return "";
        }

        /// <summary>
        /// Always the config-folder path, without the ProgramData check of the overload below.
        /// </summary>
        public static string GetLicenseIdFilepath(MainData mainData)
        {
            return Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, licenseIdFilename);
        }

        /// <summary>
        /// Decides by directory existence alone: when the ProgramData folder exists, its
        /// licenseId.txt path is returned and fromVelriTor is true even if that file does not
        /// exist.
        /// </summary>
        public static string GetLicenseIdFilepath(MainData mainData, out bool fromVelriTor)
        {
            string path = @"C:\ProgramData\VelriTor";
            string licenseIDFile = Path.Combine(path, "licenseId.txt");

            if (Directory.Exists(path))
            {
                fromVelriTor = true;
                return licenseIDFile;
            }
            
            fromVelriTor = false;
            return Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, licenseIdFilename);
        }

        /// <summary>
        /// Returns a fixed 30; mainData and the settings file are not read.
        /// </summary>
        public static int ReadLicenseWarningDays(MainData mainData)
        {
            return 30;
        }

        /// <summary>
        /// Builds the path with Globals.configFolder rather than mainData.configFolder. Does
        /// nothing when the file is missing, deserializes to null, or has no dmsSettings; otherwise
        /// it writes the whole object back with only LicenseWarningDays changed.
        /// </summary>
        public static void WriteLicenseWarningDays(MainData mainData, int warningDays)
        {
            string configFilepath = Path.Combine(mainData.mainDirectoryPath, configFolder, dmsSettingsFileName);
            if (File.Exists(configFilepath))
            {
                LDData configFile = Serialization.DeserializeObject<LDData>(configFilepath);
                if (configFile != null)
                {
                    if (configFile.dmsSettings != null)
                    {
                        configFile.dmsSettings.LicenseWarningDays = warningDays;
                        Serialization.SerializeObject(configFilepath, configFile);
                    }
                }
            }
        }
    }
}

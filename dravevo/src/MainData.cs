using dravevo.Models;
using System;
using System.IO;

namespace dravevo
{
    /// <summary>
    /// Main settings of the DMS programs, stored as JSON (cfg/dms.json) by SaveLoadMainData.
    /// A new object holds the defaults of Globals (same names and values) and SQLData. They are
    /// written out, not read from Globals or Constants, whose static colour fields need WPF.
    /// </summary>
    public class MainData
    {
        // root folder of the DMS data (as Constants.DMS_MAIN_FOLDER); the folders below are names inside it
        public string mainDirectoryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DMS");
        public string configFolder = "cfg";
        public string unitsFolder = "units";
        public string logFolder = "log";
        public string LSFolder = "ls";
        public string LSTempFolder = "lst";
        // licence file in the config folder (cf. Globals.GetLicenseFilepath)
        public string licenseFilename = "license.json";

        public string language = "en-GB";

        // own IP address and role of this machine (RoleInSystem)
        public string myIp = "127.0.0.1";
        public string roleInSystem = RoleInSystem.PrimaryServer;

        // SQL Server instance and database of the jobs
        public string SQLServerName = SQLData.defaultServerName;
        public string SQLDatabaseName = SQLData.defaultDatabaseName;
        public string SQLAdminName = SQLData.defaultAdminName;
        public string SQLAdminPassword = SQLData.defaultAdminPassword;
        // GB
        public int SQLMaxDatabaseSize = 10;
        public string SQLBackupFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "DMS", "Backup");
    }
}

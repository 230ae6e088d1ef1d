using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows;
using Timer = System.Timers.Timer;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace dravevo
{
    public class ServerIpAndPortType
    {
        public string ip { get; set; }
        public string port { get; set; }
    }

    [Serializable]
    public class DatabaseType
    {
        public string ip { get; set; }
        public string port { get; set; }
        public List<JobType> jobList { get; set; }

        public DatabaseType()
        {
            jobList = new List<JobType>();
        }
    }

    [Serializable]
    public class JobType : DatabaseType
    {
        public enum JobBasicTypes
        {
            Unknown = 0,
            Job = 1,
            ImportedFromFile = 2,
            Simulation = 3,
            Unit = 4,
            Location = 5,
            JobImportedFromCloud = 6,
            UnitImportedFromCloud = 7,
            LocationImportedFromCloud = 8
        }

        public int id { get; set; }
        public string identifier { get; set; }
        public string name { get; set; }
        public DateTime startJob { get; set; }
        public DateTime stopJob { get; set; }
        public string roleInSystem { get; set; } // PrimaryServer, SecondaryServer
        public int connectedUnits { get; set; }
        public int dataSize_kB { get; set; } // in kB
        public bool dataTablesExist { get; set; }
        public List<UnitType> unitList { get; set; }

        // windows specific ------------------
        public bool isVisible { get; set; }
        public bool isSelected { get; set; }
        public bool isJobSimulation { get; set; } // false - real; true - simulation
        // 0 - Unknown
        // 1 - Job
        // 2 - JobImportedFromFile
        // 3 - Simulation
        // 4 - Unit
        // 5 - Location
        // 6 - Job Imported From Cloud
        // 7 - Unit Imported From Cloud
        // 8 - Location Imported From Cloud
        public int type { get; set; }

        // ------------------------------------

        public JobType()
        {
            unitList = new List<UnitType>();
        }
    }

    [Serializable]
    public class UnitType
    {
        public string connection { get; set; }
        public string name { get; set; }
        public string nameUser { get; set; }
        public List<ChannelType> channelList { get; set; }
        public string uid { get; set; }

        public UnitType()
        {
            channelList = new List<ChannelType>();
            uid = string.Empty;
        }
    }

    [Serializable]
    public class ChannelViewType
    {
        public int orderIndex { get; set; }
        public string serverIp { get; set; }
        public string serverPort { get; set; }
        public string serverRoleInSystem { get; set; }
        public string jobName { get; set; }
        public string identifier { get; set; }
        public string unitConnection { get; set; }
        public string unitName { get; set; }
        public string unitNameUser { get; set; }
        public string channelName { get; set; }
        public string channelNameUser { get; set; }
        public string channelUnitName { get; set; }
        public string channelUnitNameUser { get; set; }

        public double A0 { get; set; }
        public double B0 { get; set; }
        public double A1 { get; set; }
        public double B1 { get; set; }

        public int yAxisId { get; set; }
        public string Parameters { get; set; }
        public double rangeMin { get; set; }
        public double rangeMax { get; set; }

        public ChannelViewType()
        {
            rangeMin = 0;
            rangeMax = 100;
        }

        public static int GetNumberOfUnits(List<ChannelViewType> channels)
        {
            string previousUnitname = "";
            int units = 0;
            foreach (var channel in channels)
            {
                if (channel.unitName != previousUnitname)
                {
                    units++;
                    previousUnitname = channel.unitName;
                }
            }

            return units;
        }
    }

    public class ChannelViewTypeWithId : ChannelViewType
    {
        public int ID { get; set; }
    }

    // SHOW DATA DESKTOP APP
    public class SQLFilter
    {
        public bool showAll { get; set; }
        public SQLRoleInSystem roleInSystem { get; set; }
        public SQLDateTimeFilterType startDateTime { get; set; }
        public SQLDateTimeFilterType stopDateTime { get; set; }

        public enum SQLRoleInSystem
        {
            PrimaryServer,
            SecondaryServer,
            Both
        };
    }

    public class SQLDateTimeFilterType
    {
        public bool isEnabled { get; set; }
        public DateTime dateTime { get; set; }
    }
}

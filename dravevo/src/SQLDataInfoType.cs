/*
 * Holds what ReadTableInfo finds for one unit's data table: the full and filtered ID and time
 * ranges, the estimated sample time, and the unit's channels with their conversion pairs for
 * ReadDataLine.
 */
using System;
using System.Collections.Generic;

namespace dravevo
{
    // SHOW DATA DESKTOP APP
    public class DataTableInfoType
    {
        public DateTime startDateTime { get; set; }
        public DateTime endDateTime { get; set; }
        /// <summary>
        /// ReadTableInfo sets these to -1 for an empty table, although the defaults here are 0.
        /// </summary>
        public int startID { get; set; }
        public int endID { get; set; }

        public DateTime startFilteredDateTime { get; set; }
        public DateTime endFilteredDateTime { get; set; }
        public int startFilteredID { get; set; }
        public int endFilteredID { get; set; }

        /// <summary>
        /// Seconds between rows; 0 when fewer than two rows exist.
        /// </summary>
        public int sampleTime { get; set; }
        public string unitName { get; set; }
        public string unitConnection { get; set; }
        public List<DTIChannelType> channels { get; set; }
        public string dataTableName { get; set; }

        public DataTableInfoType()
        {
            channels = new List<DTIChannelType>();
        }
    }

    public class DTIChannelType
    {
        public string name { get; set; }
        public string nameUser { get; set; }
        public string unit { get; set; }

        /// <summary>
        /// Conversion pair that ReadLine passes to UnitConverter; 0 in A0 or A1 turns the
        /// conversion off.
        /// </summary>
        public double A0 { get; set; }
        public double B0 { get; set; }
        public double A1 { get; set; }
        public double B1 { get; set; }
    }
}

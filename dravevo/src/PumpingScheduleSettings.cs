/*
 * Stores the pumping schedule channel settings list and two view filter indexes, defaulting to 4
 * and 2.
 */
using System;
using System.Collections.Generic;

namespace dravevo
{
    [Serializable]
    public class PumpingScheduleSettings
    {
        public List<PumpingScheduleType.ChannelIntType> ChannelListSettings { get; set; }
        public int pumpingScheduleViewFilterIndex1 = 4;
        public int pumpingScheduleViewFilterIndex2 = 2;
    }
}

/*
 * Data-only classes with public get/set properties and no logic: an axis holds an id, a unit and a
 * list of channels, each naming a unit and channel.
 */
using System.Collections.Generic;

namespace dravevo
{
    public class ChannelSmallType
    {
        public string unitName { get; set; }
        public string channelName { get; set; }
    }
    public class AxisType
    {
        public int axisId { get; set; }
        public string axisUnit { get; set; }
        /// <summary>
        /// Stays null until a caller assigns a list, since no constructor or initializer creates
        /// one.
        /// </summary>
        public List<ChannelSmallType> channels { get; set; }
    }
    public class axisViewType
    {
        public string channelNames { get; set; }
        public string axisUnit { get; set; }
    }
}

using System;

namespace dravevo
{
    /// <summary>
    /// A channel of a job's unit as read from its SQL channel list (UnitType.channelList).
    /// A0/B0 are factor and offset of the channel's original unit, A1/B1 those of the unit shown.
    /// </summary>
    [Serializable]
    public class ChannelType
    {
        public int id { get; set; }
        public string name { get; set; } = "";
        public string nameUser { get; set; } = "";
        public string channelTranslations { get; set; } = "";
        public string unit { get; set; } = "";
        public string unitUser { get; set; } = "";
        public string unitOrigin { get; set; } = "";
        public string Parameters { get; set; } = "";

        public double A0 { get; set; } = 1;
        public double B0 { get; set; }
        public double A1 { get; set; } = 1;
        public double B1 { get; set; }

        public int AxisId { get; set; }
        public int orderIndex { get; set; }
        public bool isSelected { get; set; }
    }
}

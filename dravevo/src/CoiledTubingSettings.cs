/*
 * Holds the serializable coiled tubing view settings: a file path plus one CTFChannelData entry
 * per channel type. The constructor seeds the Channels list with one entry for each
 * CoiledTubingChannels value, in enum order, so a fresh instance starts with eleven entries that
 * callers then fill in.
 */
using System;
using System.Collections.Generic;
using dct;
namespace dravevo
{
    [Serializable]
    public class CoiledTubingSettings
    {
        /// <summary>
        /// Per-channel display state; as created by the CoiledTubingSettings constructor, isEnabled
        /// is false and ChannelData and SelectedUnit are null until a caller assigns them.
        /// </summary>
        [Serializable]
        public class CTFChannelData
        {
            public bool isEnabled { get; set; }
            public CoiledTubingChannels Channel { get; set; }
            public ChannelViewType ChannelData { get; set; }
            /// <summary>
            /// CanInvert marks whether IsInverted is meaningful for this channel; the constructor
            /// sets it true only for Weight and LightWeight.
            /// </summary>
            public bool CanInvert { get; set; }
            public bool IsInverted { get; set; }
            public string SelectedUnit { get; set; }
        }

        public enum CoiledTubingChannels
        {
            Channel_Depth,
            Channel_TubePressure,
            Channel_WellHeadPressure,
            Channel_Weight,
            Channel_LightWeight,
            Channel_PumpRate,
            Channel_PumpTotal,
            Channel_N2Rate,
            Channel_N2Total,
            Channel_FlowbackRate,
            Channel_Speed
        }

        public string FACTFilepath { get; set; }

        public List<CTFChannelData> Channels { get; set; }


        public CoiledTubingSettings()
        {
            // Entries are listed in the same order as the enum, so a list position matches the
            // enum value as long as both are kept in step.
            Channels = new List<CTFChannelData>() {
                new CTFChannelData(){ Channel = CoiledTubingChannels.Channel_Depth, CanInvert = false},
                new CTFChannelData(){ Channel = CoiledTubingChannels.Channel_TubePressure, CanInvert = false},
                new CTFChannelData(){ Channel = CoiledTubingChannels.Channel_WellHeadPressure, CanInvert = false},
                new CTFChannelData(){ Channel = CoiledTubingChannels.Channel_Weight, CanInvert = true, IsInverted = false},
                new CTFChannelData(){ Channel = CoiledTubingChannels.Channel_LightWeight, CanInvert = true, IsInverted = false},
                new CTFChannelData(){ Channel = CoiledTubingChannels.Channel_PumpRate, CanInvert = false, IsInverted = false},
                new CTFChannelData(){ Channel = CoiledTubingChannels.Channel_PumpTotal, CanInvert = false, IsInverted = false},
                new CTFChannelData(){ Channel = CoiledTubingChannels.Channel_N2Rate, CanInvert = false, IsInverted = false},
                new CTFChannelData(){ Channel = CoiledTubingChannels.Channel_N2Total, CanInvert = false, IsInverted = false},
                new CTFChannelData(){ Channel = CoiledTubingChannels.Channel_FlowbackRate, CanInvert = false, IsInverted = false},
                new CTFChannelData(){ Channel = CoiledTubingChannels.Channel_Speed, CanInvert = false, IsInverted = false}
            };
        }
    }
}

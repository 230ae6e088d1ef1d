/*
 * Modal dialog in which the user picks the kind of channel to add to a unit. The constructor
 * resolves the unit's protocol and collapses the Output and/or Empty buttons that do not apply.
 * Each remaining button records a channel type, sets done and closes. ShowWindow returns done,
 * which stays false when Cancel or the window frame closes it, together with the recorded type.
 */
using System.Windows;

namespace dravevo
{
    /// <summary>
    /// Interaction logic for ChooseChannelType.xaml
    /// </summary>
    public partial class ChooseChannelType : Window
    {
        /// <summary>
        /// Stays Standard unless a button sets it; this is also the data-channel result for
        /// protocols not mapped below.
        /// </summary>
        private ChannelListType.TypeOfChannel channelType = ChannelListType.TypeOfChannel.Standard;
        bool done = false;
        private UnitList.Protocols protocol = UnitList.Protocols.Unknown;
        public ChooseChannelType(dct.LngDictionary dictionary, UnitListType unit, ResourceDictionary resources)
        {
            InitializeComponent();
            // Window resources are replaced with the caller's dictionary after the XAML has
            // loaded.
            Resources = resources;
            protocol = UnitList.GetProtocol(unit.protocol);
            // Ascii and Goes hide only Output. The three Modbus variants hide only Empty, so they
            // are the only protocols whose dialog offers Output. WITS, HTTP_mCTU, ABPLC and MPC
            // hide both, and any other protocol, Unknown included, keeps every button.
            if (protocol == UnitList.Protocols.Ascii)
            {
                btnOutput.Visibility = Visibility.Collapsed;
            }
            else if (protocol == UnitList.Protocols.Goes)
            {
                btnOutput.Visibility = Visibility.Collapsed;
            }
            else if (protocol == UnitList.Protocols.ModbusAscii || protocol == UnitList.Protocols.ModbusRtu || protocol == UnitList.Protocols.ModbusTCP)
            {
                btnEmpty.Visibility = Visibility.Collapsed;
            }
            else if (protocol == UnitList.Protocols.WITS)
            {
                btnOutput.Visibility = Visibility.Collapsed;
                btnEmpty.Visibility = Visibility.Collapsed;
            }
            else if (protocol == UnitList.Protocols.HTTP_mCTU)
            {
                btnOutput.Visibility = Visibility.Collapsed;
                btnEmpty.Visibility = Visibility.Collapsed;
            }
            else if (protocol == UnitList.Protocols.ABPLC)
            {
                btnOutput.Visibility = Visibility.Collapsed;
                btnEmpty.Visibility = Visibility.Collapsed;
            }
            else if (protocol == UnitList.Protocols.MPC)
            {
                btnOutput.Visibility = Visibility.Collapsed;
                btnEmpty.Visibility = Visibility.Collapsed;
            }
        }

        public bool ShowWindow(out ChannelListType.TypeOfChannel channelType)
        {
            ShowDialog();
            channelType = this.channelType;
            return done;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnDataChannel_Click(object sender, RoutedEventArgs e)
        {
            done = true;
            // The data-channel type follows the protocol. For MPC and unlisted protocols nothing
            // is assigned, and since every other button closes the window, channelType is still
            // Standard at that point.
            if (protocol == UnitList.Protocols.Goes || protocol == UnitList.Protocols.Ascii) channelType = ChannelListType.TypeOfChannel.Standard;
            else if (protocol == UnitList.Protocols.ModbusAscii || protocol == UnitList.Protocols.ModbusRtu || protocol == UnitList.Protocols.ModbusTCP)
                channelType = ChannelListType.TypeOfChannel.Modbus;
            else if (protocol == UnitList.Protocols.WITS)
                channelType = ChannelListType.TypeOfChannel.WITS;
            else if (protocol == UnitList.Protocols.HTTP_mCTU)
                channelType = ChannelListType.TypeOfChannel.mCTU;
            else if (protocol == UnitList.Protocols.ABPLC)
                channelType = ChannelListType.TypeOfChannel.ABPLC;
            Close();
        }
        private void btnSoftwareTotalizer_Click(object sender, RoutedEventArgs e)
        {
            done = true;
            channelType = ChannelListType.TypeOfChannel.Total;
            Close();
        }

        private void btnOutput_Click(object sender, RoutedEventArgs e)
        {
            done = true;
            // This button stays visible only for the Modbus protocols.
            channelType = ChannelListType.TypeOfChannel.ModbusOutput;
            Close();
        }

        private void btnEmpty_Click(object sender, RoutedEventArgs e)
        {
            done = true;
            channelType = ChannelListType.TypeOfChannel.ToSkip;
            Close();
        }

        private void btnVirtual_Click(object sender, RoutedEventArgs e)
        {
            done = true;
            channelType = ChannelListType.TypeOfChannel.Virtual;
            Close();
        }
    }
}

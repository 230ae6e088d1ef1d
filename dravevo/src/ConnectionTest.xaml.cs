/*
 * Runs a live read of one measuring unit and shows what comes back. Start builds a DataReaderPort,
 * subscribes to its data, message, log, connect and state events, and starts it with the channel
 * list. Port events are handed to the window's dispatcher, so controls are changed only on the
 * window's thread. At most one port is active: Start stops the previous one first, and Stop drops
 * the field before unsubscribing so that data still queued for an old port is ignored. Closing the
 * window stops the port.
 */
using dct;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace dravevo
{
    /// <summary>
    /// Live test of a unit's connection: a DataReaderPort reads the unit with the given channel
    /// list and the window shows the port state, the latest value of each channel and the port's
    /// messages. The port stops when the window closes.
    /// </summary>
    public partial class ConnectionTest : Window
    {
        /// <summary>
        /// Only the newest 200 message lines are kept; AddMessage drops the oldest one when a new
        /// line makes the count 201.
        /// </summary>
        const int MAX_MESSAGE_LINES = 200;

        private readonly MainData mainData;
        private readonly LngDictionary dictionary;
        private DataReaderPort port = null;
        private readonly List<string> messages = new List<string>();

        private class ValueRow
        {
            public string name { get; set; }
            public string unit { get; set; }
            public string value { get; set; }
        }

        public ConnectionTest(MainData mainData, LngDictionary dictionary)
        {
            InitializeComponent();
            this.Resources = dictionary.SetLanguage();
            this.mainData = mainData;
            this.dictionary = dictionary;
        }

        // shows the window (not modal) and starts the test
        public void ShowWindow(UnitListType unit, List<ChannelListType> channelList)
        {
            Show();
            // Show returns at once because the window is not modal, so Start runs while the window
            // stays open.
            Start(unit, channelList);
        }

        public void Start(UnitListType unit, List<ChannelListType> channelList)
        {
            Stop();
            Title = dictionary.Translate("DataReader") + " - " + dictionary.ExcludeTranslation(unit.nameUser, unit.name);
            port = new DataReaderPort(unit, mainData, dictionary);
            port.dataReceived += port_dataReceived;
            port.messageReceived += port_messageReceived;
            port.logMessage += port_logMessage;
            port.portConnected += port_portConnected;
            port.DataPortInfo.dataPortInfoChanged += DataPortInfo_dataPortInfoChanged;
            port.Start(channelList);
            // Shows the state right away, before any state change arrives.
            ShowState(port.DataPortInfo);
        }

        public void Stop()
        {
            if (port == null) return;
            DataReaderPort stopped = port;
            // Clearing the field first makes the sender != port test in port_dataReceived reject
            // updates that are already queued for this port.
            port = null;
            stopped.dataReceived -= port_dataReceived;
            stopped.messageReceived -= port_messageReceived;
            stopped.logMessage -= port_logMessage;
            stopped.portConnected -= port_portConnected;
            stopped.DataPortInfo.dataPortInfoChanged -= DataPortInfo_dataPortInfoChanged;
            stopped.Stop();
        }

        /// <summary>
        /// Only the display is reset; a running port keeps feeding it.
        /// </summary>
        public void Clear()
        {
            lvValues.ItemsSource = null;
            messages.Clear();
            tbMessages.Text = "";
            lblState.Content = "-";
        }

        private void ShowState(DataReaderPort.DataPortInfoType info)
        {
            lblState.Content = info.ConnectionName + "  " + info.ConnectionState + "  " + info.IncomingData;
        }

        private void AddMessage(string message)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                messages.Add(DateTime.Now.ToString("HH:mm:ss") + "  " + message);
                if (messages.Count > MAX_MESSAGE_LINES) messages.RemoveAt(0);
                tbMessages.Text = string.Join(Environment.NewLine, messages);
                tbMessages.ScrollToEnd();
            }));
        }

        private void port_dataReceived(DataReaderPort sender, double[] data)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (sender != port || data == null) return;
                List<ChannelListType> channels = sender.dataReaderChannelList.channelListDAS;
                // Row i pairs channel i of sender.dataReaderChannelList.channelListDAS with value
                // i. With 3 channels and 2 values only the first 2 channels are shown, and values
                // beyond the channel count are dropped.
                lvValues.ItemsSource = channels.Take(data.Length).Select((x, i) => new ValueRow()
                {
                    name = dictionary.ExcludeTranslation(x.nameUser, x.name),
                    unit = x.unit,
                    value = ConvertDouble.ToString(data[i], 4)
                }).ToList();
            }));
        }

        private void port_messageReceived(DataReaderPort sender, DataReaderPort.MessageTypes messageType, string message)
        {
            // The message type's enum name prefixes the text.
            AddMessage(messageType + ": " + message);
        }

        private void port_logMessage(DataReaderPort sender, string message)
        {
            AddMessage(message);
        }

        private void port_portConnected(DataReaderPort sender)
        {
            AddMessage(dictionary.Translate("Connected"));
        }

        private void DataPortInfo_dataPortInfoChanged(DataReaderPort.DataPortInfoType info)
        {
            Dispatcher.BeginInvoke(new Action(() => ShowState(info)));
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The port is stopped whenever the window closes, whether by the title bar or by the
            // Close button.
            Stop();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Serializable settings for one data sender that connects over a serial port or Ethernet. Each
 * constructor takes one shared string and one shared int and routes them by connection. For COM
 * they become port name and baud rate; otherwise they become IP address and port. Fields of the
 * unused connection keep their defaults.
 */
using System;
using System.IO.Ports;
using System.Windows.Controls;

namespace dravevo
{
    /// <summary>
    /// Settings class for llDataSender
    /// </summary>
    [Serializable()]
    public class DataSenderType
    {
        /// <summary>
        /// Connections types
        /// </summary>
        public enum Connections
        {
            COM,
            ETH
        }

        public string name { get; set; }

        public Connections connection { get; set; }

        public string comPort { get; set; }

        public int comBaudrate { get; set; }

        public int dataBits { get; set; }

        public Parity parity { get; set; }

        public StopBits stopBits { get; set; }

        public string ethIP { get; set; }

        public int ethPort { get; set; }

		/// <summary>
		/// Class constructor
		/// </summary>
		/// <param name="name"></param>
		/// <param name="connection"></param>
		/// <param name="ethIP_ComPort"></param>
		/// <param name="ethPort_ComBaudrate"></param>
        public DataSenderType(string name, Connections connection,
            string ethIP_ComPort, int ethPort_ComBaudrate)
        {
            this.name = name;
            this.connection = connection;
            // Any value other than COM takes the Ethernet branch. For example ("S1", COM, "COM3",
            // 9600) sets comPort "COM3" and comBaudrate 9600, leaving ethIP null and ethPort 0.
            if (connection == Connections.COM)
            {
                comPort = ethIP_ComPort;
                comBaudrate = ethPort_ComBaudrate;
            }
            else
            {
                ethIP = ethIP_ComPort;
                ethPort = ethPort_ComBaudrate;
            }
        }

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="connection"></param>
        /// <param name="ethIP_ComPort"></param>
        /// <param name="ethPort_ComBaudrate"></param>
        /// <param name="dataBits"></param>
        /// <param name="parity"></param>
        /// <param name="stopBits"></param>
        public DataSenderType(string name, Connections connection,
            string ethIP_ComPort, int ethPort_ComBaudrate, int dataBits, Parity parity, StopBits stopBits)
        {
            this.name = name;
            this.connection = connection;
            if (connection == Connections.COM)
            {
                comPort = ethIP_ComPort;
                comBaudrate = ethPort_ComBaudrate;
                // Serial framing is stored only for COM. An ETH sender keeps dataBits 0 and the
                // enum defaults Parity.None and StopBits.None, even if other values are passed.
                this.dataBits = dataBits;
                this.parity = parity;
                this.stopBits = stopBits;
            }
            else
            {
                ethIP = ethIP_ComPort;
                ethPort = ethPort_ComBaudrate;
            }
        }
    }
}

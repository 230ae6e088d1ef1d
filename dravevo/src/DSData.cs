using System;
using System.Collections.Generic;

namespace dravevo
{
	/// <summary>
	/// Data sending settings node
	/// </summary>
	[Serializable()]
	public class DSData
	{
		/// <summary>
		/// List of channels
		/// </summary>
		public List<ChannelViewType> channelList { get; set; }
		/// <summary>
		/// Data sender settings
		/// </summary>
		public DataSenderSettings dataSenderSettings { get; set; }
		/// <summary>
		/// List of data senders
		/// </summary>
		public List<DataSenderType> dataSenders { get; set; }

		/// <summary>
		/// Class constructor with defaults
		/// </summary>
		public DSData()
		{
			// Gives new instances non-null members. BinaryFormatter does not run constructors, so
			// loaded instances hold whatever was saved.
			channelList = new List<ChannelViewType>();
			dataSenderSettings = new DataSenderSettings();
			dataSenders = new List<DataSenderType>();
		}
	}
}

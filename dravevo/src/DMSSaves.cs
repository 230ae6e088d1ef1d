using System;
using System.Collections.Generic;

namespace dravevo
{
	/// <summary>
	/// Class for saving and restoring all required DMS settings
	/// </summary>
	[Serializable()]
	public class DMSSaves
	{
		/// <summary>
		/// DSData node
		/// </summary>
		public DSData dsData { get; set; }
		/// <summary>
		/// new channels node
		/// </summary>
		public List<NewChannelType> newChannels { get; set; }
		/// <summary>
		/// LDData node
		/// </summary>
		public LDData ldData { get; set; }
		/// <summary>
		/// JobData node
		/// </summary>
		public JobData jobData { get; set; }
	}
}

using System;

namespace dravevo
{
	/// <summary>
	/// System channels class
	/// </summary>
	[Serializable()]
	public class NewChannelType
	{
		/// <summary>
		/// Channel name
		/// </summary>
		public string name { get; set; }
		/// <summary>
		/// Channel unit of measure
		/// </summary>
		public string unit { get; set; }
		/// <summary>
		/// Channel formula
		/// </summary>
		public string formula { get; set; }
		/// <summary>
		/// Channel status
		/// </summary>
		public string status { get; set; }
		/// <summary>
		/// Channel sent
		/// </summary>
		public int sent { get; set; }
		/// <summary>
		/// Channel previous value
		/// </summary>
		public float previousValue { get; set; }
	}
}

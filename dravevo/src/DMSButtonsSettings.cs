using System;

namespace dravevo
{
	/// <summary>
	/// Class describes dms buttons settings
	/// </summary>
	[Serializable()]
	public class DMSButtonsSettings
	{
		/// <summary>
		/// Button name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Button text, which label actually shows
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Button status Enabled/Disabled
		/// </summary>
		public bool IsEnabled { get; set; }

		/// <summary>
		/// Button visible
		/// </summary>
		public bool Visible { get; set; }

		/// <summary>
		/// Button color
		/// </summary>
		public int ButtonColor { get; set; }

		/// <summary>
		/// Button size
		/// </summary>
		public int Size { get; set; }

		/// <summary>
		/// Button position on x axes
		/// </summary>
		public int X { get; set; }

		/// <summary>
		/// Button position on y axes
		/// </summary>
		public int Y { get; set; }

		/// <summary>
		/// Set if this button will be hidden in limited access
		/// </summary>
		public bool HideInLimitedAccess { get; set; }

		/// <summary>
		/// Set if this button will be hidden in full access
		/// </summary>
		public bool HideInFullAccess { get; set; }
        
		/// <summary>
		/// Define button type
		/// </summary>
		public enum ButtonTypes
        {
			/// <summary>
			/// Name of program in 'Programs' dir
			/// </summary>
            Program,
			/// <summary>
			/// Path to file or url adress
			/// </summary>
            Shortcut,
			/// <summary>
			/// Function of DMS
			/// </summary>
            Function,
			/// <summary>
			/// Button opens settings
			/// </summary>
            Settings
        }
        /// <summary>
        /// Button type
        /// </summary>
        public ButtonTypes ButtonType { get; set; }
    }
}

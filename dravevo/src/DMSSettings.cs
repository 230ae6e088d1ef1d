using System;
using System.Collections.Generic;

namespace dravevo
{
    /// <summary>
    /// Class describes dms sender settings
    /// </summary>
    [Serializable()]
	public class DMSSettings
	{
		/// <summary>
		/// Alignment of buttons
		/// </summary>
		public int ButtonsAlignment { get; set; }
		
		/// <summary>
		/// Show status panel
		/// </summary>
		public bool ShowStatusPanel { get; set; }

		/// <summary>
		/// Size of buttons
		/// </summary>
		public int ButtonSize
		{
			get { return buttonSize; }
			set 
			{ 
				// The new size is copied onto every button present now, and buttons added later
				// keep their own Size. BinaryFormatter restores fields directly, so loading does
				// not run this setter.
				buttonSize = value;
				if (ButtonsSettings != null)
				{
					foreach (var bs in ButtonsSettings)
						bs.Size = buttonSize;
				}
			}
		}
		private int buttonSize = 0;

        /// <summary>
        /// Setting of buttons
        /// </summary>
        public List<DMSButtonsSettings> ButtonsSettings { get; set; }

        /// <summary>
        /// Disable reset of total + chart when job starts
        /// </summary>
        public bool DMHDisableResetTotalByJobStart { get; set; }

		/// <summary>
		/// Days to license expire, when show license warning message
		/// </summary>
		public int LicenseWarningDays = 30;
	}
}

/*
 * A modal dialog that edits the surface volume, the wellbore volume and their units on a
 * WellParameters.OldWellParameters object supplied by the caller. On load, the text boxes and both
 * unit combo boxes are filled from that object, and a missing unit defaults to "m³". Every text
 * change or drop-down close re-runs CheckSettings, which enables OK only when the inputs are
 * valid. OK writes the values and unit names back into the same object the caller passed in and
 * sets done. ShowWindow returns done once the dialog has closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;

namespace dravevo
{
	public partial class EnterWellParameters : Window
	{
		private UnitConverter unitConverter = null;
		private dct.LngDictionary dictionary;
		/// <summary>
		/// Parallel to both combo boxes by index: entry i holds the unit behind combo item i, and
		/// element [0] is the unit name written back on OK.
		/// </summary>
		private List<string[]> volumeUnits;

		/// <summary>
		/// Stays false unless btnOK_Click completes, so closing the window any other way makes
		/// ShowWindow return false.
		/// </summary>
		private bool done = false;
		private WellParameters.OldWellParameters wellParameters = null;


		public EnterWellParameters(UnitConverter unitConverter, dct.LngDictionary dictionary, WellParameters.OldWellParameters wellParameters)
		{
			this.unitConverter = unitConverter;
			this.dictionary = dictionary;
			this.wellParameters = wellParameters;
			InitializeComponent();
			this.Resources = dictionary.SetLanguage();
		}


		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Defaulting empty units to "m³" lets the loop below find a match and preselect a
			// combo item.
			if (string.IsNullOrEmpty(wellParameters.SurfaceVolumeUnit)) wellParameters.SurfaceVolumeUnit = "m³";
			if (string.IsNullOrEmpty(wellParameters.WellboreVolumeUnit)) wellParameters.WellboreVolumeUnit = "m³";

			// A stored zero leaves the box empty instead of showing "0".
			if (wellParameters.SurfaceVolume != 0) tbSurfaceVolume.Text = wellParameters.SurfaceVolume.ToString();
			if (wellParameters.WellboreVolume != 0) tbWellboreVolume.Text = wellParameters.WellboreVolume.ToString();

			// "m³" is only used to find the physical size of volume units; every unit of that size
			// is then listed in both combo boxes in the same order.
			if (unitConverter.TryGetUnitParameters("m³", out UnitConverter.unitType volumeUnitType))
			{
				volumeUnits = unitConverter.GetUnitNames(volumeUnitType.physicalSize);
				foreach (string[] items in volumeUnits)
				{
					cbSurfaceVolumeUnits.Items.Add(dictionary.ExcludeTranslation(items[1], items[0]));
					cbWellboreVolumeUnits.Items.Add(dictionary.ExcludeTranslation(items[1], items[0]));
					if (items[0] == wellParameters.SurfaceVolumeUnit)
					{
						// The item just added is the last one, so Count - 1 is also its position
						// in volumeUnits.
						cbSurfaceVolumeUnits.SelectedIndex = cbSurfaceVolumeUnits.Items.Count - 1;
					}
					if (items[0] == wellParameters.WellboreVolumeUnit)
					{
						cbWellboreVolumeUnits.SelectedIndex = cbWellboreVolumeUnits.Items.Count - 1;
					}
				}
			}
			else
			{
				// The fallback keeps volumeUnits aligned with the single combo item, so index 0
				// maps back to "m³".
				volumeUnits = new List<string[]>();
				volumeUnits.Add(new string[] { "m³", "" });
				cbSurfaceVolumeUnits.Items.Add("m³");
				cbSurfaceVolumeUnits.SelectedIndex = 0;
				cbWellboreVolumeUnits.Items.Add("m³");
				cbWellboreVolumeUnits.SelectedIndex = 0;
			}
		}

		/*****************************************************/
		/* Methods                                           */
		/*****************************************************/

		public bool ShowWindow()
		{
			ShowDialog();
			return done;
		}

		/// <summary>
		/// Both texts must parse, but only the wellbore volume must be positive; a surface volume
		/// of 0 or a negative one passes. For example, wellbore "0" disables OK, and surface "abc"
		/// disables it as well.
		/// </summary>
		private bool CheckSettings()
		{
			if (ConvertDouble.TryConvertToDouble(tbSurfaceVolume.Text, out double surfaceVolume) &&
				ConvertDouble.TryConvertToDouble(tbWellboreVolume.Text, out double wellboreVolume))
			{
				if (wellboreVolume > 0)
				{
					btnOK.IsEnabled = true;
					return true;
				}
				else
				{
					btnOK.IsEnabled = false;
					return false;
				}
			}
			else
			{
				btnOK.IsEnabled = false;
				return false;
			}
		}


		private void btnOK_Click(object sender, RoutedEventArgs e)
		{
			// The check runs again here so that OK cannot write unparsed or non-positive values
			// even if the button was left enabled.
			if (!CheckSettings()) return;

			// CheckSettings has already proved both texts parse, so the return values are ignored.
			ConvertDouble.TryConvertToDouble(tbSurfaceVolume.Text, out double surfaceVolume);
			ConvertDouble.TryConvertToDouble(tbWellboreVolume.Text, out double wellboreVolume);

			wellParameters.SurfaceVolume = ConvertDouble.ToDouble(surfaceVolume, 4);
			// The selected combo index maps straight into volumeUnits, and [0] gives the unit name
			// rather than the displayed text.
			wellParameters.SurfaceVolumeUnit = volumeUnits[cbSurfaceVolumeUnits.SelectedIndex][0];
			wellParameters.WellboreVolume = ConvertDouble.ToDouble(wellboreVolume, 4);
			wellParameters.WellboreVolumeUnit = volumeUnits[cbWellboreVolumeUnits.SelectedIndex][0];
			done = true;

			this.Close();
		}

		private void tbSurfaceVolume_TextChanged(object sender, TextChangedEventArgs e)
		{
			CheckSettings();
		}

		private void tbWellboreVolume_TextChanged(object sender, TextChangedEventArgs e)
		{
			CheckSettings();
		}

		/// <summary>
		/// Validation looks only at the texts, so closing a drop-down just refreshes the OK state.
		/// </summary>
		private void cbSurfaceVolumeUnits_DropDownClosed(object sender, EventArgs e)
		{
			CheckSettings();
		}

		private void cbWellboreVolumeUnits_DropDownClosed(object sender, EventArgs e)
		{
			CheckSettings();
		}
	}
}

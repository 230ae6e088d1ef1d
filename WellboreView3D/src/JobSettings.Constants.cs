/*
 * Loads the job constants into the JobSettings window, checks them and reads them back, and sets
 * which pumping-schedule columns are visible for the current page. LoadConstants copies
 * jobData.Constants into the controls. Stored values are in the calculation units, so ConvertValue
 * rewrites each one into the display unit configured in ldData.bottomHoleSettings. It also
 * collapses the groups that do not apply to the current mode. CheckConstantData checks the typed
 * text, and GetConstantsData runs that check first and then converts the text back from display to
 * calculation units into a new JobConstantData. wellboreInitialFluid is shared state:
 * LoadConstants and the fluid chooser button set it, and the check and read-back methods read it.
 */
using dct;
using dravevo;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace WellboreView3D
{
    /// <summary>
    /// Логика взаимодействия для JobSettings.xaml
    /// </summary>
    public partial class JobSettings : Window
    {
        /// <summary>
        /// Sets the stage navigation buttons, the highlighted page button and the visible grid
        /// columns from pumpingScheduleViewIndex and the current schedule position. It only changes
        /// enabled state, font weight and visibility, so it can be called again after any page or
        /// stage change.
        /// </summary>
        private void PumpingScheduleRefreshView()
        {
            // Next is enabled only below the last index. With 3 schedules and ScheduleIndex 2, the
            // test 2 < 2 is false, so Next is disabled. Previous needs an index above 0, and
            // Remove needs at least two schedules so that one always remains.
            BtnNextStage.IsEnabled = jobData.PumpingSchedule.ScheduleIndex < jobData.PumpingSchedule.Schedules.Count - 1;
            BtnPreviousStage.IsEnabled = jobData.PumpingSchedule.ScheduleIndex > 0;
            BtnRemoveStage.IsEnabled = jobData.PumpingSchedule.Schedules.Count > 1;

            // Page buttons are found by comparing the string form of their Tag with the view index
            // plus one, so page 0 matches Tag "1". Children that are not Buttons are skipped.
            for (int i = 0; i < spPagesButtons.Children.Count; i++)
            {
                if (spPagesButtons.Children[i] is Button)
                {
                    Button btn = spPagesButtons.Children[i] as Button;
                    if (btn.Tag.ToString() == (pumpingScheduleViewIndex + 1).ToString())
                        btn.FontWeight = FontWeights.ExtraBold;
                    else
                        btn.FontWeight = FontWeights.Normal;
                }
            }

            // Holds the pattern letter that each column header is tested against through
            // CheckIfToShow. Each page branch below sets its own letter.
            string columnShowPattern = "";
            // Page 0 uses "S" in JobSimulation mode and "-" in any other mode. It shows the
            // additives header and every hrAdditives column.
            if (pumpingScheduleViewIndex == 0)
            {
                if (mode == MainWindow.Modes.JobSimulation)
                    columnShowPattern = "S";
                else
                    columnShowPattern = "-";
                spAdditivesHeader.Visibility = Visibility.Visible;
                if (dgPumpingSchedule.Columns.Count > 0)
                {
                    // Columns whose header starts with "hrAdditives" skip CheckIfToShow and follow
                    // the page's additives rule. Any other column is Visible when CheckIfToShow
                    // accepts its header for the pattern, and Collapsed otherwise. Columns with a
                    // null header keep their current visibility.
                    for (int countColumn = 0; countColumn < dgPumpingSchedule.Columns.Count; countColumn++)
                    {
                        if (dgPumpingSchedule.Columns[countColumn].Header != null)
                        {
                            if (dgPumpingSchedule.Columns[countColumn].Header.ToString().StartsWith("hrAdditives"))
                            {
                                dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Visible;
                            }
                            else
                            {
                                if (CheckIfToShow(dgPumpingSchedule.Columns[countColumn].Header.ToString(), columnShowPattern))
                                    dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Visible;
                                else
                                    dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            else if (pumpingScheduleViewIndex == 1)
            {
                // Page 1 uses "F" and hides the additives header and every hrAdditives column.
                columnShowPattern = "F";
                spAdditivesHeader.Visibility = Visibility.Collapsed;
                if (dgPumpingSchedule.Columns.Count > 0)
                {
                    for (int countColumn = 0; countColumn < dgPumpingSchedule.Columns.Count; countColumn++)
                    {
                        if (dgPumpingSchedule.Columns[countColumn].Header != null)
                        {
                            if (dgPumpingSchedule.Columns[countColumn].Header.ToString().StartsWith("hrAdditives"))
                            {
                                dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Collapsed;
                            }
                            else
                            {
                                if (CheckIfToShow(dgPumpingSchedule.Columns[countColumn].Header.ToString(), columnShowPattern))
                                    dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Visible;
                                else
                                    dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            else if (pumpingScheduleViewIndex == 2)
            {
                // Page 2 uses "P" and hides the additives header and every hrAdditives column.
                columnShowPattern = "P";
                spAdditivesHeader.Visibility = Visibility.Collapsed;
                if (dgPumpingSchedule.Columns.Count > 0)
                {
                    for (int countColumn = 0; countColumn < dgPumpingSchedule.Columns.Count; countColumn++)
                    {
                        if (dgPumpingSchedule.Columns[countColumn].Header != null)
                        {
                            if (dgPumpingSchedule.Columns[countColumn].Header.ToString().StartsWith("hrAdditives"))
                                dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Collapsed;
                            else
                            {
                                if (CheckIfToShow(dgPumpingSchedule.Columns[countColumn].Header.ToString(), columnShowPattern))
                                    dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Visible;
                                else
                                    dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            else if (pumpingScheduleViewIndex == 3)
            {
                // Page 3 uses "A" and shows the additives columns alongside any other columns the
                // pattern accepts.
                columnShowPattern = "A";
                spAdditivesHeader.Visibility = Visibility.Visible;
                if (dgPumpingSchedule.Columns.Count > 0)
                {
                    for (int countColumn = 0; countColumn < dgPumpingSchedule.Columns.Count; countColumn++)
                    {
                        if (dgPumpingSchedule.Columns[countColumn].Header != null)
                        {
                            if (dgPumpingSchedule.Columns[countColumn].Header.ToString().StartsWith("hrAdditives"))
                                dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Visible;
                            else
                            {
                                if (CheckIfToShow(dgPumpingSchedule.Columns[countColumn].Header.ToString(), columnShowPattern))
                                    dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Visible;
                                else
                                    dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
            else
            {
                // Any other index falls here, including negative values and values above 3. It
                // uses "B" and hides the additives.
                columnShowPattern = "B";
                spAdditivesHeader.Visibility = Visibility.Collapsed;
                if (dgPumpingSchedule.Columns.Count > 0)
                {
                    for (int countColumn = 0; countColumn < dgPumpingSchedule.Columns.Count; countColumn++)
                    {
                        if (dgPumpingSchedule.Columns[countColumn].Header != null)
                        {
                            if (dgPumpingSchedule.Columns[countColumn].Header.ToString().StartsWith("hrAdditives"))
                                dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Collapsed;
                            else
                            {
                                if (CheckIfToShow(dgPumpingSchedule.Columns[countColumn].Header.ToString(), columnShowPattern))
                                    dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Visible;
                                else
                                    dgPumpingSchedule.Columns[countColumn].Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }

            // The header row is a separate set of Borders in spPumpingScheduleHeader. They are
            // filtered with the same pattern so they stay aligned with the grid columns. Here
            // every cell goes through CheckIfToShow with its Tag, with no hrAdditives special
            // case. Borders with a null Tag and children that are not Borders are left unchanged.
            for (int countHeader = 0; countHeader < spPumpingScheduleHeader.Children.Count; countHeader++)
            {
                UIElement el = spPumpingScheduleHeader.Children[countHeader];
                if (el is Border)
                {
                    Border headerCell = el as Border;
                    if (headerCell.Tag != null)
                    {
                        if (CheckIfToShow((string)headerCell.Tag, columnShowPattern))
                            headerCell.Visibility = Visibility.Visible;
                        else
                            headerCell.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }
        /// <summary>
        /// Copies jobData.Constants into the form and collapses the groups the current mode does
        /// not use. The unit lists it fetches are kept in fields for later selection lookups.
        /// </summary>
        private void LoadConstants()
        {
            // Creates a default JobConstantData when none is stored, so the reads below never hit
            // a null Constants. The new instance is stored on jobData itself.
            if (jobData.Constants == null)
                jobData.Constants = new JobConstantData();
            if (mode == MainWindow.Modes.BHP || mode == MainWindow.Modes.JobSimulation)
            {
                // The combo is filled only while it is empty, so the stored PumpingMode is
                // selected only on the first fill. Later calls keep whatever the user selected.
                // Items are translated enum names in declaration order, and GetPumpingMode maps
                // the selected index back.
                if (cbPumpingMode.Items.Count == 0)
                {
                    foreach (string value in Enum.GetNames(typeof(WellboreData.PumpingMode)))
                    {
                        cbPumpingMode.Items.Add(dictionary.Translate(value));
                        if (value == jobData.Constants.PumpingMode.ToString())
                            cbPumpingMode.SelectedIndex = cbPumpingMode.Items.Count - 1;
                    }

                    // Falls back to the first entry when no enum name matched the stored mode.
                    if (cbPumpingMode.SelectedIndex == -1)
                        cbPumpingMode.SelectedIndex = 0;
                }
            }
            else
                gdPumpingMode.Visibility = Visibility.Collapsed;

            // In each unit entry, element 0 is compared with the configured unit name. Elements 1
            // and 0 are passed to ExcludeTranslation to build the displayed text.
            volumeUnits = unitConverter.GetUnitNames("volume");
            if (cbStageSlurryTotalUnit.Items.Count == 0)
            {
                foreach (var item in volumeUnits)
                {
                    cbStageSlurryTotalUnit.Items.Add(dictionary.ExcludeTranslation(item[1], item[0]));
                }
            }
            // The selection is set on every call, even when the items already existed. If the
            // configured volume unit is not in the list, FindIndex gives -1 and the combo shows no
            // selection.
            cbStageSlurryTotalUnit.SelectedIndex = volumeUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.VolumeUnit);
            // The stored calculation-unit value is written first, and ConvertValue then rewrites
            // that same text in the display unit. The order matters because ConvertValue reads the
            // text box.
            tbSurfacePipesVolume.Text = jobData.Constants.SurfaceLineVolume.ToString();
            ConvertValue(BottomHoleSettings.Units.CALC_VOLUME_UNIT, ldData.bottomHoleSettings.units.VolumeUnit, ref tbSurfacePipesVolume);
            // A null stored fluid means an empty wellbore. Otherwise the initial-fluid radio is
            // checked, and wellboreInitialFluid points to the same object held in
            // jobData.Constants.
            if (jobData.Constants.WellboreInitialFluid == null)
                rbWellboreEmpty.IsChecked = true;
            else
            {
                rbInitialFluid.IsChecked = true;
                wellboreInitialFluid = jobData.Constants.WellboreInitialFluid;
                btnChooseFluid2.Content = wellboreInitialFluid.Name;
            }

            // The pressure unit list is fetched in every mode, but the combo is filled and
            // selected only in BHP and JobSimulation.
            pressureUnits = unitConverter.GetUnitNames("pressure");
            if (mode == MainWindow.Modes.BHP || mode == MainWindow.Modes.JobSimulation)
            {
                if (cbPressureUnit.Items.Count == 0)
                {
                    foreach (var item in pressureUnits)
                    {
                        cbPressureUnit.Items.Add(dictionary.ExcludeTranslation(item[1], item[0]));
                    }
                }
                cbPressureUnit.SelectedIndex = pressureUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.PressureUnit);
                // The closure pressure uses the same write-then-convert order as the surface line
                // volume.
                tbClossurePressure.Text = jobData.Constants.ClossurePressure.ToString();
                ConvertValue(BottomHoleSettings.Units.CALC_PRESSURE_UNIT, ldData.bottomHoleSettings.units.PressureUnit, ref tbClossurePressure);
            }
            else
            {
                gdClosurePressure.Visibility = Visibility.Collapsed;
            }

            // The zone list is refreshed before selecting because RefreshInjecionZones clears it.
            // The first item whose int value equals the stored zone is selected, and if none match
            // the selection stays empty.
            if (mode == MainWindow.Modes.BHC)
            {
                RefreshInjecionZones();
                if (cbInjectionZone.Items.Count > 0)
                {
                    for (int i = 0; i < cbInjectionZone.Items.Count; i++)
                    {
                        if ((int)cbInjectionZone.Items[i] == jobData.Constants.BHCInjectionZone)
                        {
                            cbInjectionZone.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
            else
            {
                gdInjectionZone.Visibility = Visibility.Collapsed;
            }

            depthLengthUnits = unitConverter.GetUnitNames("length");
            if (mode == MainWindow.Modes.BHP || mode == MainWindow.Modes.JobSimulation)
            {
                // The control point checkbox and depth are loaded. The depth is then converted to
                // the display length unit.
                cbControlPoint.IsChecked = jobData.Constants.ControlPointEnabled;
                tbControlPointMD.Text = jobData.Constants.ControlPointDepth.ToString();
                ConvertValue(BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, ldData.bottomHoleSettings.units.DepthLengthUnit, ref tbControlPointMD);
            }
            else
            {
                gdControlPoint.Visibility = Visibility.Collapsed;
            }

            if (mode == MainWindow.Modes.BHP || mode == MainWindow.Modes.JobSimulation)
            {
                // A stored packer depth of zero or less is shown as "0" before conversion.
                if (jobData.Constants.PackerMD>0)
                    tbPackerMD.Text = jobData.Constants.PackerMD.ToString();
                else
                    tbPackerMD.Text = "0";
                ConvertValue(BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, ldData.bottomHoleSettings.units.DepthLengthUnit, ref tbPackerMD);
                // The annulus pressure is written in the calculation unit and then converted to
                // the display pressure unit.
                tbAnnulusPressure.Text = jobData.Constants.AnnulusPressure.ToString();
                ConvertValue(BottomHoleSettings.Units.CALC_PRESSURE_UNIT, ldData.bottomHoleSettings.units.PressureUnit, ref tbAnnulusPressure);
            }
            else
            {
                gdPackerDifference.Visibility = Visibility.Collapsed;
            }

            if (mode == MainWindow.Modes.BHP || mode == MainWindow.Modes.JobSimulation)
            {
                gdProppantCorrection.Visibility = Visibility.Visible;
                // A stored 0 counts as unset and is replaced by 5 on jobData.Constants itself. A
                // value v then selects index v - 1, so 5 selects the fifth entry (index 4).
                if (jobData.Constants.ProppantCorrection == 0)
                    jobData.Constants.ProppantCorrection = 5;
                cbProppantCorrection.SelectedIndex = (int)(jobData.Constants.ProppantCorrection - 1);
            }
            else
            {
                gdProppantCorrection.Visibility = Visibility.Collapsed;
            }

            if (mode == MainWindow.Modes.BHC)
            {
                // Proppant SG is shown as stored, with no unit conversion. It is used only in BHC
                // mode.
                tbProppantSG.Text = jobData.Constants.ProppantSG.ToString();
            }
            else
            {
                gdProppantSG.Visibility = Visibility.Collapsed;
            }

            if (mode == MainWindow.Modes.BHP || mode == MainWindow.Modes.JobSimulation)
            {
                gdProppantCalculation.Visibility = Visibility.Visible;
                // The threshold and factor are shown as stored, with no unit conversion.
                tbProppantConcCalcThreshold.Text = jobData.Constants.PropFromDensityCalcThreshold.ToString();
                tbProppantConcCalcFactor.Text = jobData.Constants.PropFromDensityCalcFactor.ToString();
            }
            else
                gdProppantCalculation.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Rebuilds the zone combo from the Zone value of each item in injectionPointsTemp. When
        /// the list is null, the combo is left as it is. Clearing the items drops any current
        /// selection.
        /// </summary>
        private void RefreshInjecionZones()
        {
            if (injectionPointsTemp != null)
            {
                cbInjectionZone.Items.Clear();
                foreach (var item in injectionPointsTemp)
                    cbInjectionZone.Items.Add(item.Zone);
            }
        }
        private void ConvertValue(string unitFromStr, string unitToStr, ref TextBox tb)
        {
            UnitConverter.unitType unit1;
            UnitConverter.unitType unit2;
            if (unitConverter.TryGetUnitParameters(unitFromStr, out unit1) && unitConverter.TryGetUnitParameters(unitToStr, out unit2))
            {
                double tmpValue;
                if (ConvertDouble.TryConvertToDouble(tb.Text, out tmpValue))
                {
                    tb.Text = ConvertDouble.ToDouble(UnitConverter.CalculateValue(tmpValue, unit1.factor, unit1.offset, unit2.factor, unit2.offset), 3).ToString();
                }
            }
        }
        /// <summary>
        /// Opens a FluidTable owned by this window. Only a confirmed choice replaces
        /// wellboreInitialFluid and the button caption. Cancelling keeps the previous fluid, and
        /// the radio buttons are not changed.
        /// </summary>
        private void btnChooseFluid2_Click(object sender, RoutedEventArgs e)
        {
            FluidTable fluidTable = new FluidTable(mainData, dictionary, ldData.bottomHoleSettings);
            fluidTable.Owner = this;
            FluidTableType.FluidType selectedFluid;
            if (fluidTable.ChooseFluid(out selectedFluid))
            {
                wellboreInitialFluid = selectedFluid;
                btnChooseFluid2.Content = wellboreInitialFluid.Name;
            }
        }
        /// <summary>
        /// Refreshing on each drop-down open picks up any change to injectionPointsTemp made since
        /// the form loaded.
        /// </summary>
        private void cbInjectionZone_DropDownOpened(object sender, EventArgs e)
        {
            RefreshInjecionZones();
        }
        /// <summary>
        /// Checks the typed values in display units. The message starts with a translated header
        /// line, and each failure adds one line. An unparsable value adds the field name alone, and
        /// an out-of-range value adds the name with "&lt; 0", "&lt;= 0" or "&lt; 1". Returns true
        /// only when no failure line was added. Even then the message still holds the header.
        /// </summary>
        private bool CheckConstantData(out string errorMessage)
        {
            errorMessage = dictionary.Translate("JobPropertiesErrors") + ":" + Environment.NewLine;
            bool isError = false;
            double tmpDouble;
            if (ConvertDouble.TryConvertToDouble(tbSurfacePipesVolume.Text, out tmpDouble))
            {
                if ((double)tmpDouble < 0.0)
                {
                    errorMessage += dictionary.Translate("SurfacePipesVolume") + " < 0" + Environment.NewLine;
                    isError = true;
                }
            }
            else
            {
                errorMessage += dictionary.Translate("SurfacePipesVolume") + Environment.NewLine;
                isError = true;
            }

            // Fails when "initial fluid" is chosen but no fluid has been picked yet.
            if (rbInitialFluid.IsChecked == true && wellboreInitialFluid == null)
            {
                errorMessage += dictionary.Translate("WellboreInitialFluid") + " " + dictionary.Translate("notSelected") + Environment.NewLine;
                isError = true;
            }

            // The closure pressure is checked in BHP mode only.
            if (mode == MainWindow.Modes.BHP)
            {
                if (ConvertDouble.TryConvertToDouble(tbClossurePressure.Text, out tmpDouble))
                {
                    if ((double)tmpDouble < 0.0)
                    {
                        errorMessage += dictionary.Translate("ClosurePressure") + " < 0" + Environment.NewLine;
                        isError = true;
                    }
                }
                else
                {
                    errorMessage += dictionary.Translate("ClosurePressure") + Environment.NewLine;
                    isError = true;
                }
            }
            // In BHC mode, having no selection is an error. A selected index at or beyond the
            // injectionPointsTemp count gives "doesNotExist". When that list is null or empty, the
            // second check is skipped.
            if (mode == MainWindow.Modes.BHC)
            {
                if (cbInjectionZone.SelectedIndex == -1)
                {
                    errorMessage += dictionary.Translate("InjectionZone") + Environment.NewLine;
                    isError = true;
                }
                else
                {
                    if (injectionPointsTemp != null)
                    {
                        if (injectionPointsTemp.Count > 0)
                        {
                            if (!(cbInjectionZone.SelectedIndex < injectionPointsTemp.Count))
                            {
                                errorMessage += dictionary.Translate("InjectionZone") + " " + dictionary.Translate("doesNotExist") + Environment.NewLine;
                                isError = true;
                            }
                        }
                    }
                }
            }
            // The control point depth is checked only in BHP mode and only when its checkbox is
            // ticked.
            if (mode == MainWindow.Modes.BHP)
            {
                if (cbControlPoint.IsChecked == true)
                {
                    if (ConvertDouble.TryConvertToDouble(tbControlPointMD.Text, out tmpDouble))
                    {
                        if ((double)tmpDouble < 0.0)
                        {
                            errorMessage += dictionary.Translate("ControlPointMD") + " < 0" + Environment.NewLine;
                            isError = true;
                        }
                    }
                    else
                    {
                        errorMessage += dictionary.Translate("ControlPointMD") + Environment.NewLine;
                        isError = true;
                    }
                }
            }
            if (mode == MainWindow.Modes.BHP)
            {
                if (ConvertDouble.TryConvertToDouble(tbPackerMD.Text, out tmpDouble))
                {
                    if ((double)tmpDouble < 0.0)
                    {
                        errorMessage += dictionary.Translate("PackerMD") + " < 0" + Environment.NewLine;
                        isError = true;
                    }
                }
                else
                {
                    errorMessage += dictionary.Translate("PackerMD") + Environment.NewLine;
                    isError = true;
                }
            }
            // Proppant SG must be strictly positive, so an input of 0 fails.
            if (mode == MainWindow.Modes.BHC)
            {
                tmpDouble = 0;
                if (ConvertDouble.TryConvertToDouble(tbProppantSG.Text, out tmpDouble))
                {
                    if (tmpDouble <= 0.0)
                    {
                        errorMessage += dictionary.Translate("ProppantSG") + " <= 0" + Environment.NewLine;
                        isError = true;
                    }
                }
                else
                {
                    errorMessage += dictionary.Translate("ProppantSG") + Environment.NewLine;
                    isError = true;
                }
            }

            // The threshold must be at least 1. An input of 1 passes and 0.99 fails.
            if (mode == MainWindow.Modes.BHP)
            {
                tmpDouble = 0;
                if (ConvertDouble.TryConvertToDouble(tbProppantConcCalcThreshold.Text, out tmpDouble))
                {
                    if (tmpDouble < 1)
                    {
                        errorMessage += dictionary.Translate("CalculationThreshold_SlurryToFluidDensity") + " < 1" + Environment.NewLine;
                        isError = true;
                    }
                }
                else
                {
                    errorMessage += dictionary.Translate("CalculationThreshold_SlurryToFluidDensity") + Environment.NewLine;
                    isError = true;
                }
            }

            // The correction factor must be strictly positive.
            if (mode == MainWindow.Modes.BHP)
            {
                tmpDouble = 0;
                if (ConvertDouble.TryConvertToDouble(tbProppantConcCalcFactor.Text, out tmpDouble))
                {
                    if (tmpDouble <= 0.0)
                    {
                        errorMessage += dictionary.Translate("CorrectionFactor") + " <= 0" + Environment.NewLine;
                        isError = true;
                    }
                }
                else
                {
                    errorMessage += dictionary.Translate("CorrectionFactor") + Environment.NewLine;
                    isError = true;
                }
            }

            return !isError;
        }
        /// <summary>
        /// Matches the combo's selected index against each member's underlying integer value. Index
        /// i gives the member whose value is i. When no member has that value, including when
        /// nothing is selected (-1), Bullheaded is returned.
        /// </summary>
        private WellboreData.PumpingMode GetPumpingMode()
        {
            foreach (var item in Enum.GetValues(typeof(WellboreData.PumpingMode)))
            {
                if ((int)item == cbPumpingMode.SelectedIndex)
                {
                    return (WellboreData.PumpingMode)item;
                }
            }
            return WellboreData.PumpingMode.Bullheaded;
        }
        /// <summary>
        /// Builds a new JobConstantData from the form, converting from display units back to
        /// calculation units, the reverse of LoadConstants. When CheckConstantData fails, the new
        /// object is returned with nothing taken from the form. The error message stays local.
        /// </summary>
        private JobConstantData GetConstantsData()
        {
            JobConstantData constants = new JobConstantData();
            string errorMessage = "";
            if (CheckConstantData(out errorMessage))
            {
                constants.PumpingMode = GetPumpingMode();
                double tmpDouble;
                UnitConverter.unitType unit1;
                UnitConverter.unitType unit2;
                // The surface line volume converts from the display unit to the calculation unit.
                // If a unit name does not resolve or the text does not parse, SurfaceLineVolume
                // keeps the new object's default.
                if (unitConverter.TryGetUnitParameters(ldData.bottomHoleSettings.units.VolumeUnit, out unit1) && unitConverter.TryGetUnitParameters(BottomHoleSettings.Units.CALC_VOLUME_UNIT, out unit2))
                {
                    if (ConvertDouble.TryConvertToDouble(tbSurfacePipesVolume.Text, out tmpDouble))
                    {
                        constants.SurfaceLineVolume = ConvertDouble.ToDouble(UnitConverter.CalculateValue(tmpDouble, unit1.factor, unit1.offset, unit2.factor, unit2.offset), 3);
                    }
                }
                // The chosen fluid is looked up again in the list read from fluidListFilepath by
                // Name and Description. On a match, the list entry is passed to
                // Serialization.CopyObject, so the saved data follows the current list. Otherwise
                // the held fluid is passed to Serialization.CopyObject. With the empty-wellbore
                // radio checked, WellboreInitialFluid is not set.
                if (rbInitialFluid.IsChecked == true && wellboreInitialFluid != null)
                {
                    FluidTableType ftt = new FluidTableType();
                    ftt.ReadFluidList(fluidListFilepath);
                    int index = ftt.Fluids.FindIndex(x => (x.Name == wellboreInitialFluid.Name && x.Description == wellboreInitialFluid.Description));
                    if (index != -1)
                        constants.WellboreInitialFluid = Serialization.CopyObject<FluidTableType.FluidType>(ftt.Fluids[index]);
                    else
                        constants.WellboreInitialFluid = Serialization.CopyObject<FluidTableType.FluidType>(wellboreInitialFluid);
                }

                if (mode == MainWindow.Modes.BHP || mode == MainWindow.Modes.JobSimulation)
                {
                    // The closure pressure is stored only when both pressure units resolve and the
                    // text parses.
                    if (unitConverter.TryGetUnitParameters(ldData.bottomHoleSettings.units.PressureUnit, out unit1) && unitConverter.TryGetUnitParameters(BottomHoleSettings.Units.CALC_PRESSURE_UNIT, out unit2))
                    {
                        if (ConvertDouble.TryConvertToDouble(tbClossurePressure.Text, out tmpDouble))
                        {
                            constants.ClossurePressure = ConvertDouble.ToDouble(UnitConverter.CalculateValue(tmpDouble, unit1.factor, unit1.offset, unit2.factor, unit2.offset), 3);
                        }
                    }
                }
                // The selected item is cast to int, as it holds a Zone value. The BHC check has
                // already rejected an empty selection.
                if (mode == MainWindow.Modes.BHC)
                    constants.BHCInjectionZone = (int)cbInjectionZone.SelectedItem;

                if (mode == MainWindow.Modes.BHP || mode == MainWindow.Modes.JobSimulation)
                {
                    // The depth is written only when ControlPointEnabled is true on this new
                    // object. tmpDouble is reset to 0 first, so a failed unit lookup stores a
                    // depth of 0.
                    if (constants.ControlPointEnabled)
                    {
                        tmpDouble = 0;
                        if (unitConverter.TryGetUnitParameters(ldData.bottomHoleSettings.units.DepthLengthUnit, out unit1) && unitConverter.TryGetUnitParameters(BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, out unit2))
                        {
                            if (ConvertDouble.TryConvertToDouble(tbControlPointMD.Text, out tmpDouble))
                            {
                                tmpDouble = ConvertDouble.ToDouble(UnitConverter.CalculateValue(tmpDouble, unit1.factor, unit1.offset, unit2.factor, unit2.offset), 3);
                            }
                        }
                        constants.ControlPointDepth = tmpDouble;
                    }
                }

                if (mode == MainWindow.Modes.BHP || mode == MainWindow.Modes.JobSimulation)
                {
                    // The packer depth is stored only when both length units resolve and the text
                    // parses. Otherwise PackerMD keeps its default.
                    tmpDouble = 0;
                    if (unitConverter.TryGetUnitParameters(ldData.bottomHoleSettings.units.DepthLengthUnit, out unit1) && unitConverter.TryGetUnitParameters(BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, out unit2))
                    {
                        if (ConvertDouble.TryConvertToDouble(tbPackerMD.Text, out tmpDouble))
                        {
                            tmpDouble = ConvertDouble.ToDouble(UnitConverter.CalculateValue(tmpDouble, unit1.factor, unit1.offset, unit2.factor, unit2.offset), 3);
                            constants.PackerMD = tmpDouble;
                        }
                    }
                }
                if (mode == MainWindow.Modes.BHP || mode == MainWindow.Modes.JobSimulation)
                {
                    tmpDouble = 0;
                    // The annulus pressure is converted and stored only when both pressure units
                    // resolve and the text parses.
                    if (unitConverter.TryGetUnitParameters(ldData.bottomHoleSettings.units.PressureUnit, out unit1) && unitConverter.TryGetUnitParameters(BottomHoleSettings.Units.CALC_PRESSURE_UNIT, out unit2))
                    {
                        if (ConvertDouble.TryConvertToDouble(tbAnnulusPressure.Text, out tmpDouble))
                        {
                            tmpDouble = ConvertDouble.ToDouble(UnitConverter.CalculateValue(tmpDouble, unit1.factor, unit1.offset, unit2.factor, unit2.offset), 3);
                            constants.AnnulusPressure = tmpDouble;
                        }
                    }
                }

                // Proppant SG is stored as typed, with no unit conversion.
                if (mode == MainWindow.Modes.BHC)
                {
                    tmpDouble = 0;
                    if (ConvertDouble.TryConvertToDouble(tbProppantSG.Text, out tmpDouble))
                    {
                        constants.ProppantSG = tmpDouble;
                    }
                }
                if (mode == MainWindow.Modes.BHP || mode == MainWindow.Modes.JobSimulation)
                {
                    // Index i is saved as i + 1 (index 2 saves 3), as LoadConstants selects
                    // index value - 1. With no selection (-1) the default 5 is saved.
                    if (cbProppantCorrection.SelectedIndex != -1)
                        constants.ProppantCorrection = cbProppantCorrection.SelectedIndex + 1;
                    else
                        constants.ProppantCorrection = 5;
                }

                if (mode == MainWindow.Modes.BHP || mode == MainWindow.Modes.JobSimulation)
                {
                    // Values at or below 1 are saved as 1: 0.5 saves 1 and 2.5 saves 2.5.
                    // Unparsable text leaves the default.
                    tmpDouble = 0;
                    if (ConvertDouble.TryConvertToDouble(tbProppantConcCalcThreshold.Text, out tmpDouble))
                    {
                        if (tmpDouble > 1)
                            constants.PropFromDensityCalcThreshold = tmpDouble;
                        else
                            constants.PropFromDensityCalcThreshold = 1;
                    }
                }

                if (mode == MainWindow.Modes.BHP || mode == MainWindow.Modes.JobSimulation)
                {
                    // Values at or below 0 are saved as 1: -2 saves 1 and 0.8 saves 0.8.
                    // Unparsable text leaves the default.
                    tmpDouble = 0;
                    if (ConvertDouble.TryConvertToDouble(tbProppantConcCalcFactor.Text, out tmpDouble))
                    {
                        if (tmpDouble > 0)
                            constants.PropFromDensityCalcFactor = tmpDouble;
                        else
                            constants.PropFromDensityCalcFactor = 1;
                    }
                }
            }
            // Returns the filled object, or the unfilled new instance when the check failed.
            return constants;
        }
    }
}

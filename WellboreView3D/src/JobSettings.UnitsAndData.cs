/*
 * Fills the job settings window's unit pickers from the unit converter, reacts to unit changes,
 * checks the edited data and writes it back into the job. LoadUnits fills each combo box once and
 * selects the unit stored in ldData.bottomHoleSettings.units, giving blank settings a default.
 * Each DropDownClosed handler converts the edited temporary copies from the stored unit to the
 * newly picked one. These copies are the deviation, tubular, injection point and pumping schedule
 * data, plus some text boxes. Only after the conversion does the handler store the new unit, so
 * the stored setting keeps naming the unit the temporary data is held in. The OK, overwrite and
 * update buttons run CheckData first and then copy the temporary data into jobData in calculation
 * units, either in full or only for the stages after the current one. LoadJobSettings and LoadData
 * bring in another design through a dialog while keeping the current display units.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WellboreView3D
{
    public partial class JobSettings : Window
    {
        #region Methods - Private

        #region Units

        /// <summary>
        /// Builds each unit list from the converter by category name and binds it to its combo box.
        /// Items are added in list order, so a combo's SelectedIndex is also the index into its
        /// list; every DropDownClosed handler relies on this when it reads list[index][0] as the
        /// unit key. Items are added only while a combo is empty, so calling this again reselects
        /// the stored units without duplicating entries.
        /// </summary>
        private void LoadUnits()
        {
            volumeUnits = unitConverter.GetUnitNames("volume");
            volumeFlowRateUnits = unitConverter.GetUnitNames("volume flow rate");
            pressureUnits = unitConverter.GetUnitNames("pressure");
            // Proppant concentration and the mass concentration pickers both use the "density"
            // category, so these two lists hold the same units.
            proppantConcentrationUnits = unitConverter.GetUnitNames("density");
            massConcentrationUnits = unitConverter.GetUnitNames("density");
            volumeConcentrationUnits = unitConverter.GetUnitNames("volume concentration");
            weightUnits = unitConverter.GetUnitNames("weight and mass");
            massFlowRateUnits = unitConverter.GetUnitNames("mass flow rate");
            pressureDerivativeUnits = unitConverter.GetUnitNames("pressure derivative");

            if(cbStageSlurryTotalUnit.Items.Count == 0)
            {
                foreach(var u in volumeUnits)
                {
                    cbStageSlurryTotalUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            // FindIndex matches the first element of each entry against the stored unit key. When
            // nothing matches it yields -1, which leaves the combo with no selection for the
            // handlers to self-correct. The stage volume, flow rate, pressure and proppant
            // concentration units get no default here.
            cbStageSlurryTotalUnit.SelectedIndex = volumeUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.VolumeUnit);

            if(cbVolumeAdditivesUnit.Items.Count == 0)
            {
                foreach(var u in volumeUnits)
                {
                    cbVolumeAdditivesUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            // A blank additives volume unit takes over the stage volume unit, so both pickers
            // start on the same entry.
            if(string.IsNullOrWhiteSpace(ldData.bottomHoleSettings.units.VolumeAdditivesUnit)) ldData.bottomHoleSettings.units.VolumeAdditivesUnit = ldData.bottomHoleSettings.units.VolumeUnit;
            cbVolumeAdditivesUnit.SelectedIndex = volumeUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.VolumeAdditivesUnit);

            if(cbFlowRateUnit.Items.Count == 0)
            {
                foreach(var u in volumeFlowRateUnits)
                {
                    cbFlowRateUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            cbFlowRateUnit.SelectedIndex = volumeFlowRateUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.VolumeFlowRateUnit);

            if(cbPressureUnit.Items.Count == 0)
            {
                foreach(var u in pressureUnits)
                {
                    cbPressureUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            cbPressureUnit.SelectedIndex = pressureUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.PressureUnit);

            if(cbFlowRateAdditivesUnit.Items.Count == 0)
            {
                foreach(var u in volumeFlowRateUnits)
                {
                    cbFlowRateAdditivesUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            // From here on, blank settings fall back to the calculation-unit constants, so
            // settings loaded without these fields still get a selection.
            if(string.IsNullOrWhiteSpace(ldData.bottomHoleSettings.units.VolumeFlowRateAdditivesUnit)) ldData.bottomHoleSettings.units.VolumeFlowRateAdditivesUnit = dravevo.BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT;
            cbFlowRateAdditivesUnit.SelectedIndex = volumeFlowRateUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.VolumeFlowRateAdditivesUnit);

            if(cbProppantConcentrationUnit.Items.Count == 0)
            {
                foreach(var u in proppantConcentrationUnits)
                {
                    cbProppantConcentrationUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            cbProppantConcentrationUnit.SelectedIndex = proppantConcentrationUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.ProppantConcentrationUnit);

            if(cbFluidDensityUnit.Items.Count == 0)
            {
                foreach(var u in massConcentrationUnits)
                {
                    cbFluidDensityUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            // Density is defaulted here, before bulk density and additives mass concentration copy
            // it further down. If those blocks ran first with Density blank, they would copy the
            // blank value and their FindIndex would give -1.
            if(string.IsNullOrWhiteSpace(ldData.bottomHoleSettings.units.Density)) ldData.bottomHoleSettings.units.Density = dravevo.BottomHoleSettings.Units.CALC_MASS_CONCENTRATION;
            cbFluidDensityUnit.SelectedIndex = massConcentrationUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.Density);

            if(cbVolumeConcentrationUnit.Items.Count == 0)
            {
                foreach(var u in volumeConcentrationUnits)
                {
                    cbVolumeConcentrationUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            if(string.IsNullOrWhiteSpace(ldData.bottomHoleSettings.units.VolumeConcentration)) ldData.bottomHoleSettings.units.VolumeConcentration = dravevo.BottomHoleSettings.Units.CALC_VOLUME_CONCENTRATION;
            cbVolumeConcentrationUnit.SelectedIndex = volumeConcentrationUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.VolumeConcentration);

            if(cbMassAndWeightUnit.Items.Count == 0)
            {
                foreach(var u in weightUnits)
                {
                    cbMassAndWeightUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            if(string.IsNullOrWhiteSpace(ldData.bottomHoleSettings.units.Weight)) ldData.bottomHoleSettings.units.Weight = dravevo.BottomHoleSettings.Units.CALC_WEIGHT;
            cbMassAndWeightUnit.SelectedIndex = weightUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.Weight);

            if(cbMassFlowRateUnit.Items.Count == 0)
            {
                foreach(var u in massFlowRateUnits)
                {
                    cbMassFlowRateUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            if(string.IsNullOrWhiteSpace(ldData.bottomHoleSettings.units.MassFlowRate)) ldData.bottomHoleSettings.units.MassFlowRate = dravevo.BottomHoleSettings.Units.CALC_MASS_FLOW_RATE;
            cbMassFlowRateUnit.SelectedIndex = massFlowRateUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.MassFlowRate);

            if(cbMassFlowRateAdditivesUnit.Items.Count == 0)
            {
                foreach(var u in massFlowRateUnits)
                {
                    cbMassFlowRateAdditivesUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            // Mass flow rate and its additives counterpart default to the same calculation
            // constant.
            if(string.IsNullOrWhiteSpace(ldData.bottomHoleSettings.units.MassFlowRateAdditives)) ldData.bottomHoleSettings.units.MassFlowRateAdditives = dravevo.BottomHoleSettings.Units.CALC_MASS_FLOW_RATE;
            cbMassFlowRateAdditivesUnit.SelectedIndex = massFlowRateUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.MassFlowRateAdditives);

            if(cbPressureDerivativeUnit.Items.Count == 0)
            {
                foreach(var u in pressureDerivativeUnits)
                {
                    cbPressureDerivativeUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            if(string.IsNullOrWhiteSpace(ldData.bottomHoleSettings.units.PressureDerivativeUnit)) ldData.bottomHoleSettings.units.PressureDerivativeUnit = dravevo.BottomHoleSettings.Units.CALC_PRESSURE_DERIVATIVE_UNIT;
            cbPressureDerivativeUnit.SelectedIndex = pressureDerivativeUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.PressureDerivativeUnit);

            if(cbBulkDensityUnit.Items.Count == 0)
            {
                foreach(var u in massConcentrationUnits)
                {
                    cbBulkDensityUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            if(string.IsNullOrWhiteSpace(ldData.bottomHoleSettings.units.BulkDensity)) ldData.bottomHoleSettings.units.BulkDensity = ldData.bottomHoleSettings.units.Density;
            cbBulkDensityUnit.SelectedIndex = massConcentrationUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.BulkDensity);

            if(cbAdditivesMassConcentrationUnit.Items.Count == 0)
            {
                foreach(var u in massConcentrationUnits)
                {
                    cbAdditivesMassConcentrationUnit.Items.Add(dictionary.ExcludeTranslation(u[1], u[0]));
                }
            }
            if(string.IsNullOrWhiteSpace(ldData.bottomHoleSettings.units.AdditivesMassConcentration)) ldData.bottomHoleSettings.units.AdditivesMassConcentration = ldData.bottomHoleSettings.units.Density;
            cbAdditivesMassConcentrationUnit.SelectedIndex = massConcentrationUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.AdditivesMassConcentration);
        }

        /// <summary>
        /// Handles a depth/length unit change. This picker and cbMDTVDUnit both list
        /// depthLengthUnits, so copying the index keeps the two pickers on the same unit.
        /// </summary>
        private void cbUnit_DropDownClosed1(object sender, EventArgs e)
        {
            ComboBox cbUnit = sender as ComboBox;
            if(cbUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                // Restores the entry of the stored depth unit. The lookups below need a valid
                // index, so the stored unit must be present in depthLengthUnits.
                cbUnit.SelectedIndex = depthLengthUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.DepthLengthUnit);
            }
            cbMDTVDUnit.SelectedIndex = cbUnit.SelectedIndex;

            string oldUnit = ldData.bottomHoleSettings.units.DepthLengthUnit;
            string newUnit = depthLengthUnits[cbUnit.SelectedIndex][0];
            string idUnit = depthLengthUnits[cbIDUnit.SelectedIndex][0];
            string perfUnit = depthLengthUnits[cbPerfDiameterUnit.SelectedIndex][0];
            // Every conversion reads the stored unit as its source, so the stored setting is
            // overwritten only at the end. If the stored unit is A and B is picked, each call
            // converts A to B, and only then is B stored. The tubular and injection point calls
            // also get the stored unit and current selection for inner diameter, linear weight and
            // perforation diameter, as their own from/to pairs alongside the depth pair.
            RecalculateDeviationData(deviationDataTemp, oldUnit, newUnit);
            RecalculateTubularData(tubularDataTemp, ldData.bottomHoleSettings.units.InnerDiameterUnit, depthLengthUnits[cbIDUnit.SelectedIndex][0], oldUnit, newUnit, ldData.bottomHoleSettings.units.LinearWeightUnit, linearWeightUnits[cbLinearWeightUnit.SelectedIndex][0]);
            RecalculateInjectionPointsData(injectionPointsTemp, oldUnit, newUnit, ldData.bottomHoleSettings.units.PerforationDiameterUnit, depthLengthUnits[cbPerfDiameterUnit.SelectedIndex][0]);
            // Control point and packer depths are held only in text boxes and are converted in
            // place through the ref parameter.
            ConvertValue(ldData.bottomHoleSettings.units.DepthLengthUnit, depthLengthUnits[cbMDTVDUnit.SelectedIndex][0], ref tbControlPointMD);
            ConvertValue(ldData.bottomHoleSettings.units.DepthLengthUnit, depthLengthUnits[cbMDTVDUnit.SelectedIndex][0], ref tbPackerMD);
            ldData.bottomHoleSettings.units.DepthLengthUnit = depthLengthUnits[cbMDTVDUnit.SelectedIndex][0];
        }

        /// <summary>
        /// Handles an inner diameter unit change. Only the tubular table holds diameters, so only
        /// it is recalculated. The depth and linear weight pairs passed are the stored units and
        /// the current selections.
        /// </summary>
        private void cbIDUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbIDUnit = sender as ComboBox;
            if(cbIDUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                cbIDUnit.SelectedIndex = depthLengthUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.InnerDiameterUnit);
            }
            RecalculateTubularData(tubularDataTemp, ldData.bottomHoleSettings.units.InnerDiameterUnit, depthLengthUnits[cbIDUnit.SelectedIndex][0], ldData.bottomHoleSettings.units.DepthLengthUnit, depthLengthUnits[cbMDTVDUnit.SelectedIndex][0], ldData.bottomHoleSettings.units.LinearWeightUnit, linearWeightUnits[cbLinearWeightUnit.SelectedIndex][0]);
            // Stored after the recalculation, which used the previous inner diameter unit as its
            // source.
            ldData.bottomHoleSettings.units.InnerDiameterUnit = depthLengthUnits[cbIDUnit.SelectedIndex][0];
        }

        private void cbWeightUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbWeightUnit = sender as ComboBox;
            if(cbWeightUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                cbWeightUnit.SelectedIndex = depthLengthUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.InnerDiameterUnit);
            }
            // Recalculates the tubular table from the stored linear weight unit to the
            // cbLinearWeightUnit selection. That selection is then stored as the new linear weight
            // unit.
            RecalculateTubularData(tubularDataTemp, ldData.bottomHoleSettings.units.InnerDiameterUnit, depthLengthUnits[cbIDUnit.SelectedIndex][0], ldData.bottomHoleSettings.units.DepthLengthUnit, depthLengthUnits[cbMDTVDUnit.SelectedIndex][0], ldData.bottomHoleSettings.units.LinearWeightUnit, linearWeightUnits[cbLinearWeightUnit.SelectedIndex][0]);
            ldData.bottomHoleSettings.units.LinearWeightUnit = linearWeightUnits[cbLinearWeightUnit.SelectedIndex][0];
        }

        /// <summary>
        /// Pressure change. With no selection (the stored unit is not in the list) nothing is
        /// converted and the stored unit stays.
        /// </summary>
        private void cbPressureUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbUnit = sender as ComboBox;
            int index = cbUnit.SelectedIndex;
            if (index == -1) return;
            // Annulus and closure pressures are text box values converted in place. The schedule
            // is then converted while PressureUnit still holds the old unit, and only after that
            // is the new unit stored.
            ConvertValue(ldData.bottomHoleSettings.units.PressureUnit, pressureUnits[index][0], ref tbAnnulusPressure);
            ConvertValue(ldData.bottomHoleSettings.units.PressureUnit, pressureUnits[index][0], ref tbClossurePressure);
            RecalculatePumpingSchedule_UnitChanged();     
            ldData.bottomHoleSettings.units.PressureUnit = pressureUnits[index][0];
        }

        private void cbStageSlurryTotalUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbStageSlurryTotalUnit = sender as ComboBox;
            if (cbStageSlurryTotalUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                cbStageSlurryTotalUnit.SelectedIndex = volumeUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.VolumeUnit);
            }   
    
            // In BHC mode there is no pumping schedule to convert. The surface pipes volume
            // text box is still converted in every mode.
            if (mode != MainWindow.Modes.BHC) RecalculatePumpingSchedule_UnitChanged();
            // tbSurfacePipesVolume uses the stage volume unit and is converted before the new unit
            // replaces the old one.
            ConvertValue(ldData.bottomHoleSettings.units.VolumeUnit, volumeUnits[cbStageSlurryTotalUnit.SelectedIndex][0], ref tbSurfacePipesVolume);
            ldData.bottomHoleSettings.units.VolumeUnit = volumeUnits[cbStageSlurryTotalUnit.SelectedIndex][0];
        }

        private void cbVolumeAdditivesUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbVolumeAdditivesUnit = sender as ComboBox;
            if (cbVolumeAdditivesUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                cbVolumeAdditivesUnit.SelectedIndex = volumeUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.VolumeAdditivesUnit);
            }

            // Only the pumping schedule uses the additives volume unit. Outside BHC mode it is
            // converted; in BHC mode only the setting changes.
            if (mode != MainWindow.Modes.BHC) RecalculatePumpingSchedule_UnitChanged();
            ldData.bottomHoleSettings.units.VolumeAdditivesUnit = volumeUnits[cbVolumeAdditivesUnit.SelectedIndex][0];
        }

        /// <summary>
        /// Flow rate unit change. Unlike the volume pickers, the schedule is recalculated in every
        /// mode, BHC included.
        /// </summary>
        private void cbFlowRateUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbFlowRateUnit = sender as ComboBox;
            if (cbFlowRateUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                cbFlowRateUnit.SelectedIndex = volumeFlowRateUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.VolumeFlowRateUnit);
            }

            RecalculatePumpingSchedule_UnitChanged();
            ldData.bottomHoleSettings.units.VolumeFlowRateUnit = volumeFlowRateUnits[cbFlowRateUnit.SelectedIndex][0];
        }

        /// <summary>
        /// This handler and the ones that follow share one shape. A missing selection is
        /// self-corrected from the stored unit. The pumping schedule is converted while the old
        /// unit is still stored. The key at the selected index is stored last.
        /// </summary>
        private void cbProppantConcentrationUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbProppantConcentrationUnit = sender as ComboBox;
            if (cbProppantConcentrationUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                cbProppantConcentrationUnit.SelectedIndex = proppantConcentrationUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.ProppantConcentrationUnit);
            }

            RecalculatePumpingSchedule_UnitChanged();
            ldData.bottomHoleSettings.units.ProppantConcentrationUnit = proppantConcentrationUnits[cbProppantConcentrationUnit.SelectedIndex][0];
        }

        private void cbVolumeConcentrationUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbVolumeConcentrationUnit = sender as ComboBox;
            if (cbVolumeConcentrationUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                cbVolumeConcentrationUnit.SelectedIndex = volumeConcentrationUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.VolumeConcentration);
            }

            RecalculatePumpingSchedule_UnitChanged();
            ldData.bottomHoleSettings.units.VolumeConcentration = volumeConcentrationUnits[cbVolumeConcentrationUnit.SelectedIndex][0];
        }

        private void cbFluidDensityUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbFluidDensityUnit = sender as ComboBox;
            if (cbFluidDensityUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                // Fluid density uses massConcentrationUnits, the same list bulk density and
                // additives mass concentration are filled from.
                cbFluidDensityUnit.SelectedIndex = massConcentrationUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.Density);
            }

            RecalculatePumpingSchedule_UnitChanged();
            ldData.bottomHoleSettings.units.Density = massConcentrationUnits[cbFluidDensityUnit.SelectedIndex][0];
        }

        private void cbMassAndWeight_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbMassAndWeightUnit = sender as ComboBox;
            if (cbMassAndWeightUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                cbMassAndWeightUnit.SelectedIndex = weightUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.Weight);
            }

            RecalculatePumpingSchedule_UnitChanged();
            ldData.bottomHoleSettings.units.Weight = weightUnits[cbMassAndWeightUnit.SelectedIndex][0];
        }

        private void cbMassFlowRateUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbMassFlowRateUnit = sender as ComboBox;
            if (cbMassFlowRateUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                // Mass flow rate and mass flow rate additives both index massFlowRateUnits but
                // store separate settings.
                cbMassFlowRateUnit.SelectedIndex = massFlowRateUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.MassFlowRate);
            }

            RecalculatePumpingSchedule_UnitChanged();
            ldData.bottomHoleSettings.units.MassFlowRate = massFlowRateUnits[cbMassFlowRateUnit.SelectedIndex][0];
        }

        private void cbMassFlowRateAdditivesUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbMassFlowRateAdditivesUnit = sender as ComboBox;
            if (cbMassFlowRateAdditivesUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                cbMassFlowRateAdditivesUnit.SelectedIndex = massFlowRateUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.MassFlowRateAdditives);
            }

            RecalculatePumpingSchedule_UnitChanged();
            ldData.bottomHoleSettings.units.MassFlowRateAdditives = massFlowRateUnits[cbMassFlowRateAdditivesUnit.SelectedIndex][0];
        }

        private void cbFlowRateAdditivesUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbFlowRateAdditivesUnit = sender as ComboBox;
            if (cbFlowRateAdditivesUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                // Uses volumeFlowRateUnits, the list this picker was filled from in LoadUnits.
                cbFlowRateAdditivesUnit.SelectedIndex = volumeFlowRateUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.VolumeFlowRateAdditivesUnit);
            }

            RecalculatePumpingSchedule_UnitChanged();
            ldData.bottomHoleSettings.units.VolumeFlowRateAdditivesUnit = volumeFlowRateUnits[cbFlowRateAdditivesUnit.SelectedIndex][0];
        }

        /// <summary>
        /// The mass concentration chemicals picker lists the mass flow rate units and sets
        /// MassFlowRateAdditives, the setting of cbMassFlowRateAdditivesUnit, so that picker takes
        /// the chosen unit before the schedule is converted to it.
        /// </summary>
        private void cbMassConcentrationChemicalsUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbUnit = sender as ComboBox;
            if (cbUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                cbUnit.SelectedIndex = massFlowRateUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.MassFlowRateAdditives);
            }

            // Copying the index works because both pickers list massFlowRateUnits in the same
            // order.
            cbMassFlowRateAdditivesUnit.SelectedIndex = cbUnit.SelectedIndex;
            RecalculatePumpingSchedule_UnitChanged();
            ldData.bottomHoleSettings.units.MassFlowRateAdditives = massFlowRateUnits[cbMassFlowRateAdditivesUnit.SelectedIndex][0];
        }

        private void cbBulkDensityUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbBulkDensityUnit = sender as ComboBox;
            if (cbBulkDensityUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                cbBulkDensityUnit.SelectedIndex = massConcentrationUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.BulkDensity);
            }

            RecalculatePumpingSchedule_UnitChanged();
            ldData.bottomHoleSettings.units.BulkDensity = massConcentrationUnits[cbBulkDensityUnit.SelectedIndex][0];
        }

        private void cbAdditivesMassConcentrationUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbAdditivesMassConcentrationUnit = sender as ComboBox;
            if (cbAdditivesMassConcentrationUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                cbAdditivesMassConcentrationUnit.SelectedIndex = massConcentrationUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.AdditivesMassConcentration);
            }

            RecalculatePumpingSchedule_UnitChanged();
            ldData.bottomHoleSettings.units.AdditivesMassConcentration = massConcentrationUnits[cbAdditivesMassConcentrationUnit.SelectedIndex][0];
        }

        /// <summary>
        /// Pressure derivative unit change. It only stores the new unit; no temporary data or text
        /// box is converted here.
        /// </summary>
        private void cbPressureDerivativeUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cbUnit = sender as ComboBox;
            if (cbUnit.SelectedIndex == -1) //self correct in case data could not be loaded
            {
                cbUnit.SelectedIndex = pressureDerivativeUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.PressureDerivativeUnit);
            }

            ldData.bottomHoleSettings.units.PressureDerivativeUnit = pressureDerivativeUnits[cbPressureDerivativeUnit.SelectedIndex][0];
        }

        #endregion Units

        /// <summary>
        /// Checks every pairing of a friction-data fluid stage with a tubular section. The
        /// section's inner diameter is converted from the display unit to CALC_INNER_DIAMETER_UNIT
        /// and looked up in the stage fluid's friction data, where -1 means no entry for that
        /// diameter. Returns true when no pairing fails. Stages with other fluid descriptions are
        /// skipped, and so is a pairing whenever either unit is unknown to the converter.
        /// </summary>
        private bool CheckIfDiameterDefinedInFrictionData(out string errorMessage)
        {
            errorMessage = "";
            bool errorOccured = false;
            // Counts failures so that the message stops growing after ten of them.
            int i = 0;

            foreach (dravevo.PumpingScheduleType.PumpingStageType stage in pumpingScheduleTemp)
            {
                foreach (dravevo.WellParameters.WellTubularDataPoint tubularData in tubularDataTemp)
                {
                    if (stage.Fluid.Description == dravevo.FluidTableType.FluidDescriptions.FrictionData)
                    {
                        double innerDiameter = 0;
                        dravevo.UnitConverter.unitType inUnitType;
                        dravevo.UnitConverter.unitType calcUnitType;
                        if (unitConverter.TryGetUnitParameters(ldData.bottomHoleSettings.units.InnerDiameterUnit, out inUnitType) && unitConverter.TryGetUnitParameters(dravevo.BottomHoleSettings.Units.CALC_INNER_DIAMETER_UNIT, out calcUnitType))
                        {
                            innerDiameter = dravevo.UnitConverter.CalculateValue(tubularData.innerDiameter, inUnitType.factor, inUnitType.offset, calcUnitType.factor, calcUnitType.offset);

                            if (dravevo.FluidTableType.FluidType.GetFrictionDataIndex(stage.Fluid.FrictionData, innerDiameter) == -1)
                            {
                                i++;
                                // The message shows the diameter in the display unit, rounded to
                                // three decimals, followed by the text of the selected inner
                                // diameter unit, so the user sees the value as entered.
                                errorMessage = errorMessage + dictionary.Translate("Stage") + ": " + stage.StepNumber.ToString() + " / " + dictionary.Translate("Fluid") + " / " + dictionary.Translate("PressureLoss") + " (" + dravevo.ConvertDouble.ToDouble(tubularData.innerDiameter, 3).ToString() + (string)cbIDUnit.SelectedItem + ") " + dictionary.Translate("isNotDefined_diameter") + Environment.NewLine;
                                errorOccured = true;
                                // Example: 3 friction-data stages over 4 tubular sections with no
                                // matching diameter give 12 failures. After the tenth the message
                                // ends in "..." and the method returns false without checking the
                                // rest.
                                if (i >= 10)
                                {
                                    errorMessage = errorMessage + "..."; //when there are too many errors
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            return !errorOccured;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Overload for callers that only need the result. The collected message is discarded and
        /// shown only through showMessage.
        /// </summary>
        private bool CheckData(bool showMessage)
        {
            string errorMessage;
            return CheckData(showMessage, out errorMessage);
        }

        /// <summary>
        /// Runs the well parameter, pumping schedule and constant checks in turn and joins their
        /// messages. A failure does not stop the later checks, so one message box lists every
        /// problem. BHC mode skips the schedule check. Returns true only when every check that ran
        /// passed.
        /// </summary>
        private bool CheckData(bool showMessage, out string errorMessage)
        {
            errorMessage = "";
            bool errorOccured = false;

            string partialErrorMessage;
            if (!CheckWellParametersData(out partialErrorMessage))
            {
                errorMessage = errorMessage + partialErrorMessage;
                errorOccured = true;
            }

            if (mode != MainWindow.Modes.BHC)
            {
                if (!CheckPumpingSchedule(out partialErrorMessage))
                {
                    errorMessage = errorMessage + partialErrorMessage;
                    errorOccured = true;
                }
            }

            if (!CheckConstantData(out partialErrorMessage))
            {
                errorMessage = errorMessage + partialErrorMessage;
                errorOccured = true;
            }

            // The box appears only when something failed and the caller asked for it.
            if (errorOccured && showMessage) MessageBox.Show(errorMessage, dictionary.Translate("Error"));
            return !errorOccured;
        }

        /// <summary>
        /// Writes the temporary well data into jobData, converted from the display units stored in
        /// ldData to the calculation-unit constants. The unit handlers keep those stored units
        /// matching the temporary data, which is why they serve as the source units here.
        /// </summary>
        private void OverwriteJobData()
        {
            string oldUnit = ldData.bottomHoleSettings.units.DepthLengthUnit;

            jobData.WellParameters.DeviationData = CopyDeviationData(deviationDataTemp, unitConverter, oldUnit, dravevo.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT);
            jobData.WellParameters.WellTubularData = CopyTubularData(tubularDataTemp, unitConverter, ldData.bottomHoleSettings.units.InnerDiameterUnit, dravevo.BottomHoleSettings.Units.CALC_INNER_DIAMETER_UNIT, oldUnit, dravevo.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, ldData.bottomHoleSettings.units.LinearWeightUnit, dravevo.BottomHoleSettings.Units.CALC_LINEAR_WEIGHT_UNIT);
            jobData.WellParameters.InjectionPoints = CopyInjectionPointsData(injectionPointsTemp, unitConverter, oldUnit, dravevo.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, ldData.bottomHoleSettings.units.PerforationDiameterUnit, dravevo.BottomHoleSettings.Units.CALC_PERFORATION_DIAMETER_UNIT);

            // Outside BHC mode, proppant and fluid parameters and derived values are refreshed on
            // the temporary schedule before it is converted and copied, so the copy carries the
            // updated values.
            if (mode != MainWindow.Modes.BHC)
            {
                UpdateProppantsParameters(pumpingScheduleTemp, true);
                UpdateFluidsParameters(pumpingScheduleTemp, true);
                RecalculateOtherValues();
                jobData.PumpingSchedule.SelectedSchedule = CopyPumpingSchedule_CustomToCalcUnits(pumpingScheduleTemp);
            }

            // Constants are replaced in every mode.
            jobData.Constants = GetConstantsData();
        }

        /// <summary>
        /// When a check fails, nothing is written and the window stays open; the message box has
        /// already shown why. On success, the derived well values are calculated, done is set and
        /// jobData is overwritten before the window closes.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (CheckData(true))
            {
                CalculateOtherWellValues();
                done = true;
                OverwriteJobData();
                Close();
            }
        }

        /// <summary>
        /// Keeps the job's stages up to and including the current stage and replaces only those
        /// after it with converted temporary stages. Well data and constants are not written here.
        /// </summary>
        private void btnUpdatePumpingSchedule_Click(object sender, RoutedEventArgs e)
        {
            if (CheckData(true))
            {
                CalculateOtherWellValues();
                done = true;

                if (mode != MainWindow.Modes.BHC)
                {
                    UpdateProppantsParameters(pumpingScheduleTemp, true);
                    UpdateFluidsParameters(pumpingScheduleTemp, true);
                    RecalculateOtherValues();
                    List<dravevo.PumpingScheduleType.PumpingStageType> ps = CopyPumpingSchedule_CustomToCalcUnits(pumpingScheduleTemp);
                    // Example: currentStage matches ps index 2 and the job holds 6 stages. The
                    // first loop removes indices 5, 4 and 3, leaving 0 to 2, and the second
                    // appends ps[3] onwards. When no stage has that number, the job schedule is
                    // left as it is, but the window still closes with the flags set.
                    int ind = ps.FindIndex(x => x.StepNumber == currentStage);
                    if (ind != -1)
                    {
                        // Removing from the end keeps the lower indices valid while the loop runs.
                        for (int i = jobData.PumpingSchedule.SelectedSchedule.Count - 1; i > ind; i--)
                        {
                            jobData.PumpingSchedule.SelectedSchedule.RemoveAt(i);
                        }
                        for (int i = ind + 1; i < ps.Count; i++)
                        {
                            jobData.PumpingSchedule.SelectedSchedule.Add(ps[i]);
                        }
                    }
                }
                // Set in every mode, BHC included, where the schedule is not touched.
                overwriteOnlyPumpingSchedule = true;
                Close();
            }
        }

        /// <summary>
        /// Same path as OK: a full check, then the derived well values, then an overwrite of well
        /// data, schedule and constants.
        /// </summary>
        private void btnOverwriteAll_Click(object sender, RoutedEventArgs e)
        {
            if (CheckData(true))
            {
                CalculateOtherWellValues();
                done = true;
                OverwriteJobData();
                Close();
            }
        }

        /// <summary>
        /// Merges a loaded design into the window's state and then reloads every tab. Each of the
        /// three flags chooses whether that part of jd is taken. When ld is given, it replaces
        /// ldData but keeps the current display units.
        /// </summary>
        private void LoadData(dravevo.LDData ld, dravevo.JobData jd, bool loadWellParameters, bool loadPumpingSchedule, bool loadJobProperties)
        {
            if (ld != null)
            {
                if (ld.bottomHoleSettings == null)
                    ld.bottomHoleSettings = new dravevo.BottomHoleSettings();

                // The unit settings are moved onto ld before it replaces ldData, so a load does
                // not change the units shown in the pickers.
                ld.bottomHoleSettings.units = ldData.bottomHoleSettings.units; //leave same units
                ldData = ld;
            }
            if (jd != null)
            {
                if (jobData == null)
                    jobData = new dravevo.JobData();

                if (loadWellParameters) jobData.WellParameters = jd.WellParameters;

                // Info is created when missing even if well parameters were not loaded, so
                // jobData.WellParameters.Info is set after this.
                if (jobData.WellParameters.Info == null)
                    jobData.WellParameters.Info = new dravevo.WellParameters.WellInfo();

                if (loadPumpingSchedule)
                {                 
                    if (jd.PumpingSchedule != null)
                    {
                        // selectedStage counts from one and ScheduleIndex from zero, so stage 3
                        // becomes index 2. A value of zero or less keeps the loaded index.
                        if (selectedStage > 0) jd.PumpingSchedule.ScheduleIndex = selectedStage - 1;
                        if (jd.PumpingSchedule.SelectedSchedule != null)
                        {
                            // Each stage of the loaded selected schedule has its current data
                            // cleared before the schedules are taken over.
                            for (int i = 0; i < jd.PumpingSchedule.SelectedSchedule.Count; i++)
                            {
                                jd.PumpingSchedule.SelectedSchedule[i].ClearCurrentData();
                            }
                        }

                        // A design without a pumping schedule leaves the current one.
                        jobData.PumpingSchedule.Schedules = jd.PumpingSchedule.Schedules;
                        jobData.PumpingSchedule.ScheduleIndex = jd.PumpingSchedule.ScheduleIndex;                                                        
                    }
                }
                
                if (loadJobProperties) jobData.Constants = jd.Constants;
            }

            // Runs even when both ld and jd are null, reloading the tabs from the current state.
            LoadAllTabs();
        }

        private void btnLoadJobSettings_Click(object sender, RoutedEventArgs e)
        {
            LoadJobSettings();
        }

        private void LoadJobSettings()
        {
            // The dialog is owned by this window and returns the chosen design and load options
            // through out parameters.
            LoadJobDesign loadSettings = new LoadJobDesign(mainData, dictionary, dbList, serverList, jobData, unitConverter);
            loadSettings.Owner = this;
            int selectedDbItem;
            int selectedJobItem;
            dravevo.LDData newLd;
            dravevo.JobData newJd;
            string crew;
            bool loadWellParameters;
            bool loadPumpingSchedule;
            bool loadJobProperties;
            int stage;

            // jobPlannerItem is assigned by the call whatever it returns, because out parameters
            // are written before the method ends.
            if (loadSettings.ShowWindow(mode, out newLd, out newJd, out jobPlannerItem, out crew, out stage, out selectedDbItem, out selectedJobItem, out loadWellParameters, out loadPumpingSchedule, out loadJobProperties))
            {
                if (ldData != null)
                {
                    // selectedStage is set before LoadData, which reads it to set the loaded
                    // schedule index.
                    selectedCrew = crew;
                    selectedStage = stage;

                    LoadData(newLd, newJd, loadWellParameters, loadPumpingSchedule, loadJobProperties);

                    // -1 means no database entry was chosen, so the previous database and job
                    // indexes stay.
                    if (selectedDbItem != -1)
                    {
                        this.selectedDbIndex = selectedDbItem;
                        this.selectedJobIndex = selectedJobItem;
                    }
                }
            }
            // Runs even when the dialog was cancelled. The grid is refreshed afterwards so it
            // shows the recalculated values.
            RecalculateOtherValues();
            this.dgPumpingSchedule.Items.Refresh();
        }

        #endregion Methods - Private
    }
}

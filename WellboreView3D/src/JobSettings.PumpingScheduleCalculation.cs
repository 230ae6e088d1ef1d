/*
 * Keeps the pumping schedule in the job settings window consistent. It converts stored design
 * values between unit pairs, recomputes derived totals, rates and densities stage by stage, and
 * syncs fluid and proppant properties with the tables on disk. It also validates stages before use
 * and manages the additive list shared by all stages and the grid pages. The methods share the
 * pumpingScheduleTemp list, which RecalculateOtherValues binds to the grid. CheckPumpingSchedule
 * first pulls properties from the fluid and proppant tables, then calls RecalculateOtherValues,
 * then checks the result, so validation sees fresh derived values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using dravevo;
using dct;
using System.Windows.Markup;
using MessageBox = System.Windows.MessageBox;

namespace WellboreView3D
{
    public partial class JobSettings : Window
    {

        #region Methods - Pumping schedule additives

        /// <summary>
        /// Converts every stored design value of the given schedule from a 'from' unit to a 'to'
        /// unit, one quantity group at a time. Each group looks up both unit strings with
        /// TryGetUnitParameters and is skipped entirely when either lookup fails, so an unknown
        /// unit leaves that group unchanged while the others still convert. Liquid and solid
        /// additives are told apart by Type, so an additive's StageTotalDesign, RateDesign and
        /// ConcentrationDesign are each converted by exactly one group per call.
        /// </summary>
        private void RecalculatePumpingSchedule(
          List<PumpingScheduleType.PumpingStageType> pumpingSchedule,
          string unitFrom_VolumeTotal,
          string unitTo_VolumeTotal,
          string unitFrom_VolumeRate,
          string unitTo_VolumeRate,
          string unitFrom_ProppantConcentration,
          string unitTo_ProppantConcentration,
          string unitFrom_VolumeConcentration,
          string unitTo_VolumeConcentration,
          string unitFrom_FluidDensity,
          string unitTo_FluidDensity,
          string unitFrom_Weight,
          string unitTo_Weight,
          string unitFrom_MassFlowRate,
          string unitTo_MassFlowRate,
          string unitFrom_VolumeRateAdditives,
          string unitTo_VolumeRateAdditives,
          string unitFrom_MassFlowRateAdditives,
          string unitTo_MassFlowRateAdditives,
          string unitFrom_Pressure,
          string unitTo_Pressure,
          string unitFrom_VolumeAdditives,
          string unitTo_VolumeAdditives,
          string unitFrom_AdditivesMassConcentration,
          string unitTo_AdditivesMassConcentration)
        {
            // Reused by every group below; each TryGetUnitParameters pair overwrites both before
            // they are read.
            UnitConverter.unitType unitTypeFrom;
            UnitConverter.unitType unitTypeTo;

            if (unitConverter.TryGetUnitParameters(unitFrom_VolumeTotal, out unitTypeFrom) &&
              unitConverter.TryGetUnitParameters(unitTo_VolumeTotal, out unitTypeTo))
            {
                // Volume group: stage and job clean, slurry and fluid totals all share one volume
                // unit pair.
                for (int i = 0; i < pumpingSchedule.Count; i++)
                {
                    pumpingSchedule[i].StepCleanVolumeDesign = UnitConverter.CalculateValue(pumpingSchedule[i].StepCleanVolumeDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                    pumpingSchedule[i].StepSlurryTotalDesign = UnitConverter.CalculateValue(pumpingSchedule[i].StepSlurryTotalDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                    pumpingSchedule[i].JobSlurryTotalDesign = UnitConverter.CalculateValue(pumpingSchedule[i].JobSlurryTotalDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                    pumpingSchedule[i].StepFluidTotalDesign = UnitConverter.CalculateValue(pumpingSchedule[i].StepFluidTotalDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                    pumpingSchedule[i].JobFluidTotalDesign = UnitConverter.CalculateValue(pumpingSchedule[i].JobFluidTotalDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                }
            }

            // Only liquid additives take the additive volume unit; solid additive totals are
            // converted in the Weight group below, so each additive total changes once.
            if (unitConverter.TryGetUnitParameters(unitFrom_VolumeAdditives, out unitTypeFrom) &&
              unitConverter.TryGetUnitParameters(unitTo_VolumeAdditives, out unitTypeTo))
            {
                for (int i = 0; i < pumpingSchedule.Count; i++)
                {
                    if (pumpingSchedule[i].Additives != null)
                    {
                        for (int j = 0; j < pumpingSchedule[i].Additives.Count; j++)
                        {
                            if (pumpingSchedule[i].Additives[j].Type == PumpingScheduleType.AdditiveTypes.Liquid)
                            {
                                pumpingSchedule[i].Additives[j].StageTotalDesign = UnitConverter.CalculateValue(pumpingSchedule[i].Additives[j].StageTotalDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                                pumpingSchedule[i].Additives[j].JobTotalDesign = UnitConverter.CalculateValue(pumpingSchedule[i].Additives[j].JobTotalDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                                // Header column j is taken to belong to additive j, so the unit
                                // label is set once, while the first stage is visited; the j bound
                                // avoids indexing past the header panel when it has fewer columns
                                // than stage 0 has additives.
                                if (i == 0 && j < spAdditivesHeader.Children.Count)
                                {
                                    ucGridHeader h = spAdditivesHeader.Children[j] as ucGridHeader;
                                    h.TotalUnit = unitTo_VolumeAdditives;
                                }
                            }
                        }
                    }
                }
            }

            // Slurry and fluid average rates share one rate unit pair; additive rates have their
            // own pairs below.
            if (unitConverter.TryGetUnitParameters(unitFrom_VolumeRate, out unitTypeFrom) &&
              unitConverter.TryGetUnitParameters(unitTo_VolumeRate, out unitTypeTo))
            {
                for (int i = 0; i < pumpingSchedule.Count; i++)
                {
                    pumpingSchedule[i].SlurryFlowRateAverageDesign = UnitConverter.CalculateValue(pumpingSchedule[i].SlurryFlowRateAverageDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                    pumpingSchedule[i].FluidRateAverageDesign = UnitConverter.CalculateValue(pumpingSchedule[i].FluidRateAverageDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                }
            }

            // Liquid additive rates only; solid additive rates are converted in the additive mass
            // flow group.
            if (unitConverter.TryGetUnitParameters(unitFrom_VolumeRateAdditives, out unitTypeFrom) &&
              unitConverter.TryGetUnitParameters(unitTo_VolumeRateAdditives, out unitTypeTo))
            {
                for (int i = 0; i < pumpingSchedule.Count; i++)
                {
                    if (pumpingSchedule[i].Additives != null)
                    {
                        for (int j = 0; j < pumpingSchedule[i].Additives.Count; j++)
                        {
                            if (pumpingSchedule[i].Additives[j].Type == PumpingScheduleType.AdditiveTypes.Liquid)
                            {
                                pumpingSchedule[i].Additives[j].RateDesign = UnitConverter.CalculateValue(pumpingSchedule[i].Additives[j].RateDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                                if (i == 0 && j < spAdditivesHeader.Children.Count)
                                {
                                    ucGridHeader h = spAdditivesHeader.Children[j] as ucGridHeader;
                                    h.RateUnit = unitTo_VolumeRateAdditives;
                                }
                            }
                        }
                    }
                }
            }

            // Start, end and average concentration use the same pair, so the three stay in one
            // unit.
            if (unitConverter.TryGetUnitParameters(unitFrom_ProppantConcentration, out unitTypeFrom) &&
              unitConverter.TryGetUnitParameters(unitTo_ProppantConcentration, out unitTypeTo))
            {
                for (int i = 0; i < pumpingSchedule.Count; i++)
                {
                    pumpingSchedule[i].ProppantConcentrationStartDesign = UnitConverter.CalculateValue(pumpingSchedule[i].ProppantConcentrationStartDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                    pumpingSchedule[i].ProppantConcentrationEndDesign = UnitConverter.CalculateValue(pumpingSchedule[i].ProppantConcentrationEndDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                    pumpingSchedule[i].ProppantConcentrationAverageDesign = UnitConverter.CalculateValue(pumpingSchedule[i].ProppantConcentrationAverageDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                }
            }

            // 'Weight' is the same as 'Mass'
            if (unitConverter.TryGetUnitParameters(unitFrom_Weight, out unitTypeFrom) &&
              unitConverter.TryGetUnitParameters(unitTo_Weight, out unitTypeTo))
            {
                // Proppant stage and job totals share the mass pair with solid additive totals; a
                // solid column's TotalUnit gets the mass unit, a liquid column's got the volume
                // unit above.
                for (int i = 0; i < pumpingSchedule.Count; i++)
                {
                    pumpingSchedule[i].StepProppantTotalDesign = UnitConverter.CalculateValue(pumpingSchedule[i].StepProppantTotalDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                    pumpingSchedule[i].JobProppantTotalDesign = UnitConverter.CalculateValue(pumpingSchedule[i].JobProppantTotalDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                    if (pumpingSchedule[i].Additives != null)
                    {
                        for (int j = 0; j < pumpingSchedule[i].Additives.Count; j++)
                        {
                            if (pumpingSchedule[i].Additives[j].Type == PumpingScheduleType.AdditiveTypes.Solid)
                            {
                                pumpingSchedule[i].Additives[j].StageTotalDesign = UnitConverter.CalculateValue(pumpingSchedule[i].Additives[j].StageTotalDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                                pumpingSchedule[i].Additives[j].JobTotalDesign = UnitConverter.CalculateValue(pumpingSchedule[i].Additives[j].JobTotalDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                                if (i == 0 && j < spAdditivesHeader.Children.Count)
                                {
                                    ucGridHeader h = spAdditivesHeader.Children[j] as ucGridHeader;
                                    h.TotalUnit = unitTo_Weight;
                                }
                            }
                        }
                    }
                }
            }

            // Liquid additive concentrations; solid ones use the additives mass concentration pair
            // further down.
            if (unitConverter.TryGetUnitParameters(unitFrom_VolumeConcentration, out unitTypeFrom) &&
              unitConverter.TryGetUnitParameters(unitTo_VolumeConcentration, out unitTypeTo))
            {
                for (int i = 0; i < pumpingSchedule.Count; i++)
                {
                    if (pumpingSchedule[i].Additives != null)
                    {
                        for (int j = 0; j < pumpingSchedule[i].Additives.Count; j++)
                        {
                            if (pumpingSchedule[i].Additives[j].Type == PumpingScheduleType.AdditiveTypes.Liquid)
                            {
                                pumpingSchedule[i].Additives[j].ConcentrationDesign = UnitConverter.CalculateValue(pumpingSchedule[i].Additives[j].ConcentrationDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                                if (i == 0 && j < spAdditivesHeader.Children.Count)
                                {
                                    ucGridHeader h = spAdditivesHeader.Children[j] as ucGridHeader;
                                    h.ConcentrationUnit = unitTo_VolumeConcentration;
                                }
                            }
                        }
                    }
                }
            }

            // 'Weight' is the same as 'Mass'
            if (unitConverter.TryGetUnitParameters(unitFrom_MassFlowRate, out unitTypeFrom) &&
              unitConverter.TryGetUnitParameters(unitTo_MassFlowRate, out unitTypeTo))
            {
                // Only the average proppant rate uses this pair.
                for (int i = 0; i < pumpingSchedule.Count; i++)
                {
                    pumpingSchedule[i].ProppantRateAverageDesign = UnitConverter.CalculateValue(pumpingSchedule[i].ProppantRateAverageDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                }
            }

            // Solid additive rates; a solid column's header RateUnit gets this unit.
            if (unitConverter.TryGetUnitParameters(unitFrom_MassFlowRateAdditives, out unitTypeFrom) &&
              unitConverter.TryGetUnitParameters(unitTo_MassFlowRateAdditives, out unitTypeTo))
            {
                for (int i = 0; i < pumpingSchedule.Count; i++)
                {
                    if (pumpingSchedule[i].Additives != null)
                    {
                        for (int j = 0; j < pumpingSchedule[i].Additives.Count; j++)
                        {
                            if (pumpingSchedule[i].Additives[j].Type == PumpingScheduleType.AdditiveTypes.Solid)
                            {
                                pumpingSchedule[i].Additives[j].RateDesign = UnitConverter.CalculateValue(pumpingSchedule[i].Additives[j].RateDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                                if (i == 0 && j < spAdditivesHeader.Children.Count)
                                {
                                    ucGridHeader h = spAdditivesHeader.Children[j] as ucGridHeader;
                                    h.RateUnit = unitTo_MassFlowRateAdditives;
                                }
                            }
                        }
                    }
                }
            }

            // Only the average slurry density uses the fluid density pair.
            if (unitConverter.TryGetUnitParameters(unitFrom_FluidDensity, out unitTypeFrom) &&
              unitConverter.TryGetUnitParameters(unitTo_FluidDensity, out unitTypeTo))
            {
                for (int i = 0; i < pumpingSchedule.Count; i++)
                {
                    pumpingSchedule[i].SlurryDensityAverageDesign = UnitConverter.CalculateValue(pumpingSchedule[i].SlurryDensityAverageDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                }
            }

            // Solid additive concentrations; liquid ones were converted in the volume
            // concentration group.
            if (unitConverter.TryGetUnitParameters(unitFrom_AdditivesMassConcentration, out unitTypeFrom) &&
              unitConverter.TryGetUnitParameters(unitTo_AdditivesMassConcentration, out unitTypeTo))
            {
                for (int i = 0; i < pumpingSchedule.Count; i++)
                {
                    if (pumpingSchedule[i].Additives != null)
                    {
                        for (int j = 0; j < pumpingSchedule[i].Additives.Count; j++)
                        {
                            if (pumpingSchedule[i].Additives[j].Type == PumpingScheduleType.AdditiveTypes.Solid)
                            {
                                pumpingSchedule[i].Additives[j].ConcentrationDesign = UnitConverter.CalculateValue(pumpingSchedule[i].Additives[j].ConcentrationDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                                if (i == 0 && j < spAdditivesHeader.Children.Count)
                                {
                                    ucGridHeader h = spAdditivesHeader.Children[j] as ucGridHeader;
                                    h.ConcentrationUnit = unitTo_AdditivesMassConcentration;
                                }
                            }
                        }
                    }
                }
            }

            // Only BHPDesign uses the pressure pair.
            if (unitConverter.TryGetUnitParameters(unitFrom_Pressure, out unitTypeFrom) &&
              unitConverter.TryGetUnitParameters(unitTo_Pressure, out unitTypeTo))
            {
                for (int i = 0; i < pumpingSchedule.Count; i++)
                {
                    pumpingSchedule[i].BHPDesign = UnitConverter.CalculateValue(pumpingSchedule[i].BHPDesign, unitTypeFrom.factor, unitTypeFrom.offset, unitTypeTo.factor, unitTypeTo.offset);
                }
            }

            // Called once after all groups, so the display picks up every converted value
            // together.
            RefreshPumpingSchedule();
        }

        /// <summary>
        /// Copies specific gravity and bulk density from the proppant table file into each stage
        /// whose proppant name matches a table entry, walking the stages of pumpingScheduleTemp.
        /// With updateProppantTable set, it also copies the stage's five XC factors back into the
        /// matching table entry and rewrites the file, so one call both refreshes the stages and
        /// stores their factors.
        /// </summary>
        private void UpdateProppantsParameters(List<PumpingScheduleType.PumpingStageType> pumpingSchedule, bool updateProppantTable)
        {
            // The path joins the main directory, the data folder and the proppant file name; the
            // table is read fresh on each call.
            string filepath = Path.Combine(mainData.mainDirectoryPath, Globals.WellboreViewDataFolder, Globals.ProppantDataFilename);

            ProppantTableType proppants = new ProppantTableType();
            proppants.ReadProppantList(filepath);

            foreach (PumpingScheduleType.PumpingStageType stage in pumpingScheduleTemp)
            {
                if (stage.Proppant != null)
                {
                    // Matching is by name only and FindIndex returns the first hit, so with
                    // duplicate names in the table the first entry wins; stages whose name is not
                    // found keep their current values.
                    int index = proppants.Proppants.FindIndex(x => x.Name == stage.Proppant.Name);
                    if (index != -1)
                    {
                        stage.Proppant.SpecificGravity = proppants.Proppants[index].SpecificGravity;
                        stage.Proppant.BulkDensity = proppants.Proppants[index].BulkDensity;

                        // When several stages use the same proppant, each writes its factors into
                        // the same table entry in turn, so the last such stage decides what is
                        // saved.
                        if (updateProppantTable)
                        {
                            proppants.Proppants[index].DefaultFactorXC1 = stage.Proppant.DefaultFactorXC1;
                            proppants.Proppants[index].DefaultFactorXC2 = stage.Proppant.DefaultFactorXC2;
                            proppants.Proppants[index].DefaultFactorXC3 = stage.Proppant.DefaultFactorXC3;
                            proppants.Proppants[index].DefaultFactorXC4 = stage.Proppant.DefaultFactorXC4;
                            proppants.Proppants[index].DefaultFactorXC5 = stage.Proppant.DefaultFactorXC5;
                        }
                    }
                }
            }

            // The file is written only when factors are to be stored; with the flag off, only the
            // stages in memory change.
            if (updateProppantTable)
                proppants.WriteToFile(filepath);
        }

        /// <summary>
        /// Same pattern as the proppant update, for fluids: density, rheology and friction data
        /// come from the fluid table at fluidListFilepath, and with updateFluidTable set the
        /// stage's XA and XB factors are written back and the file saved.
        /// </summary>
        private void UpdateFluidsParameters(List<PumpingScheduleType.PumpingStageType> pumpingSchedule, bool updateFluidTable)
        {
            FluidTableType fluids = new FluidTableType();
            fluids.ReadFluidList(fluidListFilepath);

            foreach (PumpingScheduleType.PumpingStageType stage in pumpingScheduleTemp)
            {
                if (stage.Fluid != null)
                {
                    // Lookup by name, first match; stages with no matching entry keep their
                    // values.
                    int index = fluids.Fluids.FindIndex(x => x.Name == stage.Fluid.Name);
                    if (index != -1)
                    {
                        stage.Fluid.FluidDensity = fluids.Fluids[index].FluidDensity;
                        stage.Fluid.RheologyData = fluids.Fluids[index].RheologyData;
                        stage.Fluid.FrictionData = fluids.Fluids[index].FrictionData;

                        // As with proppants, the last stage using a given fluid sets the factors
                        // that are saved.
                        if (updateFluidTable)
                        {
                            fluids.Fluids[index].DefaultFactorXA = stage.Fluid.DefaultFactorXA;
                            fluids.Fluids[index].DefaultFactorXB = stage.Fluid.DefaultFactorXB;
                        }
                    }
                }
            }

            // Without the flag nothing is written, so the stage refresh stays in memory.
            if (updateFluidTable)
            {
                fluids.WriteToFile(fluidListFilepath);
            }
        }

        /// <summary>
        /// Validates pumpingScheduleTemp after refreshing it: fluid and proppant properties are
        /// reloaded from their tables without writing them, then derived values are recomputed, so
        /// the checks see current numbers. Each problem adds a translated line to errorMessage.
        /// errorMessage always begins with the translated header line, even when the method returns
        /// true.
        /// </summary>
        private bool CheckPumpingSchedule(out string errorMessage)
        {
            UpdateProppantsParameters(pumpingScheduleTemp, false);
            UpdateFluidsParameters(pumpingScheduleTemp, false);
            RecalculateOtherValues();

            errorMessage = dictionary.Translate("PumpingScheduleErrors") + ":" + Environment.NewLine;
            // Set to true on each problem found; the method returns its inverse, so true means the
            // schedule passed.
            bool noErrors = false;

            // An empty schedule fails with a single message and no per-stage checks.
            if (pumpingScheduleTemp.Count == 0)
            {
                errorMessage += "- " + dictionary.Translate("IsEmpty") + Environment.NewLine;
                noErrors = true;
            }
            else
            {
                foreach (PumpingScheduleType.PumpingStageType stage in pumpingScheduleTemp)
                {
                    // Each stage is checked on its own and every failing check adds its own line
                    // tagged with StepNumber, so one stage can report several problems.
                    if (stage.StepSlurryTotalDesign < 0)
                    {
                        errorMessage += "- " + dictionary.Translate("step") + " " + stage.StepNumber.ToString() + ": " + dictionary.Translate("StageSlurryTotal") + " < 0!" + Environment.NewLine;
                        noErrors = true;
                    }

                    if (stage.Fluid == null)
                    {
                        errorMessage += "- " + dictionary.Translate("step") + " " + stage.StepNumber.ToString() + ": '" + dictionary.Translate("Fluid") + "' " + dictionary.Translate("IsEmpty") + "!" + Environment.NewLine;
                        noErrors = true;
                    }
                    else
                    {
                        // The fluid factors are checked only in BHP mode; there XA and XB must be
                        // strictly positive, while the proppant XC factors below may be zero but
                        // not negative.
                        if (mode == MainWindow.Modes.BHP)
                        {
                            if (stage.Fluid.DefaultFactorXA <= 0)
                            {
                                errorMessage += "- " + dictionary.Translate("step") + " " + stage.StepNumber.ToString() + ": XA <= 0!" + Environment.NewLine;
                                noErrors = true;
                            }
                            if (stage.Fluid.DefaultFactorXB <= 0)
                            {
                                errorMessage += "- " + dictionary.Translate("step") + " " + stage.StepNumber.ToString() + ": XB <= 0!" + Environment.NewLine;
                                noErrors = true;
                            }
                        }
                    }

                    if (stage.Proppant == null)
                        errorMessage += "- " + dictionary.Translate("step") + " " + stage.StepNumber.ToString() + ": '" + dictionary.Translate("Proppant") + "' " + dictionary.Translate("IsEmpty") + "!" + Environment.NewLine;
                    else
                    {
                        // XC1 to XC5 are checked only in BHP mode; a '-' proppant has them zeroed
                        // by RecalculateOtherValues, which meets the not-negative rule.
                        if (mode == MainWindow.Modes.BHP)
                        {
                            if (stage.Proppant.DefaultFactorXC1 < 0)
                            {
                                errorMessage += "- " + dictionary.Translate("step") + " " + stage.StepNumber.ToString() + ": XC1 < 0!" + Environment.NewLine;
                                noErrors = true;
                            }
                            if (stage.Proppant.DefaultFactorXC2 < 0)
                            {
                                errorMessage += "- " + dictionary.Translate("step") + " " + stage.StepNumber.ToString() + ": XC2 < 0!" + Environment.NewLine;
                                noErrors = true;
                            }
                            if (stage.Proppant.DefaultFactorXC3 < 0)
                            {
                                errorMessage += "- " + dictionary.Translate("step") + " " + stage.StepNumber.ToString() + ": XC3 < 0!" + Environment.NewLine;
                                noErrors = true;
                            }
                            if (stage.Proppant.DefaultFactorXC4 < 0)
                            {
                                errorMessage += "- " + dictionary.Translate("step") + " " + stage.StepNumber.ToString() + ": XC4 < 0!" + Environment.NewLine;
                                noErrors = true;
                            }
                            if (stage.Proppant.DefaultFactorXC5 < 0)
                            {
                                errorMessage += "- " + dictionary.Translate("step") + " " + stage.StepNumber.ToString() + ": XC5 < 0!" + Environment.NewLine;
                                noErrors = true;
                            }
                        }
                    }

                    // Rate and concentration checks apply in every mode, and zero passes each of
                    // them.
                    if (stage.SlurryFlowRateAverageDesign < 0)
                    {
                        errorMessage += "- " + dictionary.Translate("step") + " " + stage.StepNumber.ToString() + ": " + dictionary.Translate("FlowRate") + " < 0!" + Environment.NewLine;
                        noErrors = true;
                    }

                    if (stage.ProppantConcentrationStartDesign < 0)
                    {
                        errorMessage += "- " + dictionary.Translate("step") + " " + stage.StepNumber.ToString() + ": " + dictionary.Translate("ProppantConcentration") + ": " + dictionary.Translate("Start") + " < 0!" + Environment.NewLine;
                        noErrors = true;
                    }

                    if (stage.ProppantConcentrationEndDesign < 0)
                    {
                        errorMessage += "- " + dictionary.Translate("step") + " " + stage.StepNumber.ToString() + ": " + dictionary.Translate("ProppantConcentration") + ": " + dictionary.Translate("End") + " < 0!" + Environment.NewLine;
                        noErrors = true;
                    }
                }
            }

            return !noErrors;
        }

        /// <summary>
        /// Cancels editing of proppant properties when the proppant is "-". It also cancels editing
        /// of fluid properties when no fluid is chosen. The columns are identified by the end of
        /// their header text (it starts with the page letter codes CheckIfToShow reads).
        /// </summary>
        private void dgPumpingSchedule_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // Column, header and row item are checked for null in turn, since the current cell may
            // have no column or a header-less column, and the row item may not be a stage object.
            if (dgPumpingSchedule.CurrentCell.Column != null)
            {
                if (dgPumpingSchedule.CurrentCell.Column.Header != null)
                {
                    if (dgPumpingSchedule.CurrentCell.Column.Header.ToString().EndsWith("hrProppantProperties"))
                    {
                        PumpingScheduleType.PumpingStageType row_data = dgPumpingSchedule.CurrentCell.Item as PumpingScheduleType.PumpingStageType;
                        if (row_data != null)
                        {
                            if (row_data.Proppant != null)
                            {
                                // A stage with no proppant object at all is not blocked here; only
                                // the '-' name cancels.
                                if (row_data.Proppant.Name == "-")
                                    e.Cancel = true;
                            }
                        }
                    }
                    if (dgPumpingSchedule.CurrentCell.Column.Header.ToString().EndsWith("hrFluidProperties"))
                    {
                        PumpingScheduleType.PumpingStageType row_data = dgPumpingSchedule.CurrentCell.Item as PumpingScheduleType.PumpingStageType;
                        if (row_data != null)
                        {
                            // For fluids any null fluid cancels, since there are then no
                            // properties to edit.
                            if (row_data.Fluid == null)
                            {
                                e.Cancel = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes every derived stage value and the job running totals from the editable
        /// inputs: clean volume, start and end proppant concentration, slurry rate and additive
        /// concentrations. It then rebinds the grid. The schedule goes through
        /// CopyPumpingSchedule_CustomToCalcUnits first and CopyPumpingSchedule_CalcToCustomUnits
        /// last, so the arithmetic and the fixed factors of 1000 below work on what those methods
        /// return, and pumpingScheduleTemp is replaced by the returned lists.
        /// </summary>
        private void RecalculateOtherValues()
        {
            pumpingScheduleTemp = CopyPumpingSchedule_CustomToCalcUnits(pumpingScheduleTemp);

            // Running sums across stages in list order; each stage's Job* field holds the sum up
            // to and including that stage.
            double jobSlurryTotal = 0;
            double jobTimeMinutes = 0;
            double jobProppantTotal = 0;
            double jobFluidTotal = 0;
            // FindAll(x => true) walks a new list holding the same stage objects, so changes to
            // each step land in pumpingScheduleTemp.
            foreach (PumpingScheduleType.PumpingStageType step in pumpingScheduleTemp.FindAll(x => true))
            {
                double proppantTotal_m3 = 0;
                if (step.Proppant != null)
                {
                    // A '-' proppant means no proppant: zeroing its concentrations and XC factors
                    // makes its proppant total, proppant volume and proppant rate come out as 0
                    // below.
                    if (step.Proppant.Name == "-")
                    {
                        step.ProppantConcentrationStartDesign = 0;
                        step.ProppantConcentrationEndDesign = 0;
                        step.Proppant.DefaultFactorXC1 = 0;
                        step.Proppant.DefaultFactorXC2 = 0;
                        step.Proppant.DefaultFactorXC3 = 0;
                        step.Proppant.DefaultFactorXC4 = 0;
                        step.Proppant.DefaultFactorXC5 = 0;
                    }

                    // Worked example: start 100 and end 300 give an average of 200; with a clean
                    // volume of 10 the stage proppant total is 200 * 10 = 2000.
                    step.ProppantConcentrationAverageDesign = (step.ProppantConcentrationEndDesign + step.ProppantConcentrationStartDesign) / 2;
                    step.StepProppantTotalDesign = step.ProppantConcentrationAverageDesign * step.StepCleanVolumeDesign;
                    jobProppantTotal += step.StepProppantTotalDesign;

                    // The proppant total becomes a volume by dividing by SpecificGravity * 1000:
                    // 2000 / (2.65 * 1000) ≈ 0.755. A specific gravity of zero or less leaves the
                    // volume at 0 instead of dividing by it.
                    if (step.Proppant.SpecificGravity > 0)
                        proppantTotal_m3 = step.StepProppantTotalDesign /
                          (step.Proppant.SpecificGravity * 1000);
                }

                // Set even without a proppant, so such a stage still shows the job total so far.
                step.JobProppantTotalDesign = jobProppantTotal;

                // Slurry is clean volume plus proppant volume plus additive volume; continuing the
                // example with no additives, 10 + 0.755 = 10.755.
                step.StepSlurryTotalDesign = step.StepCleanVolumeDesign +
                  proppantTotal_m3 + step.StepAdditivesVolumeTotal;
                jobSlurryTotal += step.StepSlurryTotalDesign;
                step.JobSlurryTotalDesign = jobSlurryTotal;

                // Time is slurry divided by rate: 10.755 at a rate of 2 gives about 5.38. A zero
                // or negative rate gives time 0 rather than a division by zero, and every
                // per-minute rate below then falls back to 0.
                if (step.SlurryFlowRateAverageDesign > 0)
                    step.StepTimeMinutesDesign = step.StepSlurryTotalDesign /
                      step.SlurryFlowRateAverageDesign;
                else
                    step.StepTimeMinutesDesign = 0;
                jobTimeMinutes += step.StepTimeMinutesDesign;
                step.JobTimeMinutesDesign = jobTimeMinutes;

                // From the example: 2000 / 5.38 ≈ 372 per minute. Without a proppant,
                // ProppantRateAverageDesign is left as it was.
                if (step.Proppant != null)
                {
                    if (step.StepTimeMinutesDesign > 0)
                        step.ProppantRateAverageDesign = step.StepProppantTotalDesign /
                          step.StepTimeMinutesDesign;
                    else
                        step.ProppantRateAverageDesign = 0;
                }

                // Density, fluid total and fluid rate need both a fluid and a proppant; if either
                // is missing all three are set to 0 and the stage adds nothing to the fluid
                // running total.
                if (step.Fluid != null && step.Proppant != null)
                {
                    step.SlurryDensityAverageDesign = WellboreCalc.SlurryDensity_kg_m3(step.ProppantConcentrationAverageDesign, step.Proppant.SpecificGravity, step.Fluid.FluidDensity);
                    // The fluid total is the clean volume itself; proppant and additive volumes
                    // count only in the slurry total.
                    step.StepFluidTotalDesign = step.StepCleanVolumeDesign;
                    jobFluidTotal += step.StepFluidTotalDesign;
                    if (step.StepTimeMinutesDesign > 0)
                        step.FluidRateAverageDesign = step.StepFluidTotalDesign / step.StepTimeMinutesDesign;
                    else
                        step.FluidRateAverageDesign = 0;
                }
                else
                {
                    step.SlurryDensityAverageDesign = 0;
                    step.StepFluidTotalDesign = 0;
                    step.FluidRateAverageDesign = 0;
                }

                step.JobFluidTotalDesign = jobFluidTotal;
            }

            // Additive totals are computed only when stage 0 has a non-empty additive list. Stage
            // 0's list fixes the slot count and the type of each slot, so every stage must hold at
            // least that many additives in the same order; slot i of any stage is treated as the
            // type stage 0 has at slot i.
            if (pumpingScheduleTemp != null)
            {
                if (pumpingScheduleTemp.Count > 0)
                {
                    if (pumpingScheduleTemp[0].Additives != null)
                    {
                        if (pumpingScheduleTemp[0].Additives.Count > 0)
                        {
                            // One running total per additive slot, summed over stages in list
                            // order.
                            double[] totalAdditives = new double[pumpingScheduleTemp[0].Additives.Count];

                            foreach (PumpingScheduleType.PumpingStageType step in pumpingScheduleTemp.FindAll(x => true))
                            {
                                // Example with clean volume 10 and concentration 2: a liquid slot
                                // gives 2 * 10 / 1000 = 0.02, a solid slot 2 * 10 = 20.
                                for (int i = 0; i < pumpingScheduleTemp[0].Additives.Count; i++)
                                {
                                    // Liquid additive (ConcentrationDesign: l/m3)
                                    if (pumpingScheduleTemp[0].Additives[i].Type == PumpingScheduleType.AdditiveTypes.Liquid)
                                        step.Additives[i].StageTotalDesign = step.Additives[i].ConcentrationDesign * step.StepCleanVolumeDesign / 1000; // l/m3 -> m3/m3
                                    // Solid additive (ConcentrationDesign: kg/m3)
                                    else
                                        step.Additives[i].StageTotalDesign = step.Additives[i].ConcentrationDesign * step.StepCleanVolumeDesign; // kg/m3 -> kg/m3

                                    // The additive rate uses the stage time set in the first loop,
                                    // so this loop must run after it; a stage time of 0 gives rate
                                    // 0.
                                    if (step.StepTimeMinutesDesign > 0)
                                        step.Additives[i].RateDesign = step.Additives[i].StageTotalDesign / step.StepTimeMinutesDesign;
                                    else
                                        step.Additives[i].RateDesign = 0;

                                    totalAdditives[i] += step.Additives[i].StageTotalDesign;
                                    step.Additives[i].JobTotalDesign = totalAdditives[i];
                                }
                            }
                        }
                    }
                }
            }

            // The list returned here replaces pumpingScheduleTemp before binding, so the grid is
            // bound to that list.
            pumpingScheduleTemp = CopyPumpingSchedule_CalcToCustomUnits(pumpingScheduleTemp);
            // Setting ItemsSource to null first makes the grid drop its old binding, so it
            // rebuilds from the new list even if the reference is unchanged.
            dgPumpingSchedule.ItemsSource = null;
            dgPumpingSchedule.ItemsSource = pumpingScheduleTemp;
        }

        private void btnRefreshSchedule_Click(object sender, RoutedEventArgs e)
        {
            // RecalculateOtherValues already rebinds the grid; Items.Refresh then redraws the
            // rows.
            RecalculateOtherValues();
            dgPumpingSchedule.Items.Refresh();
        }

        private void btnAdditives_Click(object sender, RoutedEventArgs e)
        {
            EditAdditives();
        }

        /// <summary>
        /// Lets the user edit the additive list shared by all stages. Stage 0's list goes through
        /// CopyObject and is passed to the Additives dialog. If the dialog returns true, each stage
        /// is merged against the edited list: matching entries take the new name, entries no longer
        /// present are removed, and new entries are appended. Concentrations and other values of
        /// kept entries stay as they were in each stage. A cancelled dialog leaves every stage
        /// untouched.
        /// </summary>
        private void EditAdditives()
        {
            if (pumpingScheduleTemp != null)
            {
                Additives adds_window = new Additives();
                adds_window.Owner = this;

                // With no stages, or no additive list on stage 0, the dialog starts from an empty
                // list.
                List<PumpingScheduleType.AdditiveType> adds = null;
                if (pumpingScheduleTemp.Count > 0)
                {
                    if (pumpingScheduleTemp[0].Additives != null)
                        adds = Serialization.CopyObject<List<PumpingScheduleType.AdditiveType>>(pumpingScheduleTemp[0].Additives);
                }
                if (adds == null)
                    adds = new List<PumpingScheduleType.AdditiveType>();

                if (adds_window.ShowWindow(adds, dictionary))
                {
                    for (int i = 0; i < pumpingScheduleTemp.Count; i++)
                    {
                        if (pumpingScheduleTemp[i].Additives == null)
                            pumpingScheduleTemp[i].Additives = new List<PumpingScheduleType.AdditiveType>();

                        // Walks backward so RemoveAt(j) does not shift the entries still to be
                        // visited.
                        for (int j = pumpingScheduleTemp[i].Additives.Count - 1; j >= 0; j--)
                        {
                            // All four keys must match; changing only the Name keeps an entry,
                            // while a changed Unit, UnitId, Type or Id removes it here and re-adds
                            // it from the dialog's entry below.
                            int index = adds.FindIndex(x => x.Unit == pumpingScheduleTemp[i].Additives[j].Unit && x.UnitId == pumpingScheduleTemp[i].Additives[j].UnitId && x.Type == pumpingScheduleTemp[i].Additives[j].Type && x.Id == pumpingScheduleTemp[i].Additives[j].Id);
                            if (index != -1)
                            {   // Rename      
                                pumpingScheduleTemp[i].Additives[j].Name = adds[index].Name;
                            }
                            else
                            {   // Remove      
                                pumpingScheduleTemp[i].Additives.RemoveAt(j);
                            }
                        }

                        // New entries are appended after the kept ones, in dialog order. Every
                        // stage is merged against the same list, so stages that started in the
                        // same order stay in the same order, which RecalculateOtherValues relies
                        // on.
                        for (int j = 0; j < adds.Count; j++)
                        {
                            int index = pumpingScheduleTemp[i].Additives.FindIndex(x => x.Unit == adds[j].Unit && x.UnitId == adds[j].UnitId && x.Type == adds[j].Type && x.Id == adds[j].Id);
                            if (index == -1)
                            {  // Add
                                // Each stage gets the result of its own CopyObject call rather
                                // than adds[j] itself.
                                PumpingScheduleType.AdditiveType a = Serialization.CopyObject<PumpingScheduleType.AdditiveType>(adds[j]);
                                pumpingScheduleTemp[i].Additives.Add(a);
                            }
                        }
                    }

                    RefreshAdditives();
                }
            }
        }

        /// <summary>
        /// Pages 1 to 5 map to pumpingScheduleViewIndex 0 to 4; PumpingScheduleRefreshView then
        /// redraws the grid for that page.
        /// </summary>
        private void btnPage1_Click(object sender, RoutedEventArgs e)
        {
            pumpingScheduleViewIndex = 0;
            PumpingScheduleRefreshView();
        }

        private void btnPage2_Click(object sender, RoutedEventArgs e)
        {
            pumpingScheduleViewIndex = 1;
            PumpingScheduleRefreshView();
        }

        private void btnPage3_Click(object sender, RoutedEventArgs e)
        {
            pumpingScheduleViewIndex = 2;
            PumpingScheduleRefreshView();
        }

        /// <summary>
        /// The additives page needs additive columns, so a missing or empty list on stage 0 opens
        /// the editor first. If the list was null and the dialog is cancelled, it stays null and
        /// the page does not change. If an empty list is confirmed, the second check opens the
        /// editor again. The page switches once stage 0 has a list, even an empty one. An empty
        /// schedule does nothing.
        /// </summary>
        private void btnPage4_Click(object sender, RoutedEventArgs e)
        {
            if (pumpingScheduleTemp != null)
            {
                if (pumpingScheduleTemp.Count > 0)
                {
                    if (pumpingScheduleTemp[0].Additives == null)
                        EditAdditives();

                    if (pumpingScheduleTemp[0].Additives != null)
                    {
                        if (pumpingScheduleTemp[0].Additives.Count == 0)
                            EditAdditives();

                        pumpingScheduleViewIndex = 3;
                        PumpingScheduleRefreshView();
                    }
                }
            }
        }

        private void btnPage5_Click(object sender, RoutedEventArgs e)
        {
            pumpingScheduleViewIndex = 4;
            PumpingScheduleRefreshView();
        }

        #endregion

        #region Methods - Pumping schedule view        

        /// <summary>
        /// Decides whether a grid column belongs to the current mode and page. attributes is a
        /// column header whose first space-separated token holds letter codes. In JobSimulation
        /// mode the token must contain 'S' and attribute; in any other mode it must contain '-' and
        /// attribute. Example: token 'S-3' with attribute '3' shows in both modes, 'S3' only in
        /// JobSimulation. Contains tests for a substring, so a longer attribute must appear in the
        /// token as a whole.
        /// </summary>
        private bool CheckIfToShow(string attributes, string attribute)
        {
            // the letter codes stand before the first space; the column's name may follow them
            attributes = attributes.Split(' ')[0];
            if (mode == MainWindow.Modes.JobSimulation)
            {
                if (attributes.Contains("S") && attributes.Contains(attribute))
                    return true;
                else
                    return false;
            }
            else
            {
                if (attributes.Contains("-") && attributes.Contains(attribute))
                    return true;
                else
                    return false;
            }
        }

        #endregion

    }
}

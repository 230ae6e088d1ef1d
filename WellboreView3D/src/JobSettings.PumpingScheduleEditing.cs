/*
 * Edits the pumping schedule shown in dgPumpingSchedule, whose rows are the working list
 * pumpingScheduleTemp. The step handlers (add, remove, move, choose fluid or proppant) change that
 * list in place and then call RefreshPumpingSchedule to commit open edits and redraw the grid. The
 * stage handlers switch among the lists in jobData.PumpingSchedule.Schedules. Before they change
 * ScheduleIndex, most of them pass a copy of pumpingScheduleTemp, converted from the chosen units
 * to the Units.CALC_ units, to SelectedSchedule, and afterwards they call LoadPumpingSchedule.
 * RefreshAdditives builds grid columns and headers from the first row's additives. The copy
 * helpers deep-copy a list and hand it to RecalculatePumpingSchedule with pairs of from and to
 * units.
 */
using dct;
using dravevo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using static WellboreView3D.MainWindow;
using static dravevo.BottomHoleSettings;
using static dravevo.PumpingScheduleType;

namespace WellboreView3D
{
    public partial class JobSettings : Window
    {
        /// <summary>
        /// Rebuilds the additive columns from the first row's Additives list. It first drops the
        /// old additive columns, then adds four columns and one ucGridHeader for each additive.
        /// Only row 0's count is read, so every row is expected to carry the same number of
        /// additives. For example, two additives give eight columns bound to Additives[0] and
        /// Additives[1], and two headers in spAdditivesHeader.
        /// </summary>
        private void RefreshAdditives()
        {
            // The header panel is cleared along with the columns, so the headers stay one per
            // additive after repeated calls.
            spAdditivesHeader.Children.Clear();
            //Remove old columns
            if (dgPumpingSchedule.Columns.Count > 0)
            {                
                // Walks backwards so that RemoveAt never shifts a column that has not been checked
                // yet.
                for (int i = dgPumpingSchedule.Columns.Count - 1; i >= 0; i--)
                {
                    // Columns with no header are kept, and the check stops ToString being called
                    // on null.
                    if (dgPumpingSchedule.Columns[i].Header != null)
                    {
                        // Only columns whose header starts with "hrAdditives" are removed, and
                        // these are exactly the ones this method adds. The fixed columns stay in
                        // place.
                        if (dgPumpingSchedule.Columns[i].Header.ToString().StartsWith("hrAdditives"))
                        {
                            dgPumpingSchedule.Columns.RemoveAt(i);
                        }
                    }
                }
            }

            //Create new additive columns
            if (pumpingScheduleTemp.Count > 0)
            {
                // If the first row has no additives list or an empty one, the old columns are
                // still removed but no new ones are added.
                if (pumpingScheduleTemp[0].Additives != null)
                {
                    if (pumpingScheduleTemp[0].Additives.Count > 0)
                    {
                        for (int i = 0; i < pumpingScheduleTemp[0].Additives.Count; i++)
                        {
                            // j picks the quantity for each column: 0 is concentration, 1 is rate,
                            // 2 is stage total and 3 is job total.
                            for (int j = 0; j < 4; j++)
                            {
                                var column = new DataGridTextColumn();
                                column.Width = 60;
                                var binding = new Binding();
                                // Builds an indexed property path. For example, i = 1 and j = 2
                                // give "Additives[1].StageTotalDesign".
                                string bindString = "Additives[" + i.ToString() + "].";
                                if(j==0)
                                {
                                    // Concentration is the only editable additive column.
                                    // PropertyChanged makes it push edits while typing instead of
                                    // only when focus leaves the cell.
                                    column.Header = "hrAdditives_Conc";
                                    bindString += "ConcentrationDesign";
                                    binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                                    binding.Converter = new DoubleRounding();
                                }
                                else if (j == 1)
                                {
                                    column.Header = "hrAdditives_FlowRate";
                                    bindString += "RateDesign";
                                    // Rate and the two totals are shown read-only with OneWay
                                    // bindings, so the grid never writes back to them.
                                    column.IsReadOnly = true;
                                    binding.Mode = BindingMode.OneWay;
                                    // The rate and job total columns use DoubleRounding2, while
                                    // concentration and stage total use DoubleRounding.
                                    binding.Converter = new DoubleRounding2();
                                }
                                else if (j == 2)
                                {
                                    column.Header = "hrAdditives_StageTotal";
                                    bindString += "StageTotalDesign";
                                    column.IsReadOnly = true;
                                    binding.Mode = BindingMode.OneWay;
                                    binding.Converter = new DoubleRounding();
                                }
                                else if (j == 3)
                                {
                                    column.Header = "hrAdditives_JobTotal";
                                    bindString += "JobTotalDesign";
                                    column.IsReadOnly = true;
                                    binding.Mode = BindingMode.OneWay;
                                    binding.Converter = new DoubleRounding2();
                                }
                                binding.Path = new PropertyPath(bindString);

                                // In WPF, Delay holds target-to-source updates until 3000 ms after
                                // the last change. Only the editable concentration column writes
                                // to the source, so this is where it takes effect.
                                binding.Delay = 3000;
                                column.Binding = binding;
                                dgPumpingSchedule.Columns.Add(column);
                            }

                            // Each additive gets one ucGridHeader, added in the same order as its
                            // four columns.
                            var header = new ucGridHeader();
                            // The header text is the translated short unit name, then UnitId, a
                            // space, the translated short type name and Id. Unit and Type are
                            // turned into dictionary keys by adding "_short".
                            string headerString =
                                dictionary.Translate(pumpingScheduleTemp[0].Additives[i].Unit.ToString() + "_short") +
                                pumpingScheduleTemp[0].Additives[i].UnitId.ToString() + " " +
                                dictionary.Translate(pumpingScheduleTemp[0].Additives[i].Type.ToString() + "_short") +
                                pumpingScheduleTemp[0].Additives[i].Id.ToString();
                            // A name that is blank or whitespace is left out. Otherwise it is
                            // added in single quotes.
                            if (!string.IsNullOrWhiteSpace(pumpingScheduleTemp[0].Additives[i].Name))
                                headerString += " '" + pumpingScheduleTemp[0].Additives[i].Name + "'";
                            header.Header = headerString;
                            // Liquid additives show volume units; every other type falls back to
                            // mass units.
                            if (pumpingScheduleTemp[0].Additives[i].Type == AdditiveTypes.Liquid)
                            {
                                header.RateUnit = ldData.bottomHoleSettings.units.VolumeFlowRateAdditivesUnit;
                                header.ConcentrationUnit = ldData.bottomHoleSettings.units.VolumeConcentration;
                                header.TotalUnit = ldData.bottomHoleSettings.units.VolumeAdditivesUnit;
                            }
                            else
                            {
                                header.RateUnit = ldData.bottomHoleSettings.units.MassFlowRateAdditives;
                                header.ConcentrationUnit = ldData.bottomHoleSettings.units.AdditivesMassConcentration;
                                header.TotalUnit = ldData.bottomHoleSettings.units.Weight;
                            }


                            spAdditivesHeader.Children.Add(header);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves to the previous schedule. At index 0 nothing happens, not even the save of the
        /// working list.
        /// </summary>
        private void BtnPreviousStage_Click(object sender, RoutedEventArgs e)
        {
            if (jobData.PumpingSchedule.ScheduleIndex > 0)
            {
                // The working list is handed to SelectedSchedule while ScheduleIndex still points
                // at the schedule being left. LoadPumpingSchedule runs only after the index
                // changes.
                jobData.PumpingSchedule.SelectedSchedule = CopyPumpingSchedule_CustomToCalcUnits(pumpingScheduleTemp);
                jobData.PumpingSchedule.ScheduleIndex--;
                LoadPumpingSchedule();
            }
        }

        private void BtnNextStage_Click(object sender, RoutedEventArgs e)
        {
            // The upper bound is Count - 1, so on the last schedule the button does nothing.
            if (jobData.PumpingSchedule.ScheduleIndex < jobData.PumpingSchedule.Schedules.Count - 1)
            {
                jobData.PumpingSchedule.SelectedSchedule = CopyPumpingSchedule_CustomToCalcUnits(pumpingScheduleTemp);
                jobData.PumpingSchedule.ScheduleIndex++;
                LoadPumpingSchedule();
            }
        }
        /// <summary>
        /// Stores the current edits, then appends an empty schedule and makes it current. The new
        /// list has no steps until btnAddStep_Click is used.
        /// </summary>
        private void BtnAddNewStage_Click(object sender, RoutedEventArgs e)
        {
            jobData.PumpingSchedule.SelectedSchedule = CopyPumpingSchedule_CustomToCalcUnits(pumpingScheduleTemp);
            jobData.PumpingSchedule.Schedules.Add(new List<PumpingStageType>());
            jobData.PumpingSchedule.ScheduleIndex = jobData.PumpingSchedule.Schedules.Count - 1;
            LoadPumpingSchedule();
        }

        private void BtnRemoveStage_Click(object sender, RoutedEventArgs e)
        {
            // At least one schedule always remains, so the button does nothing when only one is
            // left.
            if (jobData.PumpingSchedule.Schedules.Count > 1)
            {
                jobData.PumpingSchedule.Schedules.RemoveAt(jobData.PumpingSchedule.ScheduleIndex);
                // When the removed schedule was the last one, the index steps back onto the new
                // last entry. For example, with three schedules and index 2, removal leaves two, 2
                // < 2 is false, and the index becomes 1.
                if (!(jobData.PumpingSchedule.ScheduleIndex < jobData.PumpingSchedule.Schedules.Count))
                    jobData.PumpingSchedule.ScheduleIndex--;
                LoadPumpingSchedule();
            }
        }

        /// <summary>
        /// Stores the current edits, then appends a deep copy of the current schedule and switches
        /// to that copy.
        /// </summary>
        private void BtnDuplicateStage_Click(object sender, RoutedEventArgs e)
        {
            jobData.PumpingSchedule.SelectedSchedule = CopyPumpingSchedule_CustomToCalcUnits(pumpingScheduleTemp);
            jobData.PumpingSchedule.Schedules.Add(new List<PumpingStageType>());
            // The old index is taken before ScheduleIndex moves, because it is needed to find the
            // source schedule. For example, index 1 of three schedules gives a new entry at index
            // 3 holding a copy of schedule 1.
            int index = jobData.PumpingSchedule.ScheduleIndex;
            jobData.PumpingSchedule.ScheduleIndex = jobData.PumpingSchedule.Schedules.Count - 1;
            // The empty list added above only reserves the slot. It is replaced by a serialized
            // copy, so edits to the duplicate do not change the original.
            jobData.PumpingSchedule.Schedules[jobData.PumpingSchedule.ScheduleIndex] = CopyPumpingSchedule(jobData.PumpingSchedule.Schedules[index]);
            LoadPumpingSchedule();
        }

        /// <summary>
        /// Returns the position in pumpingScheduleTemp of the row holding the first selected cell,
        /// or -1 when no cell is selected.
        /// </summary>
        private void GetSelectedStage(out int rowIndex)
        {
            rowIndex = -1;
            if (dgPumpingSchedule.SelectedCells.Count > 0)
            {
                DataGridColumn column = dgPumpingSchedule.SelectedCells[0].Column;
                // If the cell's item is not a PumpingStageType, step is null, and FindIndex then
                // returns -1 unless the list contains a null entry.
                var step = dgPumpingSchedule.SelectedCells[0].Item as PumpingStageType;
                rowIndex = pumpingScheduleTemp.FindIndex(x => x == step);
            }

        }

        private void btnChooseFluid_Click(object sender, RoutedEventArgs e)
        {
            ChooseFluid(sender);
        }

        /// <summary>
        /// Opens a FluidTable dialog owned by this window. If the dialog returns true and a row is
        /// selected, the chosen fluid goes to that row.
        /// </summary>
        private void ChooseFluid(object sender)
        {
            var fluidTableSettings = new FluidTable(mainData, dictionary, ldData.bottomHoleSettings);
            fluidTableSettings.Owner = this;
            dravevo.FluidTableType.FluidType chosenFluid;
            var result = fluidTableSettings.ChooseFluid(out chosenFluid);
            if (result)
            {
                int rowIndex = -1;
                GetSelectedStage(out rowIndex); //First step should be index 0                
                if (rowIndex != -1)
                {
                    // Also checks that the index is inside the working list before it is used.
                    if (rowIndex < pumpingScheduleTemp.Count)
                    {
                        //Update same-named fluid in all steps
                        foreach (PumpingStageType stageType in pumpingScheduleTemp)
                            if (stageType.Fluid != null) {
                                // Matching is by Name, so every step whose fluid has the chosen
                                // fluid's name is also given the chosen fluid.
                                if (stageType.Fluid.Name == chosenFluid.Name)
                                {
                                    stageType.Fluid = chosenFluid;
                                }
                            }
                        
                        // The selected row is set even when its old fluid was null or had a
                        // different name, which the loop above would skip.
                        pumpingScheduleTemp[rowIndex].Fluid = chosenFluid;
                        RefreshPumpingSchedule();
                    }
                }
            }
        }

        private void btnChooseProppant_Click(object sender, RoutedEventArgs e)
        {
            ChooseProppant(sender);
        }

        /// <summary>
        /// Works the same way as ChooseFluid, but with the ProppantTable dialog and the Proppant
        /// property, including the update of every step with the same name.
        /// </summary>
        private void ChooseProppant(object sender)
        {
            var proppantTableSettings = new ProppantTable(mainData, dictionary, ldData.bottomHoleSettings);
            proppantTableSettings.Owner = this;
            dravevo.ProppantTableType.ProppantType chosenProppant;
            var result = proppantTableSettings.ChooseProppant(out chosenProppant);
            if (result)
            {
                int rowIndex = -1;
                GetSelectedStage(out rowIndex); //First step should be index 0
                if (rowIndex != -1)
                {
                    if (rowIndex < pumpingScheduleTemp.Count)
                    {
                        //Update same-named proppant in all steps
                        foreach (PumpingStageType stageType in pumpingScheduleTemp)
                            if (stageType.Proppant != null)
                            {
                                if (stageType.Proppant.Name == chosenProppant.Name)
                                {
                                    stageType.Proppant = chosenProppant;
                                }
                            }
                        
                        pumpingScheduleTemp[rowIndex].Proppant = chosenProppant;
                        // "-" is the proppant name btnAddStep_Click gives the first step. Choosing
                        // it zeroes the start and end concentrations of the selected row only.
                        // Other rows renamed by the loop keep their concentrations.
                        if(chosenProppant.Name == "-")
                        {
                            pumpingScheduleTemp[rowIndex].ProppantConcentrationStartDesign = 0;
                            pumpingScheduleTemp[rowIndex].ProppantConcentrationEndDesign = 0;
                        }                            
                        RefreshPumpingSchedule();
                    }
                }
            }
        }

        /// <summary>
        /// Appends one step at the end of the working list. Its number, Count + 1, is passed to the
        /// constructor.
        /// </summary>
        private void btnAddStep_Click(object sender, RoutedEventArgs e)
        {
            if (pumpingScheduleTemp.Count == 0)
            {
                // The first step gets a proppant named "-" with all numeric values 0, and no fluid
                // is set here.
                PumpingStageType step = new PumpingStageType(pumpingScheduleTemp.Count + 1);                
                step.Proppant = new dravevo.ProppantTableType.ProppantType("-",0,0,0,0,0,0,0);
                pumpingScheduleTemp.Add(step);
            }
            else
            {
                // Each later step takes its fluid, proppant and average slurry rate from the last
                // step.
                PumpingStageType step = new PumpingStageType(pumpingScheduleTemp.Count + 1);
                PumpingStageType lastStep = pumpingScheduleTemp.Last();
                step.Fluid = lastStep.Fluid;
                step.Proppant = lastStep.Proppant;
                step.SlurryFlowRateAverageDesign = lastStep.SlurryFlowRateAverageDesign;
                // The new step starts and ends at the last step's end concentration, so a ramp
                // carries on flat. For example, a last step going 2 to 4 gives a new step going 4
                // to 4.
                step.ProppantConcentrationStartDesign = lastStep.ProppantConcentrationEndDesign;
                step.ProppantConcentrationEndDesign = lastStep.ProppantConcentrationEndDesign;

                List<AdditiveType> additives = new List<AdditiveType>();
                if (pumpingScheduleTemp.Count > 0)
                    if (pumpingScheduleTemp[(pumpingScheduleTemp.Count - 1)].Additives != null)
                        additives = dravevo.Serialization.CopyObject<List<PumpingScheduleType.AdditiveType>>(pumpingScheduleTemp[(pumpingScheduleTemp.Count - 1)].Additives);
                step.Additives = additives;

                pumpingScheduleTemp.Add(step); //Always add a new step in the end
            }
            RefreshPumpingSchedule();
        }

        private void btnRemoveStep_Click(object sender, RoutedEventArgs e)
        {
            // Without a selected row nothing happens, not even a refresh.
            if (dgPumpingSchedule.SelectedItem != null)
            {
                PumpingStageType stepType = dgPumpingSchedule.SelectedItem as PumpingStageType;
                pumpingScheduleTemp.Remove(stepType);

                //Update Step Number Row
                for (int i = 0; i < pumpingScheduleTemp.Count; i++)
                {
                    // Renumbers every remaining step from 1, so the numbers stay continuous after
                    // a removal from the middle.
                    pumpingScheduleTemp[i].StepNumber = i + 1;
                }

                RefreshPumpingSchedule();
            }
        }

        private void btnMoveStepUp_Click(object sender, RoutedEventArgs e)
        {
            if (dgPumpingSchedule.SelectedItem != null)
            {
                PumpingStageType stepType = dgPumpingSchedule.SelectedItem as PumpingStageType;
                // Relies on the grid showing pumpingScheduleTemp in list order, so that
                // SelectedIndex is also the list index.
                int reIndex = dgPumpingSchedule.SelectedIndex;
                if (dgPumpingSchedule.SelectedIndex > 0)
                {
                    pumpingScheduleTemp.Remove(stepType);
                    // Remove then Insert at reIndex - 1 swaps the step with the one above it.
                    pumpingScheduleTemp.Insert(reIndex - 1, stepType);

                    //Update Step Number Row
                    for (int i = reIndex - 1; i < reIndex + 1; i++)
                    {
                        // Only the two swapped positions are renumbered. For example, moving index
                        // 3 up renumbers indices 2 and 3 as steps 3 and 4.
                        pumpingScheduleTemp[i].StepNumber = i + 1;
                    }
                }

                RefreshPumpingSchedule();
            }
        }

        private void btnMoveStepDown_Click(object sender, RoutedEventArgs e)
        {
            if (dgPumpingSchedule.SelectedItem != null)
            {
                PumpingStageType stepType = dgPumpingSchedule.SelectedItem as PumpingStageType;
                int reIndex = dgPumpingSchedule.SelectedIndex;
                // The last row cannot move down. Items.Count is the grid's row count and is used
                // here as the bound.
                if (dgPumpingSchedule.SelectedIndex < dgPumpingSchedule.Items.Count - 1)
                {
                    pumpingScheduleTemp.Remove(stepType);
                    pumpingScheduleTemp.Insert(reIndex + 1, stepType);

                    //Update Step Number Row
                    for (int i = reIndex; i < reIndex + 2; i++)
                    {
                        // Renumbers positions reIndex and reIndex + 1, which are the two rows that
                        // traded places.
                        pumpingScheduleTemp[i].StepNumber = i + 1;
                    }
                }

                RefreshPumpingSchedule();

            }
        }

        private void RefreshPumpingSchedule()
        {
            // Commit any open cell and row edit before refreshing; Items.Refresh fails while an edit is
            // still in progress.
            dgPumpingSchedule.CommitEdit(DataGridEditingUnit.Row, true);
            // Re-reads every row from pumpingScheduleTemp, so that changes made directly to the
            // list appear in the grid.
            dgPumpingSchedule.Items.Refresh();
        }

        /// <summary>
        /// Pairs each unit chosen in settings with its Units.CALC_ counterpart. The pairs must
        /// follow the parameter order of the long CopyPumpingSchedule overload. Density is paired
        /// with CALC_MASS_CONCENTRATION, and the additive rate and volume units reuse the main calc
        /// flow rate and volume units.
        /// </summary>
        private List<PumpingStageType> CopyPumpingSchedule_CustomToCalcUnits(List<PumpingStageType> pumpingSchedule)
        {
            return CopyPumpingSchedule(pumpingSchedule,
                ldData.bottomHoleSettings.units.VolumeUnit, Units.CALC_VOLUME_UNIT,
                ldData.bottomHoleSettings.units.VolumeFlowRateUnit, Units.CALC_VOLUME_FLOW_RATE_UNIT,
                ldData.bottomHoleSettings.units.ProppantConcentrationUnit, Units.CALC_PROPPANT_CONC_UNIT,
                ldData.bottomHoleSettings.units.VolumeConcentration, Units.CALC_VOLUME_CONCENTRATION,
                ldData.bottomHoleSettings.units.Density, Units.CALC_MASS_CONCENTRATION,
                ldData.bottomHoleSettings.units.Weight, Units.CALC_WEIGHT,
                ldData.bottomHoleSettings.units.MassFlowRate, Units.CALC_MASS_FLOW_RATE,
                ldData.bottomHoleSettings.units.VolumeFlowRateAdditivesUnit, Units.CALC_VOLUME_FLOW_RATE_UNIT,
                ldData.bottomHoleSettings.units.MassFlowRateAdditives, Units.CALC_MASS_FLOW_RATE,
                ldData.bottomHoleSettings.units.PressureUnit, Units.CALC_PRESSURE_UNIT,
                ldData.bottomHoleSettings.units.VolumeAdditivesUnit, Units.CALC_VOLUME_UNIT,
                ldData.bottomHoleSettings.units.AdditivesMassConcentration, Units.CALC_MASS_CONCENTRATION);
        }

        /// <summary>
        /// The mirror of CopyPumpingSchedule_CustomToCalcUnits. It passes the same twelve pairs
        /// with from and to swapped, converting from calc units to the units chosen in settings.
        /// </summary>
        private List<PumpingStageType> CopyPumpingSchedule_CalcToCustomUnits(List<PumpingStageType> pumpingSchedule)
        {
            return CopyPumpingSchedule(pumpingSchedule,
                Units.CALC_VOLUME_UNIT, ldData.bottomHoleSettings.units.VolumeUnit,
                Units.CALC_VOLUME_FLOW_RATE_UNIT, ldData.bottomHoleSettings.units.VolumeFlowRateUnit,
                Units.CALC_PROPPANT_CONC_UNIT, ldData.bottomHoleSettings.units.ProppantConcentrationUnit,
                Units.CALC_VOLUME_CONCENTRATION, ldData.bottomHoleSettings.units.VolumeConcentration,
                Units.CALC_MASS_CONCENTRATION, ldData.bottomHoleSettings.units.Density,
                Units.CALC_WEIGHT, ldData.bottomHoleSettings.units.Weight,
                Units.CALC_MASS_FLOW_RATE, ldData.bottomHoleSettings.units.MassFlowRate,
                Units.CALC_VOLUME_FLOW_RATE_UNIT, ldData.bottomHoleSettings.units.VolumeFlowRateAdditivesUnit,
                Units.CALC_MASS_FLOW_RATE, ldData.bottomHoleSettings.units.MassFlowRateAdditives,
                Units.CALC_PRESSURE_UNIT, ldData.bottomHoleSettings.units.PressureUnit,
                Units.CALC_VOLUME_UNIT, ldData.bottomHoleSettings.units.VolumeAdditivesUnit,
                Units.CALC_MASS_CONCENTRATION, ldData.bottomHoleSettings.units.AdditivesMassConcentration);
        }

        /// <summary>
        /// Makes a deep copy through Serialization.CopyObject, so the result shares no step objects
        /// with the input. The empty list created first is replaced straight away.
        /// </summary>
        private List<PumpingStageType> CopyPumpingSchedule(List<PumpingStageType> pumpingSchedule)
        {
            List<PumpingStageType> returningList = new List<PumpingStageType>();
            returningList = Serialization.CopyObject<List<PumpingStageType>>(pumpingSchedule);           

            return returningList;
        }

        /// <summary>
        /// Copies first and then converts only the copy, so the list passed in keeps its original
        /// units.
        /// </summary>
        private List<PumpingStageType> CopyPumpingSchedule(List<PumpingStageType> pumpingSchedule, string unitFrom_VolumeTotal, string unitTo_VolumeTotal, string unitFrom_VolumeRate, string unitTo_VolumeRate, string unitFrom_ProppantConcentration, string unitTo_ProppantConcentration, string unitFrom_VolumeConc, string unitTo_VolumeConc, string unitFrom_MassConc, string unitTo_MassConc, string unitFrom_Weight, string unitTo_Weight, string unitFrom_MassFlowRate, string unitTo_MassFlowRate, string unitFrom_VolumeRateAdditives, string unitTo_VolumeRateAdditives, string unitFrom_MassFlowRateAdditives, string unitTo_MassFlowRateAdditives, string unitFrom_Pressure, string unitTo_Pressure, string unitFrom_VolumeAdditives, string unitTo_VolumeAdditives, string unitFrom_AdditivesMassConcentration, string unitTo_AdditivesMassConcentration)
        {
            List<PumpingStageType> returningList = CopyPumpingSchedule(pumpingSchedule);
            RecalculatePumpingSchedule(returningList,
                unitFrom_VolumeTotal, unitTo_VolumeTotal,
                unitFrom_VolumeRate, unitTo_VolumeRate,
                unitFrom_ProppantConcentration, unitTo_ProppantConcentration,
                unitFrom_VolumeConc, unitTo_VolumeConc,
                unitFrom_MassConc, unitTo_MassConc,
                unitFrom_Weight, unitTo_Weight,
                unitFrom_MassFlowRate, unitTo_MassFlowRate,
                unitFrom_VolumeRateAdditives, unitTo_VolumeRateAdditives,
                unitFrom_MassFlowRateAdditives, unitTo_MassFlowRateAdditives,
                unitFrom_Pressure, unitTo_Pressure,
                unitFrom_VolumeAdditives, unitTo_VolumeAdditives,
                unitFrom_AdditivesMassConcentration, unitTo_AdditivesMassConcentration);         
            return returningList;
        }

        /// <summary>
        /// Converts pumpingScheduleTemp in place from the units stored in
        /// ldData.bottomHoleSettings.units to the units now chosen in the combo boxes. Each target
        /// unit is element 0 of the table entry at the box's SelectedIndex. Nothing changes in
        /// OLD_TREATMENT mode. Every box except cbPressureUnit needs a selection, because index -1
        /// would be out of range. With no pressure selection, the stored pressure unit is used on
        /// both sides, so pressure values are not converted.
        /// </summary>
        private void RecalculatePumpingSchedule_UnitChanged()
        {
            if (mode != MainWindow.Modes.OLD_TREATMENT)
            { 
                RecalculatePumpingSchedule(pumpingScheduleTemp,
                  ldData.bottomHoleSettings.units.VolumeUnit, volumeUnits[cbStageSlurryTotalUnit.SelectedIndex][0],
                  ldData.bottomHoleSettings.units.VolumeFlowRateUnit, volumeFlowRateUnits[cbFlowRateUnit.SelectedIndex][0],
                  ldData.bottomHoleSettings.units.ProppantConcentrationUnit, proppantConcentrationUnits[cbProppantConcentrationUnit.SelectedIndex][0],
                  ldData.bottomHoleSettings.units.VolumeConcentration, volumeConcentrationUnits[cbVolumeConcentrationUnit.SelectedIndex][0],
                  ldData.bottomHoleSettings.units.Density, massConcentrationUnits[cbFluidDensityUnit.SelectedIndex][0],
                  ldData.bottomHoleSettings.units.Weight, weightUnits[cbMassAndWeightUnit.SelectedIndex][0],
                  ldData.bottomHoleSettings.units.MassFlowRate, massFlowRateUnits[cbMassFlowRateUnit.SelectedIndex][0],
                  ldData.bottomHoleSettings.units.VolumeFlowRateAdditivesUnit, volumeFlowRateUnits[cbFlowRateAdditivesUnit.SelectedIndex][0],
                  ldData.bottomHoleSettings.units.MassFlowRateAdditives, massFlowRateUnits[cbMassFlowRateAdditivesUnit.SelectedIndex][0],                  
                  ldData.bottomHoleSettings.units.PressureUnit, cbPressureUnit.SelectedIndex == -1 ? ldData.bottomHoleSettings.units.PressureUnit : pressureUnits[cbPressureUnit.SelectedIndex][0],
                  ldData.bottomHoleSettings.units.VolumeAdditivesUnit, volumeUnits[cbVolumeAdditivesUnit.SelectedIndex][0],
                  ldData.bottomHoleSettings.units.AdditivesMassConcentration, massConcentrationUnits[cbAdditivesMassConcentrationUnit.SelectedIndex][0]); 
            }
        }
    }
}

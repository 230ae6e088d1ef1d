/*
 * Edits the well data shown in the job settings window: the survey, tubular and injection-point
 * grids. Clipboard text is turned into a single column of numbers and pasted into the survey grid.
 * Tubing and casing sizes are filled from a pipe table in the units chosen on screen, and tubular
 * and injection-point rows are converted between units. The editable lists deviationDataTemp,
 * tubularDataTemp and injectionPointsTemp stay in display units, and code that changes them
 * refreshes the matching grid so the bound rows are re-read. Preview runs CalculateOtherWellValues
 * and then all three checks; only if every check passes are converted copies in the calculation
 * units passed to WellPreview.
 */
using dct;
using dravevo;
using Microsoft.Win32;
using print;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;
using Path = System.IO.Path;


namespace WellboreView3D
{
    public partial class JobSettings : Window
    {
        #region Well Trajectory
        /// <summary>
        /// Reads clipboard text and returns one single-element array per non-blank line. Only the
        /// first field of each line is kept. If the clipboard holds no text, or only whitespace,
        /// the returned list is empty.
        /// </summary>
        public static List<double[]> ParseClipboardData()
        {
            var rowData = new List<double[]>();
            
            // 检查剪贴板是否可以获取数据
            IDataObject iData = Clipboard.GetDataObject();
            // Clipboard.GetDataObject can return null, for example when the clipboard is empty, so
            // everything below is skipped and an empty list comes back.
            if (iData != null)
            {
                string strVal = string.Empty;
                // Unicode text is tried before ANSI text. If neither format is present, strVal
                // stays empty and nothing is parsed.
                string[] formats = iData.GetFormats();

                // 优先级处理
                if (formats.Contains(DataFormats.UnicodeText))
                {
                    strVal = (string)iData.GetData(DataFormats.UnicodeText);
                }
                else if (formats.Contains(DataFormats.Text))
                {
                    strVal = (string)iData.GetData(DataFormats.Text);
                }

                // 是否存在剪贴板数据
                if (!string.IsNullOrWhiteSpace(strVal))
                {
                    // Picks the line break that splits the text. Environment.NewLine wins if
                    // present; otherwise the first of CRLF, LFCR or LF found is used. With no
                    // break at all the default is kept, so the whole text becomes a single line.
                    string s = System.Environment.NewLine;
                    if (strVal.Contains(System.Environment.NewLine))
                        s = System.Environment.NewLine;
                    else if (strVal.Contains("\r\n"))
                        s = "\r\n";
                    else if (strVal.Contains("\n\r"))
                        s = "\n\r";
                    else if (strVal.Contains("\n"))
                        s = "\n";

                    // RemoveEmptyEntries drops blank lines, so trailing line breaks from
                    // spreadsheet copies add no rows.
                    string[] stringArray = strVal.Split(new string[] { s }, System.StringSplitOptions.RemoveEmptyEntries);

                    if (stringArray != null)
                    {
                        if (stringArray.Length > 0)
                        {
                            // sSep -> 确定分隔符类型
                            string sSep = "";
                            // Looks for one field separator shared by all non-blank lines: tab
                            // first, then semicolon, then space. A line with none of these gives
                            // an empty separator and does not fix the choice. If two lines
                            // disagree, sSep is reset to empty and the search stops. For example,
                            // "10\t20" and "30;40" give an empty sSep.
                            foreach (string rStr in stringArray)
                            {
                                if (!string.IsNullOrWhiteSpace(rStr))
                                {
                                    string strSep = "";
                                    if (rStr.Contains("\t"))
                                        strSep = "\t";
                                    else if (rStr.Contains(";"))
                                        strSep = ";";
                                    else if (rStr.Contains(" "))
                                        strSep = " ";

                                    // The first line that has a separator fixes the candidate.
                                    // Lines before it that had no separator leave sSep empty, so
                                    // the next line can still set it.
                                    if (sSep == "")
                                        sSep = strSep;

                                    // A mismatch means the text has no common layout. The empty
                                    // sSep then sends every line to the whole-line branch below.
                                    if (strSep != sSep)
                                    {
                                        sSep = "";
                                        break;
                                    }
                                }
                            }

                            // 解析所有行
                            foreach (string rStr in stringArray)
                            {
                                if (!string.IsNullOrWhiteSpace(rStr))
                                {
                                    // Without a common separator, the whole line with its spaces
                                    // removed is converted. If conversion fails, the row still
                                    // gets 0, so the number of rows always equals the number of
                                    // non-blank lines.
                                    if (sSep == "")
                                    {
                                        double[] stringRow = new double[1];
                                        double d;
                                        string rStr2 = rStr.Replace(" ", "");
                                        if (ConvertDouble.TryConvertToDouble(rStr2, out d))
                                            stringRow[0] = d;
                                        else
                                            stringRow[0] = 0;
                                        rowData.Add(stringRow);
                                    }
                                    else
                                    {
                                        // With a separator, only the first non-empty field is
                                        // used. For "1500\t1480\t12", the row holds 1500.
                                        string[] items = rStr.Split(new string[] { sSep }, StringSplitOptions.RemoveEmptyEntries);
                                        double[] stringRow = new double[1];
                                        double rd = 0;
                                        stringRow[0] = 0;
                                        // Spaces are stripped from the field before conversion so
                                        // padded values such as " 1500 " still convert. An empty
                                        // item list leaves the value at 0.
                                        string val = items.Length > 0 ? items[0].Replace(" ", "") : "";
                                        if (items.Length > 0 && ConvertDouble.TryConvertToDouble(val, out rd))
                                            stringRow[0] = rd;
                                        rowData.Add(stringRow);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The caller relies on the count to decide whether anything is pasted; an empty list
            // makes the paste a no-op.
            return rowData;
        }

        /// <summary>
        /// Writes the parsed column into the survey grid. Pasting at the top-left cell, or with no
        /// cell selected, replaces the whole survey with one new point per pasted line. Pasting
        /// anywhere else overwrites one column starting at the selected row.
        /// </summary>
        private void PasteFromClipboard()
        {
            // 尝试从剪贴板获取数据
            var objString = ParseClipboardData();
            
            if (objString.Count > 0)
            {
                int colIndex, rowIndex;
                // Both indexes come back as -1 when no cell is current or the row is not in
                // deviationDataTemp; the next two lines treat that as the first row or column.
                GetSelectedCell(out colIndex, out rowIndex);

                if (colIndex == -1) colIndex = 0;
                if (rowIndex == -1) rowIndex = 0;

                // Only the top-left position rebuilds the list. The new points are filled in the
                // loop below, first field into md; their other fields are whatever a new
                // WellDeviationDataPoint holds.
                if (colIndex == 0 && rowIndex == 0)
                {
                    deviationDataTemp.Clear();
                    foreach (double[] item in objString)
                    {
                        deviationDataTemp.Add(new WellParameters.WellDeviationDataPoint());
                    }
                }          

                // Pasting never adds rows except in the rebuild case. For example, with 5 rows,
                // the cursor on row 3 and 4 pasted values, rows 3 and 4 are written and the last 2
                // values are dropped by the break.
                for (int i = 0; i < objString.Count; i++)
                {
                    if (i + rowIndex < deviationDataTemp.Count)
                    {

                        WellParameters.WellDeviationDataPoint dataPoint = deviationDataTemp[i + rowIndex];
                        double[] stringColArray = objString[i];
                        
                        // The column position maps to a field: 0 md, 1 tvd, 2 inc, 3 azi, 4 ns, 5
                        // ew. Any higher column index writes nothing.
                        if (colIndex == 0)
                            dataPoint.md = stringColArray[0];
                        else if(colIndex == 1)
                            dataPoint.tvd = stringColArray[0];
                        else if (colIndex == 2)
                            dataPoint.inc = stringColArray[0];
                        else if (colIndex == 3)
                            dataPoint.azi = stringColArray[0];
                        else if (colIndex == 4)
                            dataPoint.ns = stringColArray[0];
                        else if (colIndex == 5)
                            dataPoint.ew = stringColArray[0];
                    }
                    else
                    {
                        break;
                    }
                }

                // Recomputes the dependent survey values from the pasted column before the grid is
                // redrawn, so the grid shows consistent rows.
                CalculateOtherWellValues();
                RefreshDeviationList();
            }
        }

        /// <summary>
        /// Reports the grid position of the current cell. The row is found by searching
        /// deviationDataTemp for the current item, not by the grid's own index, so it matches the
        /// list that PasteFromClipboard writes to.
        /// </summary>
        private void GetSelectedCell(out int colIndex, out int rowIndex)
        {
            colIndex = -1;
            rowIndex = -1;
            DataGridColumn col = dgWellSurveys.CurrentCell.Column as DataGridColumn;
            WellParameters.WellDeviationDataPoint well = dgWellSurveys.CurrentCell.Item as WellParameters.WellDeviationDataPoint;

            colIndex = dgWellSurveys.Columns.IndexOf(col);
            // FindIndex compares with ==, so it finds the same object that the grid row is bound
            // to and returns -1 if there is none.
            rowIndex = deviationDataTemp.FindIndex(delegate(WellParameters.WellDeviationDataPoint x) { return x == well; });
        }

        /// <summary>
        /// The remove button for survey rows is enabled only while a grid row is selected.
        /// </summary>
        private void WellTrajectoryRefreshButtons()
        {
            if (dgWellSurveys.SelectedIndex != -1)
            {
                btnRemoveTrLine.IsEnabled = true;
            }
            else
            {
                btnRemoveTrLine.IsEnabled = false;
            }
        }
        #endregion

        #region Tubular Data & Diameters
        /// <summary>
        /// Opens the pipe table when the current cell moves into the column headed "Tubing" or
        /// "Casing". It writes the chosen pipe's inner diameter, outer diameter and weight into
        /// that row, in the units shown by the diameter and weight unit boxes. The header is
        /// matched as literal text.
        /// </summary>
        private void dgTubularData_CurrentCellChanged(object sender, EventArgs e)
        {
            DataGrid dg = sender as DataGrid;
            WellParameters.WellTubularDataPoint dataPoint;
            string currCell_header = GetCurrentCellHeader(dg, out dataPoint);
            if (currCell_header == "Tubing" ||
                currCell_header == "Casing")
            {
                PipeSizes.PipeSizeType selectedPipe;
                // Nothing changes if the pipe dialog returns false.
                if (ChoosePipe(out selectedPipe))
                {
                    double selDiameterID = 0;
                    double selDiameterOD = 0;
                    double selWeight = 0;
                    // For mm and inch, the pipe table's own values for that unit are used. Any
                    // other length unit is converted from the metre values through the unit
                    // converter. If either unit lookup fails, both diameters stay 0 and are
                    // written as 0.
                    if (depthLengthUnits[cbIDUnit.SelectedIndex][0] == "mm")
                    {
                        selDiameterID = selectedPipe.ID_mm;
                        selDiameterOD = selectedPipe.OD_mm;
                    }
                    else if (depthLengthUnits[cbIDUnit.SelectedIndex][0] == "inch")
                    {
                        selDiameterID = selectedPipe.ID_inch;
                        selDiameterOD = selectedPipe.OD_inch;
                    }
                    else if (unitConverter.TryGetUnitParameters("m", out var fromUnit) &&
                             unitConverter.TryGetUnitParameters(depthLengthUnits[cbIDUnit.SelectedIndex][0], out var toUnit))
                    {
                        selDiameterID = UnitConverter.CalculateValue(selectedPipe.ID, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);
                        selDiameterOD = UnitConverter.CalculateValue(selectedPipe.OD, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);
                    }
                    // Weight follows the same pattern: kg/m and lb/ft take stored values, and
                    // other units are converted from kg/m. An unknown unit leaves the weight at 0.
                    if (linearWeightUnits[cbLinearWeightUnit.SelectedIndex][0] == "kg/m")
                        selWeight = selectedPipe.Weight_kg_m;
                    else if (linearWeightUnits[cbLinearWeightUnit.SelectedIndex][0] == "lb/ft")
                        selWeight = selectedPipe.Weight_lb_ft;
                    else if (unitConverter.TryGetUnitParameters("kg/m", out var fromUnit_weight) &&
                             unitConverter.TryGetUnitParameters(linearWeightUnits[cbLinearWeightUnit.SelectedIndex][0], out var toUnit_weight))
                        selWeight = UnitConverter.CalculateValue(selectedPipe.Weight, fromUnit_weight.factor, fromUnit_weight.offset, toUnit_weight.factor, toUnit_weight.offset);

                    // Tubing fills the tubing fields; Casing fills the separate casing fields of
                    // the same row.
                    if (currCell_header == "Tubing")
                    {
                        dataPoint.innerDiameter = selDiameterID;
                        dataPoint.outerDiameter = selDiameterOD;
                        dataPoint.weight = selWeight;
                    }
                    if (currCell_header == "Casing")
                    {
                        dataPoint.casingInnerDiameter = selDiameterID;
                        dataPoint.casingOuterDiameter = selDiameterOD;
                        dataPoint.casingWeight = selWeight;
                    }
                    // Abandons any edit begun in the cell, then refreshes the grid so the row
                    // shows the values just written into the bound object.
                    dg.CancelEdit();

                    RefreshTubularDataList();
                }
            }
        }

        /// <summary>
        /// Returns the current column's header text and its row item. When there is no current
        /// column or the column has no header, it returns an empty string and a null row. The
        /// caller compares the text, so those cases never open the pipe table.
        /// </summary>
        private string GetCurrentCellHeader(DataGrid dg, out WellParameters.WellTubularDataPoint dataPoint)
        {
            if (dg.CurrentCell.Column != null)
            {
                if (dg.CurrentCell.Column.Header != null)
                {
                    dataPoint = dg.CurrentCell.Item as WellParameters.WellTubularDataPoint;
                    return dg.CurrentCell.Column.Header.ToString();
                }
            }
            dataPoint = null;
            return "";
        }
        /// <summary>
        /// Shows the pipe size table owned by this window and passes back whatever pipe its
        /// ShowWindow reports. The return value is true only when ShowWindow returns true.
        /// </summary>
        private bool ChoosePipe(out PipeSizes.PipeSizeType selectedPipe)
        {
            PipeSizeTable window = new PipeSizeTable(mainData, dictionary, unitConverter);
            window.Owner = this;
            selectedPipe = null;
            if (window.ShowWindow(out selectedPipe))
            {
                return true;
            }
            return false;
        }

        private void btnTubularDataChoose_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Appends a tubular section that runs down to the measured depth of the last survey point.
        /// Each section after the first starts at the previous section's bottom, which keeps
        /// sections contiguous as CheckTubularData requires. For example, with a last survey md of
        /// 3000 and one section 0–1500, the new section is id 2, 1500–3000.
        /// </summary>
        private void btnTubularDataAdd_Click(object sender, RoutedEventArgs e)
        {
            // With no survey points, max_md stays 0, so the new section has zero length until it
            // is edited.
            double max_md = 0;
            if (deviationDataTemp != null)
            {
                if (deviationDataTemp.Count > 0)
                    max_md = deviationDataTemp.Last().md;
            }
            if (tubularDataTemp.Count == 0)
                tubularDataTemp.Add(new WellParameters.WellTubularDataPoint() { id = 1, topMD = 0, bottomMD = max_md });
            else
                tubularDataTemp.Add(new WellParameters.WellTubularDataPoint() { id = tubularDataTemp.Count + 1, topMD = tubularDataTemp[tubularDataTemp.Count - 1].bottomMD, bottomMD = max_md });

            RefreshTubularDataList();
            // The grid scrolls to the new last row only when there is more than one row.
            if (dgTubularData.Items.Count > 1)
                dgTubularData.ScrollIntoView(dgTubularData.Items[dgTubularData.Items.Count - 1]);
        }
        /// <summary>
        /// Removes the selected tubular row from the backing list, then refreshes. With nothing
        /// selected, it does nothing.
        /// </summary>
        private void btnTubularDataRemove_Click(object sender, RoutedEventArgs e)
        {
            if (dgTubularData.SelectedIndex != -1)
            {
                WellParameters.WellTubularDataPoint selItem = dgTubularData.SelectedItem as WellParameters.WellTubularDataPoint;
                tubularDataTemp.Remove(selItem);
                RefreshTubularDataList();
            }
        }
        /// <summary>
        /// Returns the list produced by Serialization.CopyObject after converting its diameters,
        /// depths and weights from the display units to the given target units. btnPreview_Click
        /// uses it to build the calculation-unit data.
        /// </summary>
        private List<WellParameters.WellTubularDataPoint> CopyTubularData(List<WellParameters.WellTubularDataPoint> tubularData, UnitConverter unitConverter, string unitFrom_id, string unitTo_id, string unitFrom_fromMD, string unitTo_formMd, string unitFrom_weight, string unitTo_weight)
        {

            List<WellParameters.WellTubularDataPoint> IDData = new List<WellParameters.WellTubularDataPoint>();
            IDData = Serialization.CopyObject<List<WellParameters.WellTubularDataPoint>>(tubularData);
            RecalculateTubularData(IDData, unitFrom_id, unitTo_id, unitFrom_fromMD, unitTo_formMd, unitFrom_weight, unitTo_weight);
            return IDData;
        }

        /// <summary>
        /// Converts tubular rows in place, in three independent groups: all four diameters with the
        /// diameter unit pair, top and bottom depth with the depth pair, and both weights with the
        /// weight pair. A group is converted only when both of its unit names are known to the
        /// converter; otherwise it is left as it was.
        /// </summary>
        private void RecalculateTubularData(List<WellParameters.WellTubularDataPoint> tubularData, string unitFrom_id, string unitTo_id, string unitFrom_fromMD, string unitTo_fromMd, string unitFrom_weight, string unitTo_weight)
        {
            if (unitConverter.TryGetUnitParameters(unitFrom_id, out var fromUnit) &&
                unitConverter.TryGetUnitParameters(unitTo_id, out var toUnit))
            {
                for (int i = 0; i < tubularData.Count; i++)
                {
                    tubularData[i].innerDiameter = UnitConverter.CalculateValue(tubularData[i].innerDiameter, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);
                    tubularData[i].outerDiameter = UnitConverter.CalculateValue(tubularData[i].outerDiameter, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);

                    tubularData[i].casingInnerDiameter = UnitConverter.CalculateValue(tubularData[i].casingInnerDiameter, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);
                    tubularData[i].casingOuterDiameter = UnitConverter.CalculateValue(tubularData[i].casingOuterDiameter, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);
                }
            }
            // fromUnit and toUnit are reused from the first condition; each TryGetUnitParameters
            // call overwrites them before they are read.
            if (unitConverter.TryGetUnitParameters(unitFrom_fromMD, out fromUnit) &&
                unitConverter.TryGetUnitParameters(unitTo_fromMd, out toUnit))
            {
                for (int i = 0; i < tubularData.Count; i++)
                {
                    tubularData[i].topMD = UnitConverter.CalculateValue(tubularData[i].topMD, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);
                    tubularData[i].bottomMD = UnitConverter.CalculateValue(tubularData[i].bottomMD, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);
                }
            }
            if (unitConverter.TryGetUnitParameters(unitFrom_weight, out fromUnit) &&
                unitConverter.TryGetUnitParameters(unitTo_weight, out toUnit))
            {
                for (int i = 0; i < tubularData.Count; i++)
                {
                    tubularData[i].weight = UnitConverter.CalculateValue(tubularData[i].weight, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);
                    tubularData[i].casingWeight = UnitConverter.CalculateValue(tubularData[i].casingWeight, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);
                }
            }
            RefreshTubularDataList();
        }
        /// <summary>
        /// The grid items are edited directly rather than replaced, so Items.Refresh is what makes
        /// the grid re-read them. The remove button state is then brought in line with the
        /// selection.
        /// </summary>
        private void RefreshTubularDataList()
        {
            dgTubularData.Items.Refresh();
            TubularDataRefreshButtons();
        }

        private void dgTubularData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TubularDataRefreshButtons();
        }

        /// <summary>
        /// Left empty, so ending a cell edit adds no handling of its own.
        /// </summary>
        private void dgTubularData_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {

        }
        /// <summary>
        /// The remove button for tubular rows is enabled only while a row is selected.
        /// </summary>
        private void TubularDataRefreshButtons()
        {
            if (dgTubularData.SelectedIndex != -1)
            {
                btnTubularDataRemove.IsEnabled = true;
            }
            else
            {
                btnTubularDataRemove.IsEnabled = false;
            }
        }
        #endregion

        #region Perforation Diameter
        /// <summary>
        /// Runs when the perforation diameter unit list closes. It converts every injection point's
        /// perforation diameter from the stored unit to the newly chosen one, then stores the new
        /// unit. The conversion must run before the stored unit is overwritten, or the from and to
        /// units would be the same and nothing would change.
        /// </summary>
        private void cbPerfDiameterUnit_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cb = sender as ComboBox;
            // Closing the list without a choice restores the selection to the stored unit, so the
            // conversion below becomes a same-unit conversion.
            if (cb.SelectedIndex == -1) cb.SelectedIndex = depthLengthUnits.FindIndex(x => x[0] == ldData.bottomHoleSettings.units.PerforationDiameterUnit);
            // Depths are converted in the same call, from the stored depth unit to the unit now
            // selected in the MD/TVD box.
            RecalculateInjectionPointsData(injectionPointsTemp, ldData.bottomHoleSettings.units.DepthLengthUnit, depthLengthUnits[cbMDTVDUnit.SelectedIndex][0], ldData.bottomHoleSettings.units.PerforationDiameterUnit, depthLengthUnits[cbPerfDiameterUnit.SelectedIndex][0]);
            ldData.bottomHoleSettings.units.PerforationDiameterUnit = depthLengthUnits[cbPerfDiameterUnit.SelectedIndex][0];
        }
        #endregion

        #region WellInjectionPoints
        /// <summary>
        /// New injection points get a zone number one past the current count, for example zone 3
        /// when two points exist. All other fields keep their default values.
        /// </summary>
        private void btnInjecionPointsAdd_Click(object sender, RoutedEventArgs e)
        {
            int zone = injectionPointsTemp.Count + 1;
            injectionPointsTemp.Add(new WellParameters.WellInjectionPoint() { Zone = zone });

            RefreshInjectionPointsList();
            if (dgInjectionPoints.Items.Count > 0)
                dgInjectionPoints.ScrollIntoView(dgInjectionPoints.Items[dgInjectionPoints.Items.Count - 1]);
        }
        /// <summary>
        /// Removes the selected injection point and refreshes the grid. Zone numbers of the
        /// remaining points are left as they are.
        /// </summary>
        private void btnInjectionPointsRemove_Click(object sender, RoutedEventArgs e)
        {
            if (dgInjectionPoints.SelectedIndex != -1)
            {
                WellParameters.WellInjectionPoint selItem = dgInjectionPoints.SelectedItem as WellParameters.WellInjectionPoint;
                injectionPointsTemp.Remove(selItem);
                RefreshInjectionPointsList();
            }
        }
        /// <summary>
        /// Returns the list produced by Serialization.CopyObject with its depths and perforation
        /// diameters converted to the target units. It is used to pass calculation-unit data to the
        /// preview.
        /// </summary>
        private List<WellParameters.WellInjectionPoint> CopyInjectionPointsData(List<WellParameters.WellInjectionPoint> injectionPointsData, UnitConverter unitConverter, string unitFrom_InjLocation, string unitTo_InjLocation, string unitFrom_PerfID, string unitTo_PerfID)
        {
            List<WellParameters.WellInjectionPoint> RetData = new List<WellParameters.WellInjectionPoint>();
            RetData = Serialization.CopyObject<List<WellParameters.WellInjectionPoint>>(injectionPointsData);
            RecalculateInjectionPointsData(RetData, unitFrom_InjLocation, unitTo_InjLocation, unitFrom_PerfID, unitTo_PerfID);
            return RetData;
        }
        /// <summary>
        /// Converts injection points in place: top and bottom depth with the depth unit pair, and
        /// perforation diameter with its own pair. Each group is skipped when either unit name is
        /// unknown.
        /// </summary>
        private void RecalculateInjectionPointsData(List<WellParameters.WellInjectionPoint> injectionPointsData, string unitFrom_InjLocation, string unitTo_InjLocation, string unitFrom_PerfID, string unitTo_PerfID)
        {
            if (unitConverter.TryGetUnitParameters(unitFrom_InjLocation, out var fromUnit) &&
                unitConverter.TryGetUnitParameters(unitTo_InjLocation, out var toUnit))
            {
                for (int i = 0; i < injectionPointsData.Count; i++)
                {
                    injectionPointsData[i].TopMD = UnitConverter.CalculateValue(injectionPointsData[i].TopMD, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);
                    injectionPointsData[i].BottomMD = UnitConverter.CalculateValue(injectionPointsData[i].BottomMD, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);
                }
            }
            if (unitConverter.TryGetUnitParameters(unitFrom_PerfID, out fromUnit) &&
                unitConverter.TryGetUnitParameters(unitTo_PerfID, out toUnit))
            {
                for (int i = 0; i < injectionPointsData.Count; i++)
                {
                    injectionPointsData[i].PerfDiameter = UnitConverter.CalculateValue(injectionPointsData[i].PerfDiameter, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);
                }
            }

            RefreshInjectionPointsList();
        }
        /// <summary>
        /// Re-reads the edited rows into the injection-point grid. Unlike the tubular refresh, it
        /// does not update button state.
        /// </summary>
        private void RefreshInjectionPointsList()
        {
            dgInjectionPoints.Items.Refresh();
        }
        private void dgInjectionPoints_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            InjectionPointsRefreshButtons();
        }
        /// <summary>
        /// The remove button for injection points is enabled only while a row is selected.
        /// </summary>
        private void InjectionPointsRefreshButtons()
        {
            if (dgInjectionPoints.SelectedIndex != -1)
            {
                btnInjectionPointsRemove.IsEnabled = true;
            }
            else
            {
                btnInjectionPointsRemove.IsEnabled = false;
            }
        }
        #endregion

        #region Well Parameters

        private bool CheckDeviationData(out string errorMessage)
        {
            bool IsError = false;
            errorMessage = "";
            if (deviationDataTemp.Count == 0)
            {
                errorMessage = errorMessage + "- " + dictionary.Translate("IsEmpty") + Environment.NewLine;
                IsError = true;
            }
            else
            {
                WellParameters.WellDeviationDataPoint prevPoint = null;
                // The first point is tested for md < tvd separately, because the loop below
                // applies that test only when a previous point exists.
                if (deviationDataTemp[0].md < deviationDataTemp[0].tvd)
                {
                    errorMessage = errorMessage + "- " + dictionary.Translate("line") + " 0: MD < TVD" + Environment.NewLine;
                    IsError = true;
                }

                for (int i = 0; i < deviationDataTemp.Count; i++)
                {
                    if (deviationDataTemp[i].md < 0)
                    {
                        errorMessage = errorMessage + "- " + dictionary.Translate("line") + " " + (i + 1).ToString() + ": MD < 0" + Environment.NewLine;
                        IsError = true;
                    }
                    if (prevPoint != null)
                    {
                        if (deviationDataTemp[i].md <= prevPoint.md)
                        {
                            errorMessage = errorMessage + "- " + dictionary.Translate("line") + " " + (i + 1).ToString() +
                                                                                                 " @MD = " + deviationDataTemp[i].md.ToString() +
                                                                                                 ": MD <= MD " + dictionary.Translate("Line") + " " + i.ToString() + Environment.NewLine;
                            IsError = true;
                        }
                        if (deviationDataTemp[i].md < deviationDataTemp[i].tvd)
                        {
                            errorMessage = errorMessage + "- " + dictionary.Translate("line") + " " + (i + 1).ToString() +
                                                                                                 " @MD = " + deviationDataTemp[i].md.ToString() +
                                                                                                 ": MD < TVD " + Environment.NewLine;
                            IsError = true;
                        }
                    }
                    // prevPoint advances on every row, even rows already reported, so each row is
                    // compared with its direct predecessor.
                    prevPoint = deviationDataTemp[i];
                }
            }
            return !IsError;
        }
        /// <summary>
        /// Validates tubular sections and gathers all messages. The first section must start at
        /// exactly 0, and each bottom must lie below its top. Each top must equal the previous
        /// bottom exactly. Which diameters are required depends on the pumping mode.
        /// </summary>
        private bool CheckTubularData(out string errorMessage)
        {
            bool IsError = false;
            errorMessage = "";

            if (tubularDataTemp.Count == 0)
            {
                errorMessage = errorMessage + "- " + dictionary.Translate("IsEmpty") + Environment.NewLine;
                IsError = true;
            }
            else
            {
                if (tubularDataTemp[0].topMD != 0)
                {
                    errorMessage = errorMessage + "- " + dictionary.Translate("line") + " 1: " + dictionary.Translate("Top") + "( " + dictionary.Translate("MeasuredDepth_short") + ") " + tubularDataTemp[0].topMD.ToString() + " <> 0" + Environment.NewLine;
                    IsError = true;
                }
                for (int i = 0; i < tubularDataTemp.Count; i++)
                {
                    if (tubularDataTemp[i].bottomMD <= tubularDataTemp[i].topMD)
                    {
                        errorMessage = errorMessage + "- " + dictionary.Translate("line") + " " + (i + 1).ToString() + ": " + dictionary.Translate("Bottom") + "( " + dictionary.Translate("MeasuredDepth_short") + ")  <= " + dictionary.Translate("Top") + "( " + dictionary.Translate("MeasuredDepth_short") + ") " + Environment.NewLine;
                        IsError = true;
                    }
                    // In DirectTC mode only the tubing inner diameter has to be positive.
                    if (GetPumpingMode() == WellboreData.PumpingMode.DirectTC)
                    {
                        if (tubularDataTemp[i].innerDiameter <= 0)
                        {
                            errorMessage = errorMessage + "- " + dictionary.Translate("line") + " " + (i + 1).ToString() + ": " + dictionary.Translate("InnerDiameter") + " <= 0" + Environment.NewLine;
                            IsError = true;
                        }
                    }
                    // In ReversTC mode the tubing and casing walls must each have outer greater
                    // than inner. The casing inner diameter must also exceed the tubing outer
                    // diameter, so the tubing fits inside the casing with room between them.
                    if (GetPumpingMode() == WellboreData.PumpingMode.ReversTC)
                    {
                        if (tubularDataTemp[i].outerDiameter <= tubularDataTemp[i].innerDiameter)
                        {
                            errorMessage = errorMessage + "- " + dictionary.Translate("line") + " " + (i + 1).ToString() + ": " + dictionary.Translate("OuterDiameter") + " <= " + dictionary.Translate("InnerDiameter") + Environment.NewLine;
                            IsError = true;
                        }
                        if (tubularDataTemp[i].casingOuterDiameter <= tubularDataTemp[i].casingInnerDiameter)
                        {
                            errorMessage = errorMessage + "- " + dictionary.Translate("line") + " " + (i + 1).ToString() + ": " + dictionary.Translate("OuterDiameter") + " <= " + dictionary.Translate("InnerDiameter") + Environment.NewLine;
                            IsError = true;
                        }
                        if (tubularDataTemp[i].casingInnerDiameter <= tubularDataTemp[i].outerDiameter)
                        {
                            errorMessage = errorMessage + "- " + dictionary.Translate("line") + " " + (i + 1).ToString() + ": " + dictionary.Translate("Casing") + " " + dictionary.Translate("InnerDiameter") + " <= " + dictionary.Translate("Tubing") + " " + dictionary.Translate("OuterDiameter") + Environment.NewLine;
                            IsError = true;
                        }
                    }
                    // In DirectC mode only the casing inner diameter has to be positive.
                    if (GetPumpingMode() == WellboreData.PumpingMode.DirectC)
                    {
                        if (tubularDataTemp[i].casingInnerDiameter <= 0)
                        {
                            errorMessage = errorMessage + "- " + dictionary.Translate("line") + " " + (i + 1).ToString() + ": " + dictionary.Translate("Casing") + " " + dictionary.Translate("InnerDiameter") + " <= 0" + Environment.NewLine;
                            IsError = true;
                        }
                    }
                    if (i > 0)
                    {
                        // Equality of doubles is exact here, so sections join only when the bottom
                        // value is copied into the next top, as btnTubularDataAdd_Click does.
                        if (tubularDataTemp[i].topMD != tubularDataTemp[i - 1].bottomMD)
                        {
                            errorMessage = errorMessage + "- " + dictionary.Translate("line") + " " + (i + 1).ToString() + " " + dictionary.Translate("Top") + "( " + dictionary.Translate("MeasuredDepth_short") + ")  <> " + dictionary.Translate("ID") + " " + i.ToString() + " " + dictionary.Translate("Bottom") + "( " + dictionary.Translate("MeasuredDepth_short") + ") " + Environment.NewLine;
                            IsError = true;
                        }
                    }
                }
            }
            return !IsError;
        }
        /// <summary>
        /// Validates injection points. There must be at least one. Each top and bottom must be
        /// greater than 0, and bottom must not be above top; equal top and bottom is accepted.
        /// </summary>
        private bool CheckInjectionPointsData(out string errorMessage)
        {
            bool IsError = false;
            errorMessage = "";

            if (injectionPointsTemp.Count == 0)
            {
                errorMessage = errorMessage + "- " + dictionary.Translate("IsEmpty") + Environment.NewLine;
                IsError = true;
            }
            else
            {
                for (int i = 0; i < injectionPointsTemp.Count; i++)
                {
                    if (injectionPointsTemp[i].TopMD <= 0)
                    {
                        errorMessage = errorMessage + "- " + dictionary.Translate("stage") + " " + (i + 1).ToString() + ": " + dictionary.Translate("Top") + "(" + dictionary.Translate("MeasuredDepth_short") + ") <= 0" + Environment.NewLine;
                        IsError = true;
                    }
                    if (injectionPointsTemp[i].BottomMD <= 0)
                    {
                        errorMessage = errorMessage + "- " + dictionary.Translate("stage") + " " + (i + 1).ToString() + ": " + dictionary.Translate("Bottom") + "(" + dictionary.Translate("MeasuredDepth_short") + ") <= 0" + Environment.NewLine;
                        IsError = true;
                    }
                    if (injectionPointsTemp[i].BottomMD < injectionPointsTemp[i].TopMD)
                    {
                        errorMessage = errorMessage + "- " + dictionary.Translate("stage") + " " + (i + 1).ToString() + ": " + dictionary.Translate("Bottom") + "(" + dictionary.Translate("MeasuredDepth_short") + ") < " + dictionary.Translate("Top") + "(" + dictionary.Translate("MeasuredDepth_short") + ")" + Environment.NewLine;
                        IsError = true;
                    }
                }
                
            }
            return !IsError;
        }
        /// <summary>
        /// Runs all three checks every time and joins their messages under translated section
        /// titles. The user sees every failing list at once, and the result is true only if all
        /// three pass.
        /// </summary>
        private bool CheckWellParametersData(out string errorMessage)
        {
            bool IsError = false;
            string sErrorMessage = "";
            errorMessage = "";

            if (!CheckDeviationData(out sErrorMessage))
            {
                errorMessage = dictionary.Translate("DeviationDataErrors") + ":" + Environment.NewLine;
                errorMessage = errorMessage + sErrorMessage;
                IsError = true;
            }
            sErrorMessage = "";
            if (!CheckTubularData(out sErrorMessage))
            {
                errorMessage = errorMessage + dictionary.Translate("TubularDataErrors") + ":" + Environment.NewLine;
                errorMessage = errorMessage + sErrorMessage;
                IsError = true;
            }
            sErrorMessage = "";
            if (!CheckInjectionPointsData(out sErrorMessage))
            {
                errorMessage = errorMessage + dictionary.Translate("InjectionPointsErrors") + ":" + Environment.NewLine;
                errorMessage = errorMessage + sErrorMessage;
                IsError = true;
            }
            return !IsError;
        }
        #endregion
        /// <summary>
        /// Opens the well preview. It fills in a default tubular section if none exists,
        /// recalculates derived survey values and validates everything. It then passes copies
        /// converted to the calculation units, leaving the edited lists in display units.
        /// </summary>
        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            string errorMessage = "";
            if (tubularDataTemp.Count == 0)
            {
                // The default section spans from 0 to the last survey md. Its inner diameter is md
                // × 0.00002 in depth units, converted to the diameter unit. For example, 3000 m
                // gives 0.06 m, or 60 if the diameter unit is mm. With no survey points, nothing
                // is added and the tubular check reports an empty list.
                double max_md = 0;
                if (deviationDataTemp.Count > 0)
                {
                    max_md = deviationDataTemp.Last().md;
                    double val = 0;
                    if (unitConverter.TryGetUnitParameters(ldData.bottomHoleSettings.units.DepthLengthUnit, out var fromUnit) &&
                        unitConverter.TryGetUnitParameters(ldData.bottomHoleSettings.units.InnerDiameterUnit, out var toUnit))
                    {
                        // If either unit is unknown to the converter, the default inner diameter
                        // stays 0.
                        val = UnitConverter.CalculateValue(max_md * 0.00002, fromUnit.factor, fromUnit.offset, toUnit.factor, toUnit.offset);
                    }
                    tubularDataTemp.Add(new WellParameters.WellTubularDataPoint() { id = 1, topMD = 0, bottomMD = max_md, innerDiameter = val });
                }
                RefreshTubularDataList();
            }
            // Derived survey values are recalculated before validation so the checks see current
            // values.
            CalculateOtherWellValues();
            if (CheckWellParametersData(out errorMessage))
            {
                WellParameters WellParametersData = new WellParameters();
                string depthLengthUnit = ldData.bottomHoleSettings.units.DepthLengthUnit;
                // Depth values in all three lists use the same stored depth unit as their source
                // unit.
                WellParametersData.DeviationData = CopyDeviationData(deviationDataTemp, unitConverter, depthLengthUnit, BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT);
                WellParametersData.WellTubularData = CopyTubularData(tubularDataTemp, unitConverter, ldData.bottomHoleSettings.units.InnerDiameterUnit, BottomHoleSettings.Units.CALC_INNER_DIAMETER_UNIT, depthLengthUnit, BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, ldData.bottomHoleSettings.units.LinearWeightUnit, BottomHoleSettings.Units.CALC_LINEAR_WEIGHT_UNIT);
                WellParametersData.InjectionPoints = CopyInjectionPointsData(injectionPointsTemp, unitConverter, depthLengthUnit, BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT, ldData.bottomHoleSettings.units.PerforationDiameterUnit, BottomHoleSettings.Units.CALC_PERFORATION_DIAMETER_UNIT);

                WellPreview window = new WellPreview(WellParametersData, unitConverter, dictionary, ldData, mainData);
                window.Owner = this;
                // ShowDialog keeps this window blocked until the preview closes.
                window.ShowDialog();
            }
            else
            {
                MessageBox.Show(errorMessage, dictionary.Translate("Error!"));
            }
        }

        /// <summary>
        /// Loads the selected pumping schedule into the editable copy in display units. The
        /// position label is set to zone/count, for example "2/5". The grid is then rebound and
        /// derived values recalculated.
        /// </summary>
        private void LoadPumpingSchedule()
        {
            pumpingScheduleTemp = CopyPumpingSchedule_CalcToCustomUnits(jobData.PumpingSchedule.SelectedSchedule);
            TBSelectedSchedule.Text = string.Format("{0}/{1}", jobData.PumpingSchedule.Zone.ToString(), jobData.PumpingSchedule.Schedules.Count);

            RefreshAdditives();

            // ItemsSource is cleared first so the grid drops its current binding before it takes
            // the new list.
            dgPumpingSchedule.ItemsSource = null;
            dgPumpingSchedule.ItemsSource = pumpingScheduleTemp;
            PumpingScheduleRefreshView();
            RecalculateOtherValues();
        }
    }

}

/*
 * Copies what a WPF DataGrid shows into a serializable DataGridProperties snapshot, and loads such
 * a snapshot back from a file. GetProperties first counts the visible columns so the snapshot's
 * arrays fit them. It then fills one ColumnType per visible column (header text, rendered width,
 * cell alignment and an optional id or time tag) and one text cell per row and visible column.
 * Hidden and collapsed columns are skipped in all three passes, so snapshot column k is the k-th
 * visible grid column. Both methods report failure by returning false with a null result instead
 * of throwing.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace dravevo
{
    [Serializable]
    public static class ConvertDataGrid
    {

        public static bool GetProperties(DataGrid dataGrid, int idColumnIndex, int timeColumnIndex, out DataGridProperties dataGridProperties)
        {
            if (dataGrid == null)
            {
                dataGridProperties = null;
                return false;
            }

            try
            {
                //Count the number of coloumns
                int nrOfColumns = 0;
                int nrOfRows = dataGrid.Items.Count;

                DataGrid correctGrid = dataGrid;
                // Forces a layout pass so that ActualWidth, read below, holds the rendered width;
                // correctGrid is the same object as dataGrid.
                correctGrid.UpdateLayout();
                for (int i = 0; i < dataGrid.Columns.Count; i++)
                {
                    if (dataGrid.Columns[i].Visibility == Visibility.Visible)
                        nrOfColumns++;
                }

                dataGridProperties = new DataGridProperties(nrOfColumns, nrOfRows);


                //Save coloumn properties
                int colIndex = 0;
                for (int colNr = 0; colNr < dataGrid.Columns.Count; colNr++)
                {
                    if (dataGrid.Columns[colNr].Visibility == Visibility.Visible)
                    {
                        dataGridProperties.Columns[colIndex] = new ColumnType();

                        // Tags are matched against the grid's own column index, which counts
                        // hidden columns. If both indices name one column, the time tag set next
                        // replaces id. Untagged columns keep a null Tag.
                        if (colNr == idColumnIndex)
                            dataGridProperties.Columns[colIndex].Tag = "id";

                        if (colNr == timeColumnIndex)
                            dataGridProperties.Columns[colIndex].Tag = "time";

                        dataGridProperties.Columns[colIndex].Header = dataGrid.Columns[colNr].Header.ToString();
                        dataGridProperties.Columns[colIndex].Width = dataGrid.Columns[colNr].ActualWidth;

                        Style s = dataGrid.Columns[colNr].CellStyle;
                        if (s != null)
                        {
                            // Only a HorizontalContentAlignment setter holding a
                            // HorizontalAlignment is used, and the last one wins; without one the
                            // column keeps the Center default from ColumnType.
                            foreach (Setter setter in s.Setters)
                            {
                                if (setter.Property == Control.HorizontalContentAlignmentProperty)
                                {
                                    if (setter.Value is HorizontalAlignment)
                                    {
                                        HorizontalAlignment horizontalAlignment = (HorizontalAlignment)setter.Value;
                                      
                                        dataGridProperties.Columns[colIndex].CellsHorizontalAlignment = horizontalAlignment;
                                    }
                                }
                            }
                        }

                        colIndex++;
                    }
                }


                //Save cell values
                for (int rowNr = 0; rowNr < nrOfRows; rowNr++)
                {
                    colIndex = 0;
                    DataRowView itemrow = dataGrid.Items[rowNr] as DataRowView;
                    for (int colNr = 0; colNr < dataGrid.Columns.Count; colNr++)
                    {
                        if (dataGrid.Columns[colNr].Visibility == Visibility.Visible)
                        {
                            // Cells are read from the row by the grid column index, so the grid's
                            // columns are taken to be in the table's column order. An item that is
                            // not a DataRowView leaves itemrow null, and the resulting exception
                            // lands in the catch below.
                            dataGridProperties.Cells[rowNr, colIndex] = itemrow[colNr].ToString();

                            colIndex++;
                        }
                    }
                }

            }
            catch
            {
                // Any exception discards the partly filled snapshot.
                dataGridProperties = null;
                return false;
            }



            return true;
        }

        [Serializable]
        public class ColumnType
        {          
            public string Tag { get; set; }
            public double Width { get; set; }
            public string Header { get; set; }
            public HorizontalAlignment CellsHorizontalAlignment { get; set; }

            public ColumnType()
            {
                CellsHorizontalAlignment = HorizontalAlignment.Center;
            }
        }


        [Serializable]
        public class DataGridProperties
        {
            public string[,] Cells { get; set; }
            public ColumnType[] Columns { get; set; }

            public int nrOfColumns = 0;
            public int nrOfRows = 0;

            public DataGridProperties(int nrOfColumns, int nrOfRows)
            {
                this.nrOfColumns = nrOfColumns;
                this.nrOfRows = nrOfRows;


                // Cells is indexed [row, column], rows first; Columns slots stay null until
                // GetProperties fills them.
                Cells = new string[nrOfRows, nrOfColumns];
                Columns = new ColumnType[nrOfColumns];
            }
        }

        public static bool ReadFromFile(string filepath, out DataGridProperties dataGridProperties)
        {
            try
            {
                // Any exception from the deserializer becomes a false return with a null result.
                dataGridProperties = Serialization.DeserializeObject<DataGridProperties>(filepath);
                return true;
            }
            catch
            {
                dataGridProperties = null;
                return false;
            }

       
        }


    }

}

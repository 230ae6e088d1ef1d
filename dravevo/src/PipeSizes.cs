/*
 * Holds a list of pipe sizes read from and written to a UTF-16 text file, one semicolon-separated
 * line of seven fields per pipe. The fields are nominal size, OD in inches and millimetres, ID in
 * inches and millimetres, and weight in lb/ft and kg/m. The OD, ID and Weight properties give one
 * metric value from whichever unit is filled, preferring the metric field when it is nonzero.
 * Reading and writing both sort the list by outer diameter, then nominal size, then inner
 * diameter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Xml.Serialization;

namespace dravevo
{

   
    /// <summary>
    /// This file contains pipe sizes that are deatches from DMS v1.xx
    /// </summary>
    [Serializable]
    public class PipeSizes
    {

        [Serializable]
        public class PipeSizeType
        {
            public string NominalPipeSize { get; set; }
            public double OD_inch { get; set; }
            public double OD_mm { get; set; }
            public double ID_inch { get; set; }
            public double ID_mm { get; set; }
            public double Weight_lb_ft { get; set; }
            public double Weight_kg_m { get; set; }

            public double OD
            {
                get
                {
                    // OD is in metres, and a zero OD_mm falls back to inches: 4.5 inches gives 4.5
                    // * 0.0254 = 0.1143 m. With both fields zero the result is 0.
                    if (OD_mm != 0)
                    {
                        return OD_mm * 0.001;
                    }
                    else
                    {
                        return OD_inch * 0.0254;
                    }
                }
            }
            public double ID
            {
                get
                {
                    // Same rule as OD: 100 mm gives 0.1 m, and only a zero ID_mm uses the inch
                    // value.
                    if (ID_mm != 0)
                    {
                        return ID_mm * 0.001;
                    }
                    else
                    {
                        return ID_inch * 0.0254;
                    }
                }
            }

            /// <summary>
            /// Result is in kg/m. Example: 10 lb/ft times 1.48816 gives about 14.9 kg/m.
            /// </summary>
            public double Weight
            {
                get
                {
                    if (Weight_kg_m != 0)
                    {
                        return Weight_kg_m;
                    }
                    else
                    {
                        return Weight_lb_ft * 1.48816;
                    }
                }
            }
        }

        public List<PipeSizeType> PipeList { get; set; }

        public PipeSizes()
        {
            PipeList = new List<PipeSizeType>();
        }

        public void ReadFromFile(string filePath)
        {
            // The list is replaced before reading, so a missing file gives an empty list.
            PipeList = new List<PipeSizeType>();

            if (File.Exists(filePath))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(filePath, Encoding.Unicode))
                    {

                        string line;

                        while ((line = sr.ReadLine()) != null)
                        {
                            if (!line.StartsWith("//") && !String.IsNullOrWhiteSpace(line) && line != "")
                            {
                                string[] parameters = line.Split(';');
                                // Lines without exactly seven fields are skipped. A field that
                                // fails to convert leaves that value at 0, which the OD, ID and
                                // Weight fallbacks then treat as not given.
                                if (parameters.Length == 7)
                                {
                                    PipeSizeType pipeSize = new PipeSizeType();

                                    pipeSize.NominalPipeSize = parameters[0];

                                    if (ConvertDouble.TryConvertToDouble(parameters[1],out double res))
                                        pipeSize.OD_inch = res;

                                    if (ConvertDouble.TryConvertToDouble(parameters[2], out res))
                                        pipeSize.OD_mm = res;

                                    if (ConvertDouble.TryConvertToDouble(parameters[3], out res))
                                        pipeSize.ID_inch = res;

                                    if (ConvertDouble.TryConvertToDouble(parameters[4], out res))
                                        pipeSize.ID_mm = res;

                                    if (ConvertDouble.TryConvertToDouble(parameters[5], out res))
                                        pipeSize.Weight_lb_ft = res;

                                    if (ConvertDouble.TryConvertToDouble(parameters[6], out res))
                                        pipeSize.Weight_kg_m = res;


                                    PipeList.Add(pipeSize);
                                }
                            }

                        }

                    }
                }
                catch (Exception ex)
                {                    
                    // The read error is shown to the user, the pipes read before it stay in the
                    // list, and the list is still sorted below.
                    MessageBox.Show(ex.Message);                
                }
            }

            SortList();
        }

        public bool WriteToFile(string dstFilepath)
        {
            // Sorting reorders PipeList itself before the file is written.
            SortList();

            string writeString = "";
            foreach (var pipe in PipeList)
            {
                // The seven fields are written in the order ReadFromFile reads them, with numbers
                // formatted by plain ToString in the current culture.
                writeString +=
                    pipe.NominalPipeSize + ";" +
                    pipe.OD_inch.ToString() + ";" +
                    pipe.OD_mm.ToString() + ";" +
                    pipe.ID_inch.ToString() + ";" +
                    pipe.ID_mm.ToString() + ";" +
                    pipe.Weight_lb_ft.ToString() + ";" +
                    pipe.Weight_kg_m.ToString() +
                    Environment.NewLine;
            }

            try
            {
                // Write failures return false without showing a message, unlike read errors.
                File.WriteAllText(dstFilepath, writeString, Encoding.Unicode);
            }
            catch
            {
                return false;
            }
            return true;

        }

        public void SortList()
        {
            if (PipeList != null)
            {
                if (PipeList.Count > 0)
                {

                    PipeList.Sort((PipeSizeType pst1, PipeSizeType pst2) =>
                    {
                        // Pipes compare by OD in metres, so entries given in different units are
                        // ordered on one scale; equal ODs fall back to the nominal size string,
                        // then to ID.
                        if (pst1.OD == pst2.OD)
                        {
                            if (pst1.NominalPipeSize == pst2.NominalPipeSize)
                                return pst1.ID.CompareTo(pst2.ID);
                            else
                                return pst1.NominalPipeSize.CompareTo(pst2.NominalPipeSize);
                        }
                        else
                        {
                            return pst1.OD.CompareTo(pst2.OD);
                        }
                    }
                    );
                }
            }
        }



    }
}

/*
 * Holds a list of proppants read from and written to a UTF-16 text file, one semicolon-separated
 * line per proppant. ReadProppantList parses each line through the string overloads of
 * ConvertProppantParameters, which accept four field layouts. WriteToFile sorts the list by name
 * and writes every proppant in the fullest eight-field layout through the ProppantType overload.
 * GetProppant looks proppants up by Id or name; an Id falls back to the name and is neither read
 * from nor written to the file.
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
    /// This file contains proppant list that are deatches from DMS v1.xx
    /// </summary>
    [Serializable]
    public class ProppantTableType
    {

        [Serializable]
        public class ProppantType
        {
            public string Name { get; set; }

            /// <summary>
            /// Key of the proppant outside DMS, e.g. the WITSML material reference. The table keys
            /// proppants by name, so a proppant given no Id of its own goes by its name.
            /// </summary>
            public string Id { get { return string.IsNullOrWhiteSpace(id) ? Name : id; } set { id = value; } }
            /// <summary>
            /// Backing value for Id; null or whitespace makes Id return Name. It is not part of the
            /// file format, so after a read every proppant's Id equals its name.
            /// </summary>
            private string id;
            public double SpecificGravity { get; set; }

            /// <summary>
            /// Stays 0 for lines in the 2- and 7-field layouts, which carry no bulk density.
            /// </summary>
            public double BulkDensity { get; set; }
            public double BulkDensityInSelectedUnit { get; set; }

            public double DefaultFactorXC1 { get; set; }
            public double DefaultFactorXC2 { get; set; }
            public double DefaultFactorXC3 { get; set; }
            public double DefaultFactorXC4 { get; set; }
            public double DefaultFactorXC5 { get; set; }

            /// <summary>
            /// Sets every factor to 1.0 and leaves specific gravity and bulk density at 0.
            /// </summary>
            public ProppantType()
            {
                Name = "";
                DefaultFactorXC1 = 1.0;
                DefaultFactorXC2 = 1.0;
                DefaultFactorXC3 = 1.0;
                DefaultFactorXC4 = 1.0;
                DefaultFactorXC5 = 1.0;
            }

            /// <summary>
            /// Parameters follow the eight-field file order: name, specific gravity, bulk density,
            /// then XC1 to XC5.
            /// </summary>
            public ProppantType(string name, double specificGravity, double bulkDansity, double defaultFactorXC1, double defaultFactorXC2, double defaultFactorXC3, double defaultFactorXC4, double defaultFactorXC5)
            {
                Name = name;
                SpecificGravity = specificGravity;
                BulkDensity = bulkDansity;
                DefaultFactorXC1 = defaultFactorXC1;
                DefaultFactorXC2 = defaultFactorXC2;
                DefaultFactorXC3 = defaultFactorXC3;
                DefaultFactorXC4 = defaultFactorXC4;
                DefaultFactorXC5 = defaultFactorXC5;
            }

        }

        public List<ProppantType> Proppants { get; set; }

        public ProppantTableType()
        {
            Proppants = new List<ProppantType>();
        }

        /// <summary>
        /// Reads the table from the file as ReadProppantList does.
        /// </summary>
        public ProppantTableType(string filePath)
        {
            ReadProppantList(filePath);
        }

        /// <summary>
        /// The proppant whose Id is idOrName, else the first one with that name, else null. "-"
        /// finds the no-proppant entry when the table has one.
        /// </summary>
        public ProppantType GetProppant(string idOrName)
        {
            // Because Id falls back to Name, the first search already finds, by name, proppants
            // that have no Id of their own. The second search reaches proppants whose own Id
            // differs from idOrName but whose name matches.
            return Proppants.Find(x => x.Id == idOrName) ?? Proppants.Find(x => x.Name == idOrName);
        }

        public void ReadProppantList(string filePath)
        {
            // The list is replaced before reading, so a missing file gives an empty table.
            Proppants = new List<ProppantType>();


            if (File.Exists(filePath))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(filePath, Encoding.Unicode))
                    {

                        string line;

                        while ((line = sr.ReadLine()) != null)
                        {
                            // Lines starting with // are comments; blank lines and lines the
                            // parser rejects are skipped without notice.
                            if (!line.StartsWith("//") && !String.IsNullOrWhiteSpace(line) && line != "")
                            {
                                if (ConvertProppantParameters(line, out ProppantType proppant))
                                {                                   
                                    Proppants.Add(proppant);
                                }
                            }

                        }

                    }
                }
                catch(Exception ex)
                {
                    // The read error is shown to the user, the proppants read before it stay in
                    // the list, and the list is still sorted below.
                    MessageBox.Show(ex.Message);
                }
            }

            SortList();
        }

        /// <summary>
        /// Sorts in place by name using culture-sensitive comparison, while GetProppant compares
        /// with ordinal equality.
        /// </summary>
        public void SortList()
        {
            if (Proppants != null)
            {
                if (Proppants.Count > 0)
                {

                    Proppants.Sort((ProppantType p1, ProppantType p2) =>
                    {
                        return p1.Name.CompareTo(p2.Name);
                    }
                    );
                }
            }
        }

        public bool WriteToFile(string dstFilepath)
        {

            // Sorting reorders Proppants itself before writing.
            SortList();

            string writeString = "";

            foreach (var prop in Proppants)
            {
                // A null entry adds an empty line, which ReadProppantList skips.
                writeString += ConvertProppantParameters(prop) + Environment.NewLine;
            }
          
            try
            {
                File.WriteAllText(dstFilepath, writeString, Encoding.Unicode);
            }
            catch
            {             
                // Write errors return false without showing a message.
                return false;
            }
            return true;

        }






        /// <summary>
        /// Parses one line into a new ProppantType; on failure proppant is null. The initial -1
        /// values are never read, because the overload below assigns every out value.
        /// </summary>
        public static bool ConvertProppantParameters(string parameters, out ProppantTableType.ProppantType proppant)
        {

            string name ="";
            double specificGravity = -1;
            double bulkDensity = -1;
            double defaultFactorXC1 = -1;
            double defaultFactorXC2 = -1;
            double defaultFactorXC3 = -1;
            double defaultFactorXC4 = -1;
            double defaultFactorXC5 = -1;


            if (ConvertProppantParameters(parameters, out name, out specificGravity, out bulkDensity, out defaultFactorXC1, out defaultFactorXC2,
             out defaultFactorXC3, out defaultFactorXC4, out defaultFactorXC5))
            {
                proppant = new ProppantTableType.ProppantType(name, specificGravity, bulkDensity, defaultFactorXC1, defaultFactorXC2, defaultFactorXC3, defaultFactorXC4, defaultFactorXC5);
                return true;
            }

            proppant = null;
            return false;
        }

        /// <summary>
        /// Accepts four layouts by field count: 2 is name;SG, 3 is name;SG;bulk, 7 is
        /// name;SG;XC1..XC5 and 8 is name;SG;bulk;XC1..XC5. Missing factors become 1.0 and a
        /// missing bulk density becomes 0. Any other count, a blank line or an unconvertible number
        /// returns false. Unlike the fluid parser, this one does not check the name, so an empty
        /// first field still gives a proppant.
        /// </summary>
        public static bool ConvertProppantParameters(string parameters, out string name, out double specificGravity, out double bulkDensity, out double defaultFactorXC1, out double defaultFactorXC2,
            out double defaultFactorXC3, out double defaultFactorXC4, out double defaultFactorXC5)
        {
            name = "";
            // The out values start at neutral defaults; on a false return some may already hold
            // parsed fields, which the wrapper discards.
            specificGravity = 1;
            bulkDensity = 1;
            defaultFactorXC1 = 1.0;
            defaultFactorXC2 = 1.0;
            defaultFactorXC3 = 1.0;
            defaultFactorXC4 = 1.0;
            defaultFactorXC5 = 1.0;

            if (!String.IsNullOrWhiteSpace(parameters))
            {
                string[] prms = parameters.Split(';');

                // Example: "Sand;2.65" gives specific gravity 2.65, bulk density 0 and all factors
                // 1.0.
                if (prms.Length == 2)
                {
                    double specGrv = -1;
                    double XC1 = 1.0;
                    double XC2 = 1.0;
                    double XC3 = 1.0;
                    double XC4 = 1.0;
                    double XC5 = 1.0;

                    name = prms[0];


                    if (!ConvertDouble.TryConvertToDouble(prms[1], out specGrv))
                        return false;

                    specificGravity = specGrv;
                    bulkDensity = 0;
                    defaultFactorXC1 = XC1;
                    defaultFactorXC2 = XC2;
                    defaultFactorXC3 = XC3;
                    defaultFactorXC4 = XC4;
                    defaultFactorXC5 = XC5;
                    return true;
                }
                else if (prms.Length == 3)
                {
                    double specGrv = 1;
                    double bulkDens = 0.0;
                    double XC1 = 1.0;
                    double XC2 = 1.0;
                    double XC3 = 1.0;
                    double XC4 = 1.0;
                    double XC5 = 1.0;

                    name = prms[0];


                    if (!ConvertDouble.TryConvertToDouble(prms[1], out specGrv))
                        return false;

                    if (!ConvertDouble.TryConvertToDouble(prms[2], out bulkDens))
                        return false;


                    specificGravity = specGrv;
                    bulkDensity = bulkDens;
                    defaultFactorXC1 = XC1;
                    defaultFactorXC2 = XC2;
                    defaultFactorXC3 = XC3;
                    defaultFactorXC4 = XC4;
                    defaultFactorXC5 = XC5;
                    return true;
                }
                else if (prms.Length == 7)
                {
                    name = prms[0];

                    double specGrv = 1;
                    double XC1 = 1.0;
                    double XC2 = 1.0;
                    double XC3 = 1.0;
                    double XC4 = 1.0;
                    double XC5 = 1.0;

                    if (!ConvertDouble.TryConvertToDouble(prms[1], out specGrv))
                        return false;

                    if (!ConvertDouble.TryConvertToDouble(prms[2], out XC1))
                        return false;

                    if (!ConvertDouble.TryConvertToDouble(prms[3], out XC2))
                        return false;

                    if (!ConvertDouble.TryConvertToDouble(prms[4], out XC3))
                        return false;

                    if (!ConvertDouble.TryConvertToDouble(prms[5], out XC4))
                        return false;

                    if (!ConvertDouble.TryConvertToDouble(prms[6], out XC5))
                        return false;


                    specificGravity = specGrv;
                    bulkDensity = 0;
                    defaultFactorXC1 = XC1;
                    defaultFactorXC2 = XC2;
                    defaultFactorXC3 = XC3;
                    defaultFactorXC4 = XC4;
                    defaultFactorXC5 = XC5;
                    return true;
                }
                else if (prms.Length == 8)
                {
                    name = prms[0];

                    double specGrv = 1;
                    double bulkDens = 0;
                    double XC1 = 1.0;
                    double XC2 = 1.0;
                    double XC3 = 1.0;
                    double XC4 = 1.0;
                    double XC5 = 1.0;

                    if (!ConvertDouble.TryConvertToDouble(prms[1], out specGrv))
                        return false;

                    if (!ConvertDouble.TryConvertToDouble(prms[2], out bulkDens))
                        return false;


                    if (!ConvertDouble.TryConvertToDouble(prms[3], out XC1))
                        return false;

                    if (!ConvertDouble.TryConvertToDouble(prms[4], out XC2))
                        return false;

                    if (!ConvertDouble.TryConvertToDouble(prms[5], out XC3))
                        return false;

                    if (!ConvertDouble.TryConvertToDouble(prms[6], out XC4))
                        return false;

                    if (!ConvertDouble.TryConvertToDouble(prms[7], out XC5))
                        return false;


                    specificGravity = specGrv;
                    bulkDensity = bulkDens;
                    defaultFactorXC1 = XC1;
                    defaultFactorXC2 = XC2;
                    defaultFactorXC3 = XC3;
                    defaultFactorXC4 = XC4;
                    defaultFactorXC5 = XC5;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Writes the eight-field layout name;SG;bulk;XC1..XC5 with no trailing separator, which
        /// the parser reads for a count of eight. Semicolons in the name become commas to keep the
        /// field count.
        /// </summary>
        public static string ConvertProppantParameters(ProppantType proppant)
        {
            if (proppant == null)
                return "";

            string parameters = proppant.Name.Replace(";",",")+";";
            parameters += Conv(proppant.SpecificGravity) + ";";
            parameters += Conv(proppant.BulkDensity) + ";";
            parameters += Conv(proppant.DefaultFactorXC1) + ";";
            parameters += Conv(proppant.DefaultFactorXC2) + ";";
            parameters += Conv(proppant.DefaultFactorXC3) + ";";
            parameters += Conv(proppant.DefaultFactorXC4) + ";";
            parameters += Conv(proppant.DefaultFactorXC5);

            return parameters;

        }

        /// <summary>
        /// Formats with the current culture and turns decimal commas into dots, in the same way as
        /// the fluid table's Conv.
        /// </summary>
        static string Conv(double val)
        {
            return val.ToString().Replace(",", ".");
        }



    }

}

/*
 * Holds a list of fluids and converts each fluid to and from one semicolon-separated line in a
 * UTF-16 text file. ReadFluidList parses the file line by line through the string overloads of
 * ConvertFluidParameters and drops lines that fail. WriteToFile sorts the list by name and writes
 * one line per fluid through the FluidType overload. A fluid carries either rheology samples over
 * time or friction curves per diameter, chosen by its Description. GetRheologyData interpolates
 * between rheology samples for a given lifetime, and GetFrictionDataIndex finds the curve whose
 * diameter lies within 2 percent of a given one.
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
    /// This file contains fluid list that are deatches from DMS v1.xx
    /// </summary>
    [Serializable]
    public class FluidTableType
    {

        /// <summary>
        /// One rheology sample taken at Time; GetRheologyData interpolates Cp, Np and Kvp between
        /// samples. The empty constructor leaves every value at zero.
        /// </summary>
        [Serializable]
        public class RheologyDataType
        {
            public double Cp { get; set; }
            public double Np { get; set; }
            public double Kvp { get; set; }
            public double Time { get; set; }

            public RheologyDataType()
            {
            }

            public RheologyDataType(double cp, double np, double kvp, double time)
            {
                Cp = cp;
                Np = np;
                Kvp = kvp;
                Time = time;
            }



        }

        /// <summary>
        /// One friction curve for a pipe diameter, given as three points (P1 to P3, each with X and
        /// Y); GetFrictionDataIndex matches curves by Diameter only.
        /// </summary>
        [Serializable]
        public class FrictionDataType
        {
            public double Diameter { get; set; }
            public double P1X { get; set; }
            public double P1Y { get; set; }
            public double P2X { get; set; }
            public double P2Y { get; set; }
            public double P3X { get; set; }
            public double P3Y { get; set; }

            public FrictionDataType()
            {

            }

            public FrictionDataType(double diameter, double p1X, double p1Y, double p2X, double p2Y, double p3X, double p3Y)
            {
                Diameter = diameter;
                P1X = p1X;
                P1Y = p1Y;
                P2X = p2X;
                P2Y = p2Y;
                P3X = p3X;
                P3Y = p3Y;

            }
        }

        /// <summary>
        /// Selects which of a fluid's two lists is written: RheologyData gives an RD line,
        /// FrictionData an FD line.
        /// </summary>
        public enum FluidDescriptions { RheologyData, FrictionData }


          [Serializable]
        public class FluidType
        {
            public string Name { get; set; }
            public double FluidDensity { get; set; }

            /// <summary>
            /// Parsing fills only the list that matches Description and leaves the other null; the
            /// serializer writes only the matching list.
            /// </summary>
            public FluidDescriptions Description { get; set; }
            public List<RheologyDataType> RheologyData { get; set; }
            public List<FrictionDataType> FrictionData { get; set; }



            public double DefaultFactorXA { get; set; }
            public double DefaultFactorXB { get; set; }


            /// <summary>
            /// 2% acceptable diameter tolerance
            /// </summary>
            static double ACCEPTABLE_DIAMETER_TOLERANCE = 0.02;


            /// <summary>
            /// Both lists stay null and Description stays at RheologyData, so GetRheologyData
            /// returns null until a list is set.
            /// </summary>
            public FluidType()
            {
                Name = "";
                DefaultFactorXA = 1.0;
                DefaultFactorXB = 1.0;
            }

            public FluidType(string name, FluidDescriptions description, List<RheologyDataType> rheologyData, List<FrictionDataType> frictionData, double defaultFactorXA, double defaultFactorXB, double fluidDensity)
            {
                Name = name;
                Description = description;
                FrictionData = frictionData;
                RheologyData = rheologyData;
                DefaultFactorXA = defaultFactorXA;
                DefaultFactorXB = defaultFactorXB;
                FluidDensity = fluidDensity;
            }

            /// <summary>
            /// Returns the index of the first curve whose Diameter d satisfies d*0.98 &lt; diameter
            /// &lt; d*1.02, or -1 for a null or empty list or when nothing matches. Example: a
            /// curve at 0.1 matches diameters strictly between 0.098 and 0.102, so 0.098 itself
            /// does not match. When two curves are close enough to overlap, the earlier one in the
            /// list wins.
            /// </summary>
            public static int GetFrictionDataIndex(List<FrictionDataType> frictionData, double diameter)
            {
                if (frictionData == null)
                    return -1;

                if(frictionData.Count == 0)
                    return -1;


                for (int i = 0; i < frictionData.Count; i++)
                {
                    if (diameter > frictionData[i].Diameter * (1.0 - ACCEPTABLE_DIAMETER_TOLERANCE)
                    && diameter < frictionData[i].Diameter * (1.0 + ACCEPTABLE_DIAMETER_TOLERANCE))
                    {
                        return i;
                    }
                }

                return -1;

            }


            /// <summary>
            /// Treats the samples as sorted by ascending Time. A single sample is returned as is,
            /// and a lifetime past the last sample returns that last sample object. Anything else
            /// is interpolated linearly between neighbouring samples into a new object whose Time
            /// is the lifetime. A null list gives null; an empty list reaches index -1 at the clamp
            /// check and throws.
            /// </summary>
            public RheologyDataType GetRheologyData(double fluidLifetime)
            {

                if (RheologyData == null)
                    return null;

                if (RheologyData.Count == 1)
                    return RheologyData[0];


                //Fluid lifetime is greater than longest available fluid life. Then use longest fluid life value
                if (fluidLifetime > RheologyData[RheologyData.Count - 1].Time)
                    return RheologyData[RheologyData.Count-1];

                RheologyDataType r0 = null;
                RheologyDataType r1 = null;

                // The loop stops at the first pair whose upper time is not below the lifetime, so
                // times below the first point extrapolate from the first pair.
                for (int i = 0; i < RheologyData.Count-1; i++)
                {
                    r0 = RheologyData[i];
                    r1 = RheologyData[i + 1];

                    if (fluidLifetime <= r1.Time)
                    {
                        break;
                    }
                }

                // Example: samples at Time 0 with Cp 10 and Time 10 with Cp 20, lifetime 4. The
                // loop stops at that pair and Cp becomes 14; Kvp and Np use the same pair.
                RheologyDataType r = new RheologyDataType();

                r.Cp = GetValueLinear(r0.Time, r0.Cp, r1.Time, r1.Cp, fluidLifetime);
                r.Kvp = GetValueLinear(r0.Time, r0.Kvp, r1.Time, r1.Kvp, fluidLifetime);
                r.Np = GetValueLinear(r0.Time, r0.Np, r1.Time, r1.Np, fluidLifetime);
                r.Time = fluidLifetime;

                return r;


            }
            /// <summary>
            /// Evaluates at x the straight line through (x1, y1) and (x2, y2); an x outside that
            /// span extrapolates. Equal x values would divide by zero, so y1 is returned instead.
            /// </summary>
            private double GetValueLinear(double x1, double y1, double x2, double y2, double x)
            {
                if (x1 == x2)
                    return y1;

                //Slope
                double a = (y1 - y2) / (x1 - x2);
                // Example: (0, 10) and (10, 20) give slope a = 1 and intercept b = 10, so x = 4
                // yields 14.
                double b = y1 - (a * x1);

                return (a * x) + b;

            }





        }

        /// <summary>
        /// ReadFluidList replaces this list object rather than clearing it, so references held to
        /// the old list no longer reflect the table after a read.
        /// </summary>
        public List<FluidType> Fluids { get; set; }


        public FluidTableType()
        {
            Fluids = new List<FluidType>();
        }

        /// <summary>
        /// Reads the table from the file as ReadFluidList does.
        /// </summary>
        public FluidTableType(string filePath)
        {
            // ReadFluidList assigns Fluids itself, so the list exists even when the file is
            // missing.
            ReadFluidList(filePath);
        }

        /// <summary>
        /// The fluid with exactly this name, or null when the table has none.
        /// </summary>
        public FluidType GetFluid(string name)
        {
            return Fluids.Find(x => x.Name == name);
        }

        public void ReadFluidList(string filePath)
        {
            // A missing file leaves the table empty rather than keeping the previous contents.
            Fluids = new List<FluidType>();


            if (File.Exists(filePath))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(filePath, Encoding.Unicode))
                    {

                        string line;

                        while ((line = sr.ReadLine()) != null)
                        {
                            // Lines starting with // are comments; blank lines and lines that fail
                            // to parse are skipped without notice.
                            if (!line.StartsWith("//") && !String.IsNullOrWhiteSpace(line) && line != "")
                            {

                                if (ConvertFluidParameters(line, out FluidType fluid))
                                {
                                    Fluids.Add(fluid);
                                }
                            }

                        }

                    }
                }
                catch(Exception ex)
                {                    
                    // The read error is shown to the user, the fluids read before it stay in the
                    // list, and the list is still sorted below.
                    MessageBox.Show(ex.Message);
                }
            }

            SortList();
        }

        /// <summary>
        /// Sorts Fluids in place by name using culture-sensitive string comparison, while GetFluid
        /// matches names with ordinal equality. A null or empty list is left as it is.
        /// </summary>
        public void SortList()
        {
            if (Fluids != null)
            {
                if (Fluids.Count > 0)
                {

                    Fluids.Sort((FluidType p1, FluidType p2) =>
                    {
                        return p1.Name.CompareTo(p2.Name);
                    }
                    );
                }
            }
        }

        public bool WriteToFile(string dstFilepath)
        {

            // Sorting first changes the order of Fluids itself, not only the order in the file.
            SortList();

            string writeString = "";

            foreach (var fluid in Fluids)
            {
                // A fluid the serializer cannot write, such as one whose selected list is null,
                // still adds an empty line, which ReadFluidList skips.
                writeString += ConvertFluidParameters(fluid) + Environment.NewLine;
            }

            try
            {
                // The whole file is built in memory and written in one call as UTF-16, the
                // encoding ReadFluidList reads.
                File.WriteAllText(dstFilepath, writeString, Encoding.Unicode);
            }
            catch
            {
              return false; //Library file may curruptet, no use of generating error info in GUI
            }

            return true;

        }






        /// <summary>
        /// Parses one line into a new FluidType; on failure fluid is null. The detailed overload
        /// below defines the accepted format.
        /// </summary>
        public static bool ConvertFluidParameters(string parameters, out FluidType fluid)
        {
            string name = "";

            List<RheologyDataType> rheologyData;
            List<FrictionDataType> frictionData;

            FluidDescriptions description = FluidDescriptions.RheologyData;
            double defFXA = 0.0;
            double defFXB = 0.0;
            double fd = 0.0;

            if (ConvertFluidParameters(parameters, out name, out description, out rheologyData, out frictionData, out defFXA, out defFXB, out fd))
            {
                fluid = new FluidType(name, description, rheologyData, frictionData, defFXA, defFXB, fd);
                return true;
            }

            fluid = null;
            return false;
        }



        /// <summary>
        /// Parses one line of the form name;code;XA;XB;density;values..., where code is RD or FD.
        /// RD lines carry groups of four values (Cp, Np, Kvp, Time) and FD lines groups of seven
        /// (Diameter, P1X, P1Y, P2X, P2Y, P3X, P3Y); at least one group is required. A blank line,
        /// blank name, wrong field count, unconvertible number or unknown code returns false. The
        /// out values may then be partly filled, and callers discard them.
        /// </summary>
        public static bool ConvertFluidParameters(string parameters, out string name, out FluidDescriptions description, out List<RheologyDataType> rheologyData, out List<FrictionDataType> frictionData, out double defaultFactorXA, out double defaultFactorXB, out double fluidDensity)
        {


            name = "";
            description = FluidDescriptions.RheologyData;
            rheologyData = null;
            frictionData = null;
            defaultFactorXA = 0;
            defaultFactorXB = 0;
            fluidDensity = 0;


            if (!String.IsNullOrWhiteSpace(parameters))
            {
                string[] prms = parameters.Split(';');

                if (prms.Length < 2)
                    return false;

                name = prms[0];
                if (String.IsNullOrWhiteSpace(name))
                    return false;


                if (prms[1] == "RD")
                {
                    if ((prms.Length < 9))
                        return false;

                    description = FluidDescriptions.RheologyData;

                    // Five header fields plus whole groups of four: 9 fields give one sample and
                    // 13 give two, while 10 to 12 are rejected.
                    if ((prms.Length - 5) % 4 == 0)
                    {
                        if (!ConvertDouble.TryConvertToDouble(prms[2], out defaultFactorXA))
                            return false;

                        if (!ConvertDouble.TryConvertToDouble(prms[3], out defaultFactorXB))
                            return false;

                        if (!ConvertDouble.TryConvertToDouble(prms[4], out fluidDensity))
                            return false;

                        int index = 5;
                        while (index < prms.Length)
                        {
                            double Cp = 0;
                            double Np = 0;
                            double Kvp = 0;
                            double time = 0;

                            if (!ConvertDouble.TryConvertToDouble(prms[index++], out Cp))
                                return false;

                            if (!ConvertDouble.TryConvertToDouble(prms[index++], out Np))
                                return false;

                            if (!ConvertDouble.TryConvertToDouble(prms[index++], out Kvp))
                                return false;

                            if (!ConvertDouble.TryConvertToDouble(prms[index++], out time))
                                return false;


                            if (rheologyData == null)
                                rheologyData = new List<RheologyDataType>();

                            RheologyDataType rd = new RheologyDataType(Cp, Np, Kvp, time);

                            rheologyData.Add(rd);


                        }
                    }
                    else
                    {
                        return false;
                    }


                }
                else if (prms[1] == "FD")
                {
                    if (prms.Length < 12)
                        return false;

                    // With five header fields and groups of seven, 12 fields give one curve and 19
                    // give two.
                    if ((prms.Length - 5) % 7 != 0)
                        return false;

                    description = FluidDescriptions.FrictionData;

                    if (!ConvertDouble.TryConvertToDouble(prms[2], out defaultFactorXA))
                        return false;

                    if (!ConvertDouble.TryConvertToDouble(prms[3], out defaultFactorXB))
                        return false;

                    if (!ConvertDouble.TryConvertToDouble(prms[4], out fluidDensity))
                        return false;

                    int index = 5;
                    while (index < prms.Length)
                    {
                        double dia = 0;
                        double p1x = 0;
                        double p1y = 0;
                        double p2x = 0;
                        double p2y = 0;
                        double p3x = 0;
                        double p3y = 0;

                        if (!ConvertDouble.TryConvertToDouble(prms[index++], out dia))
                            return false;

                        if (!ConvertDouble.TryConvertToDouble(prms[index++], out p1x))
                            return false;

                        if (!ConvertDouble.TryConvertToDouble(prms[index++], out p1y))
                            return false;

                        if (!ConvertDouble.TryConvertToDouble(prms[index++], out p2x))
                            return false;

                        if (!ConvertDouble.TryConvertToDouble(prms[index++], out p2y))
                            return false;

                        if (!ConvertDouble.TryConvertToDouble(prms[index++], out p3x))
                            return false;

                        if (!ConvertDouble.TryConvertToDouble(prms[index++], out p3y))
                            return false;


                        if (frictionData == null)
                            frictionData = new List<FrictionDataType>();

                        FrictionDataType fd = new FrictionDataType(dia, p1x, p1y, p2x, p2y, p3x, p3y);

                        frictionData.Add(fd);


                    }

                }

                // Both lists are null here only when the code is neither RD nor FD, because each
                // branch that gets this far has added at least one group.
                if (rheologyData == null && frictionData == null)
                    return false;
                else
                    return true;


            }
            else
            {
                return false;
            }

        }




        /// <summary>
        /// Writes a fluid as one line in the format the parser reads. A null fluid, a null list for
        /// its Description, or an unknown Description gives an empty string. Semicolons in the name
        /// become commas so the name stays a single field.
        /// </summary>
        public static string ConvertFluidParameters(FluidType fluid)
        {
            if (fluid == null)
                return "";

            string parameters = fluid.Name.Replace(";", ",") + ";";

            switch (fluid.Description)
            {
                case FluidDescriptions.RheologyData:
                    if (fluid.RheologyData == null)
                        return "";

                    // An empty, non-null list writes only the five header fields, a line the
                    // parser rejects for having fewer than nine.
                    parameters += "RD;";

                    //Default Factors
                    parameters += Conv(fluid.DefaultFactorXA) + ";";
                    parameters += Conv(fluid.DefaultFactorXB) + ";";
                    parameters += Conv(fluid.FluidDensity) + ";";


                    for (int i = 0; i < fluid.RheologyData.Count; i++)
                    {
                        parameters += Conv(fluid.RheologyData[i].Cp) + ";";
                        parameters += Conv(fluid.RheologyData[i].Np) + ";";
                        parameters += Conv(fluid.RheologyData[i].Kvp) + ";";
                        parameters += Conv(fluid.RheologyData[i].Time) + ";";
                    }

                    //Remove last separator
                    if (parameters.EndsWith(";"))
                        parameters = parameters.Remove(parameters.Length - 1);

                    return parameters;


                case FluidDescriptions.FrictionData:

                    if (fluid.FrictionData == null)
                        return "";

                    parameters += "FD;";

                    //Default Factors
                    parameters += Conv(fluid.DefaultFactorXA)+ ";";
                    parameters += Conv(fluid.DefaultFactorXB)+ ";";
                    parameters += Conv(fluid.FluidDensity)+ ";";


                    for (int i = 0; i < fluid.FrictionData.Count; i++)
                    {
                        parameters += Conv(fluid.FrictionData[i].Diameter)+ ";";
                        parameters += Conv(fluid.FrictionData[i].P1X)+ ";";
                        parameters += Conv(fluid.FrictionData[i].P1Y)+ ";";
                        parameters += Conv(fluid.FrictionData[i].P2X)+ ";";
                        parameters += Conv(fluid.FrictionData[i].P2Y)+ ";";
                        parameters += Conv(fluid.FrictionData[i].P3X)+ ";";
                        parameters += Conv(fluid.FrictionData[i].P3Y)+ ";";
                    }

                    //Remove last separator
                    if (parameters.EndsWith(";"))
                        parameters = parameters.Remove(parameters.Length - 1);

                    return parameters;


                default:
                    return "";
            }

        }

        /// <summary>
        /// Gives name;XA;XB with a trailing separator, unlike the full line written above; density
        /// and data points are left out.
        /// </summary>
        public static string GetFactorsString(FluidType fluid)
        {
            string parameters = fluid.Name.Replace(";", ",") + ";";

            //Default Factors
            parameters += Conv(fluid.DefaultFactorXA) +  ";";
            parameters += Conv(fluid.DefaultFactorXB) +  ";";

            return parameters;


        }

        /// <summary>
        /// Formats with the current culture and turns decimal commas into dots, so a value written
        /// under a comma-decimal culture as 1,5 becomes 1.5.
        /// </summary>
        static string Conv(double val)
        {
            return val.ToString().Replace(",", ".");
        }




    }

}

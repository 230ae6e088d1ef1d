/*
 * Recognises and parses bookmark names that stand for built-in values rather than plain text. The
 * constructor fills a fixed list of functions and a list of five comparison conditions. The
 * functions are named job fields, which must match a bookmark exactly, and five aggregate keys
 * (MIN, MAX, AVE, FST, LST) flagged as SQL queries, which take a unit and channel and optionally a
 * condition. TryParse matches a bookmark against the function list by prefix and, for the
 * aggregate keys, splits the rest on underscores into a SpecialBookmarkType.
 * CheckIfIsSpecialBookmark is TryParse with the result thrown away.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace dravevo
{
    public class SpecialBookmarks
    {
        /// <summary>
        /// Filled once by the constructor; order matters because TryParse tries entries in this
        /// order and returns on the first one that yields a result.
        /// </summary>
        List<FunctionType> functions = null;
        /// <summary>
        /// Comparison codes accepted in the seventh underscore-separated part of a conditional
        /// aggregate bookmark, matched by exact key.
        /// </summary>
        List<ConditionType> conditions = null;

        /// <summary>
        /// Only Description depends on the dictionary, each taken through Translate with a fixed
        /// lookup name; every Key and flag is fixed here.
        /// </summary>
        public SpecialBookmarks(dct.LngDictionary dictionary)
        {

            #region "Create functions list"

            functions = new List<FunctionType>();
            // Entries with IsComplete set must equal the bookmark in full; the customer, job
            // start/end and position entries also set CanEdit and CanBeProperty.
            functions.Add(new FunctionType() { Key = CUSTOMER_NAME, Description = dictionary.Translate("CustomerName"), IsComplete = true, CanEdit = true, CanBeProperty = true });
            functions.Add(new FunctionType() { Key = CUSTOMER_ADDRESS, Description = dictionary.Translate("CustomerAddress"), IsComplete = true, CanEdit = true, CanBeProperty = true });
            functions.Add(new FunctionType() { Key = CUSTOMER_CONTACTS, Description = dictionary.Translate("CustomerContacts"), IsComplete = true, CanEdit = true, CanBeProperty = true });
            // The job start and end entries are the only ones flagged IsDateTime.
            functions.Add(new FunctionType() { Key = JOB_START, Description = dictionary.Translate("JobStart"), IsComplete = true, CanEdit = true, IsDateTime = true, CanBeProperty = true });
            functions.Add(new FunctionType() { Key = JOB_END, Description = dictionary.Translate("JobEnd"), IsComplete = true, CanEdit = true, IsDateTime = true, CanBeProperty = true });
            // From here through the density factor entry, CanEdit stays false and CanBeProperty is
            // false.
            functions.Add(new FunctionType() { Key = JOB_NAME, Description = dictionary.Translate("JobName"), IsComplete = true, CanBeProperty = false });
            functions.Add(new FunctionType() { Key = SURFACE_VOLUME, Description = dictionary.Translate("SurfaceVolume"), IsComplete = true, CanBeProperty = false });
            functions.Add(new FunctionType() { Key = WELLBORE_INITIAL_FLUID, Description = dictionary.Translate("WellboreInitialFluid"), IsComplete = true, CanBeProperty = false });
            functions.Add(new FunctionType() { Key = CLOSURE_PRESSURE, Description = dictionary.Translate("ClosurePressure"), IsComplete = true, CanBeProperty = false });
			functions.Add(new FunctionType() { Key = CONTROL_POINT_MD, Description = dictionary.Translate("ControlPointMD"), IsComplete = true, CanBeProperty = false });
            functions.Add(new FunctionType() { Key = INJECTION_ZONE_BHC, Description = dictionary.Translate("InjectionZone"), IsComplete = true, CanBeProperty = false });
            functions.Add(new FunctionType() { Key = PROPPANT_SG_BHC, Description = dictionary.Translate("ProppantSG"), IsComplete = true, CanBeProperty = false });
            functions.Add(new FunctionType() { Key = PACKER_MD, Description = dictionary.Translate("PackerDepth_MD"), IsComplete = true, CanBeProperty = false });
			functions.Add(new FunctionType() { Key = ANNULUS_PRESSURE_SIM, Description = dictionary.Translate("AnnulusPressure_Simulation"), IsComplete = true, CanBeProperty = false });
			functions.Add(new FunctionType() { Key = PROPPANT_CORRECTION, Description = dictionary.Translate("ProppantConcentrationCorrection"), IsComplete = true, CanBeProperty = false });
			functions.Add(new FunctionType() { Key = PROPP_CONC_DENS_TRESHOLD, Description = dictionary.Translate("Propp_Conc_Dens_Threshold"), IsComplete = true, CanBeProperty = false });
			functions.Add(new FunctionType() { Key = PROPP_CONC_DENS_FACTOR, Description = dictionary.Translate("Propp_Conc_Dens_Factor"), IsComplete = true, CanBeProperty = false });
            functions.Add(new FunctionType() { Key = POSITION_LATITUDE, Description = dictionary.Translate("Position_Latitude"), IsComplete = true, CanEdit = true, CanBeProperty = true });
            functions.Add(new FunctionType() { Key = POSITION_LONGITUDE, Description = dictionary.Translate("Position_Longitude"), IsComplete = true, CanEdit = true, CanBeProperty = true });
            functions.Add(new FunctionType() { Key = POSITION_ACCURACY, Description = dictionary.Translate("Position_Accuracy"), IsComplete = true, CanEdit = true, CanBeProperty = true });

            // These five leave IsComplete false, which sends them through the underscore-splitting
            // branch of TryParse instead of the exact-length check; they are the only entries with
            // IsSQLQuery set.
            functions.Add(new FunctionType() { Key = "MIN", Description = dictionary.Translate("MinimumValue"), IsSQLQuery = true, CanEdit = true, CanBeProperty = false });
            functions.Add(new FunctionType() { Key = "MAX", Description = dictionary.Translate("MaximumValue"), IsSQLQuery = true, CanEdit = true, CanBeProperty = false });
            functions.Add(new FunctionType() { Key = "AVE", Description = dictionary.Translate("Average"), IsSQLQuery = true, CanEdit = true, CanBeProperty = false });
            functions.Add(new FunctionType() { Key = "FST", Description = dictionary.Translate("FirstValue"), IsSQLQuery = true, CanEdit = true, CanBeProperty = false });
            functions.Add(new FunctionType() { Key = "LST", Description = dictionary.Translate("LastValue"), IsSQLQuery = true, CanEdit = true, CanBeProperty = false });
            #endregion

            #region "Create condition list"
            conditions = new List<ConditionType>();
            // Description holds the operator symbol itself and is not translated.
            conditions.Add(new ConditionType { Key = "EQ", Description = "=" });
            conditions.Add(new ConditionType { Key = "GR", Description = ">" });
            conditions.Add(new ConditionType { Key = "SM", Description = "<" });
            conditions.Add(new ConditionType { Key = "GE", Description = ">=" });
            conditions.Add(new ConditionType { Key = "SE", Description = "<=" });
            #endregion

        }

        /// <summary>
        /// Returns the live list, not a copy, so adding or removing entries through it changes what
        /// TryParse accepts.
        /// </summary>
        public List<FunctionType> Functions
        {
            get
            {
                return functions;
            }
        }

        /// <summary>
        /// Also the live list that TryParse searches for condition codes.
        /// </summary>
        public List<ConditionType> Conditions
        {
            get
            {
                return conditions;
            }
        }

        /// <summary>
        /// True exactly when TryParse succeeds; the parsed object is discarded.
        /// </summary>
        public bool CheckIfIsSpecialBookmark(string bookmark)
        {
            SpecialBookmarkType tmp;
            if (TryParse(bookmark, out tmp))
            {
                return true;
            }
            else
                return false;           
        }

        /// <summary>
        /// Walks the functions in list order and tries each one whose Key is a prefix of the
        /// bookmark; a candidate that does not fit falls through to the next, and false comes only
        /// after all are tried. The bookmark must not be null, since StartsWith is called on it. On
        /// false, specialBookmark may still hold a partly filled object from the last candidate
        /// tried, so callers should test the return value, not the out value.
        /// </summary>
        public bool TryParse(string bookmark, out SpecialBookmarkType specialBookmark)
        {
            specialBookmark = null;

            foreach (FunctionType function in functions)
            {
                // Prefix test only: for the aggregate keys, text joined to the key before the
                // first underscore, as in MAXX_u_1, still matches MAX, since parts[0] is not
                // compared again.
                if (bookmark.StartsWith(function.Key))
                {
                    specialBookmark = new SpecialBookmarkType();

                    specialBookmark.Function = function;

                    if (function.IsComplete)
                    {
                        // A longer bookmark such as Job_Start_2 fails this check and the loop
                        // moves on to later entries rather than returning false here.
                        if (bookmark.Length == function.Key.Length)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Without an underscore, an aggregate key such as a bare MAX is not
                        // accepted and the loop continues.
                        if (bookmark.Contains("_"))
                        {
                            // Splits on every underscore, so a unit that itself contains an
                            // underscore shifts every later part.
                            string[] parts = bookmark.Split("_".ToArray<char>());

                            // Simple form KEY_unit_channel: AVE_abc_2 gives Unit1 abc and
                            // ChannelNumber1 2; a channel that is not an integer or is below 1
                            // fails, and a part count other than 3 or 8 falls through to the next
                            // entry.
                            if (parts.Length == 3)
                            {
                                specialBookmark.Unit1 = parts[1];
                                int unitNumber1;
                                if (!Int32.TryParse(parts[2], out unitNumber1))
                                {
                                    return false;
                                }
                                // Stored before the range check, so a rejected bookmark can leave
                                // a channel below 1 in the out object.
                                specialBookmark.ChannelNumber1 = unitNumber1;
                                if (unitNumber1 < 1)
                                {
                                    return false;
                                }

                                return true;
                            }
                            else if (parts.Length == 8)
                            {
                                // Conditional form KEY_unit1_channel1_x_unit2_channel2_COND_value,
                                // whose fourth part is never read; MAX_a_3_x_b_4_GE_12d5 gives
                                // Unit1 a, ChannelNumber1 3, Unit2 b, ChannelNumber2 4, Condition
                                // GE and Value from 12.5.
                                specialBookmark.Unit1 = parts[1];
                                int unitNumber1 = 1;
                                if (!Int32.TryParse(parts[2], out unitNumber1))
                                {
                                    return false;
                                }
                                if (unitNumber1 < 1)
                                {
                                    return false;
                                }
                                specialBookmark.ChannelNumber1 = unitNumber1;
                                // Marks that the second channel, condition and value are filled;
                                // in the simple form it stays false and those members keep their
                                // defaults.
                                specialBookmark.Where = true;

                                specialBookmark.Unit2 = parts[4];
                                int unitNumber2 = 1;
                                if (!Int32.TryParse(parts[5], out unitNumber2))
                                {
                                    return false;
                                }
                                specialBookmark.ChannelNumber2 = unitNumber2;
                                if (unitNumber2 < 1)
                                {
                                    return false;
                                }

                                int conditionIndex = -1;                                
                                // Exact, case-sensitive match on Key, so ge or an operator symbol
                                // such as >= is rejected.
                                conditionIndex = conditions.FindIndex(x => x.Key == parts[6]);
                                if (conditionIndex == -1)
                                {
                                    return false;
                                }
                                specialBookmark.Condition = conditions[conditionIndex];

                                double value;
                                // Every letter d becomes a dot, so 0d75 is passed as 0.75; what
                                // the conversion then accepts is up to ConvertDouble.
                                if (!ConvertDouble.TryConvertToDouble(parts[7].Replace("d", "."), out value))
                                {
                                    return false;
                                }
                                specialBookmark.Value = value;

                                return true;
                            }
                        }
                    }
                }
            }

            // Reached when no entry is a prefix of the bookmark, or every prefix candidate failed
            // its length, part-count or value test.
            return false;
        }

        #region "Const"
        /// <summary>
        /// Several of these keys contain underscores, but their entries are IsComplete, so they are
        /// matched by whole length and never split.
        /// </summary>
        public static string CUSTOMER_NAME = "Customer_Name";
        public static string CUSTOMER_ADDRESS = "Customer_Address";
        public static string CUSTOMER_CONTACTS = "Customer_Contacts";
        public static string JOB_NAME = "Job_Name";
        public static string JOB_START = "Job_Start";
        public static string JOB_END = "Job_End";
        public static string SURFACE_VOLUME = "Surface_Volume";
        public static string WELLBORE_INITIAL_FLUID = "Wellbore_Initial_Fluid";
        public static string CLOSURE_PRESSURE = "Closure_Pressure";
		public static string CONTROL_POINT_MD = "Control_Point_MD";
		public static string INJECTION_ZONE_BHC = "Injection_Zone_BHC";
		public static string PROPPANT_SG_BHC = "Proppant_SG_BHC";
        public static string PACKER_MD = "Packer_MD";
		public static string ANNULUS_PRESSURE_SIM = "Annulus_Pressure_Sim";
		public static string PROPPANT_CORRECTION = "Proppant_Correction";
		public static string PROPP_CONC_DENS_TRESHOLD = "Propp_Conc_Dens_Threshold";
		public static string PROPP_CONC_DENS_FACTOR = "Propp_Conc_Dens_Factor";
        public static string POSITION_LATITUDE = "Position_Latitude";
        public static string POSITION_LONGITUDE = "Position_Longitude";
        public static string POSITION_ACCURACY = "Position_Accuracy";
        // Job property keys of a job made from the cloud jobs planner: the planner item id and the
        // planner stage (zone, counted from 1) the job pumps.
        public static string JOBPLANNER_ID = "JobPlanner_Id";
        /// <summary>
        /// Neither job planner key is in the functions list, so TryParse and
        /// CheckIfIsSpecialBookmark do not recognise them.
        /// </summary>
        public static string JOBPLANNER_STAGE = "JobPlanner_Stage";
        #endregion

        #region "Classes"
        /// <summary>
        /// One entry of the functions list: Key is the bookmark prefix and Description the
        /// translated label; of the flags, only IsComplete is read in this class, to choose between
        /// exact matching and splitting.
        /// </summary>
        public class FunctionType
        {
            /// <summary>
            /// Every flag starts false, so an entry is parsed as an aggregate-style bookmark unless
            /// IsComplete is set explicitly.
            /// </summary>
            public FunctionType()
            {
                IsComplete = false;
                CanEdit = false;
                IsDateTime = false;
                IsSQLQuery = false;
                CanBeProperty = false;
            }

            public String Key { get; set; }
            public String Description { get; set; }
            public bool IsComplete { get; set; }
            public bool CanEdit { get; set; }
            public bool IsDateTime { get; set; }
            public bool IsSQLQuery { get; set; }
            public bool CanBeProperty { get; set; }
        }

        /// <summary>
        /// Key is the code written in a bookmark, Description the operator symbol it stands for.
        /// </summary>
        public class ConditionType
        {
            public String Key { get; set; }
            public String Description { get; set; }
        }

        /// <summary>
        /// Result of TryParse: for exact field bookmarks only Function is set; for aggregate keys,
        /// the first unit and channel too, plus the second unit and channel with a condition and
        /// value when Where is true.
        /// </summary>
        public class SpecialBookmarkType
        {
            public FunctionType Function { get; set; }
            public String Unit1 { get; set; }
            /// <summary>
            /// At least 1 whenever TryParse returned true for an aggregate bookmark.
            /// </summary>
            public int ChannelNumber1 { get; set; }
            public bool Where { get; set; }
            public String Unit2 { get; set; }
            public int ChannelNumber2 { get; set; }
            public ConditionType Condition { get; set; }
            public double Value { get; set; }
        }


        #endregion
    }
}

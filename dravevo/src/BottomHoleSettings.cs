/*
 * Holds the bottom-hole view settings: colour-bar scales, flags that choose how values are sourced
 * or calculated, smoothing and filter levels, and a nested set of display units. The constructor
 * sets the default flags and calls InitColorBars(1), which the single-bar wrapper properties
 * barBolors, Minimum and Maximum depend on because they always index bar 0. Units starts either
 * from mutable static calculation units or from a UnitConverter's defaults. The static helpers
 * GetMode, GetFileName and FileIsWithWellboreViewSettings map between Mode values, numbers and
 * file-name prefixes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using dct;

namespace dravevo
{
    /// <summary>
    /// The attribute also sits on each nested type, so serializers that honour it walk the whole
    /// graph, including private backing fields such as recalculationResolution.
    /// </summary>
    [Serializable]
    public class BottomHoleSettings
    {
        /// <summary>
        /// One colour scale: an ordered colour array plus the value range it spans; nothing here
        /// checks that Minimum is below Maximum or that the array is non-empty.
        /// </summary>
        [Serializable]
        public class BarColorsSettings
        {
            public SerializedColor[] BarBolors { get; set; }
            public double Minimum { get; set; }
            public double Maximum { get; set; }
        }

        /// <summary>
        /// Left null until assigned; users must check for null.
        /// </summary>
        public List<ChannelViewType> channelsToDisplay;

        /// <summary>
        /// Field initializers run before the constructor body, so InitColorBars(1) in the
        /// constructor finds this list empty and adds exactly one bar.
        /// </summary>
        public List<BarColorsSettings> barsColorSettings = new List<BarColorsSettings>();

        /// <summary>
        /// GetMode and FileIsWithWellboreViewSettings both enumerate these members, so a new member
        /// changes their results.
        /// </summary>
        public enum Mode
        {
            none = 0,
            bhc = 1

        }
        /// <summary>
        /// Maps a position in enum declaration order to a Mode, so 0 is none and 1 is bhc; any
        /// other number falls back to none.
        /// </summary>
        public static Mode GetMode(int modeNumber)
        {
            // i counts positions in the array Enum.GetValues returns, which is sorted by
            // underlying value; here that gives 1 -> bhc, and a negative number never matches and
            // reaches the fallback.
            int i = 0;
            foreach (var mode in Enum.GetValues(typeof(Mode)))
            {
                if (i == modeNumber)
                    return (Mode)mode;
                i++;
            }
            return Mode.none;
        }

        public int ColorThemeInt { get; set; }
        /// <summary>
        /// This is the only flag defaulted by an auto-property initializer; the other true defaults
        /// are set in the constructor.
        /// </summary>
        public bool ColorsBasedOnStageNumber { get; set; } = true;

        public string VolumeUnit { get; set; }
        public bool lockCreatingData { get; set; }
        public int activeConcentrationIndex = 0;

        /// <summary>
        /// The constructor sets this true and ProppantConcFromSlurryDensity false; nothing in this
        /// class keeps the two exclusive.
        /// </summary>
        public bool ProppantConcFromPumpingSchedule { get; set; }

        public bool ProppantConcFromSlurryDensity { get; set; }
   
        public bool FlowRateFromSlurryTotal { get; set; }

        public bool StageFromPumpingSchedule { get; set; }

        public bool DoNotGenerateEvents { get; set; }
        public bool CalculateSlurryDensity { get; set; }

        public bool ShowAnnotation { get; set; }

        public int FluidTableFilter { get; set;  }

        /// <summary>
        /// Defaults to 10; a negative value is stored and returned unchanged, because the getter
        /// only replaces zero.
        /// </summary>
        int recalculationResolution = 10;
        /// <summary>
        /// A stored zero is changed to 1 on read, so callers never get a zero resolution.
        /// </summary>
        public int RecalculationResolution
        {
            get {
                // The 1 is written back into the field, so a zero read once stays 1 and is what
                // gets stored later.
                if (recalculationResolution == 0)
                    recalculationResolution = 1;
                return recalculationResolution; 
            }
            set { recalculationResolution = value;}
        }


        /// <summary>
        /// Unlike RecalculationResolution, this setter and BHPSmothingLevel accept zero or negative
        /// values without adjustment.
        /// </summary>
        int derivativesSmothingLevel = 10;
        public int DerivativesSmothingLevel 
        {
            get { return derivativesSmothingLevel; }
            set { derivativesSmothingLevel = value; }
        }

        /// <summary>
        /// Defaults to 10, the same starting level as the other two smoothing and resolution
        /// values.
        /// </summary>
        int bhpSmothingLevel = 10;
        public int BHPSmothingLevel
        {
            get { return bhpSmothingLevel; }
            set { bhpSmothingLevel = value; }
        }




 
  

        public bool CalculateProppantTotal { get; set; }

        public bool UseConstantAnnullusPressure { get; set; }

        /// <summary>
        /// Setting 0 here matches the int default, so the value is the same whether or not the
        /// constructor runs.
        /// </summary>
        public int IgnoreSlurryTotalResetLevel { get; set; }


        /// <summary>
        /// Not set in the constructor, so it starts at 0.
        /// </summary>
        public int JobSimulationSampling { get; set; }
        /// <summary>
        /// Null until assigned, unlike the other lists.
        /// </summary>
        public List<ChannelPropertiesType>  visibleChannelsProperties = null;
        /// <summary>
        /// Per-channel display entry: a name, whether it is shown, and its unit string.
        /// </summary>
        [Serializable]
        public class ChannelPropertiesType
        {
            public string Name { get; set; }
            public bool Visibility { get; set; }
            public string Unit { get; set; }
        }

        /// <summary>
        /// These wrappers act on the first colour bar set, so barsColorSettings must hold at least
        /// one entry; the constructor ensures this.
        /// </summary>
        public SerializedColor[] barBolors
        { get { return barsColorSettings[0].BarBolors; } set { barsColorSettings[0].BarBolors = value; } }
        /// <summary>
        /// If barsColorSettings is ever emptied, these wrappers throw ArgumentOutOfRangeException
        /// from the list indexer.
        /// </summary>
        public double Minimum { get { return barsColorSettings[0].Minimum; }
                                set { barsColorSettings[0].Minimum = value; } }

        public double Maximum { get { return barsColorSettings[0].Maximum; }
                                set { barsColorSettings[0].Maximum = value; } }

        /// <summary>
        /// Created with the parameterless constructor, so every unit starts at its CALC_ value.
        /// </summary>
        public Units units = new Units();
        /// <summary>
        /// Display units chosen by the user; the CALC_ constants are the units used in calculation,
        /// and defaults fall back to them.
        /// </summary>
        [Serializable]
        public class Units
        {

            /// <summary>
            /// Each property below is filled by LoadDefaultUnits from a CALC_ constant; several
            /// share one constant, for example both volume units take CALC_VOLUME_UNIT.
            /// </summary>
            public string DepthLengthUnit                {  get; set; }

       
            public string InnerDiameterUnit              {  get; set; }

      
            public string PerforationDiameterUnit        {  get; set; }

    
            public string VolumeFlowRateUnit             { get; set;  }

            public string VolumeFlowRateAdditivesUnit    { get; set; }

     
            public string PressureLossUnit               {  get; set; }

     
            public string PolymerConcentrationUnit       {  get; set; }

       
            public string ViscosityConsistencyIndexUnit  {  get; set; }

      
            public string DensityUnit                    { get; set;  }

    
            public string VolumeUnit                     {  get; set; }

      
            public string VolumeAdditivesUnit            { get; set;  }

        
            public string PressureUnit                   { get; set;  }

                   
            public string PressureDerivativeUnit         { get; set;  }

       
            public string ProppantConcentrationUnit      {  get; set; }

       
            public string LinearWeightUnit               {  get; set; }

    
            public string VelocityUnit                   {  get; set; }
            /// <summary>
            /// The CALC_ members are mutable statics shared by every instance; changing one affects
            /// all later default Units.
            /// </summary>
            public static string CALC_DEPTH_LEGTH_UNIT = "m";


            public static string CALC_INNER_DIAMETER_UNIT = "m";


            public static string CALC_PERFORATION_DIAMETER_UNIT = "m";


            /// <summary>
            /// Flow rate is calculated per minute, not per second.
            /// </summary>
            public static string CALC_VOLUME_FLOW_RATE_UNIT = "m³/min";


            public static string CALC_PRESSURE_LOSS_UNIT = "bar/m";


            public static string CALC_POLYMER_CONCENTRATION_UNIT = "kg/m³";


            public static string CALC_VISCOSITY_CONS_INDEX_UNIT = "Pa*s^n";


            public static string CALC_DENSITY_UNIT = "kg/m³";


            public static string CALC_VOLUME_UNIT = "m³";


            public static string CALC_PRESSURE_UNIT = "bar";

            public static string CALC_PROPPANT_CONC_UNIT = "kg/m³";

            public static string CALC_LINEAR_WEIGHT_UNIT = "kg/m";


            public static string CALC_VELOCITY_UNIT = "m/s";
            /// <summary>
            /// From here each display property sits next to the CALC_ constant it defaults to.
            /// </summary>
            public string ShearRate { get; set; }
            public static string CALC_SHEAR_RATE = "1/s";
            public string Viscosity { get; set; }
            public static string CALC_VISCOSITY = "cP";
            public string SpecificGravity { get; set; }
            public static string CALC_SPECIFIC_GRAVITY = "kg/m³";
            public string Weight { get; set; }
            public static string CALC_WEIGHT = "kg";
            /// <summary>
            /// Density and BulkDensity have no constant of their own; LoadDefaultUnits gives them
            /// CALC_MASS_CONCENTRATION.
            /// </summary>
            public string Density { get; set; }
            public string BulkDensity { get; set; }
            public string AdditivesMassConcentration { get; set; }
            public static string CALC_MASS_CONCENTRATION = "kg/m³";
            public string VolumeConcentration { get; set; }
            public static string CALC_VOLUME_CONCENTRATION = "l/m³";
            public string MassFlowRate { get; set; }
            public string MassFlowRateAdditives { get; set; }
            public static string CALC_MASS_FLOW_RATE = "kg/min";


            /// <summary>
            /// Pressure change per minute, matching the per-minute flow rate unit.
            /// </summary>
            public static string CALC_PRESSURE_DERIVATIVE_UNIT = "bar/min";
            /// <summary>
            /// The parameterless constructor uses the calculation units, so a new or deserialized
            /// instance has no null unit.
            /// </summary>
            public Units()
            {
                // The statics are read only at construction, so changing a CALC_ value later
                // leaves already built instances unchanged.
                LoadDefaultUnits();
            }
            
            /// <summary>
            /// Takes each default from the converter by quantity name; the same names, for example
            /// "density", feed several fields.
            /// </summary>
            public Units(UnitConverter unitConverter)
            {
                // This constructor does not call LoadDefaultUnits; each field takes whatever
                // GetDefaultUnit returns for its quantity name, with no fallback to the CALC_
                // values.
                DepthLengthUnit = unitConverter.GetDefaultUnit("length");
                InnerDiameterUnit = unitConverter.GetDefaultUnit("length");
                PerforationDiameterUnit = unitConverter.GetDefaultUnit("length");
                VolumeFlowRateUnit = unitConverter.GetDefaultUnit("volume flow rate");
                VolumeFlowRateAdditivesUnit = unitConverter.GetDefaultUnit("volume flow rate");
                PressureLossUnit = unitConverter.GetDefaultUnit("pressure loss");
                PolymerConcentrationUnit = unitConverter.GetDefaultUnit("density");
                ViscosityConsistencyIndexUnit = unitConverter.GetDefaultUnit("viscometer consistency index");
                DensityUnit = unitConverter.GetDefaultUnit("density");
                VolumeUnit = unitConverter.GetDefaultUnit("volume");
                VolumeAdditivesUnit = unitConverter.GetDefaultUnit("volume");
                PressureUnit = unitConverter.GetDefaultUnit("pressure");
                ProppantConcentrationUnit = unitConverter.GetDefaultUnit("density");
                LinearWeightUnit = unitConverter.GetDefaultUnit("linear mass");
                ShearRate = unitConverter.GetDefaultUnit("shear rate");
                Viscosity = unitConverter.GetDefaultUnit("viscosity");
                VelocityUnit = unitConverter.GetDefaultUnit("speed");
                SpecificGravity = unitConverter.GetDefaultUnit("");
                Weight = unitConverter.GetDefaultUnit("weight and mass");
                Density = unitConverter.GetDefaultUnit("density");
                BulkDensity = unitConverter.GetDefaultUnit("density");
                AdditivesMassConcentration = unitConverter.GetDefaultUnit("density");
                VolumeConcentration = unitConverter.GetDefaultUnit("volume concentration");
                MassFlowRate = unitConverter.GetDefaultUnit("mass flow rate");
                MassFlowRateAdditives = unitConverter.GetDefaultUnit("mass flow rate");
                PressureDerivativeUnit = unitConverter.GetDefaultUnit("pressure derivative");
            }

            /// <summary>
            /// Assigns every one of the 26 unit properties, so no property keeps its null default.
            /// </summary>
            private void LoadDefaultUnits()
            {
                DepthLengthUnit = CALC_DEPTH_LEGTH_UNIT;
                InnerDiameterUnit = CALC_INNER_DIAMETER_UNIT;
                PerforationDiameterUnit = CALC_PERFORATION_DIAMETER_UNIT;
                VolumeFlowRateUnit = CALC_VOLUME_FLOW_RATE_UNIT;
                VolumeFlowRateAdditivesUnit = CALC_VOLUME_FLOW_RATE_UNIT;
                PressureLossUnit = CALC_PRESSURE_LOSS_UNIT;
                PolymerConcentrationUnit = CALC_POLYMER_CONCENTRATION_UNIT;
                ViscosityConsistencyIndexUnit = CALC_VISCOSITY_CONS_INDEX_UNIT;
                DensityUnit = CALC_DENSITY_UNIT;
                VolumeUnit = CALC_VOLUME_UNIT;
                VolumeAdditivesUnit = CALC_VOLUME_UNIT;
                PressureUnit = CALC_PRESSURE_UNIT;
                ProppantConcentrationUnit = CALC_PROPPANT_CONC_UNIT;
                LinearWeightUnit = CALC_LINEAR_WEIGHT_UNIT;
                ShearRate = CALC_SHEAR_RATE;
                Viscosity = CALC_VISCOSITY;
                VelocityUnit = CALC_VELOCITY_UNIT;
                SpecificGravity = CALC_SPECIFIC_GRAVITY  ;
                Weight = CALC_WEIGHT;
                Density = CALC_MASS_CONCENTRATION;
                BulkDensity = CALC_MASS_CONCENTRATION;
                AdditivesMassConcentration = CALC_MASS_CONCENTRATION;
                VolumeConcentration = CALC_VOLUME_CONCENTRATION;
                MassFlowRate = CALC_MASS_FLOW_RATE;
                MassFlowRateAdditives = CALC_MASS_FLOW_RATE;
                PressureDerivativeUnit = CALC_PRESSURE_DERIVATIVE_UNIT;

            }


        }

        /// <summary>
        /// Volume defaults to cubic metres and one default colour bar, a five-colour scale from 0
        /// to 1500.
        /// </summary>
        public BottomHoleSettings()
        {
            // This VolumeUnit is separate from units.VolumeUnit; both start as cubic metres but
            // changing one does not change the other.
            VolumeUnit = "m³";
            // Guarantees index 0 exists for the barBolors, Minimum and Maximum wrappers.
            InitColorBars(1);
            ProppantConcFromPumpingSchedule = true;
            FlowRateFromSlurryTotal = true;
            StageFromPumpingSchedule = true;
            CalculateSlurryDensity = true;
            ShowAnnotation = true;
            CalculateProppantTotal = true;
            UseConstantAnnullusPressure = true;
            ProppantConcFromSlurryDensity = false;
            IgnoreSlurryTotalResetLevel = 0;
        }

        /// <summary>
        /// Only adds missing bars and never removes any; existing bars keep their settings.
        /// </summary>
        public void InitColorBars(int numberOfColorBar)
        {
            // Compares against the current count, so a zero or negative argument adds nothing; for
            // example, Count 1 and an argument of 3 add two bars.
            while (barsColorSettings.Count < numberOfColorBar)
            {
                // Each added bar gets its own new colour array, so editing one bar's colours never
                // changes another.
                barsColorSettings.Add(new BarColorsSettings()
                {
                    BarBolors = new SerializedColor[]
                    { (SerializedColor)System.Windows.Media.Colors.DarkBlue,
                      (SerializedColor)System.Windows.Media.Colors.Blue,
                      (SerializedColor)System.Windows.Media.Colors.Lime,
                      (SerializedColor)System.Windows.Media.Colors.Yellow,
                      (SerializedColor)System.Windows.Media.Colors.Red },
                    Minimum = 0.0,
                    Maximum = 1500.0
                });
            }
        }




        /// <summary>
        /// Names a file by mode plus process id, for example "bhc1234"; Mode.none gets an empty
        /// string.
        /// </summary>
        public static string GetFileName(Mode modeView, int processId)
        {
            // ToString gives the member name, so process id 0 yields "bhc0";
            // FileIsWithWellboreViewSettings relies on that.
            if (modeView == Mode.bhc)
                return Mode.bhc.ToString() + processId.ToString();
       
            return "";
        }

        /// <summary>
        /// Checks whether the name starts with the first three characters of a mode's file name,
        /// for example "bhc"; modes with names of three characters or fewer, including none, are
        /// never matched.
        /// </summary>
        public static bool FileIsWithWellboreViewSettings(string filename)
        {
            // Each mode's name is built with id 0, so bhc gives "bhc0", four characters, and its
            // first three, "bhc", become the prefix tested.
            foreach (var mode in Enum.GetValues(typeof(Mode)))
            {
                string fileStart = GetFileName((Mode)mode, 0);
                // Skips the empty name from Mode.none, so only bhc can match; the StartsWith test
                // is case-sensitive, so "BHC1234" is not matched.
                if (fileStart.Length > 3)
                {
                    if (filename.StartsWith(fileStart.Remove(3)))
                        return true;
                }

            }
            return false;
        }
        /// <summary>
        /// These filter levels and FluidTableFilter are not set in the constructor and start at 0.
        /// </summary>
        public int  FlowrateFilter { get; set; }

        public int ProppantConcentrationFilter { get; set; }

        public int SurfacePressureFilter { get; set; }

        public int AnnulusPressureFilter { get; set; }

        public int SlurryDensityFilter { get; set; }
    }
}

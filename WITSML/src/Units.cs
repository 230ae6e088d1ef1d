/*
 * Builds DmsWitsmlUnit pairs that link the internal calculation units (the
 * dravevo.BottomHoleSettings.Units constants) to WITSML 2.0 reference-data units, and converts
 * values with them. For outgoing values, GetUnit(UnitGroups) picks the metric or imperial table
 * from UnitSystem, which sets UnitOut and the WITSML enum member, and then sets UnitIn from
 * GetDmsUnit, so the pair converts from calculation unit to the chosen system. Incoming values run
 * the other way: WitsmlToDmsUnit reads the unit text of a WITSML object, Normalize tidies it, and
 * the case-insensitive UnitMap turns it into a converter unit name. That name becomes UnitIn, and
 * the group's calculation unit becomes UnitOut. The only shared state is the converter and
 * UnitSystem, and both are read again on each call.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Energistics.DataAccess.WITSML200;
using Energistics.DataAccess.WITSML200.ReferenceData;
using dravevo;
using WITSML.enums;

namespace WITSML
{
    /// <summary>
    /// The information will containt an imperial and a metric converter. The desired conversion should
    /// be retrieved from the Units helper class. It has actually within it the dmsconverter and takes care
    /// of the witsml conversion
    /// </summary>

    public class Units
    {
        /// <summary>
        /// Chooses the target table for GetUnit(group), WitsmlUnit and Convert(value, group). It is
        /// read on every call, so changing it later changes the units of later results without
        /// rebuilding anything. The incoming path through GetUnit(object, group) does not read it.
        /// </summary>
        public WITSML.enums.UnitSystems UnitSystem { get; set; }
        /// <summary>
        /// Sentinel that WitsmlToDmsUnit returns for anything it cannot map; GetUnit(object, group)
        /// compares against it and throws. No UnitMap value equals it, so a mapped unit is never
        /// taken for it.
        /// </summary>
        private const string Unknown = "unknown";

        /// <summary>
        /// Every GetUnitParameters lookup in this class goes through this converter, including the
        /// UnitIn of every pair. If it is null, any GetUnit or Convert call throws a
        /// NullReferenceException.
        /// </summary>
        dravevo.UnitConverter unitConverter = null;
           
        public Units(dravevo.UnitConverter unitConverter, WITSML.enums.UnitSystems unitSystem)
        {
            this.unitConverter = unitConverter;
            UnitSystem = unitSystem;
        }

        /// <summary>
        /// Defaults to the metric system; set UnitSystem afterwards to switch to imperial.
        /// </summary>
        public Units(dravevo.UnitConverter unitConverter)
        {
            this.unitConverter = unitConverter;
            UnitSystem = WITSML.enums.UnitSystems.Metric;
        }

        /// <summary>
        /// Maps a group to its metric target unit, looked up by symbol in the converter, and pairs
        /// it with the matching WITSML enum member. Proppant concentration and density both go to
        /// kg/m³, and the two mass-rate groups share one case. After the switch, UnitIn is set to
        /// the group's calculation unit from GetDmsUnit, so the pair converts from calculation unit
        /// to metric.
        /// </summary>
        private DmsWitsmlUnit GetUnitMetric(UnitGroups unitGroup)
        {
            DmsWitsmlUnit dmsWitsmlUnit = null;
            switch (unitGroup)
            {
                case UnitGroups.LengthUom_LengthDepth:
                    dmsWitsmlUnit = new DmsWitsmlUnit {UnitOut = unitConverter.GetUnitParameters("m"), WitsmlUnit = LengthUom.m };
                    break;

                case UnitGroups.LengthUom_Diameter:
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = unitConverter.GetUnitParameters("mm"), WitsmlUnit = LengthUom.mm };
                    break;

                case UnitGroups.MassPerVolumeUom_ProppantConcentration:
                    dmsWitsmlUnit = new DmsWitsmlUnit {UnitOut = unitConverter.GetUnitParameters("kg/m³"), WitsmlUnit = MassPerVolumeUom.kgm3 };
                    break;

                case UnitGroups.VolumeUom_SlurryVolume:
                    dmsWitsmlUnit = new DmsWitsmlUnit {UnitOut = unitConverter.GetUnitParameters("m³"), WitsmlUnit = VolumeUom.m3 };
                    break;

                case UnitGroups.MassPerVolumeUom_Density:
                    dmsWitsmlUnit = new DmsWitsmlUnit {UnitOut = unitConverter.GetUnitParameters("kg/m³"), WitsmlUnit = MassPerVolumeUom.kgm3 };
                    break;

                case UnitGroups.VolumePerVolumeUom_AdditiveVolConc:
                    dmsWitsmlUnit = new DmsWitsmlUnit {UnitOut = unitConverter.GetUnitParameters("l/m³"), WitsmlUnit = VolumePerVolumeUom.lm3 };
                    break;

                case UnitGroups.MassUom_AdditiveWeight:
                    dmsWitsmlUnit = new DmsWitsmlUnit {UnitOut = unitConverter.GetUnitParameters("kg"), WitsmlUnit = MassUom.kg };
                    break;

                case UnitGroups.VolumeUom_AdditiveVolume:
                    dmsWitsmlUnit = new DmsWitsmlUnit {UnitOut = unitConverter.GetUnitParameters("l"), WitsmlUnit = VolumeUom.l };
                    break;

                case UnitGroups.MassUom_ProppantWeight:
                    dmsWitsmlUnit = new DmsWitsmlUnit {UnitOut = unitConverter.GetUnitParameters("kg"), WitsmlUnit = MassUom.kg };
                    break;

                case UnitGroups.MassPerTimeUom_AdditiveRate:
                case UnitGroups.MassPerTimeUom_ProppantRate:
                    dmsWitsmlUnit = new DmsWitsmlUnit {UnitOut = unitConverter.GetUnitParameters("kg/min"), WitsmlUnit = MassPerTimeUom.kgmin };
                    break;

                case UnitGroups.VolumePerTimeUom_AdditiveRate:
                    dmsWitsmlUnit = new DmsWitsmlUnit {UnitOut = unitConverter.GetUnitParameters("l/min"), WitsmlUnit = VolumePerTimeUom.lmin };
                    break;

                case UnitGroups.VolumePerTimeUom_SlurryRate:
                    dmsWitsmlUnit = new DmsWitsmlUnit {UnitOut = unitConverter.GetUnitParameters("m³/min"), WitsmlUnit = VolumePerTimeUom.m3min };
                    break;

                case UnitGroups.MassPerLengthUom_TubularWeight:
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = unitConverter.GetUnitParameters("kg/m"), WitsmlUnit = MassPerLengthUom.kgm };
                    break;
            }
            dmsWitsmlUnit.UnitIn = unitConverter.GetUnitParameters(GetDmsUnit(unitGroup));
            return dmsWitsmlUnit;
        }

        /// <summary>
        /// Imperial counterpart of GetUnitMetric, with the same groups and the same UnitIn step.
        /// Tubular weight is looked up as lb/ft in the converter. Every other target is built
        /// inline with a name, a factor and a zero offset, so those factors are used as written
        /// here rather than taken from the converter's own table.
        /// </summary>
        private DmsWitsmlUnit GetUnitImperial(UnitGroups unitGroup)
        {
            DmsWitsmlUnit dmsWitsmlUnit = null;
            switch (unitGroup)
            {
                case UnitGroups.LengthUom_LengthDepth:
                    // Example: a depth group under Imperial gives UnitOut named ft with factor
                    // 0.3048 and WitsmlUnit LengthUom.ft. UnitIn is whatever GetUnitParameters
                    // returns for CALC_DEPTH_LEGTH_UNIT.
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = new dravevo.UnitConverter.unitType() { name = "ft", factor = 0.3048, offset = 0.0 }, WitsmlUnit = LengthUom.ft };
                    break;

                case UnitGroups.LengthUom_Diameter:
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = new dravevo.UnitConverter.unitType() { name = "inch", factor = 0.0254, offset = 0.0 }, WitsmlUnit = LengthUom.inch };
                    break;

                case UnitGroups.MassPerVolumeUom_ProppantConcentration:
                    // Concentration and density share this lb/gal definition and the WITSML member
                    // MassPerVolumeUom.lbgal, just as both share kg/m³ in the metric table.
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = new dravevo.UnitConverter.unitType() { name = "lb/gal", factor = 119.8264284, offset = 0.0 }, WitsmlUnit = MassPerVolumeUom.lbgal };
                    break;

                case UnitGroups.VolumeUom_SlurryVolume:
                    // Amounts and their per-minute rates use the same factors: bbl and bbl/min
                    // both use 158.987294928, gal and gal/min both use 3.785411784, and lb and
                    // lb/min both use 0.453592.
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = new dravevo.UnitConverter.unitType() { name = "bbl", factor = 158.987294928, offset = 0.0 }, WitsmlUnit = VolumeUom.bbl };
                    break;

                case UnitGroups.MassPerVolumeUom_Density:
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = new dravevo.UnitConverter.unitType() { name = "lb/gal", factor = 119.8264284, offset = 0.0 }, WitsmlUnit = MassPerVolumeUom.lbgal };
                    break;

                case UnitGroups.VolumePerVolumeUom_AdditiveVolConc:
                    // Named gal/1000gal with factor 1.0, but the WITSML member written is
                    // VolumePerVolumeUom.galgal. On the incoming side, UnitMap maps the text
                    // galgal back to gal/1000gal.
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = new dravevo.UnitConverter.unitType() { name = "gal/1000gal", factor = 1.0, offset = 0.0 }, WitsmlUnit = VolumePerVolumeUom.galgal };
                    break;

                case UnitGroups.MassUom_AdditiveWeight:
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = new dravevo.UnitConverter.unitType() { name = "lb", factor = 0.453592, offset = 0.0 }, WitsmlUnit = MassUom.lb };
                    break;

                case UnitGroups.VolumeUom_AdditiveVolume:
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = new dravevo.UnitConverter.unitType() { name = "gal", factor = 3.785411784, offset = 0.0 }, WitsmlUnit = VolumeUom.gal };
                    break;

                case UnitGroups.MassUom_ProppantWeight:
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = new dravevo.UnitConverter.unitType() { name = "lb", factor = 0.453592, offset = 0.0 }, WitsmlUnit = MassUom.lb };
                    break;

                case UnitGroups.MassPerTimeUom_AdditiveRate:
                case UnitGroups.MassPerTimeUom_ProppantRate:
                    // Shared by both mass-rate groups, like the single kg/min case in the metric
                    // table.
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = new dravevo.UnitConverter.unitType() { name = "lb/min", factor = 0.453592, offset = 0.0 }, WitsmlUnit = MassPerTimeUom.lbmin };
                    break;

                case UnitGroups.VolumePerTimeUom_AdditiveRate:
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = new dravevo.UnitConverter.unitType() { name = "gal/min", factor = 3.785411784, offset = 0.0 }, WitsmlUnit = VolumePerTimeUom.galmin };
                    break;

                case UnitGroups.VolumePerTimeUom_SlurryRate:
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = new dravevo.UnitConverter.unitType() { name = "bbl/min", factor = 158.987294928, offset = 0.0 }, WitsmlUnit = VolumePerTimeUom.bblmin };
                    break;

                case UnitGroups.MassPerLengthUom_TubularWeight:
                    // The only imperial target fetched from the converter instead of built inline.
                    dmsWitsmlUnit = new DmsWitsmlUnit { UnitOut = unitConverter.GetUnitParameters("lb/ft"), WitsmlUnit = MassPerLengthUom.lbft };
                    break;
            }
            dmsWitsmlUnit.UnitIn = unitConverter.GetUnitParameters(GetDmsUnit(unitGroup));
            return dmsWitsmlUnit;

        }

        /// <summary>
        /// Gives the converter's name for a group's calculation unit, taken from the
        /// BottomHoleSettings.Units constants. Several groups share one name: depth and diameter
        /// use CALC_DEPTH_LEGTH_UNIT, slurry and additive volume use CALC_VOLUME_UNIT, the two
        /// volume rates use CALC_VOLUME_FLOW_RATE_UNIT, and the two mass rates use
        /// CALC_MASS_FLOW_RATE. It supplies the source side for GetUnitMetric and GetUnitImperial
        /// and the target side for GetUnit(object, group).
        /// </summary>
        private string GetDmsUnit(UnitGroups unitGroup)
        {
            switch (unitGroup)
            {
                case UnitGroups.LengthUom_LengthDepth:
                    return dravevo.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT;

                case UnitGroups.LengthUom_Diameter:
                    return dravevo.BottomHoleSettings.Units.CALC_DEPTH_LEGTH_UNIT;

                case UnitGroups.MassPerVolumeUom_ProppantConcentration:
                    return dravevo.BottomHoleSettings.Units.CALC_PROPPANT_CONC_UNIT;

                case UnitGroups.VolumeUom_SlurryVolume:
                    return dravevo.BottomHoleSettings.Units.CALC_VOLUME_UNIT;

                case UnitGroups.MassPerVolumeUom_Density:
                    return dravevo.BottomHoleSettings.Units.CALC_DENSITY_UNIT;

                case UnitGroups.VolumePerVolumeUom_AdditiveVolConc:
                    return dravevo.BottomHoleSettings.Units.CALC_VOLUME_CONCENTRATION;

                case UnitGroups.MassUom_AdditiveWeight:
                    return dravevo.BottomHoleSettings.Units.CALC_WEIGHT;

                case UnitGroups.VolumeUom_AdditiveVolume:
                    return dravevo.BottomHoleSettings.Units.CALC_VOLUME_UNIT;

                case UnitGroups.MassUom_ProppantWeight:
                    return dravevo.BottomHoleSettings.Units.CALC_WEIGHT;

                case UnitGroups.MassPerTimeUom_AdditiveRate:
                case UnitGroups.MassPerTimeUom_ProppantRate:
                    return dravevo.BottomHoleSettings.Units.CALC_MASS_FLOW_RATE;

                case UnitGroups.VolumePerTimeUom_AdditiveRate:
                    return dravevo.BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT;

                case UnitGroups.VolumePerTimeUom_SlurryRate:
                    return dravevo.BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT;

                case UnitGroups.MassPerLengthUom_TubularWeight:
                    return dravevo.BottomHoleSettings.Units.CALC_LINEAR_WEIGHT_UNIT;

                // A group without a case falls back to the unitless name "-", the same value
                // UnitMap gives unitless and angle units.
                default:
                    return "-";
            }
        }


        /// <summary>
        /// Pairs the calculation density unit with an inline S.G. unit of factor 1000 and the
        /// dimensionless WITSML member Item. It ignores UnitSystem, so the same pair comes back
        /// under metric and imperial.
        /// </summary>
        public DmsWitsmlUnit GetUnitDensityToSG()
        {
            DmsWitsmlUnit dmsWitsmlUnit = null;
            dmsWitsmlUnit = new DmsWitsmlUnit { UnitIn = unitConverter.GetUnitParameters(dravevo.BottomHoleSettings.Units.CALC_DENSITY_UNIT), UnitOut = new dravevo.UnitConverter.unitType() { name = "S.G.", factor = 1000.0, offset = 0.0 }, WitsmlUnit = Energistics.DataAccess.WITSML200.ReferenceData.DimensionlessUom.Item };
            return dmsWitsmlUnit;
        }

        /// <summary>
        /// Builds a converter from the internal calculation unit of the group to the unit of the
        /// selected system. Only Imperial selects imperial units; Metric and any other value fall
        /// through to the metric table.
        /// </summary>
        public DmsWitsmlUnit GetUnit(WITSML.enums.UnitGroups unitGroup)
        {
            DmsWitsmlUnit dmsWitsmlUnit = null;
            switch (UnitSystem)
            {        
                case WITSML.enums.UnitSystems.Imperial:
                    dmsWitsmlUnit = GetUnitImperial(unitGroup);
                    break;   

                default: dmsWitsmlUnit = GetUnitMetric(unitGroup); 
                    break;            
            }
      
            if (dmsWitsmlUnit == null) throw new NotImplementedException("Unit not defined");

            return dmsWitsmlUnit;
        }

        /// <summary>
        /// Builds the reverse pair for incoming data: UnitIn is the unit named by the WITSML value
        /// and UnitOut is the group's calculation unit, so Convert on it takes a received value
        /// into calculation units. Example: a value whose uom is LengthUom.ft gives the text ft,
        /// which maps to ft; with a depth group, the pair converts ft into CALC_DEPTH_LEGTH_UNIT.
        /// UnitSystem plays no part here.
        /// </summary>
        public DmsWitsmlUnit GetUnit(dynamic witsmlUnitObject, WITSML.enums.UnitGroups unitGroup)
        {
            string witsmlUnit;
            string dmsUnit = WitsmlToDmsUnit(witsmlUnitObject, out witsmlUnit);
            // The raw text goes into the message. It is empty when the input, its Uom or its text
            // was null or blank, because WitsmlToDmsUnit fills witsmlUnit only after those checks.
            if (dmsUnit == Unknown) throw new InvalidOperationException("Unknown witsml unit: " + witsmlUnit);
            DmsWitsmlUnit dmsWitsmlUnit = new DmsWitsmlUnit();
            dmsWitsmlUnit.UnitIn = unitConverter.GetUnitParameters(dmsUnit);
            dmsWitsmlUnit.UnitOut = unitConverter.GetUnitParameters(GetDmsUnit(unitGroup));
            // Stores the object as passed, which may be a whole measure carrying a Uom property
            // rather than a bare uom value. GetUnit(group), by contrast, stores an enum member.
            dmsWitsmlUnit.WitsmlUnit = witsmlUnitObject;
            return dmsWitsmlUnit;
        }

        /// <summary>
        /// Converts a received value into the group's calculation unit. Because the unit argument
        /// is dynamic, the choice of GetUnit overload and the Convert call are bound at run time,
        /// and the result is converted to double on return.
        /// </summary>
        public double Convert(double value, dynamic witsmlUnitObject, WITSML.enums.UnitGroups unitGroup)
        {
            dynamic dmsWitsmlUnit = GetUnit(witsmlUnitObject,  unitGroup);
            return dmsWitsmlUnit.Convert(value);
        }

        /// <summary>
        /// Converts a value in calculation units into the unit of the current UnitSystem, the
        /// opposite direction to the three-argument overload.
        /// </summary>
        public double Convert(double value,  WITSML.enums.UnitGroups unitGroup)
        {
            DmsWitsmlUnit dmsWitsmlUnit = GetUnit( unitGroup);
            return dmsWitsmlUnit.Convert(value);
        }

         /// <summary>
         /// Converts a density in the calculation density unit to specific gravity, whatever
         /// UnitSystem is.
         /// </summary>
         public double ConvertSG(double value)
        {
            DmsWitsmlUnit dmsWitsmlUnit = GetUnitDensityToSG();
            return dmsWitsmlUnit.Convert(value);
        }

        /// <summary>
        /// Returns the reference-data unit that goes with the target of the group under the current
        /// unit system, for example LengthUom.ft when the system is Imperial.
        /// </summary>
        public dynamic WitsmlUnit(UnitGroups unitGroup)
        {
            // Builds the whole pair only to read its WITSML member, so it throws in the same cases
            // as GetUnit(group).
            return  GetUnit(unitGroup).WitsmlUnit;
        }

        /// <summary>
        /// Maps WITSML uom text, after Normalize, to the unit names passed to the converter. Keys
        /// cover enum member names as ToString gives them (such as kgm3, lmin and galgal), slash
        /// forms, superscript forms and common abbreviations. All angles in degrees or radians map
        /// to "-", and "lbs" means pounds per second. The comparer ignores case, so "KG/M3" also
        /// finds kg/m³. For the same reason, two keys that differ only in case would throw when the
        /// type initializes, and every later use of the class would then fail.
        /// </summary>
        static readonly Dictionary<string, string> UnitMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            // unitless
            { "item", "-" },
            { "unitless", "-" },
            { "dimensionless", "-" },
            { "none", "-" },
            { "-", "-" },

            // %, ppm, ppb
            { "percent", "%" },
            { "pct", "%" },
            { "%", "%" },
            { "ppm", "ppm" },
            { "ppb", "ppb" },

            // angles
            { "dega", "-" },
            { "deg", "-" },
            { "degree", "-" },
            { "degrees", "-" },
            { "rad", "-" },

            // length
            { "mm", "mm" },
            { "millimetre", "mm" },
            { "millimeter", "mm" },
            { "cm", "cm" },
            { "centimetre", "cm" },
            { "centimeter", "cm" },
            { "m", "m" },
            { "metre", "m" },
            { "meter", "m" },
            { "km", "km" },
            { "kilometre", "km" },
            { "kilometer", "km" },
            { "ft", "ft" },
            { "foot", "ft" },
            { "feet", "ft" },
            { "in", "inch" },
            { "in[US]", "inch" },
            { "inch", "inch" },
            { "inches", "inch" },
            { "mil", "mil" },

            // mass
            { "mg", "mg" },
            { "g", "g" },
            { "kg", "kg" },
            { "t", "t" },
            { "tonne", "t" },
            { "lb", "lb" },
            { "lbm", "lb" },

            // volume
            { "ml", "ml" },
            { "l", "l" },
            { "litre", "l" },
            { "liter", "l" },
            { "dm3", "dm³" },
            { "dm^3", "dm³" },
            { "dm³", "dm³" },
            { "m3", "m³" },
            { "m^3", "m³" },
            { "m³", "m³" },
            { "ft3", "ft³" },
            { "ft^3", "ft³" },
            { "ft³", "ft³" },
            { "Mft3", "Mft³" },
            { "Mft^3", "Mft³" },
            { "Mft³", "Mft³" },
            { "bbl", "bbl" },
            { "gal", "gal" },
            { "gal[US]", "gal" },
            { "gal[UK]", "gal UK" },

            // volume per time
            { "ls", "l/s" },
            { "lps", "l/s" },
            { "l/s", "l/s" },
            { "lmin", "l/min" },
            { "lpm", "l/min" },
            { "l/min", "l/min" },
            { "lh", "l/h" },
            { "l/h", "l/h" },
            { "m3s", "m³/s" },
            { "m3/s", "m³/s" },
            { "m3min", "m³/min" },
            { "m3/min", "m³/min" },
            { "m3h", "m³/h" },
            { "m3/h", "m³/h" },
            { "bbls", "bbl/s" },
            { "bbl/s", "bbl/s" },
            { "bblmin", "bbl/min" },
            { "bpm", "bbl/min" },
            { "bbl/min", "bbl/min" },
            { "bblh", "bbl/h" },
            { "bbl/h", "bbl/h" },
            { "gal[US]s", "gal/s" },
            { "gals", "gal/s" },
            { "gal/s", "gal/s" },
            { "gal[US]min", "gal/min" },
            { "galmin", "gal/min" },
            { "gpm", "gal/min" },
            { "gal/min", "gal/min" },
            { "gal[US]h", "gal/h" },
            { "galh", "gal/h" },
            { "gal/h", "gal/h" },

            // density
            { "gcm3", "g/cm³" },
            { "g/cm3", "g/cm³" },
            { "gcm³", "g/cm³" },
            { "g/cm³", "g/cm³" },
            { "gl", "g/l" },
            { "g/l", "g/l" },
            { "gdm3", "g/dm³" },
            { "g/dm3", "g/dm³" },
            { "kgl", "kg/l" },
            { "kg/l", "kg/l" },
            { "kgdm3", "kg/dm³" },
            { "kg/dm3", "kg/dm³" },
            { "gm3", "g/m³" },
            { "g/m3", "g/m³" },
            { "kgm3", "kg/m³" },
            { "kg/m3", "kg/m³" },
            { "kgm³", "kg/m³" },
            { "kg/m³", "kg/m³" },
            { "ppg", "ppg" },
            { "lbmgal", "lb/gal" },
            { "lbmgal[US]", "lb/gal" },
            { "lbm/gal[US]", "lb/gal" },
            { "lbm/gal", "lb/gal" },
            { "lbgal", "lb/gal" },
            { "lb/gal", "lb/gal" },
            { "lbmft3", "lb/ft³" },
            { "lbft3", "lb/ft³" },
            { "lb/ft3", "lb/ft³" },
            { "sg", "S.G." },
            { "specificgravity", "S.G." },
            { "S.G.", "S.G." },

            // mass per length
            { "gm", "g/m" },
            { "g/m", "g/m" },
            { "kgm", "kg/m" },
            { "kg/m", "kg/m" },
            { "lbmft", "lb/ft" },
            { "lbm/ft", "lb/ft" },
            { "lbft", "lb/ft" },
            { "lb/ft", "lb/ft" },
            { "tm", "t/m" },
            { "t/m", "t/m" },

            // mass per time
            { "gs", "g/s" },
            { "g/s", "g/s" },
            { "gmin", "g/min" },
            { "g/min", "g/min" },
            { "gh", "g/h" },
            { "g/h", "g/h" },
            { "kgs", "kg/s" },
            { "kg/s", "kg/s" },
            { "kgmin", "kg/min" },
            { "kg/min", "kg/min" },
            { "kgh", "kg/h" },
            { "kg/h", "kg/h" },
            { "ts", "t/s" },
            { "t/s", "t/s" },
            { "tmin", "t/min" },
            { "t/min", "t/min" },
            { "th", "t/h" },
            { "t/h", "t/h" },
            { "lbmh", "lb/h" },
            { "lbm/h", "lb/h" },
            { "lbh", "lb/h" },
            { "lb/h", "lb/h" },
            { "lbmmin", "lb/min" },
            { "lbm/min", "lb/min" },
            { "lbmin", "lb/min" },
            { "lb/min", "lb/min" },
            { "lbms", "lb/s" },
            { "lbm/s", "lb/s" },
            { "lbs", "lb/s" },
            { "lb/s", "lb/s" },

            // volume per volume
            { "lm3", "l/m³" },
            { "l/m3", "l/m³" },
            { "l/m³", "l/m³" },

            { "gal[US]1000gal[US]", "gal/1000gal" },
            { "gal[US]1000/gal[US]", "gal/1000gal" },
            { "gal1000gal", "gal/1000gal" },
            // ConvertFromDms writes imperial additive concentrations as VolumePerVolumeUom.galgal
            { "galgal", "gal/1000gal" },
            { "gal/1000gal", "gal/1000gal" },
            { "Item0001gal[US]gal[US]", "gal/1000gal" },
            { "Item0001gal[US]/gal[US]", "gal/1000gal" },
            { "0.001 gal/gal", "gal/1000gal" },
            { "0.001 galgal", "gal/1000gal" },
            { "0.001 gal[US]/gal[US]", "gal/1000gal" },
            { "0.001 gal[US]gal[US]", "gal/1000gal" },
            { "gal[US]Mgal[US]", "gal/Mgal" },
            { "gal[US]/Mgal[US]", "gal/Mgal" },
            { "galMgal", "gal/Mgal" },
            { "gal/Mgal", "gal/Mgal" },
            { "gpt", "gpt" },

            // time
            { "ms", "ms" },
            { "s", "s" },
            { "sec", "s" },
            { "min", "min" },
            { "h", "h" },
            { "hr", "h" },

            // temperature
            { "K", "K" },
            { "degK", "K" },
            { "degC", "°C" },
            { "C", "°C" },
            { "Cel", "°C" },
            { "degF", "°F" },
            { "F", "°F" },

            // pression
            { "Pa", "Pa" },
            { "hPa", "hPa" },
            { "kPa", "kPa" },
            { "MPa", "MPa" },
            { "bar", "bar" },
            { "mbar", "mBar" },
            { "psi", "psi" },
            { "psia", "psi" },
            { "psig", "psi" },
            { "atm", "atm" },

            // velocity
            { "ms_1", "m/s" },
            { "mps", "m/s" },
            { "m/s", "m/s" },
            { "mmin", "m/min" },
            { "m/min", "m/min" },
            { "kmh", "km/h" },
            { "km/h", "km/h" },
            { "fts", "ft/s" },
            { "ft/s", "ft/s" },
            { "ftmin", "ft/min" },
            { "ft/min", "ft/min" },

            // special
            { "rpm", "rpm" },
            { "cP", "cP" },
            { "s_1", "1/s" },
            { "1s", "1/s" },
            { "1/s", "1/s" },
            { "Nm", "Nm" },
            { "N.m", "Nm" },
            { "lbf.ft", "lbf*ft" },
            { "lbfft", "lbf*ft" },
            { "pH", "pH" },
        };

        /// <summary>
        /// Turns a WITSML unit value into a converter unit name. It also accepts any object that
        /// carries the value in a public instance property named Uom, matched ignoring case. The
        /// value is turned to text with ToString, so an enum gives its member name: VolumeUom.m3
        /// becomes m3, which maps to m³. It returns Unknown for null input, a null Uom, blank text,
        /// or text with no UnitMap entry. witsmlUnit stays empty in the first three cases and holds
        /// the raw text in the last.
        /// </summary>
        public static string WitsmlToDmsUnit(dynamic witsmlUnitObject, out string witsmlUnit)
        {
            // Set first because an out parameter must be assigned on every return path, including
            // the early returns below.
            witsmlUnit = "";

            if (witsmlUnitObject == null)
                return Unknown;

            object unitObject = witsmlUnitObject;
            System.Reflection.PropertyInfo p = unitObject.GetType().GetProperty("Uom", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase);

            // An object without such a property, such as a uom enum or a string, is used as it is.
            if (p != null)
            {
                unitObject = p.GetValue(unitObject, null);
                if (unitObject == null) return Unknown;
            }

            string u = unitObject.ToString();
            if (string.IsNullOrWhiteSpace(u)) return Unknown;
            witsmlUnit = u;

            // The lookup uses the normalized form, but witsmlUnit keeps the text as received.
            string key = Normalize(u);

            string mapped;
            if (UnitMap.TryGetValue(key, out mapped))
                return mapped;

            return Unknown;
        }

        /// <summary>
        /// Rewrites a uom string toward the forms used as UnitMap keys. It trims the string, turns
        /// each double quote into a slash, and brackets bare US and UK markers. For example, galUS
        /// becomes gal[US] and lbm/galUS becomes lbm/gal[US], which map to gal and lb/gal.
        /// </summary>
        private static string Normalize(string unit)
        {
            unit = unit.Trim();

            // common witsml artifacts
            unit = unit.Replace("\"", "/");
            // Bracketing is skipped when the text already has [US] anywhere, so text with both a
            // bracketed and a bare marker keeps the bare one. string.Replace here matches case
            // exactly, so lowercase us is left alone, even though the later lookup ignores case.
            if (!unit.Contains("[US]")) unit = unit.Replace("US", "[US]");
            if (!unit.Contains("[UK]")) unit = unit.Replace("UK", "[UK]");

            return unit;
        }
    }
}

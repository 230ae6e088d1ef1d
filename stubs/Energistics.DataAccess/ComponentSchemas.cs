// Stand-in for the WITSML 2.0 component types of the Energistics Standards DevKit: only the parts,
// measures and members WITSML uses. A measure is written as <Name uom="unit">value</Name>.
using System.Collections.Generic;
using System.Xml.Serialization;
using Energistics.DataAccess.WITSML200.ReferenceData;

namespace Energistics.DataAccess.WITSML200.ComponentSchemas
{
    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class Citation
    {
        public string Title { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class DataObjectReference
    {
        public string ContentType { get; set; }
        public string Title { get; set; }
        public string Uuid { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class StringMeasure
    {
        [XmlText]
        public string Value { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class ExtensionNameValue
    {
        public string Name { get; set; }
        public StringMeasure Value { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class MdInterval
    {
        public LengthMeasure MDTop { get; set; }
        public LengthMeasure MDBase { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class ContactIntervalSet
    {
        [XmlElement("PerforationSetInterval")]
        public List<PerforationSetInterval> PerforationSetInterval { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class PerforationSetInterval
    {
        [XmlAttribute("uid")]
        public string Uid { get; set; }
        public string PerforationSetReferenceId { get; set; }
        public MdInterval PerforationSetMDInterval { get; set; }
        [XmlElement("ExtensionNameValue")]
        public List<ExtensionNameValue> ExtensionNameValue { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class WellboreGeometrySection
    {
        [XmlAttribute("uid")]
        public string Uid { get; set; }
        public HoleCasingType? TypeHoleCasing { get; set; }
        public MdInterval SectionMDInterval { get; set; }
        public LengthMeasure InnerDiameterSection { get; set; }
        public LengthMeasure OuterDiameterSection { get; set; }
        public MassPerLengthMeasure WeightPerLen { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class EquipmentTypeEnumExtension
    {
        [XmlText]
        public string EnumValueStr { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class Equipment
    {
        [XmlAttribute("uid")]
        public string Uid { get; set; }
        public string EquipmentName { get; set; }
        public EquipmentTypeEnumExtension EquipmentType { get; set; }
        public LengthMeasure Id { get; set; }
        public LengthMeasure OuterDiameter { get; set; }
        public LengthMeasure UnitLength { get; set; }
        public MassPerLengthMeasure UnitWeight { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class StringEquipment
    {
        [XmlAttribute("uid")]
        public string Uid { get; set; }
        public string EquipmentReferenceUid { get; set; }
        public string Name { get; set; }
        public EquipmentTypeEnumExtension EquipmentType { get; set; }
        public long? Count { get; set; }
        public MdInterval MDInterval { get; set; }
        public LengthMeasure Length { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class DownholeString
    {
        [XmlAttribute("uid")]
        public string Uid { get; set; }
        public string Name { get; set; }
        public DownholeStringType? StringType { get; set; }
        public DataObjectReference ReferenceWellbore { get; set; }
        public MdInterval StringMDInterval { get; set; }
        [XmlArrayItem("StringEquipment")]
        public List<StringEquipment> StringEquipmentSet { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class TrajectoryStation
    {
        [XmlAttribute("uid")]
        public string Uid { get; set; }
        public MeasuredDepthCoord MD { get; set; }
        public WellVerticalDepthCoord Tvd { get; set; }
        public PlaneAngleMeasure Incl { get; set; }
        public PlaneAngleMeasure Azi { get; set; }
        public LengthMeasure DispNS { get; set; }
        public LengthMeasure DispEW { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class StimJobStage
    {
        [XmlAttribute("uid")]
        public string Uid { get; set; }
        public long? Number { get; set; }
        public VolumeMeasure TotalVolume { get; set; }
        [XmlElement("JobStep")]
        public List<StimJobStep> JobStep { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class StimJobStep
    {
        [XmlAttribute("uid")]
        public string Uid { get; set; }
        public long? StepNumber { get; set; }
        public string StepName { get; set; }
        public VolumeMeasure FluidVolBase { get; set; }
        public VolumeMeasure FluidVolSlurry { get; set; }
        public VolumePerTimeMeasure AvgSlurryRate { get; set; }
        public StimFluid Fluid { get; set; }
        public MassPerVolumeMeasure StartProppantConcSurface { get; set; }
        public MassPerVolumeMeasure EndProppantConcSurface { get; set; }
        public MassPerVolumeMeasure AvgProppantConcSurface { get; set; }
        [XmlElement("MaterialUsed")]
        public List<StimMaterialQuantity> MaterialUsed { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class StimFluid
    {
        public string Name { get; set; }
        public VolumeMeasure Volume { get; set; }
        public MassPerVolumeMeasure Density { get; set; }
        public DimensionlessMeasure SpecificGravity { get; set; }
        [XmlElement("AdditiveConcentration")]
        public List<StimMaterialQuantity> AdditiveConcentration { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class StimMaterialQuantity
    {
        [XmlAttribute("uid")]
        public string Uid { get; set; }
        public string MaterialReference { get; set; }
        public MassMeasure Mass { get; set; }
        public MassPerTimeMeasure MassFlowRate { get; set; }
        public VolumePerVolumeMeasure VolumeConcentration { get; set; }
        public VolumeMeasure Volume { get; set; }
        public VolumePerTimeMeasure VolumetricFlowRate { get; set; }
        [XmlElement("ExtensionNameValue")]
        public List<ExtensionNameValue> ExtensionNameValue { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class StimJobMaterialCatalog
    {
        [XmlArrayItem("ProppantAgent")]
        public List<StimProppantAgent> ProppantAgents { get; set; }
        [XmlArrayItem("Additive")]
        public List<StimAdditive> Additives { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class StimProppantAgent
    {
        [XmlAttribute("uid")]
        public string Uid { get; set; }
        public string Name { get; set; }
        [XmlElement("ISO13503_2Properties")]
        public List<StimISO13503_2Properties> ISO13503_2Properties { get; set; }
    }

    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class StimISO13503_2Properties
    {
        [XmlAttribute("uid")]
        public string Uid { get; set; }
        public double? SpecificGravity { get; set; }
        public MassPerVolumeMeasure BulkDensity { get; set; }
    }

    /// <summary>
    /// An additive of the material catalog; WITSML writes the list but no entries.
    /// </summary>
    [XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class StimAdditive
    {
    }

    /// <summary>
    /// A value with its unit. Units.WitsmlToDmsUnit reads the unit through the property named Uom.
    /// </summary>
    public abstract class Measure<TUom>
    {
        protected Measure() { }
        protected Measure(double value, TUom uom) { Value = value; Uom = uom; }
        [XmlText]
        public double Value { get; set; }
        [XmlAttribute("uom")]
        public TUom Uom { get; set; }
    }

    public class LengthMeasure : Measure<LengthUom> { public LengthMeasure() { } public LengthMeasure(double value, LengthUom uom) : base(value, uom) { } }
    public class MeasuredDepthCoord : Measure<LengthUom> { public MeasuredDepthCoord() { } public MeasuredDepthCoord(double value, LengthUom uom) : base(value, uom) { } }
    public class WellVerticalDepthCoord : Measure<LengthUom> { public WellVerticalDepthCoord() { } public WellVerticalDepthCoord(double value, LengthUom uom) : base(value, uom) { } }
    public class PlaneAngleMeasure : Measure<PlaneAngleUom> { public PlaneAngleMeasure() { } public PlaneAngleMeasure(double value, PlaneAngleUom uom) : base(value, uom) { } }
    public class MassPerLengthMeasure : Measure<MassPerLengthUom> { public MassPerLengthMeasure() { } public MassPerLengthMeasure(double value, MassPerLengthUom uom) : base(value, uom) { } }
    public class VolumeMeasure : Measure<VolumeUom> { public VolumeMeasure() { } public VolumeMeasure(double value, VolumeUom uom) : base(value, uom) { } }
    public class VolumePerTimeMeasure : Measure<VolumePerTimeUom> { public VolumePerTimeMeasure() { } public VolumePerTimeMeasure(double value, VolumePerTimeUom uom) : base(value, uom) { } }
    public class MassPerVolumeMeasure : Measure<MassPerVolumeUom> { public MassPerVolumeMeasure() { } public MassPerVolumeMeasure(double value, MassPerVolumeUom uom) : base(value, uom) { } }
    public class DimensionlessMeasure : Measure<DimensionlessUom> { public DimensionlessMeasure() { } public DimensionlessMeasure(double value, DimensionlessUom uom) : base(value, uom) { } }
    public class MassMeasure : Measure<MassUom> { public MassMeasure() { } public MassMeasure(double value, MassUom uom) : base(value, uom) { } }
    public class MassPerTimeMeasure : Measure<MassPerTimeUom> { public MassPerTimeMeasure() { } public MassPerTimeMeasure(double value, MassPerTimeUom uom) : base(value, uom) { } }
    public class VolumePerVolumeMeasure : Measure<VolumePerVolumeUom> { public VolumePerVolumeMeasure() { } public VolumePerVolumeMeasure(double value, VolumePerVolumeUom uom) : base(value, uom) { } }
}

// Stand-in for the WITSML 2.0 data objects of the Energistics Standards DevKit: only the objects
// and members WITSML uses, serialised by XmlSerializer.
using System.Collections.Generic;
using System.Xml.Serialization;
using Energistics.DataAccess.WITSML200.ComponentSchemas;
using Energistics.DataAccess.WITSML200.ReferenceData;

namespace Energistics.DataAccess.WITSML200
{
    /// <summary>
    /// What every top-level data object carries: its uuid and schema version, as XML attributes.
    /// </summary>
    public abstract class AbstractObject
    {
        /// <summary>
        /// Unlike the Energistics common schema, where every data object carries a Citation, this
        /// stub gives a Citation only to Well and Wellbore.
        /// </summary>
        [XmlAttribute("uuid")]
        public string Uuid { get; set; }
        [XmlAttribute("schemaVersion")]
        public string SchemaVersion { get; set; }
    }

    [XmlRoot(Namespace = EnergisticsFile.WitsmlNamespace), XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class Well : AbstractObject
    {
        public Citation Citation { get; set; }
        public string NumAPI { get; set; }
    }

    [XmlRoot(Namespace = EnergisticsFile.WitsmlNamespace), XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class Wellbore : AbstractObject
    {
        public Citation Citation { get; set; }
        public DataObjectReference Well { get; set; }
        public string Number { get; set; }
    }

    [XmlRoot(Namespace = EnergisticsFile.WitsmlNamespace), XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class Trajectory : AbstractObject
    {
        public DataObjectReference Wellbore { get; set; }
        public MeasuredDepthCoord MDMin { get; set; }
        public MeasuredDepthCoord MDMax { get; set; }
        [XmlElement("TrajectoryStation")]
        public List<TrajectoryStation> TrajectoryStation { get; set; }
    }

    [XmlRoot(Namespace = EnergisticsFile.WitsmlNamespace), XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class WellboreGeometry : AbstractObject
    {
        public DataObjectReference Wellbore { get; set; }
        public ChannelStatus? GrowingStatus { get; set; }
        [XmlElement("WellboreGeometrySection")]
        public List<WellboreGeometrySection> WellboreGeometrySection { get; set; }
    }

    [XmlRoot(Namespace = EnergisticsFile.WitsmlNamespace), XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class WellboreCompletion : AbstractObject
    {
        public string NameWellCompletion { get; set; }
        public DataObjectReference ReferenceWellbore { get; set; }
        public ContactIntervalSet ContactIntervalSet { get; set; }
    }

    [XmlRoot(Namespace = EnergisticsFile.WitsmlNamespace), XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class DownholeComponent : AbstractObject
    {
        public DataObjectReference Well { get; set; }
        [XmlArrayItem("Equipment")]
        public List<Equipment> EquipmentSet { get; set; }
        [XmlArrayItem("DownholeString")]
        public List<DownholeString> DownholeStringSet { get; set; }
    }

    [XmlRoot(Namespace = EnergisticsFile.WitsmlNamespace), XmlType(Namespace = EnergisticsFile.WitsmlNamespace)]
    public class StimJob : AbstractObject
    {
        public string CustomerName { get; set; }
        public DataObjectReference Wellbore { get; set; }
        [XmlElement("JobStage")]
        public List<StimJobStage> JobStage { get; set; }
        public StimJobMaterialCatalog MaterialCatalog { get; set; }
        [XmlElement("ExtensionNameValue")]
        public List<ExtensionNameValue> ExtensionNameValue { get; set; }
    }
}

// Stand-in for the WITSML 2.0 reference-data enums of the Energistics Standards DevKit: only the
// values WITSML uses. Units are written in the XML by their Energistics symbols.
using System.Xml.Serialization;

namespace Energistics.DataAccess.WITSML200.ReferenceData
{
    public enum ChannelStatus { inactive }
    public enum HoleCasingType { casing }
    public enum DownholeStringType { tubing }
    public enum PlaneAngleUom { dega }
    public enum DimensionlessUom { Item }
    public enum LengthUom { m, mm, ft, [XmlEnum("in")] inch }
    public enum MassPerVolumeUom { [XmlEnum("kg/m3")] kgm3, [XmlEnum("lbm/galUS")] lbgal }
    public enum VolumeUom { m3, [XmlEnum("L")] l, bbl, [XmlEnum("galUS")] gal }
    public enum VolumePerVolumeUom { [XmlEnum("L/m3")] lm3, galgal }
    public enum MassUom { kg, [XmlEnum("lbm")] lb }
    public enum MassPerTimeUom { [XmlEnum("kg/min")] kgmin, [XmlEnum("lbm/min")] lbmin }
    public enum VolumePerTimeUom { [XmlEnum("L/min")] lmin, [XmlEnum("m3/min")] m3min, [XmlEnum("galUS/min")] galmin, [XmlEnum("bbl/min")] bblmin }
    public enum MassPerLengthUom { [XmlEnum("kg/m")] kgm, [XmlEnum("lbm/ft")] lbft }
}

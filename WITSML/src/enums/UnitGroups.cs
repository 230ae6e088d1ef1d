/*
 * Lists measured quantities, each name joining a unit-of-measure kind with its use, for example a
 * length used as depth or as diameter.
 */
namespace WITSML.enums
{
	public enum UnitGroups
	{
		LengthUom_LengthDepth,
		LengthUom_Diameter,
		MassPerVolumeUom_ProppantConcentration,
		VolumeUom_SlurryVolume,
		MassPerVolumeUom_Density,
		VolumePerVolumeUom_AdditiveVolConc,
		MassUom_AdditiveWeight,
		VolumeUom_AdditiveVolume,
		MassUom_ProppantWeight,
		MassPerTimeUom_AdditiveRate,
		VolumePerTimeUom_AdditiveRate,
		VolumePerTimeUom_SlurryRate,
		MassPerTimeUom_ProppantRate,
		MassPerLengthUom_TubularWeight
	}
}

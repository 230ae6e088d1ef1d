/*
 * Distinguishes the metric and imperial unit systems.
 */
namespace WITSML.enums
{
	public enum UnitSystems
	{
		Metric,
		Imperial
	}
}

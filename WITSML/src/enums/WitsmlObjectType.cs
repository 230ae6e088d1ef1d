/*
 * Unknown comes first, so it is the default; GetObjectType returns it for unrecognised files.
 */
namespace WITSML.enums
{
	public enum WitsmlObjectType
	{
		Unknown,
		Well,
		Wellbore,
		Trajectory,
		WellboreGeometry,
		WellboreCompletion,
		DownholeComponent,
		StimJob
	}
}

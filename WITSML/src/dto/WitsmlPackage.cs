/*
 * Holds at most one object of each of the seven supported WITSML types; unset properties stay null
 * and are skipped when the package is zipped.
 */
using Energistics.DataAccess.WITSML200;

namespace WITSML.dto
{
	public class WitsmlPackage
	{
		public Well Well { get; set; }
		public Wellbore Wellbore { get; set; }
		public DownholeComponent DownholeComponent { get; set; }
		public Trajectory Trajectory { get; set; }
		public WellboreGeometry WellboreGeometry { get; set; }
		public WellboreCompletion WellboreCompletion { get; set; }
		public StimJob StimJob { get; set; }
	}
}

using System.Collections.Generic;
using dravevo;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace UnitTest
{
    [TestClass]
    public class PumpingScheduleZonesTest
    {
        private static PumpingScheduleType.PumpingStageType Stage(int step, double slurryDesign)
        {
            return new PumpingScheduleType.PumpingStageType(step, 0, slurryDesign, new FluidTableType.FluidType(), new ProppantTableType.ProppantType());
        }

        [TestMethod]
        public void StagesOfTwoZonesStayApartAndTheSelectedZoneIsPumped()
        {
            // as WellboreView3D's job settings do: fill zone 1, add zone 2 and select it
            PumpingScheduleType schedule = new PumpingScheduleType(null);
            schedule.SelectedSchedule = new List<PumpingScheduleType.PumpingStageType> { Stage(1, 10), Stage(2, 20) };
            schedule.Schedules.Add(new List<PumpingScheduleType.PumpingStageType>());
            schedule.ScheduleIndex = schedule.Schedules.Count - 1;
            schedule.SelectedSchedule.Add(Stage(1, 5));

            Assert.AreEqual(2, schedule.Zone);
            Assert.AreEqual(1, schedule.SelectedSchedule.Count);
            Assert.AreEqual(2, schedule.Schedules[0].Count);

            // back to zone 1: pumping 12 passes its first stage (10) and moves on
            schedule.ScheduleIndex = 0;
            Assert.AreEqual(1, schedule.Zone);
            Assert.AreEqual(1, schedule.GetStage(12));
            Assert.AreEqual(2, schedule.GetStage().StepNumber);
            Assert.AreEqual(20, schedule.GetStage().StepSlurryTotalDesign);
            // the finished stage is cut back to its design and the next one starts at the cut
            Assert.AreEqual(10, schedule.SelectedSchedule[0].RealSlurryTotalEnd);
            Assert.AreEqual(10, schedule.GetStage().RealSlurryTotalStart);
            Assert.AreEqual(0, schedule.Schedules[1][0].RealSlurryTotalEnd);
        }

        [TestMethod]
        public void SelectingAZoneWithoutScheduleGivesNullUntilOneIsSet()
        {
            // a WITSML package without stages leaves no schedule at all
            PumpingScheduleType schedule = new PumpingScheduleType(null);
            schedule.Schedules = new List<List<PumpingScheduleType.PumpingStageType>>();
            Assert.IsNull(schedule.SelectedSchedule);

            schedule.ScheduleIndex = 2;
            schedule.SelectedSchedule = new List<PumpingScheduleType.PumpingStageType>();
            Assert.AreEqual(3, schedule.Schedules.Count);
            Assert.AreSame(schedule.Schedules[2], schedule.SelectedSchedule);
        }
    }
}

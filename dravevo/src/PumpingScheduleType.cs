/*
 * Holds one list of pump stages per zone and moves a current-stage index along that list as the
 * cumulative slurry volume rises. It also stores and loads the lists through two SQL Server tables
 * named from an identifier. GetChannelList is the shared layout: it flattens one stage into named,
 * typed channels. These become the data table's columns and the values of each inserted row, and,
 * read back from the channel table, the keys used to fill stages again. Schedules, ScheduleIndex
 * and CurrentStageIndex are the state the methods work on through SelectedSchedule.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace dravevo
{
    /// <summary>
    /// Owns the zone schedules, the current-stage tracking and all table work; the nested types are
    /// the records it keeps. The type is serializable, but the db field is marked NonSerialized, so
    /// a deserialized instance has db null and only the constructor assigns it; methods that touch
    /// the tables need an instance built through that constructor.
    /// </summary>
    [Serializable]
    public class PumpingScheduleType
    {
        //variables to hold pumping schedule information during pumping
        [NonSerialized]
        DB db = null;

        /// <summary>
        /// Describes one column of a saved schedule: its name, unit, display unit, SQL data type
        /// and property letters. When GetChannelList builds it, it also carries that stage's value
        /// as text. The channel table keeps every part except value, while the data table keeps
        /// only the values, one column per channel name.
        /// </summary>
        [Serializable]
        public class ChannelIntType
        {
            public ChannelIntType()
            {
            }
            /// <summary>
            /// Chooses the SQL column type in CreatePumpingScheduleDataTable: t_DateTime becomes
            /// datetime, t_String nvarchar(MAX) and anything else real. The member name itself, for
            /// example t_Real, is the text written to the DataType column and parsed back when
            /// reading.
            /// </summary>
            public enum DataTypes { t_Real, t_String, t_DateTime };

            public string Properties { get { return properties; } }

            // C-Current data, D-Design data, U-can be Updatedo on DB, -SFPACDB default group show in View preview,
            //S = Job Simulation, F = fluid, P = Proppant A = Additive C = Current D = Design B = Base
            // N = id with name (so use id for it)

            public string name = "";
            /// <summary>
            /// Base unit of the channel, written to the Unit column, and to DisplayUnit as well
            /// when selectedUnit is blank.
            /// </summary>
            public string unit = "-";
            /// <summary>
            /// Written to DisplayUnit when it is not blank or whitespace. The channel reader does
            /// not load DisplayUnit, so channels read back keep this default.
            /// </summary>
            public string selectedUnit = "-";
            public DataTypes dataType = DataTypes.t_Real;
            /// <summary>
            /// Stage value as text. GetChannelList turns decimal commas into points here, and
            /// leaves StepStartTime null when the stage has no start time.
            /// </summary>
            public string value = "";
            /// <summary>
            /// The default "0" holds none of the letters tested below, so a channel with it reports
            /// false for every group and flag.
            /// </summary>
            public string properties = "0";

            /// <summary>
            /// Each flag is a plain substring test on properties, so letter order and repeats do
            /// not matter. For example "-SCU" makes IsInGroupAll, IsInGroupJobSimulation, IsCurrent
            /// and IsToUpdate true and the rest false.
            /// </summary>
            public bool IsCurrent { get { return properties.Contains("C"); } }
            public bool IsDesign { get { return properties.Contains("D"); } }
            /// <summary>
            /// PrepareSQLUpdateQuery keeps only channels for which this is true when building its
            /// SET list.
            /// </summary>
            public bool IsToUpdate { get { return properties.Contains("U"); } }
            /// <summary>
            /// Tests for the dash. In GetChannelList none of these is in the all group: BHPDesign
            /// ("SDB") lacks the dash, the fluid and proppant parameter channels have an empty
            /// string, and each additive Id channel has only "N".
            /// </summary>
            public bool IsInGroupAll { get { return properties.Contains("-"); } }
            public bool IsInGroupBase { get { return properties.Contains("B"); } }
            public bool IsInGroupFluid { get { return properties.Contains("F"); } }
            public bool IsInGroupProppant { get { return properties.Contains("P"); } }
            public bool IsInGroupAdditives { get { return properties.Contains("A"); } }
            public bool IsInGroupJobSimulation { get { return properties.Contains("S"); } }
            public bool IsInGroupNameWithID { get { return properties.Contains("N"); } }
            public bool IsCustom { get; set; }
        }

        /// <summary>
        /// Each unit maps to a three-letter code in AdditiveType.GetID and back again in
        /// ConvertIdToParameters.
        /// </summary>
        public enum AdditiveUnits { BlenderUnit, HydrationUnit, ChemicalUnit };
        /// <summary>
        /// Liquid and solid additives get the same six channels in GetChannelList and differ only
        /// in the units given to them; the type itself travels as LA or DA inside the identifier
        /// string.
        /// </summary>
        public enum AdditiveTypes { Liquid, Solid };

        /// <summary>
        /// One additive of a stage. Unit, UnitId, Type and Id together form the identifier string
        /// stored in the stage's AddNNNId column; the remaining numbers are design values, each
        /// stored in its own column.
        /// </summary>
        [Serializable]
        public class AdditiveType
        {
            /// <summary>
            /// These defaults also stand for any part an identifier fails to set.
            /// ConvertIdToParameters stops at the first blank field and skips unknown codes, which
            /// leaves the values assigned here.
            /// </summary>
            public AdditiveType()
            {
                Name = "";
                Unit = AdditiveUnits.BlenderUnit;
                UnitId = 1;
                Type = AdditiveTypes.Liquid;
                Id = 1;
                StageTotalDesign = 0;
                RateDesign = 0;
                JobTotalDesign = 0;
                ConcentrationDesign = 0;
            }

            public AdditiveUnits Unit { get; set; }
            public int UnitId { get; set; }
            public AdditiveTypes Type { get; set; }
            public int Id { get; set; }
            public string Name { get; set; }
            public double StageTotalDesign { get; set; }
            public double JobTotalDesign { get; set; }
            public double ConcentrationDesign { get; set; }
            public double RateDesign { get; set; }

            public string Identifier { get { return GetID(); } }

            /// <summary>
            /// Joins unit code, unit number, type code and id with semicolons. For example blender
            /// unit 2 with solid additive 7 gives "FBU;2;DA;7". A Unit outside the three named
            /// values gives "unknown" as the first field, and ConvertIdToParameters then leaves
            /// Unit as it was.
            /// </summary>
            public string GetID()
            {
                string result = "";
                if (Unit == AdditiveUnits.BlenderUnit)
                    result += "FBU";
                else if (Unit == AdditiveUnits.ChemicalUnit)
                    result += "FCU";
                else if (Unit == AdditiveUnits.HydrationUnit)
                    result += "FHU";
                else
                    result += "unknown";

                result += ";" + UnitId.ToString();

                if (Type == AdditiveTypes.Solid)
                    result += ";DA";
                else
                    result += ";LA";

                result += ";" + Id.ToString();

                return result;
            }

            /// <summary>
            /// Reverses GetID. Blank or whitespace input and strings with fewer than four fields
            /// change nothing, and fields after the fourth are ignored. Fields are applied in order
            /// and the method returns at the first blank one, so "FCU;3; ;9" sets Unit and UnitId
            /// but leaves Type and Id unchanged. Unrecognised unit or type codes leave that
            /// property as it was.
            /// </summary>
            public void ConvertIdToParameters(string identifier)
            {
                if (string.IsNullOrWhiteSpace(identifier)) 
                    return;

                var splitted = identifier.Split(";".ToCharArray());
                if (splitted != null)
                {
                    if (splitted.Length >= 4)
                    {
                        if (string.IsNullOrWhiteSpace(splitted[0])) return;
                        if (splitted[0] == "FBU")
                            Unit = AdditiveUnits.BlenderUnit;
                        else if (splitted[0] == "FCU")
                            Unit = AdditiveUnits.ChemicalUnit;
                        else if (splitted[0] == "FHU")
                            Unit = AdditiveUnits.HydrationUnit;

                        if (string.IsNullOrWhiteSpace(splitted[1])) return;
                        // int.Parse throws on text that is not an integer. There is no catch here,
                        // so the exception goes to the caller; in ReadPumpingSchedule_Data it is
                        // caught and shown in a message box.
                        UnitId = int.Parse(splitted[1]);

                        if (string.IsNullOrWhiteSpace(splitted[2])) return;
                        if (splitted[2] == "LA")
                            Type = AdditiveTypes.Liquid;
                        else if (splitted[2] == "DA")
                            Type = AdditiveTypes.Solid;

                        if (string.IsNullOrWhiteSpace(splitted[3])) return;
                        Id = int.Parse(splitted[3]);
                    }
                }
            }
        }

        /// <summary>
        /// One step of a schedule. Properties ending in Design hold planned values and the others
        /// hold values measured during pumping. RealSlurryTotalStart and RealSlurryTotalEnd mark
        /// where the running slurry total stood when the stage began and at its latest update. The
        /// schedule uses their difference to decide when to move on and how far along the design
        /// curves the stage is.
        /// </summary>
        [Serializable]
        public class PumpingStageType : System.ComponentModel.INotifyPropertyChanged
        {
            public int StepNumber { get; set; }
            public int Zone { get; set; }
            public string Name { get; set; }

            public double StepCleanVolumeDesign { get; set; }
            public double StepSlurryTotalDesign { get; set; }
            public double JobSlurryTotalDesign { get; set; }

            public double SlurryDensityAverageDesign { get; set; }
            public double StepTimeMinutesDesign { get; set; }
            public double JobTimeMinutesDesign { get; set; }
            public double SlurryFlowRateAverageDesign { get; set; }

            public double StepFluidTotalDesign { get; set; }
            public double JobFluidTotalDesign { get; set; }
            public double FluidRateAverageDesign { get; set; }

            public double StepProppantTotalDesign { get; set; }
            public double JobProppantTotalDesign { get; set; }

            public double ProppantRateAverageDesign { get; set; }
            public double ProppantConcentrationStartDesign { get; set; }
            public double ProppantConcentrationEndDesign { get; set; }
            public double ProppantConcentrationAverageDesign { get; set; }

            public double BHPDesign { get; set; }
            //additives

            public double StepAdditivesVolumeTotal { get; set; }

            public double StepSlurryTotal { get; set; }
            public double JobSlurryTotal { get; set; }
            /// <summary>
            /// Average values are read from the LiveAverage fields below, and a null field gives 0.
            /// When a schedule is loaded, SetValue on those fields is how the stored averages come
            /// back, since these properties have no setters.
            /// </summary>
            public double SlurryDensityAverage { get { if (slurryDensityAverage == null) return 0; else return slurryDensityAverage.Average; } }
            public DateTime StartDateTime { get; set; }
            public DateTime EndDateTime { get; set; }
            public double StepTimeMinutes { get; set; }
            public double JobTimeMinutes { get; set; }
            public double SlurryFlowRateAverage { get { if (slurryFlowRateAverage == null) return 0; else return slurryFlowRateAverage.Average; } }
            public double SlurryFlowRateMax { get; set; }
            public double StepFluidTotal { get; set; }
            public double JobFluidTotal { get; set; }
            public double FluidRateAverage { get; set; }
            public double StepProppantTotal { get; set; }
            public double JobProppantTotal { get; set; }
            public double ProppantRateAverage { get; set; }
            public double ProppantConcentrationAverage { get { if (proppantConcentrationAverage == null) return 0; else return proppantConcentrationAverage.Average; } }
            public double ProppantConcentrationMax { get; set; }
            public double StepProppantTotalInPerforation { get; set; }
            public double JobProppantTotalInPerforation { get; set; }
            public double BHProppantConcentrationAverage { get { if (bhProppantConcentrationAverage == null) return 0; else return bhProppantConcentrationAverage.Average; } }

            public double TubingPressureAverage { get { if (tubingPressureAverage == null) return 0; else return tubingPressureAverage.Average; } }
            public double TubingPressureMin { get; set; } = -1;
            public double TubingPressureMax { get; set; }

            public double AnnulusPressureAverage { get { if (annulusPressureAverage == null) return 0; else return annulusPressureAverage.Average; } }
            public double AnnulusPressureMin { get; set; } = -1;
            public double AnnulusPressureMax { get; set; }
            public double BHPAverage { get { if (bHPAverage == null) return 0; else return bHPAverage.Average; } }
            public double BHPMin { get; set; } = -1;
            public double BHPMax { get; set; }

            public FluidTableType.FluidType Fluid { get; set; }
            public ProppantTableType.ProppantType Proppant { get; set; }

            public List<AdditiveType> Additives { get; set; }

            public double CurrentFlowRate { get; set; }
            public double CurrentProppantConcentration { get; set; }
            /// <summary>
            /// Running slurry total at stage start and at the latest reading. SetStage, GetStage,
            /// NextStage and PreviousStage set these; ClearCurrentData puts both at 0.
            /// </summary>
            public double RealSlurryTotalStart { get; set; }
            public double RealSlurryTotalEnd { get; set; }

            public LiveAverage slurryDensityAverage = new LiveAverage();
            public LiveAverage slurryFlowRateAverage = new LiveAverage();
            public double stepFluidTotalStart = 0;
            public double stepFluidTotalEnd = 0;
            public double stepProppantTotalStart = 0;
            public double stepProppantTotalEnd = 0;

            // APROPRIATE CONCENTRATION            
            public LiveAverage proppantConcentrationAverage = new LiveAverage();

            // BOTTOM HOLE STEP PROPPANT TOTAL
            public double bhStepProppantTotalStart = 0;
            public double bhStepProppantTotalEnd = 0;
            public LiveAverage bhProppantConcentrationAverage = new LiveAverage();
            public LiveAverage tubingPressureAverage = new LiveAverage();
            public LiveAverage annulusPressureAverage = new LiveAverage();

            public LiveAverage bHPAverage = new LiveAverage();


            /// <summary>
            /// Each constructor creates an empty Additives list, so GetChannelList and
            /// CloneLastStep can read it on a newly built stage. This constructor leaves StepNumber
            /// at 0.
            /// </summary>
            public PumpingStageType()
            {
                Additives = new System.Collections.Generic.List<AdditiveType>();
            }

            public PumpingStageType(int stageNumber)
            {
                StepNumber = stageNumber;
                Additives = new System.Collections.Generic.List<AdditiveType>();
            }

            /// <summary>
            /// Sets only the step number, zone, slurry design total, fluid and proppant; every
            /// other design value stays 0 until assigned.
            /// </summary>
            public PumpingStageType(int stepNumber, int zone, double stepSlurryTotalDesign,
                FluidTableType.FluidType fluid, ProppantTableType.ProppantType proppant)
            {
                StepNumber = stepNumber;
                Zone = zone;
                StepSlurryTotalDesign = stepSlurryTotalDesign;
                Fluid = fluid;
                Proppant = proppant;
                Additives = new System.Collections.Generic.List<AdditiveType>();
            }

            /// <summary>
            /// The event's backing field is left out of serialization, so subscribers are not
            /// written out with the stage and a deserialized stage starts with no handlers.
            /// </summary>
            [field: NonSerialized]
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string propertyName = "")
            {
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                }
            }

            /// <summary>
            /// Interpolates the design proppant concentration linearly over the stage's slurry
            /// volume. Before any volume is pumped (end not above start) it returns the start
            /// design, and once the design volume is reached it returns the end design. Example:
            /// start 1, end 3, design volume 20 and 5 pumped give ratio 0.25 and 1 + 0.25 * 2 =
            /// 1.5.
            /// </summary>
            public double CalculateProppantConcentration()
            {
                if (RealSlurryTotalEnd <= RealSlurryTotalStart)
                    return ProppantConcentrationStartDesign;

                double ratio = GetSlurryRatio();
                if (ratio >= 1)
                {
                    return ProppantConcentrationEndDesign;
                }
                else
                {
                    return ProppantConcentrationStartDesign + ratio * (ProppantConcentrationEndDesign - ProppantConcentrationStartDesign);
                }
            }

            /// <summary>
            /// Share of the stage's design slurry volume pumped so far, capped at 1. Example: start
            /// 100, end 108 and design 40 give 8 / 40 = 0.2. With a design of 0, any positive
            /// progress returns 1.
            /// </summary>
            public double GetSlurryRatio()
            {
                double result = RealSlurryTotalEnd - RealSlurryTotalStart;
                if (result > StepSlurryTotalDesign)
                {
                    return 1;
                }
                else
                {
                    return result / StepSlurryTotalDesign;
                }
            }

            /// <summary>
            /// Pumped volume of this stage; an end below the start is clamped to 0. GetStage and
            /// HoldOrReleaseStage compare the result with StepSlurryTotalDesign.
            /// </summary>
            public double CalculateCurrentStageSlurryTotal()
            {
                if (RealSlurryTotalEnd < RealSlurryTotalStart)
                    return 0;

                return RealSlurryTotalEnd - RealSlurryTotalStart;
            }

            /// <summary>
            /// Resets the measured values of the stage before a new run, including emptying the
            /// LiveAverage fields, and sets minimums and maximums to 0. Design values, name, step
            /// number, zone, fluid, proppant and additives are kept, so the plan itself survives
            /// the reset.
            /// </summary>
            public void ClearCurrentData()
            {
                RealSlurryTotalStart = 0;
                RealSlurryTotalEnd = 0;
                JobSlurryTotal = 0;
                StepSlurryTotal = 0;
                StartDateTime = new DateTime();
                EndDateTime = new DateTime();
                StepTimeMinutes = 0;
                JobTimeMinutes = 0;

                StepFluidTotal = 0;
                JobFluidTotal = 0;
                FluidRateAverage = 0;

                StepProppantTotal = 0;
                JobProppantTotal = 0;
                JobProppantTotalInPerforation = 0;
                ProppantRateAverage = 0;

                TubingPressureMin = 0;
                TubingPressureMax = 0;
                if (tubingPressureAverage != null)
                    tubingPressureAverage.Clear();
                AnnulusPressureMin = 0;
                AnnulusPressureMax = 0;
                if (annulusPressureAverage != null)
                    annulusPressureAverage.Clear();

                if (slurryDensityAverage != null)
                    slurryDensityAverage.Clear();
                CurrentFlowRate = 0;
                SlurryFlowRateMax = 0;
                if (slurryFlowRateAverage != null)
                    slurryFlowRateAverage.Clear();
                CurrentProppantConcentration = 0;
                ProppantConcentrationMax = 0;
                if (proppantConcentrationAverage != null)
                    proppantConcentrationAverage.Clear();
                bhStepProppantTotalStart = 0;
                bhStepProppantTotalEnd = 0;
                if (bhProppantConcentrationAverage != null)
                    bhProppantConcentrationAverage.Clear();
                bhStepProppantTotalStart = 0;
                bhStepProppantTotalEnd = 0;
                StepProppantTotalInPerforation = 0;
                BHPMin = 0;
                BHPMax = 0;
                if (bHPAverage != null)
                    bHPAverage.Clear();
            }
        }

        /// <summary>
        /// Suffixes of the two table names; an identifier is joined to them with an underscore.
        /// These fields are static and writable, so a change affects every instance.
        /// </summary>
        public static string PUMPING_SCHEDULE_TABLE_CHANNELS = "PumpingScheduleChannels";
        public static string PUMPING_SCHEDULE_TABLE_DATA = "PumpingScheduleData";

        /// <summary>
        /// Index into SelectedSchedule, not a step number; step numbers need not match positions.
        /// </summary>
        public int CurrentStageIndex { get; set; }
        /// <summary>
        /// SetStage sets this to true exactly when it is asked for step number 0.
        /// </summary>
        public bool DoNotHighlightFirstStage { get; set; } = false;

        /// <summary>
        /// While true, GetStage records the volume but does not advance to the next stage;
        /// HoldOrReleaseStage toggles it.
        /// </summary>
        public bool HoldStage { get; set; }

        /// <summary>
        /// One stage list per zone: Schedules[0] holds the stages of zone 1.
        /// </summary>
        public List<List<PumpingStageType>> Schedules { get; set; }

        /// <summary>
        /// Index into Schedules of the zone being pumped or edited.
        /// </summary>
        public int ScheduleIndex { get; set; }

        /// <summary>
        /// Zone number of the selected schedule, counted from 1.
        /// </summary>
        public int Zone { get { return ScheduleIndex + 1; } }

        /// <summary>
        /// The stages of the selected zone, kept in Schedules; null when ScheduleIndex lies outside
        /// Schedules. Setting it there adds empty schedules up to ScheduleIndex (a negative index
        /// becomes 0).
        /// </summary>
        public List<PumpingStageType> SelectedSchedule
        {
            get
            {
                if (Schedules == null || ScheduleIndex < 0 || ScheduleIndex >= Schedules.Count)
                    return null;
                return Schedules[ScheduleIndex];
            }
            set
            {
                if (Schedules == null)
                    Schedules = new List<List<PumpingStageType>>();
                if (ScheduleIndex < 0)
                    ScheduleIndex = 0;
                while (Schedules.Count <= ScheduleIndex)
                    Schedules.Add(new List<PumpingStageType>());
                Schedules[ScheduleIndex] = value;
            }
        }

        /// <summary>
        /// Starts with one empty schedule at ScheduleIndex 0, so SelectedSchedule is a non-null
        /// list for zone 1 straight away.
        /// </summary>
        public PumpingScheduleType(DB db)
        {
            this.db = db;
            Schedules = new List<List<PumpingStageType>> { new List<PumpingStageType>() };
        }

        /// <summary>
        /// For example the identifier Well7 gives the channel table Well7_PumpingScheduleChannels
        /// and, in the next method, the data table Well7_PumpingScheduleData.
        /// </summary>
        public string PumpingScheduleChannelTableName(string identifier)
        {
            return identifier + "_" + PUMPING_SCHEDULE_TABLE_CHANNELS;
        }

        public string PumpingScheduleDataTableName(string identifier)
        {
            return identifier + "_" + PUMPING_SCHEDULE_TABLE_DATA;
        }

        /// <summary>
        /// Appends a new stage numbered newStepNumber to the end of SelectedSchedule, whichever
        /// stage it copies. Only the additives, zone, fluid and proppant come from the source;
        /// name, design totals and measured values start at their defaults. With stageToClone -1
        /// the last stage is the source, which needs a non-empty schedule, since an empty one gives
        /// index -1.
        /// </summary>
        private void CloneLastStep(int newStepNumber, int stageToClone = -1)
        {
            List<AdditiveType> additives = new List<AdditiveType>();

            if (stageToClone == -1)
                stageToClone = SelectedSchedule.Count - 1;

            // I must copy each step on my own so that changes to one step will not touch other
            additives = Serialization.CopyObject<List<AdditiveType>>(SelectedSchedule[stageToClone].Additives);
            // The object initializer replaces the empty list made by the constructor with the
            // result of Serialization.CopyObject.
            PumpingStageType stageType = new PumpingStageType(newStepNumber) { Additives = additives };
            stageType.Zone = SelectedSchedule[stageToClone].Zone;
            stageType.Fluid = SelectedSchedule[stageToClone].Fluid;
            stageType.Proppant = SelectedSchedule[stageToClone].Proppant;

            this.SelectedSchedule.Add(stageType);
        }

        /// <summary>
        /// Switches to the stage numbered stageNr after closing the current one at slurryTotal. If
        /// no stage has that number, a positive number is appended as a clone of the last stage.
        /// Step 0, when the current index is above 0, is appended as a clone of the current stage.
        /// Either clone is written to the data table when it exists. A negative number, or 0 at
        /// index 0, selects index 0.
        /// </summary>
        public void SetStage(int stageNr, double slurryTotal, string identifier)
        {
            DoNotHighlightFirstStage = stageNr == 0;

            // The current stage's end is set first, so the stage being left keeps slurryTotal as
            // its final volume even when the index does not change.
            SelectedSchedule[CurrentStageIndex].RealSlurryTotalEnd = slurryTotal;
            int newStage = 0;
            var index = SelectedSchedule.FindIndex(x => x.StepNumber == stageNr);
            if (index != -1)
                newStage = index;
            else
            {
                // Step number 0 here copies the current stage rather than the last, so the new
                // stage takes the current stage's zone, fluid, proppant and additives, numbered 0.
                if (stageNr == 0 && CurrentStageIndex > 0)
                {
                    //clone last step
                    CloneLastStep(stageNr, CurrentStageIndex);
                    // The new stage is written only when the call returns true and its out flag is
                    // set; otherwise it exists in memory only. AddStage has no catch, so a failing
                    // insert propagates out of SetStage.
                    if (db.CheckIfTableExists(PumpingScheduleDataTableName(identifier), out bool scheduleFirst))
                    {
                        if (scheduleFirst)
                            AddStage(SelectedSchedule.Last(), identifier);
                    }
                    // The appended clone becomes the target, so the switch below sets its start
                    // and end.
                    newStage = SelectedSchedule.Count - 1;
                }
                // A positive number not found in the schedule clones the last stage, whatever the
                // current one is.
                if (stageNr > 0)
                {
                    //clone last step
                    CloneLastStep(stageNr);
                    if (db.CheckIfTableExists(PumpingScheduleDataTableName(identifier), out bool schedule))
                    {
                        if (schedule)
                            AddStage(SelectedSchedule.Last(), identifier);
                    }
                    newStage = SelectedSchedule.Count - 1;
                }
            }

            // Only a real switch resets the new stage's start and end to slurryTotal, so the stage
            // is measured from this point. Example: moving from index 1 to 3 at total 250 gives
            // stage 3 start and end 250. Asking for the current stage only moves its end.
            if (newStage != CurrentStageIndex)
            {
                CurrentStageIndex = newStage;
                SelectedSchedule[CurrentStageIndex].RealSlurryTotalStart = slurryTotal;
                SelectedSchedule[CurrentStageIndex].RealSlurryTotalEnd = slurryTotal;
            }
        }

        /// <summary>
        /// Called with the running slurry total. Records the total as the current stage's end and
        /// returns the index of the stage to pump. It advances at most one stage per call, and not
        /// while HoldStage is set or on the last stage.
        /// </summary>
        public int GetStage(double slurryTotal)
        {
            //check if the job was resetted, then return stage 0
            if(slurryTotal < SelectedSchedule[CurrentStageIndex].RealSlurryTotalStart && slurryTotal==0)
            {
                CurrentStageIndex = 0;
                return CurrentStageIndex;
            }


            // The end is recorded before the hold and last-stage checks, so the current stage's
            // volume keeps growing even when no switch is allowed.
            SelectedSchedule[CurrentStageIndex].RealSlurryTotalEnd = slurryTotal;

            // manual stage switch
            if (HoldStage)
                return CurrentStageIndex;

            // if last step then no switch to next one
            if (CurrentStageIndex == SelectedSchedule.Count - 1)
                return CurrentStageIndex;

            // checking if planned slurry for current stage is finish and slurry overreached
            double overReached = SelectedSchedule[CurrentStageIndex].CalculateCurrentStageSlurryTotal() - SelectedSchedule[CurrentStageIndex].StepSlurryTotalDesign;
            // Example: the current stage starts at 100 with a design of 10 and slurryTotal is 113,
            // so the stage holds 13 and overReached is 3. Its end is cut back to 110, the index
            // moves on, and the next stage starts and ends at 113 - 3 = 110. The next call records
            // its end, so the 3 extra units fall to the new stage.
            if (overReached > 0)
            {
                SelectedSchedule[CurrentStageIndex].RealSlurryTotalEnd -= overReached;
                if (CurrentStageIndex < SelectedSchedule.Count - 1)
                    CurrentStageIndex++;
                SelectedSchedule[CurrentStageIndex].RealSlurryTotalStart = slurryTotal - overReached;
                SelectedSchedule[CurrentStageIndex].RealSlurryTotalEnd = slurryTotal - overReached;
                return CurrentStageIndex;
            }
            return CurrentStageIndex;
        }

        /// <summary>
        /// Returns the current stage, or the last stage if the index is past the end. On an empty
        /// schedule Last() throws InvalidOperationException.
        /// </summary>
        public PumpingStageType GetStage()
        {
            if (CurrentStageIndex < SelectedSchedule.Count)
                return SelectedSchedule[CurrentStageIndex];
            else
                return SelectedSchedule.Last();
        }

        /// <summary>
        /// Looks a stage up by step number rather than position and returns the first match, or
        /// null when no stage has that number.
        /// </summary>
        public PumpingStageType GetStageData(int stepNumber)
        {
            var index = SelectedSchedule.FindIndex(x => x.StepNumber == stepNumber);
            if (index != -1)
                return SelectedSchedule[index];
            else
                return null;
        }

        /// <summary>
        /// Returns the stage just before the first one numbered stepNumber in list order. The first
        /// stage and an unknown number both give null.
        /// </summary>
        public PumpingStageType GetPreviousStage(int stepNumber)
        {
            var index = SelectedSchedule.FindIndex(x => x.StepNumber == stepNumber);
            if (index > 0)
            {
                return SelectedSchedule[index - 1];
            }
            else
                return null;
        }

        /// <summary>
        /// Toggles HoldStage. Releasing a hold first calls NextStage when the current stage has
        /// pumped more than its design volume, because GetStage did not switch while held. Example:
        /// design 50 and 55 pumped while held; releasing moves to the next stage, which starts at
        /// the held stage's recorded end.
        /// </summary>
        public void HoldOrReleaseStage(string identifier)
        {
            if (HoldStage)
            {
                if (SelectedSchedule[CurrentStageIndex].CalculateCurrentStageSlurryTotal() > SelectedSchedule[CurrentStageIndex].StepSlurryTotalDesign)
                    NextStage(identifier);
            }
            HoldStage = !HoldStage;
        }

        /// <summary>
        /// Advances one stage. The new stage starts at the previous stage's recorded end volume.
        /// Past the last stage a clone of the last one is added, numbered SelectedSchedule.Count + 1 before
        /// the add. Example: with 5 stages the new one is numbered 6. It is also written to the
        /// data table when that table exists.
        /// </summary>
        public void NextStage(string identifier)
        {
            double slurry = SelectedSchedule[CurrentStageIndex].RealSlurryTotalEnd;
            CurrentStageIndex++;
            if (CurrentStageIndex >= SelectedSchedule.Count)
            {
                // clone step
                CloneLastStep(SelectedSchedule.Count + 1);
                if (db.CheckIfTableExists(PumpingScheduleDataTableName(identifier), out bool schedule))
                {
                    if (schedule)
                        AddStage(SelectedSchedule.Last(), identifier);
                }
            }
            // Only the start is set here. The new stage's RealSlurryTotalEnd keeps whatever it
            // held until GetStage, SetStage or PreviousStage writes it.
            SelectedSchedule[CurrentStageIndex].RealSlurryTotalStart = slurry;
        }

        /// <summary>
        /// Closes the current stage at slurryTotal. Unless it is the first, it then steps back one
        /// and restarts that stage's volume from slurryTotal. On the first stage only the end
        /// changes.
        /// </summary>
        public void PreviousStage(double slurryTotal)
        {
            SelectedSchedule[CurrentStageIndex].RealSlurryTotalEnd = slurryTotal;
            if (CurrentStageIndex > 0)
            {
                CurrentStageIndex--;
                SelectedSchedule[CurrentStageIndex].RealSlurryTotalStart = slurryTotal;
            }
        }

        /// <summary>
        /// Formats a double with the current culture and turns commas into points. Under a culture
        /// with a decimal comma, 2,75 becomes "2.75".
        /// </summary>
        private static string Conv(double val)
        {
            return val.ToString().Replace(",", ".");
        }

        /// <summary>
        /// Rebuilds both tables for identifier from the selected schedule: first the channel table
        /// is dropped and created, then the data table, with one row per stage. It returns true
        /// only when every step succeeds. Nothing is undone on failure, so a failure at the data
        /// table leaves the new channel table in place. A blank identifier or an empty schedule
        /// returns false before any table work.
        /// </summary>
        public bool SaveOrOverwritePumpingSchedule(string identifier,
            List<PumpingScheduleType.ChannelIntType> channelListSettings)
        {
            // The reset happens before the checks, so even a false return leaves CurrentStageIndex
            // at 0.
            CurrentStageIndex = 0;

            if (string.IsNullOrWhiteSpace(identifier)) return false;
            if (SelectedSchedule.Count == 0) return false;

            // A false return from the existence check aborts. A true return with the flag unset
            // means there is no table to drop, and creation goes ahead.
            if (db.CheckIfTableExists(PumpingScheduleChannelTableName(identifier), out bool schedule))
            {
                if (schedule)
                {
                    // If the drop fails, the method returns false before the data table is
                    // touched.
                    if (!db.RemoveTable(PumpingScheduleChannelTableName(identifier))) return false;
                }
                if (CreatePumpingScheduleChannelTable(identifier, channelListSettings))
                {            
                    if (db.CheckIfTableExists(PumpingScheduleDataTableName(identifier), out bool schedule2))
                    {
                        if (schedule2)
                        {
                            if (!db.RemoveTable(PumpingScheduleDataTableName(identifier))) return false;
                        }
                        // CreatePumpingScheduleDataTable both creates the table and inserts every
                        // stage, so a false here may follow a partial insert.
                        if (!CreatePumpingScheduleDataTable(identifier)) return false;

                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Creates the channel table and inserts one row per channel. The channels come from
        /// channelListSettings when given, otherwise from the first stage's layout. Name, Unit,
        /// DisplayUnit, Properties and the data type's member name are stored; the channel's value
        /// is not. Any exception is shown with the SQL text and returns false, and rows inserted
        /// before the failure stay.
        /// </summary>
        private bool CreatePumpingScheduleChannelTable(string identifier, List<PumpingScheduleType.ChannelIntType> channelListSettings = null)
        {
            string sqlCreateTableQuery = string.Format("CREATE TABLE [{0}].[dbo].[{1}](" +
                "[ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL," +
                "[Name] [nvarchar](MAX) NOT NULL," +
                "[Unit] [nvarchar](MAX) NOT NULL," +
                "[DisplayUnit] [nvarchar](MAX) NULL," +
                "[Properties] [nvarchar](MAX) NOT NULL," +
                "[DataType] [nvarchar](MAX) NOT NULL) ", db.DatabaseName, PumpingScheduleChannelTableName(identifier));

            string sqlInsertQuery = "";
            try
            {
                using (SqlConnection conn = new SqlConnection(db.ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand(sqlCreateTableQuery, conn))
                    {
                        comm.ExecuteNonQuery();
                    }

                    // Passing null uses the same layout CreatePumpingScheduleDataTable uses for
                    // its columns, so the two tables match. Supplied settings bring their own
                    // layout and unit choices.
                    var channelList = channelListSettings;
                    if (channelList == null)
                        channelList = GetChannelList(SelectedSchedule[0]);

                    foreach (var each in channelList)
                    {
                        sqlInsertQuery = string.Format("INSERT INTO [{0}].[dbo].[{1}] ({2}, {3}, {4}, {5}, {6}) values " +
                            "(@name, @unit, @displayUnit, @properties, @dataType)",
                            db.DatabaseName, PumpingScheduleChannelTableName(identifier), "Name", "Unit", "DisplayUnit", "Properties", "DataType");

                        using (SqlCommand comm = new SqlCommand(sqlInsertQuery, conn))
                        {
                            // Values go in as parameters, while the database and table names are
                            // formatted into the text. A blank selectedUnit falls back to unit for
                            // DisplayUnit.
                            comm.Parameters.AddWithValue("@name", each.name ?? "");
                            comm.Parameters.AddWithValue("@unit", each.unit ?? "");
                            comm.Parameters.AddWithValue("@displayUnit", (!string.IsNullOrWhiteSpace(each.selectedUnit) ? each.selectedUnit : each.unit) ?? "");
                            comm.Parameters.AddWithValue("@properties", each.Properties ?? "");
                            comm.Parameters.AddWithValue("@dataType", each.dataType.ToString());
                            comm.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message + System.Environment.NewLine + sqlCreateTableQuery + System.Environment.NewLine + sqlInsertQuery);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds one nullable column per channel of the first stage's layout after an ID identity
        /// key. It then inserts every stage of the selected schedule through AddStage. The first
        /// stage's additive count therefore fixes the number of additive columns for all rows.
        /// </summary>
        private bool CreatePumpingScheduleDataTable(string identifier)
        {
            List<PumpingScheduleType.ChannelIntType> channelList = PumpingScheduleType.GetChannelList(SelectedSchedule[0]);            
            string columns = "";
            foreach (var each in channelList)
            {
                // Each channel becomes text such as ", [StepNumber] [real] NULL", and the leading
                // comma attaches it after the ID column in the CREATE statement.
                if (each.dataType == PumpingScheduleType.ChannelIntType.DataTypes.t_DateTime)
                    columns += string.Format(", [{0}] [datetime] NULL", each.name);
                else if (each.dataType == PumpingScheduleType.ChannelIntType.DataTypes.t_String)
                    columns += string.Format(", [{0}] [nvarchar](MAX) NULL", each.name);
                else
                    columns += string.Format(", [{0}] [real] NULL", each.name);
            }
            string sqlCreateTableQuery = string.Format("CREATE TABLE [{0}].[dbo].[{1}](" +
                "[ID] [int] PRIMARY KEY IDENTITY(1,1) NOT NULL {2}) ", db.DatabaseName, PumpingScheduleDataTableName(identifier), columns);

            try
            {
                using (SqlConnection conn = new SqlConnection(db.ConnectionString))
                {
                    conn.Open();
                    using (SqlCommand comm = new SqlCommand(sqlCreateTableQuery, conn))
                    {
                        comm.ExecuteNonQuery();
                    }

                    // Cleared once the table exists, so a failure while inserting stages reports
                    // the error message without the CREATE text.
                    sqlCreateTableQuery = "";
                    foreach (var each in SelectedSchedule)
                    {
                        // Each AddStage call opens its own connection; the connection opened here
                        // serves only the CREATE.
                        AddStage(each, identifier);
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message + System.Environment.NewLine + sqlCreateTableQuery);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Re-syncs the data table rows after the row with ID biggerThan. Rows after it are deleted
        /// from the last one backwards. Then SelectedSchedule entries from the same position onward are
        /// inserted again. This relies on row order in the table matching stage order in SelectedSchedule,
        /// since a row's position in the returned IDs is used as a SelectedSchedule index. If biggerThan is
        /// not among the IDs, nothing is changed and the method still returns true.
        /// </summary>
        public bool UpdateStages(int biggerThan, string identifier)
        {
            List<int> stagesTable = new List<int>();

            try
            {
                using (SqlConnection conn = new SqlConnection(db.ConnectionString))
                {
                    conn.Open();
                    string tableName = PumpingScheduleDataTableName(identifier);
                    string id = string.Format("select ID from [{0}].dbo.[{1}]", db.DatabaseName, tableName);
                    using (SqlCommand sqlCommand = new SqlCommand(id, conn))
                    {
                        using (SqlDataReader reader = sqlCommand.ExecuteReader())
                        {
                            // All row IDs are collected and this connection is closed before any
                            // delete or insert; those calls each open their own connection.
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    stagesTable.Add(DB.GetValue<int>(reader["ID"]));
                                }
                            }
                        }
                    }
                }

                // Example: the table returns IDs 1, 2, 3 and 5 and biggerThan is 2, at position 1.
                // Rows 5 and 3 are deleted, then SelectedSchedule[2] onward are inserted again
                // with new identity IDs.
                var index = stagesTable.FindIndex(x => x == biggerThan);
                if (index != -1)
                {
                    for (int i = stagesTable.Count - 1; i > index; --i)
                    {
                        RemoveStage(stagesTable[i], identifier);
                    }
                    for (int i = index+1; i < SelectedSchedule.Count; ++i)
                    {
                        AddStage(SelectedSchedule[i], identifier);
                    }
                }                
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
                return false;
            }
            return true;
        }

        private void AddStage(PumpingStageType stage, string identifier)
        {            
            // The row keeps the zone of the selected schedule, so that reading puts it back there.
            stage.Zone = Zone;
            var channelList = PumpingScheduleType.GetChannelList(stage);

            string sqlinsert = string.Empty;
            List<SqlParameter> parameters = new List<SqlParameter>();
            foreach (var each in channelList)
            {                
                if (!String.IsNullOrEmpty(sqlinsert))
                    sqlinsert += ",";

                string parameterName = "@p" + parameters.Count.ToString();
                sqlinsert += parameterName;

                // A datetime channel with no value is sent as DBNull, so a stage without a start
                // time stores NULL.
                if (each.dataType == PumpingScheduleType.ChannelIntType.DataTypes.t_DateTime)
                {
                    if (each.value == null)
                        parameters.Add(new SqlParameter(parameterName, DBNull.Value));
                    else
                        parameters.Add(new SqlParameter(parameterName, each.value));
                }
                else if (each.dataType == PumpingScheduleType.ChannelIntType.DataTypes.t_String)
                    parameters.Add(new SqlParameter(parameterName, each.value ?? ""));
                else
                    parameters.Add(new SqlParameter(parameterName, (object)each.value ?? DBNull.Value));
            }

            using (SqlConnection conn = new SqlConnection(db.ConnectionString))
            {
                conn.Open();
                // The INSERT has no column list, so values are matched to columns by position. The
                // ID identity column is skipped by SQL Server. The data table's columns come from
                // GetChannelList(SelectedSchedule[0]). The channels produced here for this stage must
                // therefore have the same count and order, including the same number of additives.
                string sqlInsertQuery = string.Format("INSERT INTO [{0}].[dbo].[{1}] values ({2})", db.DatabaseName, PumpingScheduleDataTableName(identifier), sqlinsert);

                using (SqlCommand comm = new SqlCommand(sqlInsertQuery, conn))
                {
                    comm.Parameters.AddRange(parameters.ToArray());
                    comm.ExecuteNonQuery();
                }                
            }
        }

        /// <summary>
        /// Deletes the data row whose identity ID is stageID, on a connection of its own; the int
        /// ID is formatted into the statement. There is no catch, so errors reach the caller, and
        /// UpdateStages catches them.
        /// </summary>
        private void RemoveStage(int stageID, string identifier)
        {
            using (SqlConnection conn = new SqlConnection(db.ConnectionString))
            {
                conn.Open();
                string sqlUpdateQuery = string.Format("DELETE FROM [{0}].[dbo].[{1}] where ID = {2}", db.DatabaseName, PumpingScheduleDataTableName(identifier), stageID);
                using (SqlCommand comm = new SqlCommand(sqlUpdateQuery, conn))
                {
                    comm.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns, without running it, an UPDATE for the stage's row in the data table that sets
        /// only channels marked U. These are measured slurry, fluid, proppant and pressure values
        /// plus the step start time, never design values, names or additives. Rows are matched by
        /// StepNumber alone, and each assignment is written as name=value text.
        /// </summary>
        public string PrepareSQLUpdateQuery(string identifier, PumpingStageType step)
        {
            var channelList = GetChannelList(step);
            List < PumpingScheduleType.ChannelIntType > how = new List<PumpingScheduleType.ChannelIntType>();
            
            // get all data from pumping stage
            foreach (var each in channelList)
            {
                if (each.IsToUpdate)
                    how.Add(each);
            }

            string ifQuery = "";

            // put data in query
            for (int i = 0; i < how.Count; i++)
            {                
                string how_many = "";
                // Strings are quoted with single quotes doubled and datetimes get an N prefix.
                // Reals are written raw, with the point decimals from GetChannelList. A null
                // string or datetime value becomes an empty quoted value.
                if (how[i].dataType == PumpingScheduleType.ChannelIntType.DataTypes.t_String)
                    how_many = string.Format("'{0}'", how[i].value?.Replace("'", "''"));
                else if (how[i].dataType == PumpingScheduleType.ChannelIntType.DataTypes.t_DateTime)
                    how_many = string.Format("N'{0}'", how[i].value?.Replace("'", "''"));
                else
                    how_many = how[i].value;

                ifQuery += how[i].name + "=" + how_many + ",";                
            }

            // Drops the trailing comma left by the loop.
            if (ifQuery.Length > 0)
                ifQuery = ifQuery.Remove(ifQuery.Length - 1);            

            string sqlUpdateQuery = string.Format("UPDATE [{0}].[dbo].[{1}] SET {2} WHERE StepNumber={3}",
                db.DatabaseName, PumpingScheduleDataTableName(identifier), ifQuery, step.StepNumber);

            return sqlUpdateQuery;
        }

        /// <summary>
        /// Interpolates the design bottom-hole pressure between the current stage's value and the
        /// next stage's by the current stage's slurry ratio. On the last stage it returns that
        /// stage's value. Example: 3000 now, 3400 next and ratio 0.25 give 3000 + 0.25 * 400 =
        /// 3100.
        /// </summary>
        public double GetBHPDesign()
        {
            if (CurrentStageIndex < SelectedSchedule.Count - 1)
            {
                double ratio = SelectedSchedule[CurrentStageIndex].GetSlurryRatio();
                double firstPoint = SelectedSchedule[CurrentStageIndex].BHPDesign;
                double secondPoint = SelectedSchedule[CurrentStageIndex + 1].BHPDesign;
                if (ratio >= 1)
                    return secondPoint;
                else
                    return firstPoint + ratio * (secondPoint - firstPoint);
            }
            else
            {
                return SelectedSchedule[CurrentStageIndex].BHPDesign;
            }
        }

        /// <summary>
        /// Layout of a placeholder stage: the fixed channels without any additive channels, with
        /// design and measured values at their defaults.
        /// </summary>
        public static List<PumpingScheduleType.ChannelIntType> GetChannelList()
        {
            return GetChannelList(null);
        }

        /// <summary>
        /// Flattens a stage into channels in a fixed order, which is the data table's column order
        /// and the value order of AddStage's positional INSERT. A null stage is replaced by a
        /// placeholder numbered -1. A null Fluid or Proppant is replaced with a new empty object on
        /// the stage itself, so the caller's stage changes.
        /// </summary>
        public static List<PumpingScheduleType.ChannelIntType> GetChannelList(PumpingScheduleType.PumpingStageType stage)
        {
            if (stage == null)
                stage = new PumpingStageType(-1);
            if (stage.Fluid == null)
                stage.Fluid = new FluidTableType.FluidType();
            if (stage.Proppant == null)
                stage.Proppant = new ProppantTableType.ProppantType();

            List<PumpingScheduleType.ChannelIntType> channelList = new List<PumpingScheduleType.ChannelIntType>();
            // name may not contain: . @ #  \ ~ * , : | ' "" - because programm will try to fetch variables by name
            channelList.Add(new ChannelIntType() { name = "StepNumber", unit = "-", value = stage.StepNumber.ToString().Replace(",", "."), properties = "-SFPACDB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "Name", unit = "", value = stage.Name, properties = "-SCD", dataType = ChannelIntType.DataTypes.t_String });
            channelList.Add(new ChannelIntType() { name = "Zone", unit = "-", value = stage.Zone.ToString(), properties = "-SD", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "StepCleanVolumeDesign", unit = BottomHoleSettings.Units.CALC_VOLUME_UNIT, value = stage.StepCleanVolumeDesign.ToString().Replace(",", "."), properties = "-SDB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "StepSlurryTotal", unit = BottomHoleSettings.Units.CALC_VOLUME_UNIT, value = stage.StepSlurryTotal.ToString().Replace(",", "."), properties = "-CUB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "StepSlurryTotalDesign", unit = BottomHoleSettings.Units.CALC_VOLUME_UNIT, value = stage.StepSlurryTotalDesign.ToString().Replace(",", "."), properties = "-SDB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "JobSlurryTotal", unit = BottomHoleSettings.Units.CALC_VOLUME_UNIT, value = stage.JobSlurryTotal.ToString().Replace(",", "."), properties = "-CUB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "JobSlurryTotalDesign", unit = BottomHoleSettings.Units.CALC_VOLUME_UNIT, value = stage.JobSlurryTotalDesign.ToString().Replace(",", "."), properties = "-SDB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "SlurryRateAverage", unit = BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT, value = stage.SlurryFlowRateAverage.ToString().Replace(",", "."), properties = "-CUB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "SlurryRateAverageDesign", unit = BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT, value = stage.SlurryFlowRateAverageDesign.ToString().Replace(",", "."), properties = "-SDB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "SlurryRateMax", unit = BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT, value = stage.SlurryFlowRateMax.ToString().Replace(",", "."), properties = "-CUB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "SlurryDensityAverage", unit = BottomHoleSettings.Units.CALC_DENSITY_UNIT, value = stage.SlurryDensityAverage.ToString().Replace(",", "."), properties = "-CUB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "SlurryDensityAverageDesign", unit = BottomHoleSettings.Units.CALC_DENSITY_UNIT, value = stage.SlurryDensityAverageDesign.ToString().Replace(",", "."), properties = "-SDB", dataType = ChannelIntType.DataTypes.t_Real });

            // A start time of default(DateTime) is treated as unset and gives a null value, which
            // AddStage stores as NULL.
            if (stage.StartDateTime != default)
                channelList.Add(new ChannelIntType() { name = "StepStartTime", unit = "", value = DateTimeFunction.ConvertToSqlFormat(stage.StartDateTime), properties = "-CU", dataType = ChannelIntType.DataTypes.t_DateTime });
            else
                channelList.Add(new ChannelIntType() { name = "StepStartTime", unit = "", value = null, properties = "-CU", dataType = ChannelIntType.DataTypes.t_DateTime });

            channelList.Add(new ChannelIntType() { name = "StepTime", unit = "min", value = stage.StepTimeMinutes.ToString().Replace(",", "."), properties = "-CUB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "StepTimeDesign", unit = "min", value = stage.StepTimeMinutesDesign.ToString().Replace(",", "."), properties = "-SDB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "JobTime", unit = "min", value = stage.JobTimeMinutes.ToString().Replace(",", "."), properties = "-CUB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "JobTimeDesign", unit = "min", value = stage.JobTimeMinutesDesign.ToString().Replace(",", "."), properties = "-SDB", dataType = ChannelIntType.DataTypes.t_Real });

            // The whole fluid goes into this one string, which ReadPumpingSchedule_Data uses to
            // rebuild the fluid. FluidName and FluidDensity below are not read back. Its empty
            // properties string puts it in no group.
            channelList.Add(new ChannelIntType() { name = "FluidParameters", unit = "", value = FluidTableType.ConvertFluidParameters(stage.Fluid), properties = "", dataType = ChannelIntType.DataTypes.t_String });
            channelList.Add(new ChannelIntType() { name = "FluidName", unit = "", value = stage.Fluid.Name, properties = "-SFDB", dataType = ChannelIntType.DataTypes.t_String });
            channelList.Add(new ChannelIntType() { name = "FluidDensity", unit = BottomHoleSettings.Units.CALC_DENSITY_UNIT, value = stage.Fluid.FluidDensity.ToString().Replace(",", "."), properties = "-SFD", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "FluidStepTotal", unit = BottomHoleSettings.Units.CALC_VOLUME_UNIT, value = stage.StepFluidTotal.ToString().Replace(",", "."), properties = "-FCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "FluidStepTotalDesign", unit = BottomHoleSettings.Units.CALC_VOLUME_UNIT, value = stage.StepFluidTotalDesign.ToString().Replace(",", "."), properties = "-SFD", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "FluidJobTotal", unit = BottomHoleSettings.Units.CALC_VOLUME_UNIT, value = stage.JobFluidTotal.ToString().Replace(",", "."), properties = "-FCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "FluidJobTotalDesign", unit = BottomHoleSettings.Units.CALC_VOLUME_UNIT, value = stage.JobFluidTotalDesign.ToString().Replace(",", "."), properties = "-SFD", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "FluidRateAverage", unit = BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT, value = stage.FluidRateAverage.ToString().Replace(",", "."), properties = "-FCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "FluidRateAverageDesign", unit = BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT, value = stage.FluidRateAverageDesign.ToString().Replace(",", "."), properties = "-SFD", dataType = ChannelIntType.DataTypes.t_Real });

            // ProppantParameters likewise rebuilds the proppant on reading. The name, specific
            // gravity and bulk density channels that follow are not read back.
            channelList.Add(new ChannelIntType() { name = "ProppantParameters", unit = "", value = ProppantTableType.ConvertProppantParameters(stage.Proppant), properties = "", dataType = ChannelIntType.DataTypes.t_String });
            channelList.Add(new ChannelIntType() { name = "ProppantName", unit = "", value = stage.Proppant.Name, properties = "-SPDB", dataType = ChannelIntType.DataTypes.t_String });
            channelList.Add(new ChannelIntType() { name = "ProppantSG", unit = "-", value = stage.Proppant.SpecificGravity.ToString().Replace(",", "."), properties = "-SPD", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "ProppantBulkDensity", unit = BottomHoleSettings.Units.CALC_DENSITY_UNIT, value = stage.Proppant.BulkDensity.ToString().Replace(",", "."), properties = "-SPD", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "ProppantConcentrationStartDesign", unit = BottomHoleSettings.Units.CALC_MASS_CONCENTRATION, value = stage.ProppantConcentrationStartDesign.ToString().Replace(",", "."), properties = "-SPDB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "ProppantConcentrationEndDesign", unit = BottomHoleSettings.Units.CALC_MASS_CONCENTRATION, value = stage.ProppantConcentrationEndDesign.ToString().Replace(",", "."), properties = "-SPDB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "ProppantConcentrationAverage", unit = BottomHoleSettings.Units.CALC_MASS_CONCENTRATION, value = stage.ProppantConcentrationAverage.ToString().Replace(",", "."), properties = "-PCUB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "ProppantConcentrationAverageDesign", unit = BottomHoleSettings.Units.CALC_MASS_CONCENTRATION, value = stage.ProppantConcentrationAverageDesign.ToString().Replace(",", "."), properties = "-SPDB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "ProppantConcentrationMax", unit = BottomHoleSettings.Units.CALC_MASS_CONCENTRATION, value = stage.ProppantConcentrationMax.ToString().Replace(",", "."), properties = "-PCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "StepProppantTotal", unit = BottomHoleSettings.Units.CALC_WEIGHT, value = stage.StepProppantTotal.ToString().Replace(",", "."), properties = "-PCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "StepProppantTotalDesign", unit = BottomHoleSettings.Units.CALC_WEIGHT, value = stage.StepProppantTotalDesign.ToString().Replace(",", "."), properties = "-SPD", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "JobProppantTotal", unit = BottomHoleSettings.Units.CALC_WEIGHT, value = stage.JobProppantTotal.ToString().Replace(",", "."), properties = "-PCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "JobProppantTotalDesign", unit = BottomHoleSettings.Units.CALC_WEIGHT, value = stage.JobProppantTotalDesign.ToString().Replace(",", "."), properties = "-SPD", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "ProppantRateAverage", unit = BottomHoleSettings.Units.CALC_MASS_FLOW_RATE, value = stage.ProppantRateAverage.ToString().Replace(",", "."), properties = "-PCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "ProppantRateAverageDesign", unit = BottomHoleSettings.Units.CALC_MASS_FLOW_RATE, value = stage.ProppantRateAverageDesign.ToString().Replace(",", "."), properties = "-SPD", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "StepProppantTotalInPerforation", unit = BottomHoleSettings.Units.CALC_WEIGHT, value = stage.StepProppantTotalInPerforation.ToString().Replace(",", "."), properties = "-PCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "JobProppantTotalInPerforation", unit = BottomHoleSettings.Units.CALC_WEIGHT, value = stage.JobProppantTotalInPerforation.ToString().Replace(",", "."), properties = "-PCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "BHProppantConcentrationAverage", unit = BottomHoleSettings.Units.CALC_MASS_CONCENTRATION, value = stage.BHProppantConcentrationAverage.ToString().Replace(",", "."), properties = "-PCU", dataType = ChannelIntType.DataTypes.t_Real });

            channelList.Add(new ChannelIntType() { name = "TubingPressureAverage", unit = BottomHoleSettings.Units.CALC_PRESSURE_UNIT, value = stage.TubingPressureAverage.ToString().Replace(",", "."), properties = "-SCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "TubingPressureMin", unit = BottomHoleSettings.Units.CALC_PRESSURE_UNIT, value = stage.TubingPressureMin.ToString().Replace(",", "."), properties = "-SCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "TubingPressureMax", unit = BottomHoleSettings.Units.CALC_PRESSURE_UNIT, value = stage.TubingPressureMax.ToString().Replace(",", "."), properties = "-SCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "AnnulusPressureAverage", unit = BottomHoleSettings.Units.CALC_PRESSURE_UNIT, value = stage.AnnulusPressureAverage.ToString().Replace(",", "."), properties = "-SCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "AnnulusPressureMin", unit = BottomHoleSettings.Units.CALC_PRESSURE_UNIT, value = stage.AnnulusPressureMin.ToString().Replace(",", "."), properties = "-SCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "AnnulusPressureMax", unit = BottomHoleSettings.Units.CALC_PRESSURE_UNIT, value = stage.AnnulusPressureMax.ToString().Replace(",", "."), properties = "-SCU", dataType = ChannelIntType.DataTypes.t_Real });

            channelList.Add(new ChannelIntType() { name = "BHPDesign", unit = BottomHoleSettings.Units.CALC_PRESSURE_UNIT, value = stage.BHPDesign.ToString().Replace(",", "."), properties = "SDB", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "BHPAverage", unit = BottomHoleSettings.Units.CALC_PRESSURE_UNIT, value = stage.BHPAverage.ToString().Replace(",", "."), properties = "-SCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "BHPMin", unit = BottomHoleSettings.Units.CALC_PRESSURE_UNIT, value = stage.BHPMin.ToString().Replace(",", "."), properties = "-SCU", dataType = ChannelIntType.DataTypes.t_Real });
            channelList.Add(new ChannelIntType() { name = "BHPMax", unit = BottomHoleSettings.Units.CALC_PRESSURE_UNIT, value = stage.BHPMax.ToString().Replace(",", "."), properties = "-SCU", dataType = ChannelIntType.DataTypes.t_Real });

            var additives = stage.Additives;
            if (additives != null)
            {
                for (int i = 0; i < additives.Count; i++)
                {
                    // Builds a three-digit, one-based prefix: index 0 gives Add001, index 11 gives
                    // Add012 and index 99 gives Add100. The reader takes exactly the three
                    // characters after Add, so all six names of one additive share a prefix that
                    // places them on the same additive.
                    string add = "Add";
                    if (i + 1 < 100) add += "0";
                    if (i + 1 < 10) add += "0";
                    add += (i + 1).ToString();

                    string addId = add + "Id";
                    string addName = add + "Name";
                    string addConcentrationDesign = add + "ConcentrationDesign";
                    string addRateDesign = add + "RateDesign";
                    string addStageTotalDesign = add + "StageTotalDesign";
                    string addJobTotalDesign = add + "JobTotalDesign";

                    // Both branches give the same six names in the same order and differ only in
                    // units, so liquid and solid additives fill the same columns.
                    if (additives[i].Type == PumpingScheduleType.AdditiveTypes.Liquid)
                    {
                        channelList.Add(new ChannelIntType() { name = addId, unit = "-", value = additives[i].GetID(), properties = "N", dataType = ChannelIntType.DataTypes.t_String });
                        channelList.Add(new ChannelIntType() { name = addName, unit = "-", value = additives[i].Name, properties = "-SADN", dataType = ChannelIntType.DataTypes.t_String });
                        channelList.Add(new ChannelIntType() { name = addConcentrationDesign, unit = BottomHoleSettings.Units.CALC_VOLUME_CONCENTRATION, value = additives[i].ConcentrationDesign.ToString().Replace(",", "."), properties = "-SADN", dataType = ChannelIntType.DataTypes.t_Real });
                        channelList.Add(new ChannelIntType() { name = addRateDesign, unit = BottomHoleSettings.Units.CALC_VOLUME_FLOW_RATE_UNIT, value = additives[i].RateDesign.ToString().Replace(",", "."), properties = "-SADN", dataType = ChannelIntType.DataTypes.t_Real });
                        channelList.Add(new ChannelIntType() { name = addStageTotalDesign, unit = BottomHoleSettings.Units.CALC_VOLUME_UNIT, value = additives[i].StageTotalDesign.ToString().Replace(",", "."), properties = "-SADN", dataType = ChannelIntType.DataTypes.t_Real });
                        channelList.Add(new ChannelIntType() { name = addJobTotalDesign, unit = BottomHoleSettings.Units.CALC_VOLUME_UNIT, value = additives[i].JobTotalDesign.ToString().Replace(",", "."), properties = "-SADN", dataType = ChannelIntType.DataTypes.t_Real });
                    }
                    else
                    {
                        channelList.Add(new ChannelIntType() { name = addId, unit = "-", value = additives[i].GetID(), properties = "N", dataType = ChannelIntType.DataTypes.t_String });
                        channelList.Add(new ChannelIntType() { name = addName, unit = "-", value = additives[i].Name, properties = "-SADN", dataType = ChannelIntType.DataTypes.t_String });
                        channelList.Add(new ChannelIntType() { name = addConcentrationDesign, unit = BottomHoleSettings.Units.CALC_MASS_CONCENTRATION, value = additives[i].ConcentrationDesign.ToString().Replace(",", "."), properties = "-SADN", dataType = ChannelIntType.DataTypes.t_Real });
                        channelList.Add(new ChannelIntType() { name = addRateDesign, unit = BottomHoleSettings.Units.CALC_MASS_FLOW_RATE, value = additives[i].RateDesign.ToString().Replace(",", "."), properties = "-SADN", dataType = ChannelIntType.DataTypes.t_Real });
                        channelList.Add(new ChannelIntType() { name = addStageTotalDesign, unit = BottomHoleSettings.Units.CALC_WEIGHT, value = additives[i].StageTotalDesign.ToString().Replace(",", "."), properties = "-SADN", dataType = ChannelIntType.DataTypes.t_Real });
                        channelList.Add(new ChannelIntType() { name = addJobTotalDesign, unit = BottomHoleSettings.Units.CALC_WEIGHT, value = additives[i].JobTotalDesign.ToString().Replace(",", "."), properties = "-SADN", dataType = ChannelIntType.DataTypes.t_Real });
                    }
                }
            }
            return channelList;
        }

        /// <summary>
        /// Loads the channel list first, because its names and data types drive how each data row
        /// is read. Both tables must exist. A failed existence check or a missing table returns
        /// false without changing Schedules.
        /// </summary>
        public bool ReadPumpingSchedule(string identifier)
        {
            // A blank identifier returns false before any table call.
            if (string.IsNullOrWhiteSpace(identifier)) return false;

            if (!db.CheckIfTableExists(PumpingScheduleChannelTableName(identifier), out bool schedule)) return false;
            if (!schedule) return false;

            List<PumpingScheduleType.ChannelIntType> channels;
            if (!ReadPumpingSchedule_Channels(identifier, out channels)) return false;

            if (!db.CheckIfTableExists(PumpingScheduleDataTableName(identifier), out bool schedule2)) return false;
            if (!schedule2) return false;

            if (!ReadPumpingSchedule_Data(identifier, channels)) return false;
            return true;
        }

        /// <summary>
        /// Reads every channel row, in the order the query returns them, into channels. Name, Unit,
        /// Properties and DataType are loaded; DisplayUnit is not, so selectedUnit keeps its
        /// default. Any exception returns false with no message, and channels then holds the rows
        /// read before it.
        /// </summary>
        private bool ReadPumpingSchedule_Channels(string identifier, out List<PumpingScheduleType.ChannelIntType> channels)
        {
            channels = new List<PumpingScheduleType.ChannelIntType>();
            try
            {
                using (SqlConnection conn = new SqlConnection(db.ConnectionString))
                {
                    conn.Open();
                    string tableName = PumpingScheduleChannelTableName(identifier);
                    string sqlQuery = string.Format("select * from [{0}].dbo.[{1}]", db.DatabaseName, tableName);
                    using (SqlCommand sqlCommand = new SqlCommand(sqlQuery, conn))
                    {
                        using (SqlDataReader reader = sqlCommand.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    PumpingScheduleType.ChannelIntType channel = new ChannelIntType();
                                    channel.name = DB.GetValue<string>(reader["Name"]);
                                    channel.unit = DB.GetValue<string>(reader["Unit"]);
                                    channel.properties = DB.GetValue<string>(reader["Properties"]);
                                    string dataType = DB.GetValue<string>(reader["DataType"]);

                                    // Unknown DataType text falls back to t_String, so that column
                                    // is then read as a string.
                                    if (Enum.TryParse(dataType, out ChannelIntType.DataTypes data))
                                        channel.dataType = data;
                                    else
                                        channel.dataType = ChannelIntType.DataTypes.t_String;
                                    channels.Add(channel);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds Schedules from the data table, one stage per row in the order returned. Schedules
        /// is cleared first, so a failure partway leaves only the stages read so far. Each channel
        /// name is used as a column name. Real columns are read as float and stored in double
        /// properties; step number and zone are cast to int, which drops any fraction.
        /// </summary>
        private bool ReadPumpingSchedule_Data(string identifier, List<PumpingScheduleType.ChannelIntType> channels)
        {
            // CurrentStageIndex is not reset here and keeps its earlier value.
            Schedules = new List<List<PumpingStageType>> { new List<PumpingStageType>() };
            ScheduleIndex = 0;
            try
            {
                using (SqlConnection conn = new SqlConnection(db.ConnectionString))
                {
                    conn.Open();
                    string tableName = PumpingScheduleDataTableName(identifier);
                    string sqlQuery = string.Format("select * from [{0}].dbo.[{1}]", db.DatabaseName, tableName);
                    using (SqlCommand sqlCommand = new SqlCommand(sqlQuery, conn))
                    {
                        using (SqlDataReader reader = sqlCommand.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {

                                    FluidTableType.FluidType fluid = new FluidTableType.FluidType();
                                    ProppantTableType.ProppantType proppant = new ProppantTableType.ProppantType();
                                    PumpingStageType stage = new PumpingStageType();

                                    int stepStageNumber = -1;
                                    for (int i = 0; i < channels.Count; i++)
                                    {
                                        // value is dynamic so one variable can hold a string,
                                        // DateTime or float, and each assignment below is bound at
                                        // run time. A channel whose stored type does not fit its
                                        // property throws at that assignment, for example StepTime
                                        // stored as t_String. So does a channel name with no
                                        // matching column. The catch below reports both.
                                        dynamic value;
                                        if (channels[i].dataType == PumpingScheduleType.ChannelIntType.DataTypes.t_String)
                                            value = DB.GetValue<string>(reader[channels[i].name]);
                                        else if (channels[i].dataType == PumpingScheduleType.ChannelIntType.DataTypes.t_DateTime)
                                            value = DB.GetValue<DateTime>(reader[channels[i].name]);
                                        else
                                            value = DB.GetValue<float>(reader[channels[i].name]);

                                        // Channel names not listed here, such as FluidName or
                                        // ProppantSG, are skipped; fluid and proppant come only
                                        // from their parameter strings.
                                        switch (channels[i].name)
                                        {
                                            case "StepNumber":
                                                stage.StepNumber = (int)value;
                                                break;
                                            case "Name":
                                                stage.Name = value;
                                                break;
                                            case "Zone":
                                                stage.Zone = (int)value;
                                                break;
                                            case "StepCleanVolumeDesign":
                                                stage.StepCleanVolumeDesign = value;
                                                break;
                                            case "StepSlurryTotalDesign":
                                                stage.StepSlurryTotalDesign = value;
                                                break;
                                            case "StepSlurryTotal":
                                                stage.StepSlurryTotal = value;
                                                break;
                                            case "JobSlurryTotalDesign":
                                                stage.JobSlurryTotalDesign = value;
                                                break;
                                            case "JobSlurryTotal":
                                                stage.JobSlurryTotal = value;
                                                break;
                                            case "SlurryRateAverageDesign":
                                                stage.SlurryFlowRateAverageDesign = value;
                                                break;
                                            case "SlurryRateAverage":
                                                // Stored averages come back through SetValue on the
                                                // LiveAverage fields, since the matching Average
                                                // properties are read-only.
                                                stage.slurryFlowRateAverage.SetValue(value);
                                                break;
                                            case "SlurryDensityAverageDesign":
                                                stage.SlurryDensityAverageDesign = value;
                                                break;
                                            case "SlurryDensityAverage":
                                                stage.slurryDensityAverage.SetValue(value);
                                                break;
                                            case "SlurryRateMax":
                                                stage.SlurryFlowRateMax = value;
                                                break;
                                            case "StepStartTime":
                                                stage.StartDateTime = value;
                                                break;
                                            case "StepTimeDesign":
                                                stage.StepTimeMinutesDesign = value;
                                                break;
                                            case "StepTime":
                                                stage.StepTimeMinutes = value;
                                                break;
                                            case "JobTimeDesign":
                                                stage.JobTimeMinutesDesign = value;
                                                break;
                                            case "JobTime":
                                                stage.JobTimeMinutes = value;
                                                break;
                                            case "FluidParameters":
                                                if (FluidTableType.ConvertFluidParameters(value, out FluidTableType.FluidType convertedFluid))
                                                    fluid = convertedFluid;
                                                break;
                                            case "FluidStepTotalDesign":
                                                stage.StepFluidTotalDesign = value;
                                                break;
                                            case "FluidStepTotal":
                                                stage.StepFluidTotal = value;
                                                break;
                                            case "FluidJobTotalDesign":
                                                stage.JobFluidTotalDesign = value;
                                                break;
                                            case "FluidJobTotal":
                                                stage.JobFluidTotal = value;
                                                break;
                                            case "FluidRateAverageDesign":
                                                stage.FluidRateAverageDesign = value;
                                                break;
                                            case "FluidRateAverage":
                                                stage.FluidRateAverage = value;
                                                break;
                                            case "ProppantParameters":
                                                if (ProppantTableType.ConvertProppantParameters(value, out ProppantTableType.ProppantType convertedProppant))
                                                    proppant = convertedProppant;
                                                break;
                                            case "ProppantConcentrationStartDesign":
                                                stage.ProppantConcentrationStartDesign = value;
                                                break;
                                            case "ProppantConcentrationEndDesign":
                                                stage.ProppantConcentrationEndDesign = value;
                                                break;
                                            case "ProppantConcentrationAverageDesign":
                                                stage.ProppantConcentrationAverageDesign = value;
                                                break;
                                            case "ProppantConcentrationAverage":
                                                stage.proppantConcentrationAverage.SetValue(value);
                                                break;
                                            case "ProppantConcentrationMax":
                                                stage.ProppantConcentrationMax = value;
                                                break;
                                            case "StepProppantTotalDesign":
                                                stage.StepProppantTotalDesign = value;
                                                break;
                                            case "StepProppantTotal":
                                                stage.StepProppantTotal = value;
                                                break;
                                            case "JobProppantTotalDesign":
                                                stage.JobProppantTotalDesign = value;
                                                break;
                                            case "JobProppantTotal":
                                                stage.JobProppantTotal = value;
                                                break;
                                            case "StepProppantTotalInPerforation":
                                                stage.StepProppantTotalInPerforation = value;
                                                break;
                                            case "JobProppantTotalInPerforation":
                                                stage.JobProppantTotalInPerforation = value;
                                                break;
                                            case "BHProppantConcentrationAverage":
                                                stage.bhProppantConcentrationAverage.SetValue(value);
                                                break;
                                            case "ProppantRateAverageDesign":
                                                stage.ProppantRateAverageDesign = value;
                                                break;
                                            case "ProppantRateAverage":
                                                stage.ProppantRateAverage = value;
                                                break;
                                            case "BHPDesign":
                                                stage.BHPDesign = value;
                                                break;
                                            case "TubingPressureAverage":
                                                stage.tubingPressureAverage.SetValue(value);
                                                break;
                                            case "TubingPressureMin":
                                                stage.TubingPressureMin = value;
                                                break;
                                            case "TubingPressureMax":
                                                stage.TubingPressureMax = value;
                                                break;
                                            case "AnnulusPressureAverage":
                                                stage.annulusPressureAverage.SetValue(value);
                                                break;
                                            case "AnnulusPressureMin":
                                                stage.AnnulusPressureMin = value;
                                                break;
                                            case "AnnulusPressureMax":
                                                stage.AnnulusPressureMax = value;
                                                break;
                                            case "BHPAverage":
                                                stage.bHPAverage.SetValue(value);
                                                break;
                                            case "BHPMin":
                                                stage.BHPMin = value;
                                                break;
                                            case "BHPMax":
                                                stage.BHPMax = value;
                                                break;
                                        }

                                        // Example: "Add012RateDesign" gives prefix "012", number
                                        // 12 and field "RateDesign". A new additive is appended
                                        // when the number differs from the previous additive
                                        // channel's. The six channels of one additive must
                                        // therefore be adjacent, as GetChannelList writes them.
                                        if (channels[i].name.StartsWith("Add"))
                                        {
                                            string stepPrefix = channels[i].name.Substring(3, 3);
                                            string readOp = channels[i].name.Remove(0, 6);

                                            int currentStepStageNumber = int.Parse(stepPrefix);
                                            if (currentStepStageNumber != stepStageNumber)
                                            {
                                                if (stage.Additives == null)
                                                    stage.Additives = new List<AdditiveType>();
                                                // The new additive starts with AdditiveType's
                                                // defaults, and the channels that follow fill it in
                                                // through Last().
                                                stage.Additives.Add(new AdditiveType());
                                            }

                                            switch (readOp)
                                            {
                                                case "Id":
                                                    // The Id channel holds the GetID text, which sets
                                                    // the additive's unit, unit number, type and id.
                                                    stage.Additives.Last().ConvertIdToParameters(value);
                                                    break;
                                                case "Name":
                                                    stage.Additives.Last().Name = value;
                                                    break;
                                                case "ConcentrationDesign":
                                                    stage.Additives.Last().ConcentrationDesign = value;
                                                    break;
                                                case "RateDesign":
                                                    stage.Additives.Last().RateDesign = value;
                                                    break;
                                                case "StageTotalDesign":
                                                    stage.Additives.Last().StageTotalDesign = value;
                                                    break;
                                                case "JobTotalDesign":
                                                    stage.Additives.Last().JobTotalDesign = value;
                                                    break;
                                                default:
                                                    break;
                                            }
                                            stepStageNumber = currentStepStageNumber;
                                        }
                                    }
                                    // If the parameter strings were missing or did not convert,
                                    // the stage keeps the empty fluid and proppant created for
                                    // this row.
                                    stage.Fluid = fluid;
                                    stage.Proppant = proppant;
                                    // Each row goes to the schedule of its zone, zone 0 (not
                                    // set) to the first; the zone read last becomes the selected
                                    // one.
                                    ScheduleIndex = Math.Max(stage.Zone, 1) - 1;
                                    // The getter gives null when the zone has no list yet, and the
                                    // assignment then adds empty lists up to it. Example: if the
                                    // first row is zone 3, Schedules grows to three lists and the
                                    // row goes into the third. Rows of zones 1, 2, 1 put two
                                    // stages in Schedules[0] and one in Schedules[1], and
                                    // ScheduleIndex ends at 0.
                                    if (SelectedSchedule == null)
                                        SelectedSchedule = new List<PumpingStageType>();
                                    SelectedSchedule.Add(stage);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears the measured data of every stage in the selected zone only, leaving other zones
        /// and all design values alone. Does nothing when ScheduleIndex points outside Schedules.
        /// </summary>
        public void StartPumping()
        {
            if (SelectedSchedule == null)
                return;

            for (int i = 0; i < SelectedSchedule.Count; i++)
            {
                SelectedSchedule[i].ClearCurrentData();
            }
        }
    }
}

/*
 * Turns WITSML 2.0 objects into the dravevo well-parameter and pumping-schedule types and converts
 * every measure through the injected Units instance. ToWellParameters runs one loader per WITSML
 * object in a fixed order (well, wellbore, trajectory, completion, downhole component), then
 * merges casing geometry into the tubing rows the downhole loader built. ToStages does the same
 * for a StimJob, building one list of pumping stages per job stage. Each loader runs inside
 * TryLoad, so a thrown exception becomes a labelled entry in errorMessage instead of escaping.
 * Later loaders can overwrite Info fields that earlier ones set.
 */
using Energistics.DataAccess.WITSML200;
using Energistics.DataAccess.WITSML200.ComponentSchemas;
using Energistics.DataAccess.WITSML200.ReferenceData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WITSML
{
    /// <summary>
    /// Parses WITSML containing stimulation and well data
    /// </summary>
    public class Parser
    {
        /// <summary>
        /// Every ConvertMeasure call goes through this converter, so each numeric result depends on
        /// how it maps a unit group to a target unit.
        /// </summary>
        private Units units;

        public Parser(Units units)
        {
            this.units = units;
        }

        public bool ToWellParameters(WITSML.dto.WitsmlPackage package, dravevo.WellParameters wellParameters, out string errorMessage)
        {
            var result = true;
            errorMessage = "";
            var dataFound = false;

            if (package.Well != null)
            {
                dataFound |= TryLoad(() => ToWell(package.Well, wellParameters), "Well", ref errorMessage);
            }

            if (package.Wellbore != null)
            {
                dataFound |= TryLoad(() => ToWellbore(package.Wellbore, wellParameters), "Wellbore", ref errorMessage);
            }

            if (package.Trajectory != null)
            {
                dataFound |= TryLoad(() => ToWellTrajectory(package.Trajectory, wellParameters), "Well Trajectory", ref errorMessage);
            }

            if (package.WellboreCompletion != null)
            {
                dataFound |= TryLoad(() => ToWellboreCompletion(package.WellboreCompletion, wellParameters), "Wellbore Completion", ref errorMessage);
            }

            if (package.DownholeComponent != null)
            {
                dataFound |= TryLoad(() => ToDownholeComponent(package.DownholeComponent, wellParameters), "Downhole Component", ref errorMessage);
            }

            // The geometry merge is skipped, with no error message, when there are no tubing rows
            // to merge into.
            if (package.WellboreGeometry != null && wellParameters.WellTubularData?.Count > 0)
            {
                // An exception from ToWellboreGeometry is caught by TryLoad and appended to
                // errorMessage, and the merge is then skipped.
                List<dravevo.WellParameters.WellTubularDataPoint> casingSections = null;
                if (!TryLoad(() => casingSections = ToWellboreGeometry(package.WellboreGeometry), "Wellbore Geometry", ref errorMessage)) return dataFound;
                // Rows are paired by index and need exactly equal top and bottom MD values after
                // conversion. Example: tubing rows 0–1000 and 1000–2500 with casing sections
                // 0–1000 and 1000–2500 take the casing ID, OD and weight on both rows. A row with
                // any interval mismatch keeps zero casing values, and a count mismatch skips the
                // merge entirely.
                if (wellParameters.WellTubularData.Count == casingSections.Count)
                {
                    for (int i = 0; i < casingSections.Count; i++)
                    {
                        if (wellParameters.WellTubularData[i].topMD == casingSections[i].topMD &&
                            wellParameters.WellTubularData[i].bottomMD == casingSections[i].bottomMD)
                        {
                            wellParameters.WellTubularData[i].casingInnerDiameter = casingSections[i].casingInnerDiameter;
                            wellParameters.WellTubularData[i].casingOuterDiameter = casingSections[i].casingOuterDiameter;
                            wellParameters.WellTubularData[i].casingWeight = casingSections[i].casingWeight;
                        }
                    }
                    dataFound |= result;
                }
            }

            return dataFound;
        }

        /// <summary>
        /// Parses stimulation data in the WITSML StimJob to template datatypes
        /// </summary>
        /// <param name="stimJob">StimJob object</param>
        /// <param name="fluidTable">Reference Fluid table</param>
        /// <param name="proppantTable">Reference Proppant table</param>
        /// <param name="wellParameters">The well parameters</param>
        /// <param name="errorMessage">Parser error messages</param>
        /// <returns>List of data lists containing fluid/proppant types</returns>
        public List<List<dravevo.PumpingScheduleType.PumpingStageType>> ToStages(StimJob stimJob, dravevo.FluidTableType fluidTable, dravevo.ProppantTableType proppantTable, dravevo.WellParameters wellParameters, out string errorMessage)
        {
            // stages is replaced only after the inner ToStages returns, so a failure anywhere in
            // the schedule returns an empty list rather than a partly built one, and errorMessage
            // holds the reason.
            errorMessage = "";
            List<List<dravevo.PumpingScheduleType.PumpingStageType>> stages = new List<List<dravevo.PumpingScheduleType.PumpingStageType>>();
            TryLoad(() =>
            {
                stages = ToStages(stimJob, fluidTable, proppantTable, wellParameters);
            }, "Pumping Schedule", ref errorMessage);
            return stages;
        }

        /// <summary>
        /// Runs the action and reports success. On an exception it appends the label, a newline,
        /// the exception message and another newline to errorMessage. For example, a well with no
        /// UUID adds "Well", then "Well UUID is missing.". Messages from several loaders pile up in
        /// call order.
        /// </summary>
        private static bool TryLoad(Action action, string info, ref string errorMessage)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                errorMessage += info + Environment.NewLine + ex.Message + Environment.NewLine;
                return false;
            }
        }

        /// <summary>
        /// Copies the well UUID, name (citation title) and API number into Info. Info is created
        /// when missing, before validation, so a well that fails validation can still leave an
        /// empty Info behind. Both checks run before any field is written, so a rejected well
        /// changes none of the three values.
        /// </summary>
        private void ToWell(Well well, dravevo.WellParameters wellParameters)
        {
            if (well == null) throw new ArgumentNullException(nameof(well));

            if (wellParameters == null)
            {
                wellParameters = new dravevo.WellParameters();
            }

            if (wellParameters.Info == null)
            {
                wellParameters.Info = new dravevo.WellParameters.WellInfo();
            }

            if (string.IsNullOrWhiteSpace(well.Uuid)) throw new InvalidOperationException("Well UUID is missing.");
            if (string.IsNullOrWhiteSpace(well.Citation?.Title)) throw new InvalidOperationException("Well name is missing.");

            wellParameters.Info.WellUid = well.Uuid;
            wellParameters.Info.WellName = well.Citation.Title;
            wellParameters.Info.WellApi = well.NumAPI;
        }

        /// <summary>
        /// Unlike the other loaders, this one does not create Info. Within ToWellParameters, Info
        /// comes from ToWell or an earlier caller. If Info is missing, the dereference throws and
        /// TryLoad reports it under "Wellbore". Validation still precedes every write.
        /// </summary>
        private void ToWellbore(Wellbore wellbore, dravevo.WellParameters wellParameters)
        {
            if (wellbore == null) throw new ArgumentNullException(nameof(wellbore));

            if (string.IsNullOrWhiteSpace(wellbore.Uuid)) throw new InvalidOperationException("Wellbore UUID is missing.");
            if (string.IsNullOrWhiteSpace(wellbore.Citation?.Title)) throw new InvalidOperationException("Wellbore name is missing.");

            wellParameters.Info.WellboreUid = wellbore.Uuid;
            wellParameters.Info.WellboreName = wellbore.Citation.Title;
            wellParameters.Info.WellboreNumber = wellbore.Number;
        }


        /// <summary>
        /// Builds one tubular row per casing section. Only the casing-side fields carry values,
        /// ready for the index-wise merge in ToWellParameters. Null sections and non-casing hole
        /// types are dropped. Sorting uses the raw MDTop number before unit conversion, so row
        /// order follows the file's own depth values. With no sections, or no casing ones, the
        /// result is an empty list.
        /// </summary>
        public List<dravevo.WellParameters.WellTubularDataPoint> ToWellboreGeometry(WellboreGeometry geometry)
        {
            if (geometry == null) throw new ArgumentNullException(nameof(geometry));

            var sections = geometry.WellboreGeometrySection?.Where(x => x != null && x.TypeHoleCasing == HoleCasingType.casing).OrderBy(x => x.SectionMDInterval?.MDTop.Value).ToList();
            if (sections == null || sections.Count == 0) return new List<dravevo.WellParameters.WellTubularDataPoint>();

            var tubulars = new List<dravevo.WellParameters.WellTubularDataPoint>();
            for (int i = 0; i < sections.Count; i++)
            {
                var section = sections[i];
                if (section.SectionMDInterval?.MDTop == null || section.SectionMDInterval.MDBase == null)
                    throw new InvalidOperationException($"Casing section {section.Uid} has no MD interval.");

                double top = ConvertMeasure(section.SectionMDInterval.MDTop, WITSML.enums.UnitGroups.LengthUom_LengthDepth);
                double bottom = ConvertMeasure(section.SectionMDInterval.MDBase, WITSML.enums.UnitGroups.LengthUom_LengthDepth);
                // Zero-length and inverted intervals are rejected. Example: top 1200 and bottom
                // 1200 throws, which aborts the whole geometry load rather than skipping the one
                // section.
                if (bottom <= top) throw new InvalidOperationException($"Casing section {section.Uid} has an invalid MD interval: Top MD={top}, Bottom MD={bottom}.");

                double inner = ConvertMeasure(section.InnerDiameterSection, WITSML.enums.UnitGroups.LengthUom_Diameter);
                double outer = ConvertMeasure(section.OuterDiameterSection, WITSML.enums.UnitGroups.LengthUom_Diameter);
                // The outer diameter must be strictly larger than the inner, and both must be
                // positive. A missing diameter converts to 0, so it fails this check too.
                if (inner <= 0 || outer <= 0 || outer <= inner) throw new InvalidOperationException($"Casing section {section.Uid} has invalid diameters: ID={inner}, OD={outer}.");

                // Strips the "casing-section-" prefix case-insensitively. Example:
                // "Casing-Section-2" becomes "2", and a uid without the prefix stays as it is.
                var sectionId = section.Uid.StartsWith("casing-section-", StringComparison.OrdinalIgnoreCase) ? section.Uid.Substring("casing-section-".Length) : section.Uid;
                // id is the position in the depth-sorted list, not anything taken from the section
                // uid. A missing WeightPerLen gives a casing weight of 0.
                tubulars.Add(new dravevo.WellParameters.WellTubularDataPoint
                {
                    id = i,
                    topMD = top,
                    bottomMD = bottom,
                    innerDiameter = 0, // Casing sections don't have tubing strings, so leave tubing related properties as default/zero
                    outerDiameter = 0,
                    weight = 0,
                    casingInnerDiameter = inner,
                    casingOuterDiameter = outer,
                    casingWeight = section.WeightPerLen != null ? ConvertMeasure(section.WeightPerLen, WITSML.enums.UnitGroups.MassPerLengthUom_TubularWeight) : 0
                });
            }

            return tubulars;
        }

        /// <summary>
        /// Stores the completion UUID even when there are no perforations. InjectionPoints is
        /// replaced as a whole only when at least one perforation interval exists, so an empty set
        /// keeps any previous injection points.
        /// </summary>
        private void ToWellboreCompletion(WellboreCompletion completion, dravevo.WellParameters wellParameters)
        {
            if (completion == null) throw new ArgumentNullException(nameof(completion));

            if (wellParameters == null) wellParameters = new dravevo.WellParameters();
            if (wellParameters.Info == null) wellParameters.Info = new dravevo.WellParameters.WellInfo();

            wellParameters.Info.WellboreCompletionUid = completion.Uuid;

            var perforationSetIntervals = completion.ContactIntervalSet?.PerforationSetInterval;
            if (perforationSetIntervals == null || perforationSetIntervals.Count == 0) return;

            var injectionPoints = new List<dravevo.WellParameters.WellInjectionPoint>();
            // Ordering uses the raw MDTop value, so injection points come out shallowest first by
            // the file's numbers. The null check inside the loop then rejects entries with no
            // interval.
            var sortedPerforationSetIntervals = perforationSetIntervals.OrderBy(x => x.PerforationSetMDInterval?.MDTop.Value).ToList();

            for (int i = 0; i < sortedPerforationSetIntervals.Count; i++)
            {
                var perf = sortedPerforationSetIntervals[i];
                // When the entry or its uid is missing, the message falls back to the 1-based
                // position in the sorted list.
                if (perf?.PerforationSetMDInterval?.MDTop == null || perf.PerforationSetMDInterval.MDBase == null)
                    throw new InvalidOperationException($"Perforation interval {perf?.Uid ?? (i + 1).ToString()} has no MD interval.");

                var topMd = ConvertMeasure(perf.PerforationSetMDInterval.MDTop, WITSML.enums.UnitGroups.LengthUom_LengthDepth);
                var bottomMd = ConvertMeasure(perf.PerforationSetMDInterval.MDBase, WITSML.enums.UnitGroups.LengthUom_LengthDepth);
                if (bottomMd <= topMd)
                {
                    throw new InvalidOperationException($"Perforation interval {perf.Uid} has an invalid MD interval: Top MD={topMd}, Bottom MD={bottomMd}.");
                }
                // The zone number comes from the "InjectionPoint" extension and must be an
                // integer. A missing or non-numeric value makes int.Parse throw, which fails the
                // whole completion load under "Wellbore Completion".
                var injectionPointNumber = GetExtensionValue(perf.ExtensionNameValue, "InjectionPoint");
                var InjectionPoint = int.Parse(injectionPointNumber);

                // Each perforation detail extension that is missing or not an invariant-culture
                // number defaults to 0 instead of failing the load.
                injectionPoints.Add(new dravevo.WellParameters.WellInjectionPoint()
                {
                    Zone = InjectionPoint,
                    TopMD = topMd,
                    BottomMD = bottomMd,
                    NrOfPerforation = GetExtensionValueToDouble(perf.ExtensionNameValue, "NumberOfPerforations"),
                    PerfDiameter = GetExtensionValueToDouble(perf.ExtensionNameValue, "PerforationDiameter"),
                    Phasing = GetExtensionValueToDouble(perf.ExtensionNameValue, "PerforationPhasing"),
                    PerfEfficiency = GetExtensionValueToDouble(perf.ExtensionNameValue, "PerforationEfficiency")
                });
            }

            wellParameters.InjectionPoints = injectionPoints;
        }

        /// <summary>
        /// Sets the component, well UUID and well name in Info, then builds tubing rows from the
        /// first tubing string only. Any later tubing strings are ignored. The three identifier
        /// fields are written before the string and equipment checks, so they persist even when the
        /// tubing part fails.
        /// </summary>
        private void ToDownholeComponent(DownholeComponent downholeComponent, dravevo.WellParameters wellParameters)
        {
            if (downholeComponent == null) throw new ArgumentNullException(nameof(downholeComponent));

            if (wellParameters == null) wellParameters = new dravevo.WellParameters();
            if (wellParameters.Info == null) wellParameters.Info = new dravevo.WellParameters.WellInfo();

            wellParameters.Info.DownholeComponentUid = downholeComponent.Uuid;
            wellParameters.Info.WellUid = downholeComponent.Well.Uuid;
            wellParameters.Info.WellName = downholeComponent.Well.Title;

            if (downholeComponent.DownholeStringSet == null) throw new ArgumentNullException(nameof(downholeComponent.DownholeStringSet));

            // An empty string set ends the load quietly after the identifiers are written. A
            // missing string set, by contrast, throws.
            if (downholeComponent.DownholeStringSet.Count == 0) return;

            if (downholeComponent.EquipmentSet == null) throw new ArgumentNullException(nameof(downholeComponent.EquipmentSet));

            if (downholeComponent.EquipmentSet.Count == 0) throw new InvalidOperationException("Downhole component contains no equipment.");

            // Equipment is indexed by Uid for the string-equipment references below. Entries with
            // blank uids are dropped, and for a duplicate uid the first entry wins.
            var equipment = downholeComponent.EquipmentSet
                .Where(x => x != null && !string.IsNullOrWhiteSpace(x.Uid))
                .GroupBy(x => x.Uid)
                .ToDictionary(x => x.Key, x => x.First());

            var tubulars = new List<dravevo.WellParameters.WellTubularDataPoint>();
            var tubingStrings = downholeComponent.DownholeStringSet.Where(IsTubingString);
            // IsTubingString accepts a string by its type or by any tubing equipment item it
            // holds, so a string of another type can still be chosen here.
            if (!tubingStrings.Any()) throw new InvalidOperationException("Downhole component contains no tubing strings.");

            var stringEquipmentSet = tubingStrings.First().StringEquipmentSet;

            // Row ids are positions in the string's equipment list, in file order. Unlike the
            // casing and perforation lists, this list is not re-sorted by depth.
            for (int i = 0; i < stringEquipmentSet.Count; i++)
            {

                var stringEquipment = stringEquipmentSet[i];

                if (stringEquipment?.MDInterval?.MDTop == null || stringEquipment.MDInterval.MDBase == null)
                    throw new InvalidOperationException($"String equipment {stringEquipment?.Uid} has no valid MD interval.");

                double top = ConvertMeasure(stringEquipment.MDInterval.MDTop, WITSML.enums.UnitGroups.LengthUom_LengthDepth);
                double bottom = ConvertMeasure(stringEquipment.MDInterval.MDBase, WITSML.enums.UnitGroups.LengthUom_LengthDepth);

                if (bottom <= top)
                    throw new InvalidOperationException($"String equipment {stringEquipment.Uid} has an invalid MD interval: Top MD={top}, Bottom MD={bottom}.");

                if (string.IsNullOrWhiteSpace(stringEquipment.EquipmentReferenceUid))
                    throw new InvalidOperationException($"String equipment {stringEquipment.Uid} has no equipment reference.");

                if (!equipment.TryGetValue(stringEquipment.EquipmentReferenceUid, out var equipmentDetails))
                    throw new InvalidOperationException($"Equipment '{stringEquipment.EquipmentReferenceUid}' referenced by string equipment '{stringEquipment.Uid}' was not found.");

                // A missing ID or OD converts to 0 and then fails the diameter check below, so
                // every tubing row needs both. Example: ID 2.992 and OD 3.5 pass, while ID 3.5 and
                // OD 3.5 throw.
                double innerDiameter = equipmentDetails.Id != null ? ConvertMeasure(equipmentDetails.Id, WITSML.enums.UnitGroups.LengthUom_Diameter) : 0;
                double outerDiameter = equipmentDetails.OuterDiameter != null ? ConvertMeasure(equipmentDetails.OuterDiameter, WITSML.enums.UnitGroups.LengthUom_Diameter) : 0;

                if (innerDiameter <= 0 || outerDiameter <= 0 || outerDiameter <= innerDiameter)
                    throw new InvalidOperationException($"Equipment {equipmentDetails.Uid} has invalid diameters: ID={innerDiameter}, OD={outerDiameter}.");

                // The tubing weight comes from the referenced equipment's unit weight and defaults
                // to 0 when absent. Casing fields stay 0 here until the geometry merge fills them.
                double weight = equipmentDetails.UnitWeight != null ? ConvertMeasure(equipmentDetails.UnitWeight, WITSML.enums.UnitGroups.MassPerLengthUom_TubularWeight) : 0;

                tubulars.Add(new dravevo.WellParameters.WellTubularDataPoint
                {
                    id = i,
                    topMD = top,
                    bottomMD = bottom,
                    innerDiameter = innerDiameter,
                    outerDiameter = outerDiameter,
                    weight = weight,
                    casingInnerDiameter = 0,
                    casingOuterDiameter = 0,
                    casingWeight = 0
                });

            }

            // Reached when the chosen tubing string has no equipment entries. Throwing here keeps
            // an existing WellTubularData list from being replaced by an empty one.
            if (tubulars.Count == 0)
            {
                throw new InvalidOperationException("Downhole component contains no tubing sections.");
            }

            wellParameters.WellTubularData = tubulars;
        }


        /// <summary>
        /// Appends deviation points to DeviationData without clearing it, so loading twice into the
        /// same object duplicates the survey. Wellbore uid and name from the trajectory reference
        /// overwrite any values ToWellbore set earlier.
        /// </summary>
        private void ToWellTrajectory(Trajectory trajectory, dravevo.WellParameters wellParameters)
        {
            if (trajectory == null) throw new ArgumentNullException(nameof(trajectory));

            if (wellParameters == null) wellParameters = new dravevo.WellParameters();
            if (wellParameters.Info == null) wellParameters.Info = new dravevo.WellParameters.WellInfo();

            // Wellbore reference information
            if (trajectory.Wellbore != null)
            {
                wellParameters.Info.WellboreUid = trajectory.Wellbore.Uuid;
                wellParameters.Info.WellboreName = trajectory.Wellbore.Title;
            }

            // Initialize DeviationData if it doesn't exist
            if (wellParameters.DeviationData == null)
                wellParameters.DeviationData = new List<dravevo.WellParameters.WellDeviationDataPoint>();

            // Parse trajectory stations
            if (trajectory?.TrajectoryStation != null && trajectory.TrajectoryStation.Count > 0)
            {
                // Stations are sorted by their raw MD number. A station with no MD, or no
                // inclination or azimuth value, makes the dereference throw and fails the whole
                // trajectory.
                var sortedStations = trajectory.TrajectoryStation.OrderBy(x => x.MD.Value).ToList();
                foreach (var station in sortedStations)
                {
                    // Depths and displacements pass through the converter, and a missing one
                    // becomes 0. Inclination and azimuth are copied as raw numbers, with no unit
                    // conversion.
                    var deviationPoint = new dravevo.WellParameters.WellDeviationDataPoint
                    {
                        md = ConvertMeasure(station.MD, WITSML.enums.UnitGroups.LengthUom_LengthDepth),
                        tvd = ConvertMeasure(station.Tvd, WITSML.enums.UnitGroups.LengthUom_LengthDepth),
                        inc = station.Incl.Value,
                        azi = station.Azi.Value,
                        ns = ConvertMeasure(station.DispNS, WITSML.enums.UnitGroups.LengthUom_LengthDepth),
                        ew = ConvertMeasure(station.DispEW, WITSML.enums.UnitGroups.LengthUom_LengthDepth)
                    };

                    wellParameters.DeviationData.Add(deviationPoint);
                }
            }
        }

        /// <summary>
        /// Parses stimulation data in the WITSML StimJob to template datatypes
        /// </summary>
        /// <param name="stimJob">StimJob object</param>
        /// <returns>List of data lists containing fluid/proppant types</returns>
        public List<List<dravevo.PumpingScheduleType.PumpingStageType>> ToStages(StimJob stimJob, dravevo.FluidTableType fluidTable, dravevo.ProppantTableType proppantTable, dravevo.WellParameters wellParameters)
        {
            // Returns one inner list per job stage, ordered by stage Number, each holding that
            // stage's steps ordered by StepNumber. A job with no stages returns an empty list
            // before Info is touched. Otherwise the job uid, wellbore and customer fields are
            // written first. wellParameters itself must not be null.
            if (stimJob == null) throw new ArgumentNullException(nameof(stimJob));

            if (stimJob.JobStage == null || stimJob.JobStage.Count == 0) return new List<List<dravevo.PumpingScheduleType.PumpingStageType>>();

            if (wellParameters.Info == null) wellParameters.Info = new dravevo.WellParameters.WellInfo();

            wellParameters.Info.StimJobUid = stimJob.Uuid;
            wellParameters.Info.WellboreUid = stimJob.Wellbore.Uuid;
            wellParameters.Info.WellboreName = stimJob.Wellbore.Title;
            wellParameters.Info.CustomerName = stimJob.CustomerName;

            var stages = new List<List<dravevo.PumpingScheduleType.PumpingStageType>>();

            var sortedJobStages = stimJob.JobStage.OrderBy(x => x.Number).ToList();
            foreach (var jobStage in sortedJobStages)
            {
                var pumpingSchedule = new List<dravevo.PumpingScheduleType.PumpingStageType>();
                // A stage with no steps still gets an empty inner list, so the outer list's
                // positions keep matching the sorted stages.
                if (jobStage.JobStep == null)
                {
                    stages.Add(pumpingSchedule);
                    continue;
                }

                var sortedJobSteps = jobStage.JobStep.OrderBy(x => x.StepNumber).ToList();
                foreach (var jobStep in sortedJobSteps)
                {
                    var pumpingStage = new dravevo.PumpingScheduleType.PumpingStageType()
                    {
                        StepNumber = (int)jobStep.StepNumber.Value,
                        Name = jobStep.StepName,
                        StepCleanVolumeDesign = ConvertMeasure(jobStep.FluidVolBase, WITSML.enums.UnitGroups.VolumeUom_SlurryVolume),
                        StepSlurryTotalDesign = ConvertMeasure(jobStep.FluidVolSlurry, WITSML.enums.UnitGroups.VolumeUom_SlurryVolume),
                        SlurryFlowRateAverageDesign = ConvertMeasure(jobStep.AvgSlurryRate, WITSML.enums.UnitGroups.VolumePerTimeUom_SlurryRate),

                        Additives = new List<dravevo.PumpingScheduleType.AdditiveType>()
                    };

                    // The step fluid must already exist in the supplied fluid table under the same
                    // name. If it is missing, the whole schedule is rejected, not just the step.
                    var fluidType = fluidTable.GetFluid(jobStep.Fluid.Name);
                    if (fluidType == null) throw new InvalidOperationException($"Fluid '{jobStep.Fluid.Name}' not found in DMS fluid table");
                    pumpingStage.Fluid = fluidType;

                    // Only the first material entry is taken as the step proppant, and it must
                    // exist in the proppant table. Concentrations are converted only in this
                    // branch. Steps without material keep default concentrations.
                    if (jobStep.MaterialUsed != null && jobStep.MaterialUsed.Count > 0)
                    {
                        var proppantId = jobStep.MaterialUsed[0].MaterialReference;
                        var proppantType = proppantTable.GetProppant(proppantId);
                        if (proppantType == null) throw new InvalidOperationException($"Proppant '{proppantId}' not found in DMS fluid table");

                        pumpingStage.ProppantConcentrationStartDesign = ConvertMeasure(jobStep.StartProppantConcSurface, WITSML.enums.UnitGroups.MassPerVolumeUom_ProppantConcentration);
                        pumpingStage.ProppantConcentrationEndDesign = ConvertMeasure(jobStep.EndProppantConcSurface, WITSML.enums.UnitGroups.MassPerVolumeUom_ProppantConcentration);
                        pumpingStage.ProppantConcentrationAverageDesign = ConvertMeasure(jobStep.AvgProppantConcSurface, WITSML.enums.UnitGroups.MassPerVolumeUom_ProppantConcentration);
                        pumpingStage.Proppant = proppantType;
                    }
                    else
                    {
                        // Steps with no material get the table entry registered under "-". Its
                        // presence is not checked, so Proppant can be null here.
                        var proppantType = proppantTable.GetProppant("-");
                        pumpingStage.Proppant = proppantType;
                    }

                    var addcons = jobStep.Fluid?.AdditiveConcentration;
                    if (addcons != null)
                    {
                        foreach (var material in addcons)
                        {

                            var additive = ReadAdditiveExtensions(material);

                            // Liquid additives take their volume-based concentration, total and
                            // rate. Every other physical form is treated as solid, using mass
                            // total and mass rate with a concentration of 0.
                            if (additive.Type == dravevo.PumpingScheduleType.AdditiveTypes.Liquid)
                            {
                                additive.ConcentrationDesign = ConvertMeasure(material.VolumeConcentration, WITSML.enums.UnitGroups.VolumePerVolumeUom_AdditiveVolConc);
                                additive.StageTotalDesign = ConvertMeasure(material.Volume, WITSML.enums.UnitGroups.VolumeUom_AdditiveVolume);
                                additive.RateDesign = ConvertMeasure(material.VolumetricFlowRate, WITSML.enums.UnitGroups.VolumePerTimeUom_AdditiveRate);
                            }
                            else
                            {
                                additive.ConcentrationDesign = 0;
                                additive.StageTotalDesign = ConvertMeasure(material.Mass, WITSML.enums.UnitGroups.MassUom_AdditiveWeight);
                                additive.RateDesign = ConvertMeasure(material.MassFlowRate, WITSML.enums.UnitGroups.MassPerTimeUom_AdditiveRate);
                            }

                            pumpingStage.Additives.Add(additive);
                        }
                    }

                    pumpingSchedule.Add(pumpingStage);
                }

                stages.Add(pumpingSchedule);
            }

            return stages;
        }

        /// <summary>
        /// dynamic lets every WITSML measure type share one path. It passes the numeric Value along
        /// with the whole measure object and the target group to Units.Convert. A null measure
        /// yields 0 instead of an error, which is why absent optional values show up as zeros.
        /// </summary>
        private double ConvertMeasure(dynamic witsmlUnit, WITSML.enums.UnitGroups unitGroup)
        {
            if (witsmlUnit == null) return 0;
            return units.Convert(witsmlUnit.Value, witsmlUnit, unitGroup);
        }

        /// <summary>
        /// Reads unit type, unit id, physical form and additive id from name/value extensions. Unit
        /// type maps "FHU" to the hydration unit and "FCU" to the chemical unit. Both match
        /// case-sensitively, and so does "Liquid" for the physical form.
        /// </summary>
        private static dravevo.PumpingScheduleType.AdditiveType ReadAdditiveExtensions(Energistics.DataAccess.WITSML200.ComponentSchemas.StimMaterialQuantity material)
        {
            var additive = new dravevo.PumpingScheduleType.AdditiveType();
            var unitType = GetExtensionValue(material.ExtensionNameValue, "InjectionUnitType");
            var unitId = GetExtensionValue(material.ExtensionNameValue, "InjectionUnitId");
            var physicalForm = GetExtensionValue(material.ExtensionNameValue, "AdditivePhysicalForm");
            var additiveId = GetExtensionValue(material.ExtensionNameValue, "AdditiveId");
            // Unrecognised or missing unit types fall back to the blender unit. Unparsable unit and additive ids
            // leave the defaults in place.
            switch (unitType)
            {
                case "FHU":
                    additive.Unit = dravevo.PumpingScheduleType.AdditiveUnits.HydrationUnit;
                    break;
                case "FCU":
                    additive.Unit = dravevo.PumpingScheduleType.AdditiveUnits.ChemicalUnit;
                    break;
                default:
                    additive.Unit = dravevo.PumpingScheduleType.AdditiveUnits.BlenderUnit;
                    break;
            }
            if (int.TryParse(unitId, out int parsedUnitId))
                additive.UnitId = parsedUnitId;
            if (int.TryParse(additiveId, out int parsedAdditiveId))
                additive.Id = parsedAdditiveId;
            additive.Type = physicalForm == "Liquid" ? dravevo.PumpingScheduleType.AdditiveTypes.Liquid : dravevo.PumpingScheduleType.AdditiveTypes.Solid;
            return additive;
        }


        /// <summary>
        /// Returns the first extension whose name matches case-insensitively, as text, or null when
        /// the list is null or there is no match. dynamic reaches the nested Value.Value without
        /// naming its type.
        /// </summary>
        private static string GetExtensionValue(IEnumerable<Energistics.DataAccess.WITSML200.ComponentSchemas.ExtensionNameValue> extensions, string name)
        {
            if (extensions == null) return null;
            dynamic ext = extensions.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
            return ext?.Value?.Value.ToString();
        }

        /// <summary>
        /// Parsing uses the invariant culture with float styles. Example: "0.42" gives 0.42, while
        /// "0,42", an empty value or a missing extension gives 0.
        /// </summary>
        private static double GetExtensionValueToDouble(IEnumerable<Energistics.DataAccess.WITSML200.ComponentSchemas.ExtensionNameValue> extensions, string name)
        {
            var value = GetExtensionValue(extensions, name);
            if (double.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var result))
                return result;
            return 0;
        }

        /// <summary>
        /// A null string is never tubing. Otherwise the string counts as tubing when its type is
        /// tubing or when any of its equipment has the type text "tubing", compared
        /// case-insensitively.
        /// </summary>
        private bool IsTubingString(DownholeString downholeString)
        {
            if (downholeString == null) return false;

            if (downholeString.StringType == DownholeStringType.tubing) return true;

            if (downholeString.StringEquipmentSet?.Any(x =>
                string.Equals(x?.EquipmentType?.EnumValueStr, "tubing", StringComparison.OrdinalIgnoreCase)) == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Prefers the string-equipment uid, then the equipment uid, and uses a fresh 32-hex-digit
        /// GUID when both are blank. A known prefix is then stripped, so "tubing-section-3" and
        /// "tubing-equipment-3" both become "3".
        /// </summary>
        private string GetSectionId(StringEquipment stringEquipment, Equipment equipment)
        {
            var value = string.IsNullOrWhiteSpace(stringEquipment?.Uid) ? equipment?.Uid : stringEquipment.Uid;
            if (string.IsNullOrWhiteSpace(value)) return Guid.NewGuid().ToString("N");

            if (value.StartsWith("tubing-section-", StringComparison.OrdinalIgnoreCase)) return value.Substring("tubing-section-".Length);
            if (value.StartsWith("tubing-equipment-", StringComparison.OrdinalIgnoreCase)) return value.Substring("tubing-equipment-".Length);

            return value;
        }
    }
}

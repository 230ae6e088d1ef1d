/*
 * Turns one well's stored design data and its pumping schedule into the WITSML 2.0 objects that
 * make up a WitsmlPackage. AllToWitsml is the entry point: it calls each builder once and returns
 * false if any of them throws. Every builder reads the same three fields, and all numeric values
 * go through units.Convert together with the matching units.WitsmlUnit label. The builders link
 * their objects to each other through Uuids taken from wellParameters.Info, by way of
 * GetWellReference and GetWellboreReference. The To* builders that are public can also be called
 * on their own, and then their validation exceptions reach the caller instead of becoming a false
 * result.
 */
using Energistics.DataAccess.WITSML200;
using Energistics.DataAccess.WITSML200.ComponentSchemas;
using Energistics.DataAccess.WITSML200.ReferenceData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WITSML.dto;
using WITSML.enums;
using dravevo;
using ComponentSchemas = Energistics.DataAccess.WITSML200.ComponentSchemas;

namespace WITSML
{
    /// <summary>
    /// Maps one well's design data and its pumping stages onto WITSML 2.0 objects. All depths,
    /// diameters, volumes and rates pass through units, which sets the target unit system.
    /// </summary>
    public class ConvertFromDms
    {
        /// <summary>
        /// Each measure is built from a units.Convert value paired with a units.WitsmlUnit label
        /// for the same unit group. Because the field is public, replacing it between calls changes
        /// the units of the next conversion.
        /// </summary>
        public Units units;
        /// <summary>
        /// The outer list holds one entry per stimulation stage, and each inner list holds that
        /// stage's steps in pumping order. ToStimJob uses the last step of each inner list for the
        /// stage total volume.
        /// </summary>
        private List<List<dravevo.PumpingScheduleType.PumpingStageType>> stages;
        /// <summary>
        /// Supplies the identity data, tubulars, deviation survey and injection points. Its Info
        /// member provides every Uuid the builders assign.
        /// </summary>
        private dravevo.WellParameters wellParameters;

        /// <summary>
        /// Stores the references as given. Each To* method reads these fields on every call, so
        /// changes made to the lists afterwards show up in later conversions.
        /// </summary>
        public ConvertFromDms(dravevo.WellParameters wellParameters, List<List<dravevo.PumpingScheduleType.PumpingStageType>> stages, Units units)
        {
            this.wellParameters = wellParameters;
            this.stages = stages;
            this.units = units;
        }

        /// <summary>
        /// Well and Wellbore are built only when Info is present. StimJob is built only when at
        /// least one stage has a step. The other builders return null on their own when their input
        /// list is null or empty. If one stage has steps and another stage is empty, ToStimJob
        /// throws for the empty stage, so the whole call returns false.
        /// </summary>
        public bool AllToWitsml(out WitsmlPackage witsmlPackage)
        {
            try
            {
                // Builders run in the order of this initializer. Any exception from any of them,
                // including the validation errors thrown below, makes the whole call return false
                // with a null package, so a partial package is never returned.
                witsmlPackage = new WitsmlPackage
                {
                    Well = wellParameters.Info != null ? ToWell() : null,
                    Wellbore = wellParameters.Info != null ? ToWellbore() : null,
                    DownholeComponent = ToDownholeComponent(),
                    StimJob = stages?.Any(x => x.Count > 0) == true ? ToStimJob() : null,
                    Trajectory = ToTrajectory(),
                    WellboreGeometry = ToWellboreGeometry(),
                    WellboreCompletion = ToWellboreCompletion()
                };

                return true;
            }
            catch (Exception)
            {
                // The out parameter has to be assigned on every path, so it is set to null before
                // false is returned.
                witsmlPackage = null;
                return false;
            }
        }

        /// <summary>
        /// The Uuid and Title come from the same Info fields that GetWellReference uses. The fixed
        /// SchemaVersion "2.0" matches the version in the reference content types.
        /// </summary>
        private Well ToWell()
        {
            return new Well
            {
                SchemaVersion = "2.0",
                Uuid = wellParameters.Info.WellUid,
                Citation = new ComponentSchemas.Citation
                {
                    Title = wellParameters.Info.WellName
                },
                NumAPI = wellParameters.Info.WellApi
            };
        }

        /// <summary>
        /// The wellbore points to its parent well through GetWellReference. Its Uuid and name are
        /// the values GetWellboreReference repeats for every wellbore-level object.
        /// </summary>
        private Wellbore ToWellbore()
        {
            return new Wellbore
            {
                SchemaVersion = "2.0",
                Uuid = wellParameters.Info.WellboreUid,
                Citation = new ComponentSchemas.Citation
                {
                    Title = wellParameters.Info.WellboreName
                },
                Well = GetWellReference(),
                Number = wellParameters.Info.WellboreNumber
            };
        }

        /// <summary>
        /// Creates one perforation interval per injection point, keeping the input order without
        /// sorting. Depths are converted with the depth unit group. The per-point perforation data
        /// goes into extensions as text and does not pass through units, so PerforationDiameter
        /// keeps its source unit. A point with an invalid interval throws, and no completion is
        /// returned.
        /// </summary>
        public WellboreCompletion ToWellboreCompletion()
        {
            var injectionPoints = wellParameters.InjectionPoints;
            var wellboreCompletion = new WellboreCompletion
            {
                SchemaVersion = "2.0",
                Uuid = wellParameters.Info.WellboreCompletionUid,
                NameWellCompletion = "Well perforations",
                ReferenceWellbore = GetWellboreReference(),
                ContactIntervalSet = new ContactIntervalSet()
            };

            // With no injection points no completion is produced, and the object built above is
            // discarded.
            if (injectionPoints == null || injectionPoints.Count == 0)
            {
                return null;
            }

            // This set replaces the empty ContactIntervalSet on the object only after the loop
            // finishes.
            var contactIntervalSet = new ContactIntervalSet
            {
                PerforationSetInterval = new List<PerforationSetInterval>()
            };

            // The index i is used only for the InjectionPoint extension, as a 1-based position.
            // For example, the third point in the list is written as "3".
            for (int i = 0; i < injectionPoints.Count; i++)
            {
                var point = injectionPoints[i];
                // An equal top and bottom depth is rejected too, so every interval has positive
                // length.
                if (point.BottomMD <= point.TopMD)
                {
                    // When called through AllToWitsml, this exception turns the whole package
                    // result into false.
                    throw new InvalidOperationException($"Perforation zone {point.Zone} has an invalid MD interval: Top MD={point.TopMD}, Bottom MD={point.BottomMD}.");
                }

                // Both ids are built from the point's Zone value. For zone 2, the Uid is
                // "perforation-zone-2" and the reference id is "perforation-set-zone-2".
                var perforationInterval = new PerforationSetInterval
                {
                    Uid = $"perforation-zone-{point.Zone}",
                    PerforationSetReferenceId = $"perforation-set-zone-{point.Zone}",
                    PerforationSetMDInterval = new MdInterval
                    {
                        MDTop = new LengthMeasure(units.Convert(point.TopMD, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth)),
                        MDBase = new LengthMeasure(units.Convert(point.BottomMD, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth))
                    },
                    ExtensionNameValue = new List<ExtensionNameValue>
                    {
                        StringExtensionName("InjectionPoint", (i + 1).ToString()),
                        StringExtensionName("NumberOfPerforations", point.NrOfPerforation),
                        StringExtensionName("PerforationDiameter", point.PerfDiameter),
                        StringExtensionName("PerforationPhasing", point.Phasing),
                        StringExtensionName("PerforationEfficiency", point.PerfEfficiency)
                    }
                };

                contactIntervalSet.PerforationSetInterval.Add(perforationInterval);
            }

            // Assigned after the loop, so the completion carries all intervals at once. An
            // exception thrown earlier means nothing is returned at all.
            wellboreCompletion.ContactIntervalSet = contactIntervalSet;

            return wellboreCompletion;
        }

        /// <summary>
        /// Creates casing sections from the tubular rows, sorted by top depth. Each row must pass
        /// the interval and tubing-diameter checks even when it produces no section. GrowingStatus
        /// is always set to inactive because the geometry is built from fixed design data.
        /// </summary>
        public WellboreGeometry ToWellboreGeometry()
        {
            var wellTubularData = wellParameters.WellTubularData;
            // A null or empty tubular list gives a null geometry, which AllToWitsml stores as is.
            if (wellTubularData == null || wellTubularData.Count == 0) return null;

            var wellboreGeometry = new WellboreGeometry
            {
                SchemaVersion = "2.0",
                Uuid = wellParameters.Info.GeometryUid,
                Wellbore = GetWellboreReference(),
                GrowingStatus = ChannelStatus.inactive,
                WellboreGeometrySection = new List<WellboreGeometrySection>()
            };

            // Sections are emitted in increasing top depth, whatever the input order.
            foreach (var tubularPoint in wellTubularData.OrderBy(x => x.topMD))
            {
                if (tubularPoint.bottomMD <= tubularPoint.topMD)
                {
                    throw new InvalidOperationException($"Geometry section {tubularPoint.id} has an invalid MD interval.");
                }
                // Tubing diameters are checked here even though only casing values are written. A
                // row with bad tubing diameters fails the conversion even when it has no casing.
                if (tubularPoint.outerDiameter <= tubularPoint.innerDiameter)
                {
                    throw new InvalidOperationException($"Tubing section {tubularPoint.id} has invalid diameters: ID={tubularPoint.innerDiameter}, OD={tubularPoint.outerDiameter}.");
                }

                // Only rows with positive casing diameters and casing OD greater than casing ID
                // become sections. Rows without casing add nothing, so the geometry can come back
                // with an empty section list.
                if (tubularPoint.casingInnerDiameter > 0 &&
                    tubularPoint.casingOuterDiameter > 0 &&
                    tubularPoint.casingOuterDiameter > tubularPoint.casingInnerDiameter)
                {
                    var section = new WellboreGeometrySection {
                        Uid = $"casing-section-{tubularPoint.id}",
                        TypeHoleCasing = HoleCasingType.casing,
                        SectionMDInterval = new MdInterval
                        {
                            MDTop = new LengthMeasure(units.Convert(tubularPoint.topMD, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth)),
                            MDBase = new LengthMeasure(units.Convert(tubularPoint.bottomMD, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth))
                        },
                        InnerDiameterSection = new LengthMeasure(units.Convert(tubularPoint.casingInnerDiameter, UnitGroups.LengthUom_Diameter), units.WitsmlUnit(UnitGroups.LengthUom_Diameter)),
                        OuterDiameterSection = new LengthMeasure(units.Convert(tubularPoint.casingOuterDiameter, UnitGroups.LengthUom_Diameter), units.WitsmlUnit(UnitGroups.LengthUom_Diameter)),
                        WeightPerLen = new MassPerLengthMeasure(units.Convert(tubularPoint.casingWeight, UnitGroups.MassPerLengthUom_TubularWeight), units.WitsmlUnit(UnitGroups.MassPerLengthUom_TubularWeight))
                    };

                    if (tubularPoint.casingInnerDiameter > 0 && tubularPoint.casingOuterDiameter > 0)
                    {
                        wellboreGeometry.WellboreGeometrySection.Add(section);
                    }
                }
            }

            return wellboreGeometry;
        }

        /// <summary>
        /// Creates one Equipment entry and one StringEquipment entry per tubular row. Each
        /// StringEquipment points back to its Equipment through a shared Uid. All entries go into a
        /// single downhole string whose interval spans every row. Any row that fails the interval
        /// or diameter checks aborts the whole component.
        /// </summary>
        public DownholeComponent ToDownholeComponent()
        {
            var wellTubularData = wellParameters.WellTubularData;
            if (wellTubularData == null || wellTubularData.Count == 0)
            {
                return null;
            }

            // The two lists grow in step, so position k in each one describes the same tubular
            // row.
            var equipmentSet = new List<Equipment>();
            var stringEquipmentSet = new List<StringEquipment>();

            // The input order is kept, unlike the geometry, which sorts by depth.
            foreach (var item in wellTubularData)
            {
                // Checked before anything is added for the row. A throw here discards the entries
                // built for earlier rows as well.
                if (item.bottomMD <= item.topMD)
                {
                    throw new InvalidOperationException($"Tubing section {item.id} has an invalid MD interval: Top MD={item.topMD}, Bottom MD={item.bottomMD}.");
                }
                // Diameters must be positive with OD strictly greater than ID. Weight is not
                // checked, because a non-positive weight only leaves UnitWeight unset.
                if (item.innerDiameter <= 0 || item.outerDiameter <= 0 || item.outerDiameter <= item.innerDiameter)
                {
                    throw new InvalidOperationException($"Tubing section {item.id} has invalid diameters: ID={item.innerDiameter}, OD={item.outerDiameter}.");
                }

                // This string is both the Equipment Uid and the StringEquipment's
                // EquipmentReferenceUid, and that shared value links the two entries. For id 4 it
                // is "tubing-equipment-4".
                var equipmentRef = $"tubing-equipment-{item.id}";
                // UnitLength is the section length, bottomMD minus topMD, converted with the depth
                // group. For example, a section from 1000 to 1200 gives 200 before conversion.
                equipmentSet.Add(new Equipment
                {
                    Uid = equipmentRef,
                    EquipmentName = $"Tubing {item.id}",
                    EquipmentType = new EquipmentTypeEnumExtension { EnumValueStr = "tubing" },
                    Id = new LengthMeasure(units.Convert(item.innerDiameter, UnitGroups.LengthUom_Diameter), units.WitsmlUnit(UnitGroups.LengthUom_Diameter)),
                    OuterDiameter = new LengthMeasure(units.Convert(item.outerDiameter, UnitGroups.LengthUom_Diameter), units.WitsmlUnit(UnitGroups.LengthUom_Diameter)),
                    UnitLength = new LengthMeasure(units.Convert(item.bottomMD - item.topMD, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth)),
                    UnitWeight = item.weight > 0 ? new MassPerLengthMeasure(units.Convert(item.weight, UnitGroups.MassPerLengthUom_TubularWeight), units.WitsmlUnit(UnitGroups.MassPerLengthUom_TubularWeight)) : null
                });

                var stringRef = $"tubing-section-{item.id}";
                // Count is fixed at 1, so each row stands for one piece of equipment. Length
                // repeats the same bottom-minus-top value used for UnitWeight's sibling
                // UnitLength.
                stringEquipmentSet.Add(new StringEquipment
                {
                    Uid = stringRef,
                    EquipmentReferenceUid = equipmentRef,
                    EquipmentType = new EquipmentTypeEnumExtension { EnumValueStr = "tubing" },
                    Name = $"Tubing section {item.id}",
                    Count = 1,
                    MDInterval = new MdInterval {
                        MDTop = new LengthMeasure(units.Convert(item.topMD, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth)),
                        MDBase = new LengthMeasure(units.Convert(item.bottomMD, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth)),
                    },
                    Length = new LengthMeasure(units.Convert(item.bottomMD - item.topMD, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth))
                });
            }

            // The string interval runs from the shallowest top to the deepest bottom and covers
            // any gaps between sections. For example, 1000–1200 and 1500–2000 give 1000–2000.
            var minMD = wellTubularData.Min(x => x.topMD);
            var maxMD = wellTubularData.Max(x => x.bottomMD);

            // The component itself references the Well, while its downhole string references the
            // Wellbore through GetWellboreReference.
            return new DownholeComponent
            {
                SchemaVersion = "2.0",
                Uuid = wellParameters.Info.DownholeComponentUid,
                Well = GetWellReference(),
                EquipmentSet = equipmentSet,
                DownholeStringSet = new List<DownholeString> {
                    new DownholeString {
                        // This fixed Uid is safe to reuse because there is only ever one string
                        // per component.
                        Uid = "production-tubing-string",
                        Name = "Production tubing",
                        StringType = DownholeStringType.tubing,
                        ReferenceWellbore = GetWellboreReference(),
                        StringMDInterval =
                            new MdInterval {
                                MDTop = new LengthMeasure(units.Convert(minMD, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth)),
                                MDBase = new LengthMeasure(units.Convert(maxMD, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth))
                            },
                        StringEquipmentSet = stringEquipmentSet
                    }
                }
            };
        }

        /// <summary>
        /// Creates one trajectory station per deviation row. MD, TVD and the north-south and
        /// east-west displacements are converted with the depth unit group. Inclination and azimuth
        /// are written unchanged in degrees, so the source values must already be in degrees.
        /// </summary>
        public Trajectory ToTrajectory()
        {
            var deviationData = wellParameters.DeviationData;
            // A null or empty survey gives a null trajectory, with no depth range to compute.
            if (deviationData == null || deviationData.Count == 0) return null;

            // Stations are sorted by MD, so MDMin and MDMax are the first and last stations, and
            // the station Uids are numbered in depth order.
            var deviationDataOrdered = deviationData.OrderBy(x => x.md).ToList();

            // MDMin and MDMax use the same conversion as the station MDs, so they match the first
            // and last station exactly.
            var trajectory = new Trajectory
            {
                SchemaVersion = "2.0",
                Uuid = wellParameters.Info.TrajectoryUid,
                Wellbore = GetWellboreReference(),
                MDMin = new MeasuredDepthCoord(units.Convert(deviationDataOrdered.First().md, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth)),
                MDMax = new MeasuredDepthCoord(units.Convert(deviationDataOrdered.Last().md, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth)),
                TrajectoryStation = new List<TrajectoryStation>()
            };

            // LINQ OrderBy is a stable sort, so stations with equal MD keep their input order and
            // receive consecutive Uids.
            for (int i = 0; i < deviationDataOrdered.Count; i++)
            {
                var dataPoint = deviationDataOrdered[i];
                // Incl and Azi are labelled with PlaneAngleUom.dega directly instead of going
                // through units, so changing the unit system does not affect them.
                var station = new TrajectoryStation
                {
                    Uid = $"trajectory-station-{i + 1}",
                    MD = new MeasuredDepthCoord(units.Convert(dataPoint.md, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth)),
                    Tvd = new WellVerticalDepthCoord(units.Convert(dataPoint.tvd, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth)),
                    Incl = new PlaneAngleMeasure(dataPoint.inc, PlaneAngleUom.dega),
                    Azi = new PlaneAngleMeasure(dataPoint.azi, PlaneAngleUom.dega),
                    DispNS = new LengthMeasure(units.Convert(dataPoint.ns, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth)),
                    DispEW = new LengthMeasure(units.Convert(dataPoint.ew, UnitGroups.LengthUom_LengthDepth), units.WitsmlUnit(UnitGroups.LengthUom_LengthDepth))
                };

                trajectory.TrajectoryStation.Add(station);
            }

            return trajectory;
        }

        /// <summary>
        /// Walks every stage and its steps to build StimJobStage and StimJobStep objects. Along the
        /// way it fills a shared material catalog with one proppant agent per proppant Id, and adds
        /// per-step additive quantities. Any stage without steps, any proppant without an Id and
        /// any additive without an Identifier throws and stops the conversion.
        /// </summary>
        public StimJob ToStimJob()
        {
            // The UnitSystem extension records, as text, the unit system that units converts to.
            // It applies to every measure in the job.
            var stimJob = new StimJob
            {
                SchemaVersion = "2.0",
                Uuid = wellParameters.Info.StimJobUid,
                CustomerName = wellParameters.Info.CustomerName,
                Wellbore = GetWellboreReference(),
                JobStage = new List<StimJobStage>(),
                MaterialCatalog = new ComponentSchemas.StimJobMaterialCatalog
                {
                    ProppantAgents = new List<StimProppantAgent>(),
                    Additives = new List<StimAdditive>()
                },
                ExtensionNameValue = new List<ComponentSchemas.ExtensionNameValue>
                {
                    StringExtensionName("UnitSystem", units.UnitSystem.ToString())
                }
            };

            // Stage numbers are 1-based positions in the stages list. They are not read from the
            // data, so reordering the list renumbers the stages and their Uids.
            for (int i = 0; i < stages.Count; i++)
            {
                var stageNumber = i + 1;
                var pumpingSchedule = stages[i];
                // A null stage is rejected the same way as an empty one.
                if (pumpingSchedule == null || pumpingSchedule.Count == 0)
                {
                    throw new InvalidOperationException($"Stage {stageNumber} has no steps.");
                }

                // TotalVolume is taken from the last step's JobSlurryTotalDesign value rather than
                // summed over the steps, so it relies on the steps being in pumping order.
                var jobStage = new StimJobStage
                {
                    Uid = $"stage-{stageNumber}",
                    Number = stageNumber,
                    TotalVolume = new VolumeMeasure(units.Convert(pumpingSchedule.Last().JobSlurryTotalDesign, UnitGroups.VolumeUom_SlurryVolume), units.WitsmlUnit(UnitGroups.VolumeUom_SlurryVolume)),
                    JobStep = new List<ComponentSchemas.StimJobStep>()
                };

                // The loop index only picks the step. The Uid and StepNumber come from the data's
                // StepNumber, so step numbers are not renumbered the way stage numbers are.
                for (int step = 0; step < pumpingSchedule.Count; step++)
                {
                    // For stage 2, step 5, the Uid is "stage-2-step-5". Clean, slurry and fluid
                    // volumes all use the slurry volume unit group. Specific gravity comes from
                    // units.ConvertSG applied to the same fluid density and is labelled with the
                    // default DimensionlessUom.
                    var stepItem = new ComponentSchemas.StimJobStep
                    {
                        Uid = $"stage-{stageNumber}-step-{pumpingSchedule[step].StepNumber}",
                        StepNumber = pumpingSchedule[step].StepNumber,
                        StepName = pumpingSchedule[step].Name,
                        FluidVolBase = new VolumeMeasure(units.Convert(pumpingSchedule[step].StepCleanVolumeDesign, UnitGroups.VolumeUom_SlurryVolume), units.WitsmlUnit(UnitGroups.VolumeUom_SlurryVolume)),
                        FluidVolSlurry = new VolumeMeasure(units.Convert(pumpingSchedule[step].StepSlurryTotalDesign, UnitGroups.VolumeUom_SlurryVolume), units.WitsmlUnit(UnitGroups.VolumeUom_SlurryVolume)),
                        AvgSlurryRate = new VolumePerTimeMeasure(units.Convert(pumpingSchedule[step].SlurryFlowRateAverageDesign, UnitGroups.VolumePerTimeUom_SlurryRate), units.WitsmlUnit(UnitGroups.VolumePerTimeUom_SlurryRate)),
                        Fluid = new StimFluid
                        {
                            Name = pumpingSchedule[step].Fluid.Name,
                            Volume = new VolumeMeasure(units.Convert(pumpingSchedule[step].StepFluidTotalDesign, UnitGroups.VolumeUom_SlurryVolume), units.WitsmlUnit(UnitGroups.VolumeUom_SlurryVolume)),
                            Density = new MassPerVolumeMeasure(units.Convert(pumpingSchedule[step].Fluid.FluidDensity, UnitGroups.MassPerVolumeUom_Density), units.WitsmlUnit(UnitGroups.MassPerVolumeUom_Density)),
                            SpecificGravity = new DimensionlessMeasure(units.ConvertSG(pumpingSchedule[step].Fluid.FluidDensity), default(DimensionlessUom))
                        }
                    };
                    // A proppant name of "-" means the step carries no proppant. In that case the
                    // concentrations and MaterialUsed stay unset, and no proppant ID is required.
                    if (pumpingSchedule[step].Proppant.Name != "-")
                    {
                        if (string.IsNullOrWhiteSpace(pumpingSchedule[step].Proppant.Id))
                        {
                            throw new InvalidOperationException($"Stage {stageNumber}, step {pumpingSchedule[step].StepNumber}: proppant ID is missing.");
                        }

                        // Start, end and average surface concentrations all use the proppant
                        // concentration unit group.
                        stepItem.StartProppantConcSurface = new MassPerVolumeMeasure(units.Convert(pumpingSchedule[step].ProppantConcentrationStartDesign, UnitGroups.MassPerVolumeUom_ProppantConcentration), units.WitsmlUnit(UnitGroups.MassPerVolumeUom_ProppantConcentration));
                        stepItem.EndProppantConcSurface = new MassPerVolumeMeasure(units.Convert(pumpingSchedule[step].ProppantConcentrationEndDesign, UnitGroups.MassPerVolumeUom_ProppantConcentration), units.WitsmlUnit(UnitGroups.MassPerVolumeUom_ProppantConcentration));
                        stepItem.AvgProppantConcSurface = new MassPerVolumeMeasure(units.Convert(pumpingSchedule[step].ProppantConcentrationAverageDesign, UnitGroups.MassPerVolumeUom_ProppantConcentration), units.WitsmlUnit(UnitGroups.MassPerVolumeUom_ProppantConcentration));
                        // The single material entry links to the catalog agent through
                        // MaterialReference. That link resolves because the agent is added below
                        // under the same proppant Id.
                        stepItem.MaterialUsed = new List<StimMaterialQuantity>
                        {
                            new StimMaterialQuantity
                            {
                                // The Uid has a "-proppant" suffix so it cannot clash with the
                                // "-additive-N" Uids built for the same step.
                                Uid = $"stage-{stageNumber}-step-{pumpingSchedule[step].StepNumber}-proppant",
                                MaterialReference = pumpingSchedule[step].Proppant.Id,
                                Mass = new MassMeasure(units.Convert(pumpingSchedule[step].StepProppantTotalDesign, UnitGroups.MassUom_ProppantWeight), units.WitsmlUnit(UnitGroups.MassUom_ProppantWeight)),
                                MassFlowRate = new MassPerTimeMeasure(units.Convert(pumpingSchedule[step].ProppantRateAverageDesign, UnitGroups.MassPerTimeUom_ProppantRate), units.WitsmlUnit(UnitGroups.MassPerTimeUom_ProppantRate))
                            }
                        };

                        // The catalog holds one agent per proppant Id. The first step that uses an
                        // Id fixes its name, specific gravity and bulk density; later steps with
                        // the same Id only reference it.
                        if (!stimJob.MaterialCatalog.ProppantAgents.Any(x => x.Uid == pumpingSchedule[step].Proppant.Id))
                        {
                            // Each agent's Uid is the proppant Id itself, which is what the step's
                            // MaterialReference points to.
                            stimJob.MaterialCatalog.ProppantAgents.Add(new StimProppantAgent
                            {
                                Uid = pumpingSchedule[step].Proppant.Id,
                                Name = pumpingSchedule[step].Proppant.Name,
                                ISO13503_2Properties = new List<StimISO13503_2Properties>
                                {
                                    new StimISO13503_2Properties
                                    {
                                        // The ISO properties Uid is derived from the proppant Id,
                                        // so it stays unique as long as the agent Ids are unique.
                                        Uid = $"{pumpingSchedule[step].Proppant.Id}-iso13503-2",
                                        SpecificGravity = pumpingSchedule[step].Proppant.SpecificGravity,
                                        BulkDensity = new MassPerVolumeMeasure(units.Convert(pumpingSchedule[step].Proppant.BulkDensity, UnitGroups.MassPerVolumeUom_Density), units.WitsmlUnit(UnitGroups.MassPerVolumeUom_Density))
                                    }
                                }
                            });
                        }
                    }
                    // A null additive list is treated like an empty one, and AdditiveConcentration
                    // is then left unset.
                    if (pumpingSchedule[step].Additives?.Count > 0)
                    {
                        // Created only when the step has additives, so steps without additives
                        // leave AdditiveConcentration null rather than holding an empty list.
                        stepItem.Fluid.AdditiveConcentration = new List<StimMaterialQuantity>();
                        for (int j = 0; j < pumpingSchedule[step].Additives.Count; j++)
                        {
                            // A missing Identifier aborts the whole conversion, including all
                            // stages built so far.
                            if (string.IsNullOrWhiteSpace(pumpingSchedule[step].Additives[j].Identifier))
                            {
                                throw new InvalidOperationException($"Stage {stageNumber}, step {pumpingSchedule[step].StepNumber}: additive ID is missing.");
                            }

                            // j + 1 makes the additive numbers 1-based within the step. For
                            // example, the first additive of stage 1, step 3 is
                            // "stage-1-step-3-additive-1".
                            var additiveStepItem = new StimMaterialQuantity
                            {
                                Uid = $"stage-{stageNumber}-step-{pumpingSchedule[step].StepNumber}-additive-{j + 1}"
                            };
                            // Liquid additives are written as volume, volume concentration and
                            // volumetric rate. Every other type is written as mass and mass rate,
                            // using the same StageTotalDesign and RateDesign values.
                            if (pumpingSchedule[step].Additives[j].Type == dravevo.PumpingScheduleType.AdditiveTypes.Liquid)
                            {
                                // Each of the three values has its own additive unit group,
                                // separate from the slurry groups used for the step volumes.
                                additiveStepItem.VolumeConcentration = new VolumePerVolumeMeasure(units.Convert(pumpingSchedule[step].Additives[j].ConcentrationDesign, UnitGroups.VolumePerVolumeUom_AdditiveVolConc), units.WitsmlUnit(UnitGroups.VolumePerVolumeUom_AdditiveVolConc));
                                additiveStepItem.Volume = new VolumeMeasure(units.Convert(pumpingSchedule[step].Additives[j].StageTotalDesign, UnitGroups.VolumeUom_AdditiveVolume), units.WitsmlUnit(UnitGroups.VolumeUom_AdditiveVolume));
                                additiveStepItem.VolumetricFlowRate = new VolumePerTimeMeasure(units.Convert(pumpingSchedule[step].Additives[j].RateDesign, UnitGroups.VolumePerTimeUom_AdditiveRate), units.WitsmlUnit(UnitGroups.VolumePerTimeUom_AdditiveRate));
                            }
                            else
                            {
                                // Non-liquid additives reuse StageTotalDesign and RateDesign but
                                // convert them with the mass groups instead of the volume groups.
                                additiveStepItem.Mass = new MassMeasure(units.Convert(pumpingSchedule[step].Additives[j].StageTotalDesign, UnitGroups.MassUom_AdditiveWeight), units.WitsmlUnit(UnitGroups.MassUom_AdditiveWeight));
                                additiveStepItem.MassFlowRate = new MassPerTimeMeasure(units.Convert(pumpingSchedule[step].Additives[j].RateDesign, UnitGroups.MassPerTimeUom_AdditiveRate), units.WitsmlUnit(UnitGroups.MassPerTimeUom_AdditiveRate));
                            }

                            // Saving injection unit information to extensions
                            string injectionUnitType = "";
                            var injectionUnitId = pumpingSchedule[step].Additives[j].UnitId.ToString();
                            string injectionUnitDescription = "";
                            // Any additive type that is not Liquid is labelled "Dry".
                            string additiveType = pumpingSchedule[step].Additives[j].Type == dravevo.PumpingScheduleType.AdditiveTypes.Liquid ? "Liquid" : "Dry";
                            // Any unit other than FHU or FCU is reported as FBU.
                            if (pumpingSchedule[step].Additives[j].Unit == dravevo.PumpingScheduleType.AdditiveUnits.HydrationUnit) { injectionUnitType = "FHU"; injectionUnitDescription = "Frac Hydration Unit"; }
                            else if (pumpingSchedule[step].Additives[j].Unit == dravevo.PumpingScheduleType.AdditiveUnits.ChemicalUnit) { injectionUnitType = "FCU"; injectionUnitDescription = "Frac Chemical Unit"; }
                            else { injectionUnitType = "FBU"; injectionUnitDescription = "Frac Blender Unit"; }

                            // Records the injection unit code, id and description, the physical
                            // form and the additive id as text extensions on each additive entry.
                            additiveStepItem.ExtensionNameValue = new List<ComponentSchemas.ExtensionNameValue>
                            {
                                StringExtensionName("InjectionUnitType", injectionUnitType),
                                StringExtensionName("InjectionUnitId", injectionUnitId),
                                StringExtensionName("InjectionUnitDescription", injectionUnitDescription),
                                StringExtensionName("AdditivePhysicalForm", additiveType),
                                StringExtensionName("AdditiveId", pumpingSchedule[step].Additives[j].Id)
                            };

                            stepItem.Fluid.AdditiveConcentration.Add(additiveStepItem);
                        }
                    }

                    // Each step is added after its proppant and additive data are complete, so a
                    // step that throws never appears in the stage.
                    jobStage.JobStep.Add(stepItem);
                }

                // A stage is added only after all of its steps have been converted.
                stimJob.JobStage.Add(jobStage);
            }

            return stimJob;
        }

        /// <summary>
        /// Puts a string value into a WITSML extension entry.
        /// </summary>
        private ExtensionNameValue StringExtensionName(string name, string value)
        {
            // WITSML extensions store their value as a StringMeasure, so both overloads wrap the
            // text in one.
            return new ExtensionNameValue
            {
                Name = name,
                Value = new ComponentSchemas.StringMeasure
                {
                    Value = value
                }
            };
        }

        /// <summary>
        /// The invariant culture keeps the decimal point fixed; for example, 0.5 is written as
        /// "0.5" and never "0,5", whatever the machine locale.
        /// </summary>
        private ExtensionNameValue StringExtensionName(string name, double value)
        {
            return new ExtensionNameValue
            {
                Name = name,
                Value = new ComponentSchemas.StringMeasure
                {
                    Value = value.ToString(System.Globalization.CultureInfo.InvariantCulture)
                }
            };
        }

        /// <summary>
        /// The Uuid and Title come from the same Info fields as ToWell, so the reference matches
        /// the Well object that is emitted.
        /// </summary>
        private ComponentSchemas.DataObjectReference GetWellReference()
        {
            // Returns a new reference object on every call. The content type is fixed to a WITSML
            // 2.0 Well.
            return new ComponentSchemas.DataObjectReference
            {
                Uuid = wellParameters.Info.WellUid,
                Title = wellParameters.Info.WellName,
                ContentType = "application/x-witsml+xml;version=2.0;type=Well"
            };
        }

        /// <summary>
        /// Matches the Uuid and Title used by ToWellbore; every wellbore-level object links through
        /// this reference.
        /// </summary>
        private ComponentSchemas.DataObjectReference GetWellboreReference()
        {
            // Used by the Wellbore-level builders: completion, geometry, trajectory, stimulation
            // job and the downhole string. The content type is fixed to a WITSML 2.0 Wellbore.
            return new ComponentSchemas.DataObjectReference
            {
                Uuid = wellParameters.Info.WellboreUid,
                Title = wellParameters.Info.WellboreName,
                ContentType = "application/x-witsml+xml;version=2.0;type=Wellbore"
            };
        }
    }
}

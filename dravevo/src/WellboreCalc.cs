using System;
using System.Collections.Generic;
using System.Windows;


namespace dravevo
{
    /// <summary>
    /// Wellbore calculations
    /// </summary>
    public static class WellboreCalc
    {
        /// <summary>
        /// Calculate flow area of the tubular
        /// where the fluid is flowing
        /// </summary>
        /// <param name="wellTubularDataPoint"></param>
        /// <param name="pumpingMode"></param>
        /// <returns></returns>
        public static double GetArea(WellParameters.WellTubularDataPoint wellTubularDataPoint, WellboreData.PumpingMode pumpingMode)
        {
            // The area's unit is the square of the diameter's unit. Velocity_m_s divides an m3/s
            // rate by this area, so the diameters must be in metres. DirectC uses the full casing
            // bore, with no pipe inside it.
            if (pumpingMode == WellboreData.PumpingMode.DirectTC)
                return Math.PI * Math.Pow(wellTubularDataPoint.innerDiameter / 2.0, 2.0);
            else if (pumpingMode == WellboreData.PumpingMode.ReversTC)
                return Math.PI * (Math.Pow(wellTubularDataPoint.casingInnerDiameter / 2.0, 2.0) -
                                Math.Pow(wellTubularDataPoint.outerDiameter / 2.0, 2.0));
            else if (pumpingMode == WellboreData.PumpingMode.Bullheaded)
                return GetArea(wellTubularDataPoint, WellboreData.PumpingMode.DirectTC) + GetArea(wellTubularDataPoint, WellboreData.PumpingMode.ReversTC);
            else
                return Math.PI * Math.Pow(wellTubularDataPoint.casingInnerDiameter / 2.0, 2.0);
        }

        /// <summary>
        /// Shear rate [1/s]
        /// </summary>
        /// <param name="rate_m3_min"></param>
        /// <param name="np"></param>
        /// <param name="wellTubularDataPoint"></param>
        /// <param name="pumpingMode"></param>
        /// <returns></returns>
        public static double ShearRate_1_s(double rate_m3_min, double np, WellParameters.WellTubularDataPoint wellTubularDataPoint, WellboreData.PumpingMode pumpingMode)
        {
            double shearRate_1_s = 0.0;

            // np must be non-zero. np=0 divides by zero and returns infinity or NaN instead of
            // throwing.
            if (pumpingMode == WellboreData.PumpingMode.DirectTC)
            {
                // Power-law wall shear rate: ((3n+1)/n) * 8Q / (pi*D^3). With n=1, Q=1.2 m3/min
                // (0.02 m3/s) and D=0.1 m, this gives 4*8*0.02/0.0031416 = 203.7 1/s.
                double D_m = wellTubularDataPoint.innerDiameter;
                shearRate_1_s = ((3.0 * np + 1.0) / np) * 8.0 * (rate_m3_min / 60.0) / (Math.PI * Math.Pow(D_m, 3.0));
            }
            else if (pumpingMode == WellboreData.PumpingMode.ReversTC)
            {
                // Annular flow uses the equivalent friction diameter rather than the hydraulic
                // gap, so shear rate and friction loss are computed on the same diameter.
                double D_m = GetEquivalentFrictionDiameter_m(wellTubularDataPoint);
                shearRate_1_s = ((3.0 * np + 1.0) / np) * 8.0 * (rate_m3_min / 60.0) / (Math.PI * Math.Pow(D_m, 3.0));
            }
            else if (pumpingMode == WellboreData.PumpingMode.Bullheaded)
            {
                // Tubing and annulus together are taken as one round bore of the same flow area.
                double D_m = Math.Sqrt(4.0 * GetArea(wellTubularDataPoint, pumpingMode) / Math.PI);
                shearRate_1_s = ((3.0 * np + 1.0) / np) * 8.0 * (rate_m3_min / 60.0) / (Math.PI * Math.Pow(D_m, 3.0));
            }
            else
            {
                double D_m = wellTubularDataPoint.casingInnerDiameter;
                shearRate_1_s = ((3.0 * np + 1.0) / np) * 8.0 * (rate_m3_min / 60.0) / (Math.PI * Math.Pow(D_m, 3.0));
            }

            return shearRate_1_s;
        }

        /// <summary>
        /// Apparrent viscosity [cP]
        /// </summary>
        /// <param name="shearRate_1_s"></param>
        /// <param name="Kp"></param>
        /// <param name="np"></param>
        /// <returns></returns>
        public static double ApparrentViscosity_cP(double shearRate_1_s, double Kp, double np)
        {
            //Shear rate could not be zero (this is infinity)
            if (shearRate_1_s <= 0.0)
                return 0.0;

            // Power-law apparent viscosity Kp*gamma^(n-1). When np=1 the result is Kp whatever the
            // shear rate. The result is in whatever unit Kp is given in.
            double appVisc_cP = Kp * Math.Pow(shearRate_1_s, np - 1.0);

            return appVisc_cP;
        }

        /// <summary>
        /// Slurry density [kg/m3]
        /// </summary>
        /// <param name="propConc_kg_m3">Concentration of the propppant [kg/m3]</param>
        /// <param name="SG_kg_l">Specific gravity [kg/l]</param>
        /// <param name="fluidDenisty_kg_m3">Fluid density [kg/m3]</param>
        /// <returns>Slurry Density [kg/m3]</returns>
        public static double SlurryDensity_kg_m3(double propConc_kg_m3, double SG_kg_l, double fluidDenisty_kg_m3)
        {
            // Both guards keep Cp at 1, so clean fluid passes through with its density unchanged.
            if (propConc_kg_m3 == 0.0)
                return fluidDenisty_kg_m3; //Zero propConc., slurry density = fluid density

            if (SG_kg_l == 0.0)
                return fluidDenisty_kg_m3; //Zero specific gravity, slurry density = fluid density

            double SG_kg_man3 = SG_kg_l * 1000.0;
            // Cp is the fluid volume fraction of the slurry: the fluid volume divided by the fluid
            // plus proppant volume, per m3 of fluid.
            double Cp = 1.0 / (1.0 + propConc_kg_m3 / SG_kg_man3);
            // Worked example: 500 kg/m3 of proppant with SG 2.65 in 1000 kg/m3 fluid. Cp =
            // 1/(1+500/2650) = 0.8413, so density = 0.8413*1500 = 1261.9 kg/m3.
            // ProppantConcFromDensity reverses this and gets 500 back.
            double slurryDensity_kg_m3 = Cp * (propConc_kg_m3 + fluidDenisty_kg_m3);

            return slurryDensity_kg_m3;
        }

        /// <summary>
        /// Calculate hydrostatic pressure for given fluid density and tvd
        /// </summary>
        /// <param name="density_kg_m3">Fluid density [kg/m3]</param>
        /// <param name="tvd_m">True vertical depth [m]</param>
        /// <param name="earthGravity_m_s2">Earth gravity [m/s2]</param>
        /// <returns>Hydrostatic pressure [bar]</returns>
        public static double HydrostaticPressure_bar(double density_kg_m3, double tvd_m, double earthGravity_m_s2)
        {
            // Example: 1000 kg/m3 * 3000 m * 9.81 m/s2 = 29,430,000 Pa = 294.3 bar. Gravity is
            // passed in rather than fixed, so the caller chooses the value.
            double pressurePa = density_kg_m3 * tvd_m * earthGravity_m_s2;// [Pa] == [N/m2]

            double pressureBar = pressurePa * 1.0E-5;//convert Pa to bar

            return pressureBar;
        }

        /// <summary>
        /// Velocity [m/s]
        /// </summary>
        /// <param name="flowRate_m3_min"></param>
        /// <param name="wellTubularDataPoint"></param>
        /// <param name="pumpingMode"></param>
        /// <returns></returns>
        public static double Velocity_m_s(double flowRate_m3_min, WellParameters.WellTubularDataPoint wellTubularDataPoint, WellboreData.PumpingMode pumpingMode)
        {
            // Rates are carried in m3/min across this class, but velocity needs m3/s. A zero area
            // gives infinity here.
            double flowRate_m3_s = flowRate_m3_min / 60.0;
            double area = GetArea(wellTubularDataPoint, pumpingMode);
            double velocity_m_s = flowRate_m3_s / area;

            return velocity_m_s;
        }
        /// <summary>
        /// Calculate section volume
        /// </summary>
        /// <param name="wellTubularDataPoint"></param>
        /// <param name="length"></param>
        /// <param name="pumpingMode"></param>
        /// <returns></returns>
        public static double GetSegmentVolume_m3(WellParameters.WellTubularDataPoint wellTubularDataPoint, double length, WellboreData.PumpingMode pumpingMode)
        {
            // The volume is in the cube of the diameter's unit when length uses the same unit.
            return WellboreCalc.GetArea(wellTubularDataPoint, pumpingMode) * length;
        }
    
        /// <summary>
        /// Get equivalent friction diamater for annular flow
        /// </summary>
        /// <param name="wellTubularDataPoint"></param>
        /// <returns></returns>
        public static double GetEquivalentFrictionDiameter_m(WellParameters.WellTubularDataPoint wellTubularDataPoint)
        {
            //Equivalent friction diameter
            return 0.816 * (wellTubularDataPoint.casingInnerDiameter - wellTubularDataPoint.outerDiameter);
        }

        /// <summary>
        /// Friction factor accuracy calculations
        /// </summary>
        /// <param name="frictionFactor"></param>
        /// <param name="nReGen"></param>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="C"></param>
        /// <returns></returns>
        private static double CalculateFrictionFactorAccuracy(double frictionFactor, double nReGen, double A, double B, double C)
        {
            // Residual of the implicit turbulent power-law friction equation, written as
            // f*(A*log10(Re*f^B) - C)^2. It equals 1 when f satisfies 1/sqrt(f) = A*log10(Re*f^B)
            // - C. This form lets the bisection in FrictionFactor compare the result against 1.
            double reverseSquareRoot1 = frictionFactor * Math.Pow(A * Math.Log10(nReGen * Math.Pow(frictionFactor, B)) - C, 2.0);
            return reverseSquareRoot1;
        }

        /// <summary>
        /// Friction factor accuracy calculations
        /// </summary>
        /// <param name="frictionFactor"></param>
        /// <param name="nReGen"></param>
        /// <param name="np"></param>
        /// <returns></returns>
        public static double CalculateFrictionFactorAccuracy(double frictionFactor, double nReGen, double np)
        {
            // A and C grow without bound as np approaches 0. The -1 return flags an np for which
            // the coefficients are not finite. B can never be NaN or infinite for a finite np, so
            // it is not checked.
            double A = 4.0 / Math.Pow(np, 0.75);
            double B = 1.0 - (np / 2.0);
            double C = 0.4 / Math.Pow(np, 1.2);

            if (double.IsNaN(A))
                return -1.0;

            if (double.IsInfinity(A))
                return -1.0;

            if (double.IsNaN(C))
                return -1.0;

            if (double.IsInfinity(C))
                return -1.0;

            double reverseSquareRoot1 = CalculateFrictionFactorAccuracy(frictionFactor, nReGen, A, B, C);

            return reverseSquareRoot1;
        }

        /// <summary>
        /// Friction factor
        /// </summary>
        /// <param name="nReGen">Generalized Reynolds number</param>
        /// <param name="np">Fluid flow behaviour index</param>
        /// <returns></returns>
        public static double FrictionFactor(double nReGen, double np)
        {
            // A non-positive Reynolds number means no flow, and the friction factor is reported as
            // zero.
            if (nReGen <= 0.0)
                return 0.0;

            // Laminar Fanning factor 16/Re. It is the lower bound, and the larger of the laminar
            // and turbulent values is returned.
            double frictLam = 16.0 / nReGen;

            double A = 4.0 / Math.Pow(np, 0.75);
            double B = 1.0 - (np / 2.0);
            double C = 0.4 / Math.Pow(np, 1.2);

            if (double.IsNaN(A))
                return -1.0;

            if (double.IsInfinity(A))
                return -1.0;

            if (double.IsNaN(C))
                return -1.0;

            if (double.IsInfinity(C))
                return -1.0;

            // The turbulent factor is searched only within [0.001, 0.1]. A root outside this range
            // ends at an interval edge after 20 halvings.
            double max = 0.1;
            double min = 0.001;

            int iter = 0;

            double f_min = CalculateFrictionFactorAccuracy(min, nReGen, A, B, C);
            double f_max = CalculateFrictionFactorAccuracy(max, nReGen, A, B, C);

            // When the residual does not increase across the bracket, bisection cannot work, so
            // the laminar value is used.
            if (f_max < f_min)
                return frictLam;

            double f = 0.0;

            double curAcc = 0.0;

            // Twenty halvings narrow the bracket to about 0.099/2^20, roughly 1e-7. The loop stops
            // early once the residual lies within 1% of 1.
            while (iter < 20)
            {
                iter++;

                f = (max - min) / 2.0 + min;

                curAcc = CalculateFrictionFactorAccuracy(f, nReGen, A, B, C);
                if (curAcc < 1.01 && curAcc > 0.99)
                {
                    break;
                }

                // The residual is assumed to rise with f, so a value above 1 moves the upper bound
                // down.
                if (curAcc > 1.0)
                    max = f;
                else
                    min = f;
            }

            double frictTurb = f;

            if (frictLam > frictTurb)
                return frictLam;
            else
                return frictTurb;
        }

        /// <summary>
        /// Calculate fluid pressure drop
        /// </summary>
        /// <param name="segment"></param>
        /// <returns>pressureLossinPipe_bar_m</returns>
        public static double FluidPressureDrop_bar_m(WellboreData.WellSegment segment)
        {
            double pressureLossinPipe_bar_m = 0.0;

            // A zero or negative rate, or a zero length, gives no friction loss and skips the
            // table and rheology lookups.
            if (segment.flowRate <= 0)
                return 0;

            if (segment.length == 0)
                return 0;

            if (segment.pumpingMode == WellboreData.PumpingMode.DirectTC ||
                segment.pumpingMode == WellboreData.PumpingMode.DirectC)
            {
                double pipeDiameter_m = 0.0;
                double pipeDiameter_m_prev = 0.0;

                if (segment.pumpingMode == WellboreData.PumpingMode.DirectTC)
                {
                    //Inner diameter [m]
                    pipeDiameter_m = segment.wellTubularDataPoint.innerDiameter;
                    // pipeDiameter_m_prev is used only for the cache comparison below.
                    pipeDiameter_m_prev = segment.previousSegment.wellTubularDataPoint.innerDiameter;
                }
                else
                {
                    pipeDiameter_m = segment.wellTubularDataPoint.casingInnerDiameter;
                    pipeDiameter_m_prev = segment.previousSegment.wellTubularDataPoint.casingInnerDiameter;
                }

                if (segment.record.stage.Fluid.Description == FluidTableType.FluidDescriptions.RheologyData)
                {
                    FluidTableType.RheologyDataType rheologyData = segment.record.stage.Fluid.GetRheologyData(segment.fluidLifetime);

                    // A zero flow index or consistency would make the Reynolds number and friction
                    // factor undefined, so no loss is reported.
                    if ((rheologyData.Np == 0) || (rheologyData.Kvp == 0))
                        return 0;

                    if (segment.record.stage.Fluid.FluidDensity == 0.0)
                        return 0;

                    // check if prev segment has the same rheolody data and can be copied, so we can save some time
                    // remark: Fluid lifetime is not checked, because less than 1min same fluid is expected
                    if (segment.previousSegment != null)
                    {
                        if (segment.previousSegment.record.stage.Fluid.Description == FluidTableType.FluidDescriptions.RheologyData)
                        {
                            FluidTableType.RheologyDataType prevRheologyData = segment.previousSegment.record.stage.Fluid.GetRheologyData(segment.previousSegment.fluidLifetime);
                            if ((rheologyData.Np == prevRheologyData.Np) &&
                                (rheologyData.Kvp == prevRheologyData.Kvp) &&
                                (rheologyData.Cp == prevRheologyData.Cp) &&
                                (segment.length == segment.previousSegment.length) &&
                                (segment.flowRate == segment.previousSegment.flowRate) &&
                                (segment.record.stage.Fluid.Name == segment.previousSegment.record.stage.Fluid.Name) &&
                                (pipeDiameter_m == pipeDiameter_m_prev))
                            {
                                // The returned value is the previous segment's whole-segment loss.
                                // It is valid only because the lengths are required to match.
                                return segment.previousSegment.fluidFrictionPressureLoss;
                            }
                        }
                    }

                    // calculate friction
                    double velocity_m_s = Velocity_m_s(segment.flowRate, segment.wellTubularDataPoint, segment.pumpingMode);
                    // Both the Reynolds number and the pressure drop use the friction diameter,
                    // but the velocity comes from the true flow area.
                    double nReGen = GetReynoldsNumber(rheologyData, pipeDiameter_m, velocity_m_s, segment.record.stage.Fluid.FluidDensity);
                    pressureLossinPipe_bar_m = GetPressureDropFromRheologyData_bar_m(rheologyData, pipeDiameter_m, velocity_m_s, segment.record.stage.Fluid.FluidDensity, nReGen, segment.length, segment.record.stage.Fluid.DefaultFactorXA, segment.record.stage.Fluid.DefaultFactorXB);
                }
                else
                {
                    // check if prev segment has the same rheolody data and can be copied, so we can save some time
                    if (segment.previousSegment != null)
                    {
                        // Reuse requires both segments to be table-driven. A rheology-driven
                        // predecessor always causes a recalculation.
                        if (segment.previousSegment.record.stage.Fluid.Description == FluidTableType.FluidDescriptions.FrictionData)
                        {
                            if ((segment.length == segment.previousSegment.length) &&
                                (segment.flowRate == segment.previousSegment.flowRate) &&
                                (segment.record.stage.Fluid.Name == segment.previousSegment.record.stage.Fluid.Name) &&
                                (pipeDiameter_m == pipeDiameter_m_prev))
                            {
                                return segment.previousSegment.fluidFrictionPressureLoss;
                            }
                        }
                    }

                    //Friction from the table
                    pressureLossinPipe_bar_m = GetPressureDropFromFrictionData(segment.record.stage.Fluid.FrictionData, pipeDiameter_m, segment.flowRate, segment.length, segment.record.stage.Fluid.DefaultFactorXA, segment.record.stage.Fluid.DefaultFactorXB);
                }
            }
            else if (segment.pumpingMode == WellboreData.PumpingMode.ReversTC)
            {
                // In annular flow the cache compares equivalent diameters, so two annuli with the
                // same gap count as equal.
                double pipeDiameter_m = GetEquivalentFrictionDiameter_m(segment.wellTubularDataPoint); //Equivalent diameter (for pressure loss)
                double pipeDiameter_m_prev = GetEquivalentFrictionDiameter_m(segment.previousSegment.wellTubularDataPoint); //Equivalent diameter (for pressure loss)

                if (segment.record.stage.Fluid.Description == FluidTableType.FluidDescriptions.RheologyData)
                {
                    FluidTableType.RheologyDataType rheologyData = segment.record.stage.Fluid.GetRheologyData(segment.fluidLifetime);

                    if ((rheologyData.Np == 0) || (rheologyData.Kvp == 0))
                        return 0;

                    if (segment.record.stage.Fluid.FluidDensity == 0.0)
                        return 0;

                    // check if prev segment has the same rheolody data and can be copied, so we can save some time
                    // remark: Fluid lifetime is not checked, because less than 1min same fluid is expected
                    if (segment.previousSegment != null)
                    {
                        if (segment.previousSegment.record.stage.Fluid.Description == FluidTableType.FluidDescriptions.RheologyData)
                        {
                            FluidTableType.RheologyDataType prevRheologyData = segment.previousSegment.record.stage.Fluid.GetRheologyData(segment.previousSegment.fluidLifetime);
                            if ((rheologyData.Np == prevRheologyData.Np) &&
                                (rheologyData.Kvp == prevRheologyData.Kvp) &&
                                (rheologyData.Cp == prevRheologyData.Cp) &&
                                (segment.length == segment.previousSegment.length) &&
                                (segment.flowRate == segment.previousSegment.flowRate) &&
                                (segment.record.stage.Fluid.Name == segment.previousSegment.record.stage.Fluid.Name) &&
                                (pipeDiameter_m == pipeDiameter_m_prev))
                            {
                                return segment.previousSegment.fluidFrictionPressureLoss;
                            }
                        }
                    }
                    // calculate friction
                    double velocity_m_s = Velocity_m_s(segment.flowRate, segment.wellTubularDataPoint, segment.pumpingMode);
                    double nReGen = GetReynoldsNumber(rheologyData, pipeDiameter_m, velocity_m_s, segment.record.stage.Fluid.FluidDensity);
                    pressureLossinPipe_bar_m = GetPressureDropFromRheologyData_bar_m(rheologyData, pipeDiameter_m, velocity_m_s, segment.record.stage.Fluid.FluidDensity, nReGen, segment.length, segment.record.stage.Fluid.DefaultFactorXA, segment.record.stage.Fluid.DefaultFactorXB);
                }
                else
                {
                    // check if prev segment has the same rheolody data and can be copied, so we can save some time
                    if (segment.previousSegment != null)
                    {
                        if (segment.previousSegment.record.stage.Fluid.Description == FluidTableType.FluidDescriptions.FrictionData)
                        {
                            if ((segment.length == segment.previousSegment.length) &&
                                (segment.flowRate == segment.previousSegment.flowRate) &&
                                (segment.record.stage.Fluid.Name == segment.previousSegment.record.stage.Fluid.Name) &&
                                (pipeDiameter_m == pipeDiameter_m_prev))
                            {
                                return segment.previousSegment.fluidFrictionPressureLoss;
                            }
                        }
                    }

                    //Friction from the table
                    pressureLossinPipe_bar_m = GetPressureDropFromFrictionData(segment.record.stage.Fluid.FrictionData, pipeDiameter_m, segment.flowRate, segment.length, segment.record.stage.Fluid.DefaultFactorXA, segment.record.stage.Fluid.DefaultFactorXB);
                }
            }

            else if (segment.pumpingMode == WellboreData.PumpingMode.Bullheaded)
            {
                // Tubing and annulus carry the rate side by side between the same end pressures,
                // so the rate splits where both paths lose the same pressure. The tubing's share
                // is found by halving: a tubing loss above the annulus loss means too much rate
                // in the tubing.
                double low = 0.0;
                double high = 1.0;
                for (int i = 0; i < 30; i++)
                {
                    double share = (low + high) / 2.0;
                    pressureLossinPipe_bar_m = PathPressureDrop_bar(segment, WellboreData.PumpingMode.DirectTC, segment.flowRate * share);
                    if (pressureLossinPipe_bar_m > PathPressureDrop_bar(segment, WellboreData.PumpingMode.ReversTC, segment.flowRate * (1.0 - share)))
                        high = share;
                    else
                        low = share;
                }
            }

            // Narrowing to float can overflow to infinity. CheckIfValidValue maps infinities to
            // the float limits and NaN to -1, so callers see -1 for an undefined result.
            return CheckIfValidValue((float) pressureLossinPipe_bar_m);
        }

        /// <summary>
        /// Friction loss over the segment in one flow path, the tubing (DirectTC) or the annulus
        /// (ReversTC), carrying the given rate. It works as FluidPressureDrop_bar_m does for that
        /// path, without reusing the previous segment's result.
        /// </summary>
        private static double PathPressureDrop_bar(WellboreData.WellSegment segment, WellboreData.PumpingMode pumpingMode, double flowRate_m3_min)
        {
            if (flowRate_m3_min <= 0)
                return 0;

            FluidTableType.FluidType fluid = segment.record.stage.Fluid;
            double pipeDiameter_m = pumpingMode == WellboreData.PumpingMode.DirectTC ? segment.wellTubularDataPoint.innerDiameter : GetEquivalentFrictionDiameter_m(segment.wellTubularDataPoint);

            if (fluid.Description == FluidTableType.FluidDescriptions.RheologyData)
            {
                FluidTableType.RheologyDataType rheologyData = fluid.GetRheologyData(segment.fluidLifetime);
                if ((rheologyData.Np == 0) || (rheologyData.Kvp == 0) || (fluid.FluidDensity == 0.0))
                    return 0;

                double velocity_m_s = Velocity_m_s(flowRate_m3_min, segment.wellTubularDataPoint, pumpingMode);
                double nReGen = GetReynoldsNumber(rheologyData, pipeDiameter_m, velocity_m_s, fluid.FluidDensity);
                return GetPressureDropFromRheologyData_bar_m(rheologyData, pipeDiameter_m, velocity_m_s, fluid.FluidDensity, nReGen, segment.length, fluid.DefaultFactorXA, fluid.DefaultFactorXB);
            }

            return GetPressureDropFromFrictionData(fluid.FrictionData, pipeDiameter_m, flowRate_m3_min, segment.length, fluid.DefaultFactorXA, fluid.DefaultFactorXB);
        }

        /// <summary>
        /// Only non-finite values are changed. Finite values, including negative ones, are returned
        /// unchanged.
        /// </summary>
        public static float CheckIfValidValue(float valIn)
        {
            float retVal = valIn;
            if (float.IsPositiveInfinity(valIn))
                retVal = float.MaxValue;
            else if (float.IsNegativeInfinity(valIn))
                retVal = float.MinValue;
            else if (float.IsNaN(valIn))
                retVal = -1;

            return retVal;
        }


        /// <summary>
        /// Calculate Reynolds number (generalized)
        /// Reference: https://petrowiki.org/Flow_models_for_non-Newtonian_fluids
        /// </summary>
        /// <param name="rheologyData"></param>
        /// <param name="diameter_m"></param>
        /// <param name="velocity_m_sec"></param>
        /// <param name="fluidDensity"></param>
        /// <returns></returns>
        public static double GetReynoldsNumber(FluidTableType.RheologyDataType rheologyData, double diameter_m, double velocity_m_sec, double fluidDensity)
        {
            //Generalized Reynolds #
            double rheoTerm = rheologyData.Kvp * Math.Pow((3.0 * rheologyData.Np + 1.0) / (4.0 * rheologyData.Np), rheologyData.Np);
            // Generalized Reynolds number: D^n * v^(2-n) * rho / (K' * 8^(n-1)), where K' =
            // Kvp*((3n+1)/4n)^n. Every input must be in SI units for the result to be
            // dimensionless. With n=1 it reduces to rho*v*D/Kvp.
            double nReGen = Math.Pow(diameter_m, rheologyData.Np) * Math.Pow(velocity_m_sec, 2.0 - rheologyData.Np) * fluidDensity / (rheoTerm * Math.Pow(8, rheologyData.Np - 1.0));
            return nReGen;
        }

        /// <summary>
        /// Friction pressure lost for a clean fluid [bar]
        /// </summary>
        public static  double GetPressureDropFromRheologyData_bar_m(FluidTableType.RheologyDataType rheologyData, double diameter_m, double velocity_m_sec, double fluidDensity, double nReGen, double length_m, double factorXA, double factorXB)
        {
            // This is the single place that chooses which correlation computes clean-fluid
            // friction. Changing it changes every rheology-based loss.
            return GetPressureDropFromRheologyDataMetzner_bar_m(rheologyData, diameter_m, velocity_m_sec, fluidDensity, nReGen, length_m, factorXA, factorXB);
        }

        /// <summary>
        /// Frinction pressure lost for a clean fluid [bar]
        /// </summary>
        /// <param name="rheologyData"></param>
        /// <param name="diameter_m"></param>
        /// <param name="velocity_m_sec"></param>
        /// <param name="fluidDensity"></param>
        /// <param name="nReGen"></param>
        /// <param name="length_m"></param>
        /// <returns></returns>
        public static  double GetPressureDropFromRheologyDataPandey_bar_m(FluidTableType.RheologyDataType rheologyData, double diameter_m, double velocity_m_sec, double fluidDensity, double nReGen, double length_m, double factorXA, double factorXB)
        {
            //Input units [ft/sec], [in], [lb/gal]
            double v = velocity_m_sec / 0.3048;
            // The density divisor converts kg/m3 to lb/gal. The 0.3048 and 0.0254 divisors convert
            // metres to feet and inches.
            double D = diameter_m / 0.0254;
            double r = fluidDensity / 119.8264284;

            // Cp here is the rheology record's value, and it is divided by the density in kg/l.
            double A1 = Math.Pow(rheologyData.Cp / (fluidDensity / 1000.0), -(1.0 / rheologyData.Np));
            double Nre1 = nReGen / A1;
            double A = Math.Pow(Nre1, -0.5229);
            double C = r * Math.Pow(v, factorXB * (2.0 / Math.Sqrt(rheologyData.Np)));
            double B = Math.Pow(D, Math.Pow(factorXA * rheologyData.Np, 2.0));
            double a = (Math.Pow(5.7565 * A, 2.0)) * C / (0.0257632 * B);

            //Unit conversion to [bar/m]
            double pressureLoss_bar_m = 0.000226205948 * a;

            // Like the Metzner form, this returns the loss for the whole length, not per metre.
            double frictionPressureLost = pressureLoss_bar_m * length_m;

            return frictionPressureLost;
        }

        /// <summary>
        /// Frinction pressure lost for a clean fluid [bar]
        /// Developed by Metzner-Reeds [myCorrelation]
        /// </summary>
        /// <param name="rheologyData"></param>
        /// <param name="diameter_m"></param>
        /// <param name="velocity_m_sec"></param>
        /// <param name="fluidDensity"></param>
        /// <param name="nReGen"></param>
        /// <param name="length_m"></param>
        /// <returns></returns>
        public static  double GetPressureDropFromRheologyDataMetzner_bar_m(FluidTableType.RheologyDataType rheologyData, double diameter_m, double velocity_m_sec, double fluidDensity, double nReGen, double length_m, double factorXA, double factorXB)
        {
            // The friction factor can be -1 when np gives non-finite coefficients. That sign
            // carries into the loss.
            double frictionFactor = FrictionFactor(nReGen, rheologyData.Np);

            //Unit conversion [bar/m]
            double pressureLossinPipe_bar_m = factorXA * 2.0 * frictionFactor * fluidDensity * Math.Pow(velocity_m_sec, 2.0 * factorXB) / diameter_m / 100000.0;

            //Frictinal pressure lost
            double frictionPressureLost = pressureLossinPipe_bar_m * length_m;

            return frictionPressureLost;
        }

        /// <summary>
        /// Locate tubular in friction table, otherwise do the calculation for the given tubular and interpolate the results
        /// Friction in the pipe
        /// </summary>
        /// <param name="diameter_m">Pipe diameter in meters</param>
        /// <param name="flowRate_m3_min">Flow rate in [m3/min]</param>
        /// <param name="length_m">Length in meters</param>
        /// <returns>Pressure drop in [bar]</returns>
        public static double GetPressureDropFromFrictionData(List<FluidTableType.FrictionDataType> frictionData, double diameter_m, double flowRate_m3_min, double length_m, double factorXA, double factorXB)
        {
            //Is the diameter exist in the friction table already
            int index = FluidTableType.FluidType.GetFrictionDataIndex(frictionData, diameter_m);

            // An exact diameter match uses that row alone, with no interpolation.
            if (index != -1)
            {
                //If the diameter found the exact size, the calculation is easy to do
                return GetPressureDropFromFrictionData(frictionData[index], flowRate_m3_min, length_m, factorXA, factorXB);
            }
            else
            {
                //Open hole usually not included in the tubular friction, it is requirea to make interpolation
                if (frictionData.Count <= 1)
                    return 0.0;

                // The rows are assumed to be sorted by ascending diameter. The first pair whose
                // upper diameter exceeds the target is chosen. If none does, the last pair is
                // kept, so diameters outside the table are extrapolated linearly.
                int indexL = 0;
                int indexG = 1;

                if (frictionData.Count > 2)
                {
                    for (int i = 0; i < frictionData.Count - 1; i++)
                    {
                        indexL = i;
                        indexG = i + 1;

                        if (frictionData[indexG].Diameter > diameter_m)
                        {
                            break;
                        }
                    }
                }

                double D1 = frictionData[indexL].Diameter;
                double D2 = frictionData[indexG].Diameter;

                double deltaPresL = GetPressureDropFromFrictionData(frictionData[indexL], flowRate_m3_min, length_m, factorXA, factorXB);
                double deltaPresG = GetPressureDropFromFrictionData(frictionData[indexG], flowRate_m3_min, length_m, factorXA, factorXB);

                // Two rows with the same diameter give no slope, and no loss is reported.
                if ((D1 - D2) == 0.0)
                    return 0.0;

                double m = (deltaPresL - deltaPresG) / (D1 - D2);
                double b = deltaPresL - m * D1;

                double val = m * diameter_m + b;

                // Extrapolation can cross zero, so the result is clamped to stay non-negative.
                if (val < 0.0)
                    return 0.0;

                return val;
            }
        }

        /// <summary>
        /// Locate pressure drop for given diameter based on the Flow rate
        /// P = m*Q^mi [bar], where m and mi a the linearized coef.
        /// </summary>
        /// <param name="frictionData">Friction coef based on the tubular diameter</param>
        /// <param name="flowRate_m3_min">Flow rate in [m3/min]</param>
        /// <param name="length_m">Tubular length [m]</param>
        /// <returns>Pressure drop in bar</returns>
        public static double GetPressureDropFromFrictionData(FluidTableType.FrictionDataType frictionData, double flowRate_m3_min, double length_m, double factorXA, double factorXB)
        {
            //If any of the point X or Y is missing the calculation is not possible
            if ((frictionData.P2X == 0) || (frictionData.P2Y == 0) ||
               (frictionData.P3X == 0) || (frictionData.P3Y == 0))
            {
                // P2 and P3 are required. P1 is optional and only adds a lower branch.
                return 0;
            }

            double deltaPress_bar = 0.0;

            if ((frictionData.P1X > 0) && (frictionData.P1Y > 0))
            {
                //Transition between KE1 and KE2
                if (flowRate_m3_min <= frictionData.P2X)
                {
                    // Power law through two points: the exponent is log(P2Y/P1Y) / log(P2X/P1X).
                    // For example, P1=(1,2) and P2=(2,6) give exp = log2(3) = 1.585 and mt = 2, so
                    // Q=1.5 gives 2*1.5^1.585 = 3.80 bar per unit length.
                    double exp = Math.Log(frictionData.P2Y / frictionData.P1Y, frictionData.P2X / frictionData.P1X);
                    double mt = frictionData.P1Y / Math.Pow(frictionData.P1X, exp);
                    // Rates at or below P2X use the P1-P2 segment, and higher rates use the P2-P3
                    // segment. Each segment passes exactly through its own points when both
                    // factors are 1.
                    deltaPress_bar = factorXA * mt * Math.Pow(flowRate_m3_min, factorXB * exp);
                }
                else
                {
                    double exp = Math.Log(frictionData.P3Y / frictionData.P2Y, frictionData.P3X / frictionData.P2X);
                    double mk = frictionData.P2Y / Math.Pow(frictionData.P2X, exp);
                    deltaPress_bar = factorXA * mk * Math.Pow(flowRate_m3_min, factorXB * exp);
                }
            }
            else
            {
                double exp = Math.Log(frictionData.P3Y / frictionData.P2Y, frictionData.P3X / frictionData.P2X);
                double mk = frictionData.P2Y / Math.Pow(frictionData.P2X, exp);
                deltaPress_bar = factorXA * mk * Math.Pow(flowRate_m3_min, factorXB * exp);
            }

            // The table value is a loss per unit length, so it is multiplied by length to give the
            // segment total.
            return deltaPress_bar * length_m;
        }

        /// <summary>
        /// Find correlation factors for proppant
        /// </summary>
        /// <param name="proppant"></param>
        /// <param name="proppConc_kg_m3"></param>
        /// <param name="fluidDensity_kg_m3"></param>
        /// <param name="slurryDensity_kg_m3"></param>
        /// <param name="m1"></param>
        /// <param name="m2"></param>
        /// <param name="m3"></param>
        /// <param name="m4"></param>
        /// <param name="m5"></param>
        public static void ProppantCorrelationFactors_Old(ProppantTableType.ProppantType proppant, double proppConc_kg_m3, double fluidDensity_kg_m3, double slurryDensity_kg_m3, out double m1, out double m2, out double m3, out double m4, out double m5)
        {
            //No proppant information found - no change on the friction [the default value we get when we select none]
            if ((proppant.Name == "-") || (proppant.SpecificGravity <= 0.0))
            {
                // All factors equal to 1 leave the friction unchanged. The "-" name marks the
                // empty proppant choice.
                m1 = 1.0;
                m2 = 1.0;
                m3 = 1.0;
                m4 = 1.0;
                m5 = 1.0;
            }
            else
            {
                m1 = 1 + proppant.DefaultFactorXC1 * (proppConc_kg_m3 / slurryDensity_kg_m3);
                // Cp here is the proppant volume fraction of the slurry, which is 1 minus the
                // fluid fraction used in SlurryDensity_kg_m3. For 500 kg/m3 at SG 2.65 it is
                // 0.1587.
                double Cp = 1 - 1.0 / (1 + proppConc_kg_m3 / (proppant.SpecificGravity * 1000));
                m2 = 1 + proppant.DefaultFactorXC2 * Cp;

                // The density ratio equals 1 for clean fluid, so m3, m4 and m5 stay at 1 when no
                // proppant is present.
                double densRatioDoe = slurryDensity_kg_m3 / fluidDensity_kg_m3;
                m3 = 1 + proppant.DefaultFactorXC3 * (densRatioDoe - 1);

                // A relative viscosity that rises steeply with volume fraction. At Cp=0.1587 it is
                // about 1+0.397+0.264+0.038 = 1.70.
                double phiSlurry = 1.0 + 2.5 * Cp + 10.5 * Math.Pow(Cp, 2) + 0.00273 * Math.Exp(16.6 * Cp);
                m4 = 1 + proppant.DefaultFactorXC4 * (Math.Pow(phiSlurry, 0.2) * Math.Pow(densRatioDoe, 0.8) - 1);
                m5 = 1 + proppant.DefaultFactorXC5 * (Math.Pow(phiSlurry, 0.55) * Math.Pow(densRatioDoe, 0.45) - 1);
            }
        }

        /// <summary>
        /// Proppant conc correction factors
        /// </summary>
        /// <param name="proppant"></param>
        /// <param name="fluid"></param>
        /// <param name="proppConc_kg_m3"></param>
        /// <param name="slurryDensity_kg_m3"></param>
        /// <param name="shearRate"></param>
        /// <param name="rheologyData"></param>
        /// <param name="m1"></param>
        /// <param name="m2"></param>
        /// <param name="m3"></param>
        /// <param name="m4"></param>
        /// <param name="m5"></param>
        public static void ProppantCorrelationFactors(ProppantTableType.ProppantType proppant, FluidTableType.FluidType fluid, double proppConc_kg_m3, double slurryDensity_kg_m3, 
            double shearRate, FluidTableType.RheologyDataType rheologyData,
            double fluidLiveTime,
            out double m1, out double m2, out double m3, out double m4, out double m5)
        {
            //No proppant information found - no change on the friction [the default value we get when we select none]
            if ((proppant.Name == "-") || (proppant.SpecificGravity <= 0.0) || (proppConc_kg_m3 <= 0.0))
            {
                // Unlike the older overload, a zero concentration also returns neutral factors.
                // This avoids ratios computed for proppant-free slurry.
                m1 = 1.0;
                m2 = 1.0;
                m3 = 1.0;
                m4 = 1.0;
                m5 = 1.0;
            }
            else
            {
                m1 = 1 + proppant.DefaultFactorXC1 * (proppConc_kg_m3 / slurryDensity_kg_m3);
                double Cp = 1 - 1.0 / (1 + proppConc_kg_m3 / (proppant.SpecificGravity * 1000));
                m2 = 1 + proppant.DefaultFactorXC2 * Cp;

                // The fluid density must be non-zero, otherwise the ratio and m3 to m5 become
                // non-finite.
                double densRatioDoe = slurryDensity_kg_m3 / fluid.FluidDensity;
                m3 = 1 + proppant.DefaultFactorXC3 * (densRatioDoe - 1);

                if (fluid.Description == FluidTableType.FluidDescriptions.RheologyData)
                {
                    // The viscosity ratio depends on the flow index and the shear rate. With np=1
                    // the shear term becomes exp(0)=1 and the ratio is 0.75*(e^1.5-1) = 2.61.
                    double viscRatio = 0.75 * (Math.Exp(1.5 * rheologyData.Np) - 1) * Math.Exp((rheologyData.Np - 1) * shearRate / 1000);
                    // The denominator reaches zero at Cp = 2/3, which makes cs infinite. Above
                    // that value cs turns negative.
                    double cs = 1.25 * Cp / (1 - 1.5 * Cp);
                    double phiSlurry = Math.Pow(1 + viscRatio * cs, 2);
                    double m4_1 = Math.Pow(phiSlurry, 0.2) * Math.Pow(densRatioDoe, 0.8);
                    double m5_1 = Math.Pow(phiSlurry, 0.55) * Math.Pow(densRatioDoe, 0.45);
                    m4 = 1 + proppant.DefaultFactorXC4 * (m4_1 - 1);
                    m5 = 1 + proppant.DefaultFactorXC5 * (m5_1 - 1);
                }
                else
                {
                    // Table-driven fluids have no np, so the same shear-independent relation as
                    // the older overload is used.
                    double phiSlurry = 1.0 + 2.5 * Cp + 10.5 * Math.Pow(Cp, 2) + 0.00273 * Math.Exp(16.6 * Cp);
                    double m4_2 = Math.Pow(phiSlurry, 0.2) * Math.Pow(densRatioDoe, 0.8);
                    double m5_2 = Math.Pow(phiSlurry, 0.55) * Math.Pow(densRatioDoe, 0.45);
                    m4 = 1 + proppant.DefaultFactorXC4 * (m4_2 - 1);
                    m5 = 1 + proppant.DefaultFactorXC5 * (m5_2 - 1);
                }
            }
        }

        /// <summary>
        /// Concentration in cm3/l
        /// </summary>
        /// <param name="volume_m3"></param>
        /// <param name="propConc_kg_m3"></param>
        /// <param name="SG_kg_l"></param>
        /// <returns></returns>
        public static double ProppantConcInSlurry(double volume_m3, double propConc_kg_m3, double SG_kg_l)
        {
            // The volume is used only as a guard and does not appear in the result.
            if ((volume_m3 <= 0.0) || (SG_kg_l <= 0.0) || (propConc_kg_m3 <= 0.0))
                return 0.0; //Concentration can not be calculated with 0 volume

            double SG_kg_man3 = SG_kg_l * 1000.0;
            double Cp = 1.0 / (1.0 + propConc_kg_m3 / SG_kg_man3);
            // Proppant mass per m3 of slurry. For example, 500 kg/m3 per fluid volume at SG 2.65
            // gives 500*0.8413 = 420.7.
            return propConc_kg_m3 * Cp;
        }

        /// <summary>
        /// Proppant conc. calculation [kg/m3]
        /// </summary>
        /// <param name="slurryDensity_kg_m3">Slurry denisty [kg/m3]</param>
        /// <param name="fluidDenisty_kg_m3">Carier density [kg/m3] or base fluid density</param>
        /// <param name="SG_kg_l">Proppant specific gravity [kg/m3] </param>
        /// <returns></returns>
        public static double ProppantConcFromDensity(double slurryDensity_kg_m3, double fluidDenisty_kg_m3, double SG_kg_l, double calculationThreshold = 0.0)
        {
            // A zero fluid density would make the density ratio infinite, so zero is returned
            // instead.
            if (fluidDenisty_kg_m3 == 0.0)
                return 0.0;

            // A negative threshold is raised to 1, so slurry lighter than its carrier fluid gives
            // zero rather than a negative concentration.
            if (calculationThreshold < 0)
                calculationThreshold = 1.0;

            // conc. calc. is not executed, if the density ratio is smaller than the threshold
            double densityRatio = slurryDensity_kg_m3 / fluidDenisty_kg_m3;
            if (densityRatio >= calculationThreshold)
            {
                double SG_kg_m3 = SG_kg_l * 1000.0;
                // A is the fluid volume fraction recovered from the densities. For 1261.9 in 1000
                // kg/m3 fluid with SG 2.65, A = 1 - 261.9/1650 = 0.8413.
                double A = 1.0 - (slurryDensity_kg_m3 - fluidDenisty_kg_m3) / (SG_kg_m3 - fluidDenisty_kg_m3);
                // (1-A)/A times SG gives kg of proppant per litre of fluid. In the example,
                // 0.1587/0.8413*2.65 = 0.5 kg/l, which is 500 kg/m3.
                double B = (1.0 / A) * (1.0 - A) * SG_kg_l;//[kg/l]
                double propConcCalc = B * 1000; //[kg/m3]
                return propConcCalc;
            } else return 0.0;
        }

        /// <summary>
        /// Calculate perforation friction pr section based on density and flow rate
        /// </summary>
        /// <param name="slurryDensity_kg_m3">Slurry density in [kg/m3]</param>
        /// <param name="flowRate_m3_min">Flow rate in [m3/min]</param>
        /// <param name="injectionPoint">Injection point</param>
        /// <returns></returns>
        public static double PerforationFriction_bar(double slurryDensity_kg_m3, double flowRate_m3_min, WellParameters.WellInjectionPoint injectionPoint)
        {
            // A missing injection point or no flow gives zero perforation friction instead of an
            // exception.
            if ((slurryDensity_kg_m3 <= 0.0) || (flowRate_m3_min <= 0.0) || (injectionPoint == null))
                return 0.0;

            return PerforationFriction_bar(slurryDensity_kg_m3, flowRate_m3_min, injectionPoint.PerfDiameter, injectionPoint.NrOfPerforation, injectionPoint.PerfEfficiency);
        }

        /// <summary>
        /// Calculate perforation friction pr section based on density and flow rate
        /// </summary>
        /// <param name="slurryDensity_kg_m3">Slurry density in [kg/m3]</param>
        /// <param name="flowRate_m3_min">Flow rate in [m3/min]</param>
        /// <param name="diameter_m">perf diamteter in [m]</param>
        /// <param name="numberOfPerf">Number of perforations</param>
        /// <param name="coeficient">Perforation efficiency 0..1</param>
        /// <returns>Pressure in bar</returns>
        public static double PerforationFriction_bar(double slurryDensity_kg_m3, double flowRate_m3_min, double diameter_m, double numberOfPerf, double coeficient)
        {
            if ((slurryDensity_kg_m3 <= 0.0) || (flowRate_m3_min <= 0.0) ||
                (diameter_m <= 0.0) || (numberOfPerf <= 0.0) || (coeficient <= 0.0))
                return 0.0;

            // Uses the rate in m3/s and the diameter in metres. The result is in Pa before the
            // division by 1e5 converts it to bar.
            double num = slurryDensity_kg_m3 * Math.Pow(flowRate_m3_min / 60.0, 2.0);
            double dem = Math.Pow(numberOfPerf, 2.0) * Math.Pow(diameter_m, 4.0) * Math.Pow(coeficient, 2.0);
            // Example: 1000 kg/m3 at 1.2 m3/min through 20 perforations of 0.01 m with efficiency
            // 0.9. num=0.4 and dem=3.24e-6, giving about 100,000 Pa, which is 1.0 bar. The loss
            // scales with the square of the rate and the inverse fourth power of the diameter.
            double pressureloss = 0.81056947 * num / dem;

            return pressureloss / 100000.0;
        }
    }
}

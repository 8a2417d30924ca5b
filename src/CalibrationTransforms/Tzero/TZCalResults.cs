using System.Collections.Generic;
using System.ComponentModel;
using CalroVex.CommonComponents.Analysis;

namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms.Tzero
{
    /// <summary>
    /// Calibration table with one row per temperature step and five columns named by the iTemp..iCs
    /// constants, plus the ramp rate averaged from the two runs.
    /// </summary>
    public class TZCalResults : TAMatrix
    {
        public TZCalResults(int tempPts, double sapphireSampMass, double sapphireRefMass, TZCalMatrix baseMat, TZCalMatrix saphMat)
            : base(tempPts, TZCalResults.NumberOfCols)
        {
            // Must run before dT is computed, because it sets Tmin and Tmax to the range shared by
            // both runs.
            getTempRange(baseMat, saphMat);

            // Step is range / tempPts, so the last row sits at Tmax - dT, one step short of Tmax.
            // For example, 0 to 100 over 50 points gives 0, 2, ..., 98.
            double dT = (Tmax - Tmin) / tempPts;

            //for each row in the base matrix
            for (int jr = 0; jr < base.RowCount; jr++)
            {
                double curTemp = Tmin + (dT * jr);

                //get the required data
                //baseline
                double baseHeatFlow = interpolate(baseMat, TZCalMatrix.iTemp, TZCalMatrix.iDeltaTZDeg, curTemp);
                double baseTa = interpolate(baseMat, TZCalMatrix.iTemp, TZCalMatrix.iDeltaTDeg, curTemp);
                double baseTs = interpolate(baseMat, TZCalMatrix.iTemp, TZCalMatrix.iDTdt, curTemp);
                double baseTr = interpolate(baseMat, TZCalMatrix.iTemp, TZCalMatrix.iDDtdt, curTemp);

                // If the interpolated baseline Ts is zero, this gives infinity or NaN and nothing
                // downstream checks for it.
                double baseHk = baseHeatFlow / baseTs;
                double baseC = (baseHeatFlow + baseTa) / (baseTs - baseTr);
                //sapphire Cp at the current temperature
                double sapphireCp = ThermalUtils.SapphireCp(curTemp);

                //sapphire
                double sapphireRefHf = interpolate(saphMat, TZCalMatrix.iTemp, TZCalMatrix.iDeltaTZDeg, curTemp);
                double sapphireRefTa = interpolate(saphMat, TZCalMatrix.iTemp, TZCalMatrix.iDeltaTDeg, curTemp);
                double sapphireRefTs = interpolate(saphMat, TZCalMatrix.iTemp, TZCalMatrix.iDTdt, curTemp);
                double sapphireRefTr = interpolate(saphMat, TZCalMatrix.iTemp, TZCalMatrix.iDDtdt, curTemp);

                //solve the equations
                double sampHf = sapphireSampMass * sapphireCp / (sapphireRefHf / (sapphireRefTs * baseHk) - 1);
                // The trailing -1 sits outside the division, unlike the sampHf line, where it is
                // inside the denominator.
                double refHf = (sapphireRefHf + sapphireRefTa) / ((sapphireRefTs - sapphireRefTr) * baseC) - 1;
                double refMass = sapphireRefMass * sapphireCp / refHf;

                double Ks_m = baseHk / sampHf;
                double Kr_m = baseC / refMass;

                //write the results into the base matrix
                base[jr, iTemp] = curTemp;

                // Column 4 (iCs) gets sampHf, 2 (iRs) gets Ks_m, 3 (iCr) gets refMass and 1 (iRr)
                // gets Kr_m.
                base[jr, iCs] = sampHf;
                base[jr, iRs] = Ks_m;
                base[jr, iCr] = refMass;
                base[jr, iRr] = Kr_m;
            }
            // Ramp rate is taken over the same Tmin..Tmax window used for the rows. A NaN from
            // either run makes RampRate NaN.
            double srateSap = saphMat.GetRampRate(Tmin, Tmax);
            double srateBase = baseMat.GetRampRate(Tmin, Tmax);
            if (!double.IsNaN(srateSap) && !double.IsNaN(srateBase))
                RampRate = (0.5 * (srateSap + srateBase));
            else
                RampRate = double.NaN;
        }

        /// <summary>
        /// Variant that uses the measured pan masses (msp/mrp for runs 1 and 2) and aluminium heat
        /// capacity instead of the baseline-only ratios.
        /// </summary>
        public TZCalResults(int tempPts, double sapphireSampMass, double sapphireRefMass, double msp1, double mrp1, double msp2, double mrp2,
                    TZCalMatrix baseMat, TZCalMatrix saphMat)
            : base(tempPts, TZCalResults.NumberOfCols)
        {
            getTempRange(baseMat, saphMat);

            double dT = (Tmax - Tmin) / tempPts;

            //for each row in the base matrix
            for (int jr = 0; jr < base.RowCount; jr++)
            {
                double curTemp = Tmin + (dT * jr);

                //get the required data
                //baseline
                double baseHeatFlow = interpolate(baseMat, TZCalMatrix.iTemp, TZCalMatrix.iDeltaTZDeg, curTemp);
                double baseTa = interpolate(baseMat, TZCalMatrix.iTemp, TZCalMatrix.iDeltaTDeg, curTemp);
                double baseTs = interpolate(baseMat, TZCalMatrix.iTemp, TZCalMatrix.iDTdt, curTemp);
                // Column 10 replaces column 8 here and is used as the reference-side multiplier in
                // the holder heat terms.
                double baseMc = interpolate(baseMat, TZCalMatrix.iTemp, TZCalMatrix.iDTrefdt, curTemp);

                //sapphire Cp at the current temperature
                double sapphireCp = ThermalUtils.SapphireCp(curTemp);

                //sapphire
                double sapphRefHeatFlow = interpolate(saphMat, TZCalMatrix.iTemp, TZCalMatrix.iDeltaTZDeg, curTemp);
                double sapphRefTa = interpolate(saphMat, TZCalMatrix.iTemp, TZCalMatrix.iDeltaTDeg, curTemp);
                double sapphRefTs = interpolate(saphMat, TZCalMatrix.iTemp, TZCalMatrix.iDTdt, curTemp);
                double sapphRefMc = interpolate(saphMat, TZCalMatrix.iTemp, TZCalMatrix.iDTrefdt, curTemp);

                //calc the aluminmum specific heat from data
                double alumC = ThermalUtils.AluminumSpecificHeat(curTemp);

                //for roll #1 ....
                double msp1Xap1 = msp1 * alumC * baseTs;      //heat released from the aluminum sample holder during the ramp
                double mrp1Xap1 = mrp1 * alumC * baseMc;    //heat released from the aluminum reference holder during the ramp

                //For roll #2....
                // heat released from the combined sample holder and the sapphire sample during the ramp
                double msph2Xap2 = msp2 * alumC * sapphRefTs + sapphireSampMass * sapphireCp * sapphRefTs;
                //heat released from the combined reference holder and the sapphire reference during the ramp
                double mrph2Xap2 = mrp2 * alumC * sapphRefMc + sapphireRefMass * sapphireCp * sapphRefMc;

                //sample rate for the Sapphire Sample
                double rs = (sapphRefHeatFlow - baseHeatFlow) / (msph2Xap2 - msp1Xap1);

                //sampel rate for the sapphire reference
                double rr = (sapphRefHeatFlow + sapphRefTa - baseHeatFlow - baseTa) / (mrph2Xap2 - mrp1Xap1);

                //solve the equations
                double sampHf = (baseHeatFlow * msph2Xap2 - sapphRefHeatFlow * msp1Xap1) / (sapphRefHeatFlow * baseTs - baseHeatFlow * sapphRefTs);
                // Closed-form solution of the two-run system for the reference side. It mirrors
                // sampHf with Ta added to each heat flow.
                double refHf = ((baseHeatFlow + baseTa) * mrph2Xap2 - (sapphRefHeatFlow + sapphRefTa) * mrp1Xap1)
                                              / ((sapphRefHeatFlow + sapphRefTa) * baseMc - (baseHeatFlow + baseTa) * sapphRefMc);

                base[jr, iTemp] = curTemp;

                // Same column layout as the first constructor, but the stored values are rs, rr
                // and refHf rather than the K terms.
                base[jr, iCs] = sampHf;
                base[jr, iRs] = rs;
                base[jr, iCr] = refHf;
                base[jr, iRr] = rr;
            }
            double srateSap = saphMat.GetRampRate(Tmin, Tmax);
            double srateBase = baseMat.GetRampRate(Tmin, Tmax);
            if (!double.IsNaN(srateSap) && !double.IsNaN(srateBase))
                RampRate = 0.5 * (srateSap + srateBase);
            else
                RampRate = double.NaN;
        }

        public double RampRate { get; set; }
        [Localizable(false)]
        public static List<string> ColNames = new List<string>() { "iTemp", "iRr", "iRs", "iCr", "iCs" };
        public const int iTemp = 0;
        public const int iRr = 1;
        public const int iRs = 2;
        public const int iCr = 3;
        public const int iCs = 4;
        public const int NumberOfCols = 5;

        private const double timeOffset = 0;
        private double Tmax;
        private double Tmin;

        /// <summary>
        /// Finds the temperature ranges
        /// </summary>
        /// <param name="baseMat"></param>
        /// <param name="sapphMat"></param>
        private void getTempRange(TZCalMatrix baseMat, TZCalMatrix sapphMat)
        {
            // These starting values are overwritten right away by GetRange's out parameters.
            Tmax = double.NegativeInfinity;
            Tmin = double.PositiveInfinity;

            double saphMin;
            double saphMax;

            baseMat.GetRange(TZCalMatrix.iTemp, out Tmin, out Tmax);
            sapphMat.GetRange(TZCalMatrix.iTemp, out saphMin, out saphMax);

            // Narrow to the intersection of the two runs so interpolation stays within both data
            // sets.
            if (saphMin > Tmin)
                Tmin = saphMin;
            if (saphMax < Tmax)
                Tmax = saphMax;
            // Tmin is raised to the column-1 value of the first row whose column-0 value exceeds
            // row 0's, when that is above the intersection minimum. If no row differs, Tmin keeps
            // the intersection value.
            double time0 = baseMat[0, TZCalMatrix.iTime];
            for (int ii = 1; ii < baseMat.RowCount; ii++)
            {
                if (baseMat[ii, TZCalMatrix.iTime] - time0 > 0)
                {
                    if (baseMat[ii, TZCalMatrix.iTemp] > Tmin)
                        Tmin = baseMat[ii, TZCalMatrix.iTemp];
                    break;
                }
            }
        }

        private double interpolate(TAMatrix src, int xInd, int yInd, double x)
        {
            // The final true argument is passed through to LinearInterpolate unchanged.
            return src.LinearInterpolate(xInd, yInd, x, true);

        }

        /// <summary>
        /// Replaces the rows before the fit window in column iCol with a straight line fitted over
        /// the window. The window starts timeOff after the first row's temperature and is timeWidth
        /// wide, both converted to temperature via RampRate.
        /// </summary>
        public void ExtrapolateAwayHook(double timeOff, double timeWidth, int iCol)
        {
            // Non-positive offset or width leaves the table untouched.
            if (timeOff <= 0 || timeWidth <= 0) return;
            double Tstart2Fit = base[0, iTemp] + RampRate * timeOff;
            double Tend2Fit = Tstart2Fit + RampRate * timeWidth;
            int ix0 = base.FindNearestIndex(iTemp, Tstart2Fit);
            // fitCount is a count of points from ix0, not an end index. If the nearest end index is not
            // past ix0, the count is zero or negative.
            int fitCount = base.FindNearestIndex(iTemp, Tend2Fit) - ix0;
            Polynomial fit = new Polynomial(this, iTemp, iCol, 2, ix0, fitCount);
            // Coefficient 0 is used as the intercept and coefficient 1 as the slope.
            double intercept = fit.Coefficients[0];
            double slope = fit.Coefficients[1];
            // Only rows strictly before ix0 are replaced. The fitted window itself keeps its data.
            for (int i = 0; i < ix0; i++)
            {
                base[i, iCol] = slope * base[i, iTemp] + intercept;
            }
        }
    }
}

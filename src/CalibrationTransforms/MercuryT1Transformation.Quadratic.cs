using System;
using System.Collections.Generic;
using CalroVex.CommonComponents.Analysis;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.ThermalCommon;
using CalroVex.Utils;

namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms
{
    public partial class MercuryT1Transformation
    {
        /// <summary>
        /// Quadratic fit of the T1 baseline, deltaT(uV) = A*T^2 + B*T + C with T the uncalibrated sample temperature
        /// (C), over the same data the straight-line T1 fit uses: the second-to-last zone, with the ramp turn-in and
        /// turn-out trimmed (150 samples at the stored DefaultSamplingRate, 1500 points without it). Like the slope, the
        /// deltaT values are scaled from V to uV. Too few points after the trim give A = B = C = 0.
        /// </summary>
        public static void GetT1QuadraticCoefficients(ResultsFile rf, out double A, out double B, out double C)
        {
            A = 0;
            B = 0;
            C = 0;

            var rm = rf[rf.Count - 2].Matrix;
            var bucket = rf.ScalarPool.MainBucket;
            float defSampRate = float.NaN;
            if (bucket.Contains(ThermalScalarIds.DefaultSamplingRate))
            {
                defSampRate = bucket[ThermalScalarIds.DefaultSamplingRate].GetFloat();
            }
            var trimPoints = float.IsNaN(defSampRate) ? 1500 : (int)(150f * (1f / defSampRate));

            var firstPoint = trimPoints;
            var pointCount = rm.PointCount - 2 * trimPoints;
            // Three coefficients need at least three points.
            if (pointCount < 3)
            {
                MainAppNotify.NotifyNoDialogDebug("T1 Transformation quadratic fit skipped: not enough points after trimming");
                return;
            }

            var matrix = new TAMatrix(rm, new List<Guid> { ThermalVariableConstants.SampleTCUnc, ThermalVariableConstants.DeltaTUncUVFilt }, false);
            for (var i = 0; i < matrix.RowCount; i++)
            {
                matrix[i, 1] = matrix[i, 1] * 1e6;
            }

            var fit = new Polynomial(matrix, 0, 1, 3, firstPoint, pointCount);
            if (double.IsNaN(fit.Coefficients[0]))
            {
                return;
            }

            C = fit.Coefficients[0];
            B = fit.Coefficients[1];
            A = fit.Coefficients[2];

            MainAppNotify.NotifyNoDialogDebug("T1 Transformation quadratic A = " + A + " uV/C^2, B = " + B + " uV/C, C = " + C + " uV");
        }
    }
}

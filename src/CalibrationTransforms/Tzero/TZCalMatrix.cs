namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms.Tzero
{
    #region using

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;

    using CalroVex.CommonComponents.Analysis;
    using CalroVex.CommonComponents.General;
    using CalroVex.CommonComponents.ResultsHandler;
    using CalroVex.CommonComponents.Variables;
    using CalroVex.InstrumentMercuryTypes.Segments;
    using CalroVex.InstrumentMercuryTypesDsc;
    using CalroVex.InstrumentSupport;
    using CalroVex.MercuryDeviceSupport;
    using CalroVex.Mercury.General;
    using CalroVex.ThermalCommon;
    #endregion

    /// <summary>
    /// The tz cal matrix.
    /// </summary>
    public class TZCalMatrix : TAMatrix
    {
        #region static variables
        /// <summary>
        /// The required signals.
        /// </summary>
        internal static List<Guid> RequiredSignals = new List<Guid>
                                                                {
                                                                    VariableConstants.ExperimentTimeSeconds,
                                                                    ThermalVariableConstants.SampleTCUnc,
                                                                    ThermalVariableConstants.DeltaTUncUVFilt,
                                                                    ThermalVariableConstants.DeltaT0UncUVFilt,
                                                                    ThermalVariableConstants.T0UncorrectedCFilt
                                                                };
        #endregion

        #region constants

        /// <summary>
        /// The i time.
        /// </summary>
        internal const int iTime = 0;

        /// <summary>
        /// The i temp.
        /// </summary>
        internal const int iTemp = 1;

        /// <summary>
        /// The i delta t.
        /// </summary>
        internal const int iDeltaT = 2;

        /// <summary>
        /// The i delta tz.
        /// </summary>
        internal const int iDeltaTZ = 3;

        /// <summary>
        /// The i tz temp.
        /// </summary>
        internal const int iTZTemp = 4;

        /// <summary>
        /// The i delta t deg.
        /// </summary>
        internal const int iDeltaTDeg = 5;

        /// <summary>
        /// The i delta tz deg.
        /// </summary>
        internal const int iDeltaTZDeg = 6;

        /// <summary>
        /// The i dt dt.
        /// </summary>
        internal const int iDTdt = 7;

        /// <summary>
        /// The i d dtdt.
        /// </summary>
        internal const int iDDtdt = 8;

        /// <summary>
        /// The i t ref.
        /// </summary>
        internal const int iTref = 9;

        /// <summary>
        /// The i dt refdt.
        /// </summary>
        internal const int iDTrefdt = 10;

        #endregion

        #region Readonly & Static Fields

        /// <summary>
        /// The col names.
        /// </summary>
        [Localizable(false)]
        public static List<string> ColNames = new List<string>
                                                         {
                                                             "iTime",
                                                             "iTemp",
                                                             "iDeltaT",
                                                             "iDeltaTZ",
                                                             "iTZTemp",
                                                             "iDeltaTDeg",
                                                             "iDeltaTZDeg",
                                                             "iDTdt",
                                                             "iDDtdt",
                                                             "iTref",
                                                             "iDTrefdt"
                                                         };

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The build matrix.
        /// </summary>
        /// <param name="resultsSource">
        /// The result source.
        /// </param>
        /// <param name="pts">
        /// The points.
        /// </param>
        /// <param name="calResultsType">
        /// The calibration Result Type.
        /// </param>
        /// <returns>
        /// The <see cref="TZCalMatrix"/>.
        /// </returns>
        public static TZCalMatrix BuildMatrix(ResultsFile resultsSource, int pts, CalResultsType calResultsType)
        {
            ResultsMatrix mat = null;
            for (var z = 0; z < resultsSource.Count; z++)
            {
                var zone = resultsSource[z];
                if (zone == null)
                {
                    continue;
                }

                var ms = ((ResultsFileMercury)resultsSource).GetProcedureSegment(zone);

                if (ms == null)
                {
                    continue;
                }

                // Only this segment ID is used; if several match, the last one wins, and if none
                // match, mat stays null.
                if (ms.Id != MercurySegmentIds.RampSegment)
                {
                    continue;
                }

                mat = zone.Matrix;
            }

            var reqdSignals = new List<Guid>(RequiredSignals);
            // Adds six empty signals so the matrix has 11 columns: the 5 read from the file plus
            // the 6 derived ones filled by CalcSignals.
            for (var i = 0; i < 6; i++)
            {
                reqdSignals.Add(Guid.Empty);
            }

            return new TZCalMatrix(mat, reqdSignals, pts, calResultsType);
        }

        /// <summary>
        /// The dump.
        /// </summary>
        /// <param name="T1">
        /// The lower temperature.
        /// </param>
        /// <param name="T2">
        /// The upper temperature.
        /// </param>
        public void Dump(double T1, double T2)
        {
            for (var i = 0; i < this.RowCount; i++)
            {
                var tempVal = this[i, iTemp];
                // Writes only rows strictly between T1 and T2, and only columns 0 to 8.
                if (!(tempVal > T1 && tempVal < T2))
                {
                    continue;
                }

                for (var j = 0; j <= 8; j++)
                {
                    Trace.Write(this[i, j].ToString("G5") + " ");
                }

                Trace.WriteLine(string.Empty);
            }
        }

        /// <summary>
        /// The calc signals.
        /// </summary>
        public void CalcSignals()
        {
            for (var i = 0; i < this.RowCount; i++)
            {
                // Divides both deltaT columns by the Seebeck coefficient at that row's
                // temperature, giving columns 5 and 6.
                var seebeck = ThermalUtils.SeebeckCoeff(this[i, iTemp]);
                this[i, iDeltaTDeg] = this[i, iDeltaT] / seebeck;
                this[i, iDeltaTZDeg] = this[i, iDeltaTZ] / seebeck;
            }

            var spline = new CubicSpline(this, iTime, iTemp);
            this.CopyColumnFrom(iDTdt, spline.Derivatives);

            // iDeltaTDeg is column 5, the deltaT in degrees, so column 8 holds its time derivative.
            spline = new CubicSpline(this, iTime, iDeltaTDeg);
            this.CopyColumnFrom(iDDtdt, spline.Derivatives);

            for (var i = 0; i < this.RowCount; i++)
            {
                // Column 9 is the reference temperature: sample temperature minus deltaT in
                // degrees. It must come after column 5 is filled.
                this[i, iTref] = this[i, iTemp] - this[i, iDeltaTDeg];
            }

            spline = new CubicSpline(this, iTime, iTref);
            this.CopyColumnFrom(iDTrefdt, spline.Derivatives);
        }
        /// <summary>
        /// The get ramp rate.
        /// </summary>
        /// <param name="tempMin">
        /// The temperature min.
        /// </param>
        /// <param name="tempMax">
        /// The temperature max.
        /// </param>
        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        public double GetRampRate(double tempMin, double tempMax)
        {
            var t0 = double.NaN;
            var t1 = double.NaN;
            var time0 = double.NaN;
            for (var i = 0; i < this.RowCount; i++)
            {
                // Uses the first row above tempMin and the last row below tempMax. Both bounds are
                // exclusive.
                if (!(this[i, iTemp] > tempMin))
                {
                    continue;
                }

                t0 = this[i, iTemp];
                break;
            }

            for (var i = this.RowCount - 1; i >= 0; i--)
            {
                if (!(this[i, iTemp] < tempMax))
                {
                    continue;
                }

                t1 = this[i, iTemp];
                break;
            }

            if (!double.IsNaN(t0) && !double.IsNaN(t1))
            {
                time0 = this.LinearInterpolate(iTemp, iTime, t0, false);
                var diffTime = this.LinearInterpolate(iTemp, iTime, t1, false) - time0;
                // A near-zero time span returns NaN rather than dividing by it.
                if (!diffTime.NotZeroish())
                {
                    return double.NaN;
                }

                // The result is degrees per second of time, e.g. 100 to 200 over 600 s gives about
                // 0.167.
                return (t1 - t0) / diffTime;
            }

            return double.NaN;
        }
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TZCalMatrix"/> class.
        /// </summary>
        public TZCalMatrix()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TZCalMatrix"/> class.
        /// </summary>
        /// <param name="rm">
        /// The rm.
        /// </param>
        /// <param name="signalList">
        /// The signal list.
        /// </param>
        /// <param name="pts">
        /// The pts.
        /// </param>
        /// <param name="type">
        /// The type in calibration mode being used
        /// </param>
        public TZCalMatrix(ResultsMatrix rm, List<Guid> signalList, int pts, CalResultsType type)
            : base(rm, signalList, pts)
        {
            this.ResultsType = type;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the calibration type
        /// </summary>
        public CalResultsType ResultsType { get; set; }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.CommonComponents.Analysis;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms.Tzero;
using CalroVex.Mercury.General;
using Xunit;

namespace CalroVex.InstrumentTriosMercuryDSC.Tests
{
    /// <summary>
    /// T-zero calibration math on made-up runs. A run is a ramp whose temperature is linear in time and whose
    /// deltaT signals are (a + b t) times the Seebeck coefficient, so every derived column is a straight line
    /// and its value is known by hand.
    /// </summary>
    public class TZeroMathTests
    {
        private const uint Equilibrate = 0x30001, Ramp = 0x30006, Isothermal = 0x30004;

        // TZCalMatrix columns (its index constants are internal)
        private const int iTime = 0, iTemp = 1, iTZTemp = 4, iDeltaTDeg = 5, iDeltaTZDeg = 6, iDTdt = 7, iDDtdt = 8, iTref = 9, iDTrefdt = 10;

        /// <summary>One zone per segment, tagged by a SGMT record as the run path does, then its points.</summary>
        private static ResultsFileMercuryDSC RunFile(params (uint Id, Func<int, Dictionary<Guid, double>> Point, int Count)[] segments)
        {
            var rf = new ResultsFileMercuryDSC();
            for (var s = 0; s < segments.Length; s++)
            {
                var zone = rf.AddZone(ProcedureType.Calibration, ResultsFile.AddDefaultVariables.Both);
                rf.AddRecord(new MercuryRecord("SGMT", BitConverter.GetBytes(segments[s].Id).Concat(BitConverter.GetBytes(s)).ToList()));
                for (var i = 0; i < segments[s].Count; i++)
                {
                    zone.AddPoint(segments[s].Point(i));
                }
            }

            return rf;
        }

        /// <summary>Ramp point i: time i*step s, temperature t0 + rate*time, deltaT = (a + b time) * Seebeck, deltaT0 = c * Seebeck.</summary>
        private static Func<int, Dictionary<Guid, double>> RampPoint(double step, double t0, double rate, double a, double b, double c)
        {
            return i =>
            {
                double time = i * step, temp = t0 + rate * time, see = ThermalUtils.SeebeckCoeff(temp);
                return new Dictionary<Guid, double>
                {
                    [VariableConstants.ExperimentTimeSeconds] = time,
                    [ThermalVariableConstants.SampleTCUnc] = temp,
                    [ThermalVariableConstants.DeltaTUncUVFilt] = (a + b * time) * see,
                    [ThermalVariableConstants.DeltaT0UncUVFilt] = c * see,
                    [ThermalVariableConstants.T0UncorrectedCFilt] = temp + 0.5
                };
            };
        }

        private static TZCalMatrix Matrix(ResultsFile rf, CalResultsType type)
        {
            var m = TZCalMatrix.BuildMatrix(rf, 500, type);
            m.CalcSignals();
            return m;
        }

        private static void Near(double expected, double actual, double relTol = 1e-7)
        {
            Assert.True(Math.Abs(actual - expected) <= relTol * Math.Max(1e-12, Math.Abs(expected)), $"expected {expected:R}, got {actual:R}");
        }

        [Fact]
        public void BuildMatrix_TakesTheRampZone_AndCalcSignalsFillsDerivedColumns()
        {
            // Equilibrate and isothermal zones around the ramp hold other data; only the ramp (0x30006) counts.
            var other = RampPoint(1, 300, 0, 9, 0, 9);
            var rf = RunFile((Equilibrate, other, 7), (Ramp, RampPoint(10, 30, 0.1, 0.2, 0.001, 0.05), 101), (Isothermal, other, 5));

            var m = Matrix(rf, CalResultsType.BaselineBare);

            Assert.Equal(CalResultsType.BaselineBare, m.ResultsType);
            Assert.Equal(101, m.RowCount);
            Assert.Equal(11, m.ColumnCount);
            for (var i = 0; i < m.RowCount; i++)
            {
                double time = 10 * i, temp = 30 + 0.1 * time, dtDeg = 0.2 + 0.001 * time;
                Near(time, m[i, iTime]);
                Near(temp, m[i, iTemp]);
                Near(temp + 0.5, m[i, iTZTemp]);
                Near(dtDeg, m[i, iDeltaTDeg]);      // deltaT / Seebeck
                Near(0.05, m[i, iDeltaTZDeg]);      // deltaT0 / Seebeck
                Near(0.1, m[i, iDTdt]);             // dT/dt
                Near(0.001, m[i, iDDtdt], 1e-5);    // d(deltaT deg)/dt
                Near(temp - dtDeg, m[i, iTref]);    // reference temperature
                Near(0.099, m[i, iDTrefdt]);        // d(Tref)/dt
            }
        }

        /// <summary>
        /// Baseline: 0.1 C/s, deltaT deg 0.2 + 0.001 t, deltaT0 deg 0.05. Sapphire: 0.125 C/s, deltaT deg 0.5 + 0.002 t,
        /// deltaT0 deg 0.3. Both cover 30..130 C in 1 C rows; the table starts at the baseline's second row (31 C).
        /// </summary>
        private static TZCalResults Results(double sampleMass, double refMass)
        {
            var baseMat = Matrix(RunFile((Ramp, RampPoint(10, 30, 0.1, 0.2, 0.001, 0.05), 101)), CalResultsType.BaselineBare);
            var saphMat = Matrix(RunFile((Ramp, RampPoint(8, 30, 0.125, 0.5, 0.002, 0.3), 101)), CalResultsType.SapphireBare);
            return new TZCalResults(99, sampleMass, refMass, baseMat, saphMat);
        }

        [Fact]
        public void TZCalResults_BaselineAndSapphire_GiveResistancesCapacitancesAndRampRate()
        {
            const double ms = 25e-6, mr = 20e-6;
            var r = Results(ms, mr);

            Assert.Equal(99, r.RowCount);
            for (var j = 0; j < r.RowCount; j++)
            {
                // Hand solution of the src formulas at T = 31 + j (columns 5..8 are linear, so interpolation is exact).
                double temp = 31 + j, cp = ThermalUtils.SapphireCp(temp);
                double baseTa = 0.2 + 0.01 * (temp - 30), saphTa = 0.5 + 0.016 * (temp - 30);
                double baseHk = 0.05 / 0.1;                                      // Hf / Ts
                double baseC = (0.05 + baseTa) / (0.1 - 0.001);                  // (Hf + Ta) / (Ts - Tr)
                double cs = ms * cp / (0.3 / (0.125 * baseHk) - 1);              // sample side: 0.3 / 0.0625 - 1 = 3.8
                double cr = mr * cp / ((0.3 + saphTa) / ((0.125 - 0.002) * baseC) - 1);
                Near(temp, r[j, TZCalResults.iTemp]);
                Near(cs, r[j, TZCalResults.iCs]);
                Near(baseHk / cs, r[j, TZCalResults.iRs]);
                Near(cr, r[j, TZCalResults.iCr], 1e-5);
                Near(baseC / cr, r[j, TZCalResults.iRr], 1e-5);
            }

            // Ramp rates over 31..130 C (first row above, last row below): 0.1 and 0.125 C/s, averaged.
            Near(0.1125, r.RampRate);
        }

        [Fact]
        public void TZCalResults_SapphireStartingAboveTheBaseline_StartsAtTheSapphiresFirstTemperature()
        {
            var baseMat = Matrix(RunFile((Ramp, RampPoint(10, 30, 0.1, 0.2, 0.001, 0.05), 101)), CalResultsType.BaselineBare);
            var saphMat = Matrix(RunFile((Ramp, RampPoint(8, 40, 0.125, 0.5, 0.002, 0.3), 81)), CalResultsType.SapphireBare);

            // Shared range 40..120 C: no row lies below the sapphire data.
            Near(40, new TZCalResults(80, 25e-6, 20e-6, baseMat, saphMat)[0, TZCalResults.iTemp]);
        }

        [Theory]
        [InlineData(80, 160, true)]   // window 40..58 C: rows 9..26 are fitted, rows 0..8 replaced
        [InlineData(0, 160, false)]   // no offset: table untouched
        [InlineData(80, 0, false)]    // no width: table untouched
        public void ExtrapolateAwayHook_ReplacesRowsBeforeTheFitWindowWithTheFittedLine(double timeOff, double timeWidth, bool replaced)
        {
            var r = Results(25e-6, 20e-6);
            Func<double, double> line = t => 2 + 0.05 * t;
            var before = new double[r.RowCount];
            var other = new double[r.RowCount];
            for (var i = 0; i < r.RowCount; i++)
            {
                var t = r[i, TZCalResults.iTemp];
                // a hook at the start, the line in the window, a curve after it
                r[i, TZCalResults.iCr] = before[i] = i < 9 ? 100 + i * i : i < 27 ? line(t) : line(t) + 0.01 * (t - 57) * (t - 57);
                other[i] = r[i, TZCalResults.iCs];
            }

            r.ExtrapolateAwayHook(timeOff, timeWidth, TZCalResults.iCr);

            Near(0.1125, r.RampRate);
            for (var i = 0; i < r.RowCount; i++)
            {
                Near(replaced && i < 9 ? line(r[i, TZCalResults.iTemp]) : before[i], r[i, TZCalResults.iCr], 1e-9);
                Assert.Equal(other[i], r[i, TZCalResults.iCs]);
            }
        }

        [Theory]
        [InlineData(40, 60)]  // flat run inside the window
        [InlineData(60, 80)]  // no row inside the window
        public void GetRampRate_FlatTemperature_IsNaN(double tempMin, double tempMax)
        {
            var m = Matrix(RunFile((Ramp, RampPoint(10, 50, 0, 0.2, 0, 0.05), 50)), CalResultsType.BaselineBare);

            Assert.True(double.IsNaN(m.GetRampRate(tempMin, tempMax)));
        }
    }
}

using System;
using System.Linq;
using CalroVex.CommonComponents.Analysis.ThermalTransforms;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonNotificationService;
using Xunit;

namespace CalroVex.InstrumentTriosMercuryDSC.Tests
{
    /// <summary>Auto-calibration sequences as the execution service drives them: run, then ContinueSequence.</summary>
    public class AutoCalTests
    {
        [Theory]
        [InlineData(CalibrationTypes.TZero)]
        [InlineData(CalibrationTypes.T1)]
        public void AutoCalibrationAnalysesAndAppliesAfterItsLastRun(CalibrationTypes calibration)
        {
            var host = new TestHost();
            var guid = Guid.NewGuid();
            var queue = host.Instrument.TheExecutionService;
            // A TZero sequence needs the two tests from NewTZeroPair, and a T1 sequence a single
            // INITT1 test; every test carries the same GUID.
            var tests = calibration == CalibrationTypes.TZero ? host.NewTZeroPair(guid)
                : new[] { host.NewTest(MercuryProcedureType.INITT1, autoCal: guid) };
            foreach (var test in tests)
                queue.PushTest(test, MercuryTestStatus.RunningQueue);

            foreach (var test in tests)
            {
                // This is checked before every run, including the second run of a TZero pair, so
                // the first ContinueSequence of the pair must not apply anything yet.
                Assert.Empty(host.Device.DscCortex.Calibrations);
                Assert.Same(test, queue.StartNext());
                if (calibration == CalibrationTypes.TZero)
                    host.RunTZero(test);
                else
                    host.RunT1Baseline(test);
                Assert.True(host.Instrument.ContinueSequence(test));
            }

            // Exactly one calibration type is held, the one under test.
            Assert.Equal(new[] { calibration }, host.Device.DscCortex.Calibrations.Keys.ToArray());
            var applied = host.Device.DscCortex.GetCalibration(calibration);
            // TZero is checked as a ratio, with Rs at table row 250 within 0.001 of TestHost.Rs;
            // T1 is checked on its slope to five decimals.
            if (applied is DSCCmdGetTZeroCalibrationResponse tzero)
                Assert.Equal(1, tzero.TZeroCoefficientsTable[250].Rs / TestHost.Rs, 3);
            else
                Assert.Equal(TestHost.T1SlopeUv, ((DSCCmdGetT1CalibrationResponse)applied).Slope, 5);
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(2, false)]
        public void TemperatureAutoCalibrationAppliesThenValidatesItsVerificationRun(double verifyOffset, bool passes)
        {
            var host = new TestHost();
            var guid = Guid.NewGuid();
            var queue = host.Instrument.TheExecutionService;
            var indium = host.Instrument.DefaultTemperatureKCellStandards.First(s => s.Standard == DefaultStandardsEnum.Indium);
            // The calibration run and two verification runs, temperature then enthalpy, share one
            // GUID and the indium standard, and are queued in that order.
            var tests = new[] { MercuryProcedureType.DscTemperatureCalibration, MercuryProcedureType.MeasureTemperature, MercuryProcedureType.MeasureEnthalpy }
                .Select(type => host.NewTest(type, TestHost.IndiumMg, standard: indium, autoCal: guid)).ToArray();
            foreach (var test in tests)
                queue.PushTest(test, MercuryTestStatus.RunningQueue);

            // The uncalibrated cell reads the melt high; the calibrated one (verification) reads the standard + verifyOffset.
            Assert.Same(tests[0], queue.StartNext());
            // The first run melts at the raw onset, so the applied temperature table maps that
            // measured onset to the standard's user temperature.
            host.Run(tests[0], Melt(TestHost.IndiumOnset, TestHost.IndiumEnthalpy));
            Assert.True(host.Instrument.ContinueSequence(tests[0]));
            // Single() requires exactly one table row, one for the single standard used.
            var table = ((DSCCmdGetTemperatureCalibrationResponse)host.Device.DscCortex.GetCalibration(CalibrationTypes.TempTransform)).TemperatureTableList.Single();
            Assert.Equal(TestHost.IndiumOnset, table.Measured, 2);
            Assert.Equal(indium.UserTemperature, table.Correct, 3);

            Assert.Same(tests[1], queue.StartNext());
            // The verification run melts at the standard's user temperature plus verifyOffset: 0
            // lands on the standard and passes, 2 degC misses it and fails.
            host.Run(tests[1], Melt(indium.UserTemperature + verifyOffset, indium.UserEnthalpy));
            Assert.True(host.Instrument.ContinueSequence(tests[1]));
            // A passed verification drops the verification runs still queued; a failed one (onset 2 degC off) leaves them.
            Assert.Equal(passes ? 0 : 1, queue.RunningQueue.Count);
            Assert.Contains(passes ? "[debug] Temp cal verification success" : "[debug] Temp cal verification analysis failed result = Fail_VisuallyVerifyResults",
                ((NotificationService)host.Instrument.TheNotificationService).Messages);
        }

        [Fact]
        public void HeatCapacityAutoCalibrationAppliesTheSapphireFactor()
        {
            var host = new TestHost();
            var queue = host.Instrument.TheExecutionService;
            var sapphire = host.Instrument.HeatCpStandardsList.First(s => s.Standard == DefaultStandardsEnum.Sapphire);
            var test = host.NewTest(MercuryProcedureType.MS_HEATCAP_MANUAL_EDIT, TestHost.CpSampleMg, standard: sapphire, autoCal: Guid.NewGuid());
            queue.PushTest(test, MercuryTestStatus.RunningQueue);

            // Sapphire (20 mg): equilibrate at 0 degC, ramp to 200 degC at 20 degC/min, isotherm; its direct Cp (J/K) reads 0.95 of the table.
            var table = new CpTempToCpStandard(sapphire.LowLimit, sapphire.HighLimit, sapphire.Temps, sapphire.CPs);
            // Each row holds the time, two temperatures and the measured direct Cp in J/K, which
            // is CpRatio × table specific Cp at that temperature × sample mass in grams (mg ×
            // 1e-3).
            Func<double, double, double[]> row = (t, temp) => new[] { t, temp, temp, TestHost.CpRatio * table.Cp(temp) * TestHost.CpSampleMg * 1e-3 };
            // The ramp has 1200 points 0.5 s apart, rising 1/6 degC per point: 0 to 199.83 degC
            // from t = 50 s, which is 20 degC/min. The isotherm then holds 200 degC from t = 650
            // s.
            var run = Run(MercuryProcedureType.MS_HEATCAP_MANUAL_EDIT,
                new[] { DSCSignalIds.KEY_EXPT_APP_TIME, DSCSignalIds.KEY_TC, DSCSignalIds.KEY_SAMPLEPANTC, DSCSignalIds.KEY_DIRECTHEATCAPACITY_UNC },
                (0x30001, 100, i => row(0.5 * i, 0)), (0x30006, 1200, i => row(50 + 0.5 * i, i / 6.0)), (0x30004, 100, i => row(650 + 0.5 * i, 200)));
            Assert.Same(test, queue.StartNext());
            host.Run(test, run);
            Assert.True(host.Instrument.ContinueSequence(test));

            var applied = (DSCCmdGetHeatCapacityCalibrationResponse)host.Device.DscCortex.GetCalibration(CalibrationTypes.DirectCp);
            Assert.Equal(new[] { CalibrationTypes.DirectCp }, host.Device.DscCortex.Calibrations.Keys.ToArray());
            // Known over measured Cp from 10 degC above the equilibrate to the end of the ramp.
            Assert.InRange(applied.HeatCapacityTable.First().Temp, 10, 10.5);
            Assert.InRange(applied.HeatCapacityTable.Last().Temp, 199, 200);
            // The factor is known over measured Cp, so every row gives the inverse of CpRatio.
            Assert.All(applied.HeatCapacityTable, r => Assert.Equal(1 / TestHost.CpRatio, r.Cp, 3));
        }

        /// <summary>
        /// Indium (5 mg) equilibrated at 140 degC, then heated at 10 degC/min, melting at onset (degC) with enthalpy (J/g):
        /// the heat flow (W) rises for 1 degC, then decays with a 3 s time constant; the same on the calibrated and raw signals.
        /// </summary>
        private static PreparedRun Melt(double onset, double enthalpy)
        {
            const double rate = 10 / 60.0, tau = 3;
            // k makes the peak's area equal the melt energy, enthalpy (J/g) × mass (g). The 1 degC
            // rise lasts 1/rate = 6 s and adds k/(2·rate) = 3k, and the decay adds k·tau = 3k, so
            // k = energy / 6. peak is the time the temperature reaches onset + 1; an onset of 157
            // degC gives 17 × 6 = 102 s.
            double k = enthalpy * TestHost.IndiumMg * 1e-3 / (1 / (2 * rate) + tau), peak = (onset + 1 - 140) / rate;
            Func<double, double[]> row = t =>
            {
                // Zero below the onset, then a linear rise of k per degC that reaches k at the
                // peak, then an exponential decay from k, so the curve has no jump at the peak.
                double temp = 140 + rate * t, w = temp < onset ? 0 : t <= peak ? k * (temp - onset) : k * Math.Exp(-(t - peak) / tau);
                // The values follow the column order below: time, then the same temperature in
                // three columns, then the same heat flow in four.
                return new[] { t, temp, temp, temp, w, w, w, w };
            };
            // Every run is labelled DscTemperatureCalibration, even when fed to a verification
            // test. There are 100 points frozen at t = 0 (140 degC), then 2100 points 0.1 s apart,
            // covering 0 to 209.9 s and 140 to about 174.98 degC.
            return Run(MercuryProcedureType.DscTemperatureCalibration, new[]
                {
                    DSCSignalIds.KEY_EXPT_APP_TIME, DSCSignalIds.KEY_TC, DSCSignalIds.KEY_SAMPLE_UNC_CALIB, DSCSignalIds.KEY_SAMPLE_PAN_UNC_CALIB,
                    DSCSignalIds.KEY_HEATFLOW, DSCSignalIds.KEY_HEAT_FLOW_T4P_FILT, DSCSignalIds.KEY_HEATFLOWT4FILT, DSCSignalIds.KEY_HEATFLOWT1FILT
                }, (0x30001, 100, i => row(0)), (0x30006, 2100, i => row(0.1 * i)));
        }

        /// <summary>A prepared run of the template on the T4P heat flow: segments (id, points, row of the columns' values).</summary>
        private static PreparedRun Run(MercuryProcedureType template, DSCSignalIds[] columns, params (uint Id, int Points, Func<int, double[]> Row)[] segments)
        {
            // TestType and Template are both set to the given template.
            var run = new PreparedRun { TestType = template, Template = template, HeatFlowType = MercuryHeatFlowType.T4P };
            foreach (var (id, points, row) in segments)
            {
                // Only id 0x30006 is labelled a ramp; every other id becomes an isothermal
                // segment.
                var segment = new PreparedSegment { Id = id, Type = id == 0x30006 ? "Ramp" : "Isothermal" };
                segment.Columns.AddRange(columns.Select(c => (int)c));
                // Row i comes from calling the segment's function with i running from 0 to points
                // − 1.
                segment.Rows.AddRange(Enumerable.Range(0, points).Select(row));
                run.Segments.Add(segment);
            }
            return run;
        }
    }
}

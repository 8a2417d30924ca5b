using System;
using System.Linq;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using Xunit;

namespace CalroVex.InstrumentTriosMercuryDSC.Tests
{
    /// <summary>Auto-calibration sequences as the execution service drives them: run, then ContinueSequence.</summary>
    public class AutoCalTests
    {
        [Theory]
        [InlineData(CalibrationTypes.DSC)]
        [InlineData(CalibrationTypes.T1)]
        public void AutoCalibrationAnalysesAndAppliesAfterItsLastRun(CalibrationTypes calibration)
        {
            var host = new TestHost();
            var guid = Guid.NewGuid();
            var queue = host.Instrument.TheExecutionService;
            var tests = calibration == CalibrationTypes.DSC ? host.NewTZeroPair(guid)
                : new[] { host.NewTest(MercuryProcedureType.INITT1, autoCal: guid) };
            foreach (var test in tests)
                queue.PushTest(test, MercuryTestStatus.RunningQueue);

            foreach (var test in tests)
            {
                Assert.Empty(host.Device.DscCortex.Calibrations);
                Assert.Same(test, queue.StartNext());
                if (calibration == CalibrationTypes.DSC)
                    host.RunTZero(test);
                else
                    host.RunT1Baseline(test);
                Assert.True(host.Instrument.ContinueSequence(test));
            }

            Assert.Equal(new[] { calibration }, host.Device.DscCortex.Calibrations.Keys.ToArray());
            var applied = host.Device.DscCortex.GetCalibration(calibration);
            if (applied is DSCCmdGetTZeroCalibrationResponse tzero)
                Assert.Equal(1, tzero.TZeroCoefficientsTable[250].Rs / TestHost.Rs, 3);
            else
                Assert.Equal(TestHost.T1SlopeUv, ((DSCCmdGetT1CalibrationResponse)applied).Slope, 5);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.Analysis;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentTriosMercuryDSC.CalibrationSummaryDsc;
using CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms;
using CalroVex.Mercury.General;
using CalroVex.Mercury.General.CalibrationSummary;
using CalroVex.Mercury.General.Transformations;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryDeviceSupport;
using CalroVex.PublicInterfaces.SystemIntegrity;
using CalroVex.ThermalCommon;
using CalroVex.ThermalCommon.Calibration;
using Xunit;

namespace CalroVex.InstrumentTriosMercuryDSC.Tests
{
    /// <summary>The calibration and verification transformations over runs made by the plug-in, and their summaries.</summary>
    public class CalibrationTests
    {
        [Theory]
        [InlineData("TZero", AutoCalResult.Not2Runs)]
        [InlineData("T1", AutoCalResult.TestObjectBadType)]
        [InlineData("Temperature", AutoCalResult.NonCalProcMissing)]
        [InlineData("HeatCap", AutoCalResult.ErrorDscOnly)]
        [InlineData("UserBaseline", null)]
        [InlineData("MfgBaseline", null)]
        [InlineData("MfgStability", null)]
        public void TransformationsAcceptTheirInputAndRefuseAWrongOne(string name, AutoCalResult? refusal)
        {
            var host = new TestHost(LoginLevel.Service);
            // The transformation type string is read by reflection from the
            // MercuryDscTransformationTypes field of the same name as the case.
            var type = (string)typeof(MercuryDscTransformationTypes).GetField(name).GetValue(null);
            ResultsFile[] right, wrong;
            var wrongLevel = LoginLevel.Service;
            switch (name)
            {
                case "TZero":
                    right = host.RunTZeroPair();
                    // Only the first run of the pair is given, which is refused as Not2Runs.
                    wrong = right.Take(1).ToArray();
                    break;
                case "T1":
                    right = new[] { host.RunT1Baseline() };
                    wrong = new[] { host.RunIndium() };
                    break;
                case "Temperature":
                    right = new[] { host.RunIndium() };
                    wrong = new[] { host.RunT1Baseline() };
                    break;
                case "HeatCap":
                    right = new[] { host.RunHeatCapacity(MercuryProcedureType.MS_HEATCAP_MANUAL_EDIT) };
                    wrong = new[] { host.RunIndium() };
                    break;
                case "UserBaseline":
                    right = new[] { host.RunBaseline(MercuryProcedureType.BaselineVerification, MercuryProcedureType.BaselineVerification, 3) };
                    // Only the procedure types differ: a BaselineVerification run is accepted, a
                    // DscBaselineFast one is refused.
                    wrong = new[] { host.RunBaseline(MercuryProcedureType.DscBaselineFast, MercuryProcedureType.DscBaselineFast, 3) };
                    break;
                case "MfgBaseline":
                    // The same input serves both checks; the refusal comes only from lowering the
                    // user to Operator.
                    right = wrong = new[] { host.RunBaseline(MercuryProcedureType.TriosBaseline, MercuryProcedureType.DscBaselineFast, 3) };
                    wrongLevel = LoginLevel.Operator;
                    break;
                default:
                    right = new[] { host.RunBaseline(MercuryProcedureType.StabilityVerification, MercuryProcedureType.StabilityVerification, 3) };
                    // The two runs differ only in the last argument to RunBaseline.
                    wrong = new[] { host.RunBaseline(MercuryProcedureType.StabilityVerification, MercuryProcedureType.StabilityVerification, 2) };
                    break;
            }
            var transformation = AnalysisManager.Instance.GetTransformation(type);

            // The accepted input is checked at Service level, because the level is lowered only
            // afterwards and stays Service in every case but MfgBaseline.
            Assert.True(transformation.CanTransform(right.ToList()));
            host.App.UserLevel = wrongLevel;
            Assert.False(transformation.CanTransform(wrong.ToList()));
            // A reason is asserted for the four calibrations only; the three baseline cases give
            // none.
            if (refusal != null)
                Assert.Equal(refusal, ((IMercuryTransformationBase)transformation).LastResult);
        }

        [Theory]
        [InlineData(0.0, 1, "-pass")]
        [InlineData(1e-4, 2, "-fail")]
        public void ManufacturingBaselineJudgesTheDeviationFromTheBestFitLine(double bow, int result, string mark)
        {
            var host = new TestHost(LoginLevel.Service);
            // With no bow the deviation passes (result 1), and a bow of 1e-4 fails it (result 2).
            var output = host.Transform(MercuryDscTransformationTypes.MfgBaseline, host.RunManufacturingBaseline(bow)).Single();

            // The pass or fail summary is read from the last segment of the output file.
            var summary = output[output.Count - 1].Matrix;
            Assert.Equal("Deviation from best fit", summary.GetString(ThermalVariableConstants.BaselineVerification_TestName, 0));
            Assert.Equal(result, summary.GetInt(ThermalVariableConstants.BaselineVerification_TestResultT4, 0));
            Assert.Equal(result, summary.GetInt(ThermalVariableConstants.BaselineVerification_TestResultT4P, 0));
            // The verdict is also written into the output file name, as a suffix after
            // "-mbaseline".
            Assert.EndsWith("-mbaseline" + mark, output.FullFileName);
        }

        [Theory]
        [InlineData(LoginLevel.Operator, new[] { CalibrationTypes.TZero })]
        [InlineData(LoginLevel.Service, new[] { CalibrationTypes.T1, CalibrationTypes.TZero })]
        public void TZeroTransformGivesTheCellCoefficients(LoginLevel level, CalibrationTypes[] summaries)
        {
            var host = new TestHost(level);
            // An Operator gets only the TZero summary; Service also gets T1, which is listed
            // first.
            var analysis = (ResultsFileMercuryCalAnalysis)host.Transform(MercuryDscTransformationTypes.TZero, host.RunTZeroPair()).Single();

            var m = analysis[0].Matrix;
            Assert.Equal(500, m.PointCount);
            // Rows near both ends and the middle of the 500 are checked; Rr and Cr are held only
            // to two decimals of the ratio, Rs and Cs to three.
            foreach (int i in new[] { 10, 250, 490 })
            {
                Assert.Equal(1, m.GetDouble(ThermalVariableConstants.CoefficientRs, i) / TestHost.Rs, 3);
                Assert.Equal(1, m.GetDouble(ThermalVariableConstants.CoefficientCs, i) / TestHost.Cs, 3);
                Assert.Equal(1, m.GetDouble(ThermalVariableConstants.CoefficientRr, i) / TestHost.Rr, 2);
                Assert.Equal(1, m.GetDouble(ThermalVariableConstants.CoefficientCr, i) / TestHost.Cr, 2);
            }
            var scalars = analysis.ScalarPool.MainBucket;
            // The heating rate is in degC per second: 20/60, i.e. 20 degC/min.
            Assert.Equal(20 / 60.0, scalars[ScalarIds.HeatingRate].GetDouble(), 3);
            // The sample size is the mass in mg × 1e-6, i.e. kilograms.
            Assert.Equal(TestHost.SapphireSampleMg * 1e-6, scalars[ScalarIds.ThermalSampleSize].GetDouble(), 9);
            // The lower limit equals the temperature of the matrix's first row.
            Assert.Equal(m.GetDouble(VariableConstants.Temperature, 0), scalars[ThermalScalarIds.LowerTempLimit].GetDouble(), 6);

            Assert.Equal(summaries, analysis.AnalysisSummaries.Select(s => s.InstrumentResponse.CalibrationType).ToArray());
            // The last summary carries the full 500-row coefficient table sent to the instrument.
            var table = ((DSCCmdGetTZeroCalibrationResponse)analysis.AnalysisSummaries.Last().InstrumentResponse).TZeroCoefficientsTable;
            Assert.Equal(500, table.Count);
            Assert.Equal(1, table[250].Rs / TestHost.Rs, 3);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]     // the ramp is the second-to-last zone, as CanTransform checks, not zone 1
        public void T1TransformFitsTheBaselineLine(int isotherms)
        {
            var host = new TestHost();
            var analysis = (ResultsFileMercuryCalAnalysis)host.Transform(MercuryDscTransformationTypes.T1, host.RunT1Baseline(isotherms: isotherms)).Single();

            // Fit from point 1500 to point 2499 of the ramp (30 degC + t/3 at 10 Hz), deltaT in uV.
            var scalars = analysis.ScalarPool.MainBucket;
            Assert.Equal(80, scalars[ThermalScalarIds.LowerTempLimit].GetDouble(), 6);
            Assert.Equal(30 + 249.9 / 3, scalars[ThermalScalarIds.UpperTempLimit].GetDouble(), 6);
            Assert.Equal(TestHost.T1SlopeUv, scalars[ThermalScalarIds.DeltaTCalSlope].GetDouble(), 6);
            // The offset is the line's value at the 80 degC lower limit, 50 degC above 30. The
            // quadratic's constant term is the line carried down to 0 degC, 30 degC below 30. A is
            // zero because the data are a straight line.
            Assert.Equal(TestHost.T1OffsetUv + 50 * TestHost.T1SlopeUv, scalars[ThermalScalarIds.DeltaTCalOffset].GetDouble(), 6);
            Assert.Equal(0, scalars[ThermalScalarIds.T1QuadraticA].GetDouble(), 6);
            Assert.Equal(TestHost.T1OffsetUv - 30 * TestHost.T1SlopeUv, scalars[ThermalScalarIds.T1QuadraticC].GetDouble(), 4);
            Assert.Equal(4000, analysis[0].Matrix.PointCount);

            var t1 = (DSCCmdGetT1CalibrationResponse)analysis.AnalysisSummaries.Single().InstrumentResponse;
            Assert.Equal(TestHost.T1SlopeUv, t1.Slope, 5);
            // The initial temperature sent with the T1 response is the fit's lower limit.
            Assert.Equal(80, t1.InitTemp, 4);
        }

        [Fact]
        public void T1TransformDoesNotFitARampShorterThanItsTwoTrims()
        {
            var host = new TestHost();
            // 1600 points minus two trims of 1500 leaves nothing to fit.
            var scalars = host.Transform(MercuryDscTransformationTypes.T1, host.RunT1Baseline(rampPoints: 1600)).Single().ScalarPool.MainBucket;

            // 1500 points are trimmed off each end at the default sampling rate: no line, no crossed limits.
            Assert.Equal(0, scalars[ThermalScalarIds.DeltaTCalSlope].GetDouble());
            Assert.Equal(0, scalars[ThermalScalarIds.LowerTempLimit].GetDouble());
            Assert.Equal(0, scalars[ThermalScalarIds.UpperTempLimit].GetDouble());
        }

        [Fact]
        public void TemperatureSetGivesCellConstantAndTemperatureOffset()
        {
            var host = new TestHost();
            var analysis = (ResultsFileMercuryCalAnalysis)host.Transform(MercuryDscTransformationTypes.Temperature, host.RunIndium()).Single();

            // Per-standard analysis rows are kept in the result's metadata under "TempCalRows";
            // the single indium run gives exactly one row.
            var row = ((Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>>)analysis.MetadataEx["TempCalRows"])[DefaultStandardsEnum.Indium].Single();
            Assert.Equal(TestHost.IndiumOnset, row.TempMeasured[MercuryHeatFlowType.T4P].Float, 2);
            // The measured enthalpy may read up to 0.5% low or 0.1% high against the enthalpy the
            // run was built with.
            Assert.InRange(row.KCellMeasured[MercuryHeatFlowType.T4P].Float, TestHost.IndiumEnthalpy * 0.995, TestHost.IndiumEnthalpy * 1.001);
            Assert.Equal(140, analysis.ScalarPool.MainBucket[ThermalScalarIds.LowerTempLimit].GetDouble(), 6);
            Assert.Equal(2100, analysis[0].Matrix.PointCount);

            // One run yields two summaries: the cell constant first, then the temperature
            // transform.
            Assert.Equal(new[] { CalibrationTypes.KCell, CalibrationTypes.TempTransform },
                analysis.AnalysisSummaries.Select(s => s.InstrumentResponse.CalibrationType).ToArray());
            var kcell = (DSCCmdGetCellConstantCalibrationResponse)analysis.AnalysisSummaries[0].InstrumentResponse;
            // The cell constant sent for T4P is 28.71 divided by the measured enthalpy of the row.
            Assert.Equal(28.71 / row.KCellMeasured[MercuryHeatFlowType.T4P].Float, kcell.KcellEntry.KCellT4P, 4);
            var offset = ((DSCCmdGetTemperatureCalibrationResponse)analysis.AnalysisSummaries[1].InstrumentResponse).TemperatureTableList.Single();
            // The table pairs the fixed correct value 156.598 with the onset measured in the run.
            Assert.Equal(156.598, offset.Correct, 3);
            Assert.Equal(TestHost.IndiumOnset, offset.Measured, 2);
        }

        [Fact]
        public void TemperatureSetOverTwoStandardsInAnyOrderRecordsTheRangeOfBoth()
        {
            var host = new TestHost();
            // Tin is passed before indium, to show that input order does not change the recorded
            // range.
            var scalars = host.Transform(MercuryDscTransformationTypes.Temperature, host.RunMelt(DefaultStandardsEnum.Tin, 75), host.RunIndium())
                .Single().ScalarPool.MainBucket;

            Assert.Equal(140, scalars[ThermalScalarIds.LowerTempLimit].GetDouble(), 6);
            // The limits span both runs: 140 degC at the bottom and 215 + 209.9/6 ≈ 249.98 degC at
            // the top.
            Assert.Equal(215 + 209.9 / 6, scalars[ThermalScalarIds.UpperTempLimit].GetDouble(), 4);
        }

        [Theory]
        [InlineData(MercuryProcedureType.MS_HEATCAP_MANUAL_EDIT, CalibrationTypes.DirectCp)]
        [InlineData(MercuryProcedureType.MS_HEATCAP_MODULATED_EDIT, CalibrationTypes.RevCp)]
        public void HeatCapacityTransformGivesTheCalibrationFactor(MercuryProcedureType testType, CalibrationTypes summary)
        {
            var host = new TestHost();
            var analysis = (ResultsFileMercuryCalAnalysis)host.Transform(MercuryDscTransformationTypes.HeatCap, host.RunHeatCapacity(testType)).Single();

            // From 10 degC above the equilibrate (0 degC) to the end of the ramp (200 degC); measured Cp = 0.95 of the table.
            var m = analysis[0].Matrix;
            Assert.Equal(500, m.PointCount);
            foreach (int i in new[] { 5, 250, 495 })
                Assert.Equal(1 / TestHost.CpRatio, m.GetDouble(ThermalVariableConstants.HeatCapacityCalFactor, i), 3);
            // The limits follow the matrix: from 10 degC, within one ramp step, to the end of the
            // ramp, within 0.5 degC of 200.
            Assert.InRange(analysis.ScalarPool.MainBucket[ThermalScalarIds.LowerTempLimit].GetDouble(), 10, 10.2);
            Assert.InRange(analysis.ScalarPool.MainBucket[ThermalScalarIds.UpperTempLimit].GetDouble(), 199.5, 200);

            Assert.Equal(summary, analysis.AnalysisSummaries.Single().InstrumentResponse.CalibrationType);
        }

        [Theory]
        [InlineData("TZero")]
        [InlineData("Temperature")]
        [InlineData("HeatCap")]
        public void SummaryWrittenWithFastWriteReadsBackEqual(string name)
        {
            // Service level is used so the TZero case also round-trips the T1 summary.
            var host = new TestHost(LoginLevel.Service);
            var inputs = name == "TZero" ? host.RunTZeroPair()
                : name == "Temperature" ? new[] { host.RunIndium() } : new[] { host.RunHeatCapacity(MercuryProcedureType.MS_HEATCAP_MODULATED_EDIT) };
            var type = (string)typeof(MercuryDscTransformationTypes).GetField(name).GetValue(null);
            var analysis = (ResultsFileMercuryCalAnalysis)host.Transform(type, inputs).Single();

            Assert.NotEmpty(analysis.AnalysisSummaries);
            foreach (var summary in analysis.AnalysisSummaries)
            {
                var bytes = Write(summary);
                // The calibration type selects which summary class reads the bytes.
                var read = host.Instrument.ReadDerivedCalSummary(summary.InstrumentResponse.CalibrationType, new BinaryReader(new MemoryStream(bytes)));
                Assert.Equal(summary.GetType(), read.GetType());
                Assert.Equal(summary.InstrumentResponse.GUID, read.InstrumentResponse.GUID);
                // Writing the read summary again must give the same bytes, so nothing is lost or
                // reordered.
                Assert.Equal(bytes, Write(read));
            }
        }

        [Fact]
        public void SummaryClonesAverageTheirAppliedRunsAsTheOriginalsDo()
        {
            var host = new TestHost();
            var analysis = (ResultsFileMercuryCalAnalysis)host.Transform(MercuryDscTransformationTypes.Temperature, host.RunIndium()).Single();
            var kcell = (KcellCalData)analysis.AnalysisSummaries[0];
            var temperature = (TempCalData)analysis.AnalysisSummaries[1];

            // The clone must average its applied runs to the same T4P onset slope as the summary
            // it was cloned from.
            var kcellSlope = kcell.FillResponseWithAverageApplied().Single().OnsetSlope[MercuryHeatFlowType.T4P].Float;
            var kcellCopy = (KcellCalData)kcell.Clone();
            Assert.Equal(kcellSlope, kcellCopy.FillResponseWithAverageApplied().Single().OnsetSlope[MercuryHeatFlowType.T4P].Float);
            var temperatureSlope = temperature.FillResponseWithAverageApplied(MercuryHeatFlowType.T4P).Single().OnsetSlope[MercuryHeatFlowType.T4P].Float;
            var temperatureCopy = (TempCalData)temperature.Clone();
            Assert.Equal(temperatureSlope, temperatureCopy.FillResponseWithAverageApplied(MercuryHeatFlowType.T4P).Single().OnsetSlope[MercuryHeatFlowType.T4P].Float);

            // Summaries made for review hold no input table until they are read.
            Assert.Null(((TempCalData)new TempCalData(host.Device, host.Instrument.TheTestService).Clone()).TemperatureKCellInputAnalysis);
            Assert.Null(((KcellCalData)new KcellCalData(host.Device, host.Instrument.TheTestService).Clone()).KCellInputAnalysis);
        }

        [Fact]
        public void HeatCapacitySummaryWithoutAStandardClonesAndIsWrittenWithTheUnknownOne()
        {
            var host = new TestHost();
            var summary = (CpCalData)((ResultsFileMercuryCalAnalysis)host.Transform(MercuryDscTransformationTypes.HeatCap,
                host.RunHeatCapacity(MercuryProcedureType.MS_HEATCAP_MANUAL_EDIT)).Single()).AnalysisSummaries.Single();
            summary.SelectedStandard = null;    // as made from a run whose standard is no heat-capacity standard

            // Cloning keeps the missing standard as null.
            Assert.Null(((CpCalData)summary.Clone()).SelectedStandard);
            var read = (CpCalData)host.Instrument.ReadDerivedCalSummary(CalibrationTypes.DirectCp, new BinaryReader(new MemoryStream(Write(summary))));
            // Writing turns the missing standard into the Unknown one, so a read summary always
            // has a standard.
            Assert.Equal(DefaultStandardsEnum.Unknown, read.SelectedStandard.Standard);
            Assert.Equal(summary.InstrumentResponse.GUID, read.InstrumentResponse.GUID);
        }

        [Fact]
        public void MultiSampleSummaryKeepsItsLayoutThroughCloneAndFastWrite()
        {
            var host = new TestHost();
            // The device is switched to multi-sample before the multi-sample heat-capacity table
            // is applied, so the instrument reports that layout.
            host.Device.IsMultiSample = true;
            host.Device.ApplyCalibration(new DSCCmdGetMultiSampleHeatCapacityCalibrationResponse
            {
                HeatCapacityTable = new List<MultiSampleHeatCapacityValues> { new MultiSampleHeatCapacityValues(50, 1.01f, 1.02f, 1.03f) },
                HeatCapacityTableRows = 1
            });

            // The summary is built from the instrument's own calibration and then cloned, and the
            // clone must keep the multi-sample flag.
            var copy = (DscCalData)((DscCalData)host.Instrument.CreateCalSummaryFromInstrument(CalibrationTypes.DirectCp)).Clone();
            Assert.True(copy.IsMultiSample);
            var bytes = Write(copy);
            // The device flag is cleared before reading, so the multi-sample layout of the read
            // summary must come from the bytes.
            host.Device.IsMultiSample = false;
            var read = (DscCalData)host.Instrument.ReadDerivedCalSummary(CalibrationTypes.DirectCp, new BinaryReader(new MemoryStream(bytes)));
            Assert.True(read.IsMultiSample);
            // CpB is the middle of the three values in the applied row.
            Assert.Equal(1.02f, ((DSCCmdGetMultiSampleHeatCapacityCalibrationResponse)read.InstrumentResponse).HeatCapacityTable.Single().CpB);
            Assert.Equal(bytes, Write(read));
        }

        [Theory]
        [InlineData(LoginLevel.Operator, new[] { CalibrationTypes.TZero })]
        [InlineData(LoginLevel.Admin, new[] { CalibrationTypes.T1, CalibrationTypes.TZero })]
        public void ApplyCalibrationSendsTheSummariesAllowedToTheUser(LoginLevel level, CalibrationTypes[] applied)
        {
            var host = new TestHost(LoginLevel.Service);
            // Summaries are made at Service level, so both T1 and TZero exist before the level is
            // changed.
            var summaries = ((ResultsFileMercuryCalAnalysis)host.Transform(MercuryDscTransformationTypes.TZero, host.RunTZeroPair()).Single()).AnalysisSummaries;
            host.App.UserLevel = level;

            // Operator gets only TZero applied, and Admin gets both; summaries above the user's
            // level are skipped, not refused, since the call still returns true.
            Assert.True(host.Instrument.ApplyCalibration(summaries));
            // Both sides are sorted so the check ignores the order of application.
            Assert.Equal(applied.OrderBy(t => t), host.Device.DscCortex.Calibrations.Keys.OrderBy(t => t));
            foreach (var summary in summaries.Where(s => applied.Contains(s.InstrumentResponse.CalibrationType)))
            {
                // The instrument's copy differs only by the time it was applied.
                var back = (MercuryCalibrationResponse)host.Instrument.CreateCalSummaryFromInstrument(summary.InstrumentResponse.CalibrationType).InstrumentResponse;
                var sent = (MercuryCalibrationResponse)summary.InstrumentResponse;
                Assert.NotEqual(sent.TimeApplied, back.TimeApplied);
                // The sent time is copied onto the instrument's copy so the binary comparison
                // tests everything else.
                back.TimeApplied = sent.TimeApplied;
                Assert.Equal(sent.ToBinary(), back.ToBinary());
            }
        }

        /// <summary>
        /// Serialises a summary with FastWrite into a memory stream, passing null as the second
        /// argument, and returns the bytes.
        /// </summary>
        private static byte[] Write(ICalibrationSummaryBase summary)
        {
            var stream = new MemoryStream();
            summary.FastWrite(new BinaryWriter(stream), null);
            return stream.ToArray();
        }
    }
}

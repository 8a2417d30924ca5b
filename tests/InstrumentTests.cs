/*
 * Exercises the DSC plug-in instrument through a TestHost that each test builds for itself. One
 * test checks the transformations registered in the global AnalysisManager.Instance and the
 * variables mapped to DSC signals. Another runs a baseline procedure and checks that the
 * instrument and its results file hold the same preamble and epilogue objects. The remaining two
 * check the names in the extra-signal list and drive the T-zero menu item through two different
 * document selections. The only state shared between tests is the AnalysisManager singleton that
 * the first test queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.AppCommonContainer;
using CalroVex.CommonComponents.Analysis;
using CalroVex.CommonComponents.Analysis.ThermalTransforms;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms;
using CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms.Tzero;
using CalroVex.Mercury.General;
using CalroVex.Utils;
using Xunit;

namespace CalroVex.InstrumentTriosMercuryDSC.Tests
{
    /// <summary>The plug-in instrument as the host creates it: registrations, run path, signal list, menu states.</summary>
    public class InstrumentTests
    {
        [Fact]
        public void ConstructionRegistersTheTransformationsAndTheDscSignals()
        {
            // The transformation checks below query the global AnalysisManager.Instance, not the
            // host. They pass only if constructing the host has already registered each key.
            var host = new TestHost();

            // Each transformation key maps to the exact type expected back. The last key is a
            // literal string rather than a MercuryDscTransformationTypes constant.
            var transformations = new Dictionary<string, Type>
            {
                [MercuryDscTransformationTypes.MfgBaseline] = typeof(BaselineVerificationManufacturingTransformation),
                [MercuryDscTransformationTypes.UserBaseline] = typeof(BaselineVerificationUserTransformation),
                [MercuryDscTransformationTypes.MfgStability] = typeof(StabilityVerificationManufacturingTransformation),
                [MercuryDscTransformationTypes.T1] = typeof(MercuryT1Transformation),
                [MercuryDscTransformationTypes.TZero] = typeof(MercuryTZeroTransformation),
                [MercuryDscTransformationTypes.Temperature] = typeof(MercuryTempCalSetTransformationDsc),
                [MercuryDscTransformationTypes.HeatCap] = typeof(MercuryHeatCapCalTransformation),
                ["HeatCapacityThreeRunsTransformation"] = typeof(HeatCapacityThreeRunsTransformation),
            };
            // Assert.IsType requires the exact runtime type, so a subclass registered under one of
            // these keys would fail the check.
            foreach (var pair in transformations)
                Assert.IsType(pair.Value, AnalysisManager.Instance.GetTransformation(pair.Key));

            var signals = host.Instrument.TheSignalsService;
            // A signal is looked up by instrument type plus the integer value of its DSCSignalIds
            // member. Each check compares only the Id of the signal's display variable.
            Assert.Equal(VariableConstants.Temperature, signals.Get(MercuryInstrumentTypes.DSC, (int)DSCSignalIds.KEY_TC).VariableDisplay.Id);
            Assert.Equal(VariableConstants.HeatFlow, signals.Get(MercuryInstrumentTypes.DSC, (int)DSCSignalIds.KEY_HEATFLOW).VariableDisplay.Id);
            Assert.Equal(ThermalVariableConstants.DeltaT0UncUVFilt,
                signals.Get(MercuryInstrumentTypes.DSC, (int)DSCSignalIds.KEY_MDSC_DELTAT0UNCUVFILT).VariableDisplay.Id);
            // Both sequences are sorted before comparing, so only membership counts, duplicates
            // included. AllKnownSignals must list exactly the DSC keys of the signal service, no
            // more and no fewer.
            Assert.Equal(signals.Keys(MercuryInstrumentTypes.DSC).OrderBy(k => k), host.Instrument.AllKnownSignals().OrderBy(k => k));
        }

        [Fact]
        public void RunTestLeavesTheRunsPreambleAndEpilogue()
        {
            var host = new TestHost();
            host.RunBaseline(MercuryProcedureType.BaselineVerification, MercuryProcedureType.BaselineVerification, 3);

            // The cast throws InvalidCastException if the run left a results object of another
            // type, so the test errors instead of failing an assertion.
            var results = (ResultsFileMercury)host.Instrument.Results;
            // Assert.Same checks reference identity. The instrument must hold the very objects
            // that the results file holds.
            Assert.Same(results.ProcedurePreamble, host.Instrument.ProcedurePreamble);
            Assert.Same(results.ProcedureEpilogue, host.Instrument.ProcedureEpilogue);
            Assert.IsType<MercuryProcedureEpilogue>(host.Instrument.ProcedureEpilogue);
        }

        [Fact]
        public void ExtraSignalListNamesEachSignalForNormalUsers()
        {
            var host = new TestHost();

            // The false argument selects the list for users without elevated rights, as the test
            // name states.
            var list = host.Instrument.ExtraSignalList(false);
            Assert.Equal(nameof(DSCSignalIds.KEY_SAMPLEPANTC), list[(int)DSCSignalIds.KEY_SAMPLEPANTC]);
            // Each value must equal its key cast to DSCSignalIds and rendered by ToString. A key
            // outside the enum would render as a bare number and fail.
            Assert.All(list, pair => Assert.Equal(((DSCSignalIds)pair.Key).ToString(), pair.Value));
        }

        [Fact]
        public void TZeroMenuItemIsEnabledForABaselineAndSapphirePair()
        {
            var host = new TestHost();
            // The runs from RunTZeroPair are mapped to their documents so they can be selected
            // through the document manager.
            var pair = host.RunTZeroPair().Select(DocumentManager.DocOf).ToList();
            var item = new MenuItemWrapper("ResultsManagerTZeroCalibrationTransformation");

            host.Documents.Select(pair);
            // The return value is expected to be true for this item. With both documents of the
            // pair selected, the item must also end up enabled and visible.
            Assert.True(host.Instrument.TweakMenuItem(item));
            Assert.True(item.Enabled && item.Visible);

            // Selecting only the first document must leave the item both disabled and hidden. The
            // return value is not checked for this selection.
            host.Documents.Select(pair.Take(1));
            host.Instrument.TweakMenuItem(item);
            Assert.False(item.Enabled || item.Visible);
        }
    }
}

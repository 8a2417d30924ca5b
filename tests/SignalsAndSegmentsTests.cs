/*
 * Tests the DSC signal-to-variable registrations, the FEP segment factory and the file-name token
 * helper. Host installs an application object and a Unity-backed service locator, and returns the
 * SignalsService it built, so the registration tests read back exactly what the static populate
 * call wrote. The segment tests build the factories directly and need no host. The token test only
 * swaps MainApp.App. xUnit builds a new instance for each test, so the fields capture the host
 * state first and Dispose puts it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercury;
using CalroVex.InstrumentMercuryTypes.Segments;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP.Segments;
using CalroVex.InstrumentSupport;
using CalroVex.Mercury.General;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonPublicInterfaces;
using CalroVex.PublicInterfaces.SystemIntegrity;
using CalroVex.Utils;
using CommonServiceLocator;
using Unity;
using Xunit;

namespace CalroVex.InstrumentTriosMercuryDSC.Tests
{
    /// <summary>
    /// The DSC signal registrations, the FEP segment factory and the file-name tokens. The host's application
    /// object and service locator are replaced per test and put back afterwards.
    /// </summary>
    public class SignalsAndSegmentsTests : IDisposable
    {
        /// <summary>
        /// Captured when the instance is constructed, which is before the test body changes
        /// MainApp.App.
        /// </summary>
        private readonly IMainApp _savedApp = MainApp.App;
        /// <summary>
        /// Null when no locator provider has been set yet; Dispose then installs a provider that
        /// returns null.
        /// </summary>
        private readonly IServiceLocator _savedLocator = ServiceLocator.IsLocationProviderSet ? ServiceLocator.Current : null;

        public void Dispose()
        {
            MainApp.App = _savedApp;
            // The restored provider hands back the saved locator, null included, rather than
            // building a new one.
            var locator = _savedLocator;
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        /// <summary>A host whose locator serves the Mercury services, with a fresh signals service unless left out.</summary>
        private static SignalsService Host(IMainApp app, bool signalsServiceInLocator = true)
        {
            // Set before the container is built. The theory below shows that populating against an
            // application that isn't an IVariablesApp registers nothing.
            MainApp.App = app;
            // Created even when it is kept out of the locator, so the caller can still check that
            // it stayed empty.
            var signals = new SignalsService();
            var container = new UnityContainer();
            container.RegisterInstance<IApplicationService>(new ApplicationService());
            if (signalsServiceInLocator)
            {
                container.RegisterInstance<ISignalsService>(signals);
            }

            // Each call to the provider wraps the same container, so every lookup sees the same
            // registered instances.
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));
            return signals;
        }

        /// <summary>
        /// Reads only the DscDtaMercury entries. Each key is a DSC signal id cast to int, and each
        /// value is the variable registered for it.
        /// </summary>
        private static List<KeyValuePair<int, IMercuryVariable>> Registrations(SignalsService signals) =>
            signals.GetEnumerator(MercuryInstrumentTypes.DscDtaMercury).ToList();

        [Fact]
        public void PopulateSignalToVariableDictionary_RegistersDscSignalsWithVariableUnitAndAssociations()
        {
            var signals = Host(new HostApp());

            DscSignalToVariableDictionary.PopulateSignalToVariableDictionary();

            // Keyed by instrument type and signal id, as the populate call registered it.
            var sampleUnc = signals.Get(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_UNC);
            Assert.Equal(ThermalVariableConstants.SampleTCUnc, sampleUnc.VariableDisplay.Id);
            Assert.Equal("°C", sampleUnc.Units);
            var a = Assert.IsType<DSCVariableAssociations>(sampleUnc.Associations);
            Assert.Equal(new List<InstrumentType> { InstrumentType.M3_DSC }, a.InstrumentTypes);
            Assert.Equal(new List<MercuryHeatFlowType> { MercuryHeatFlowType.Cp, MercuryHeatFlowType.Conventional }, a.HeatFlowType);
            Assert.Equal(new List<CalibrationTypes> { CalibrationTypes.None, CalibrationTypes.TempTransform }, a.CalibrationTypes);

            // the overload without a unit, and the default heat-flow modes
            var time = signals.Get(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_EXPT_APP_TIME);
            Assert.Equal(VariableConstants.ExperimentTimeSeconds, time.VariableDisplay.Id);
            Assert.Equal("", time.Units);
            var t = Assert.IsType<DSCVariableAssociations>(time.Associations);
            Assert.True(t.IsRequired);
            Assert.Equal(new List<MercuryHeatFlowType> { MercuryHeatFlowType.Standard, MercuryHeatFlowType.FastStatic, MercuryHeatFlowType.FastDynamic, MercuryHeatFlowType.FastStep }, t.HeatFlowType);

            var flange = signals.Get(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FLANGE_C).Associations;
            Assert.True(flange.IsRaw && flange.IsRequired && flange.IsServiceDiagnostic && !flange.NormalUserPermitted);
            Assert.Equal(MercuryNodeRole.Qsh, flange.Node);

            // the one signal registered without associations
            var deltaT0 = signals.Get(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTAT0UV);
            Assert.Equal(ThermalVariableConstants.DeltaT0UV, deltaT0.VariableDisplay.Id);
            Assert.Equal("µV", deltaT0.Units);
            Assert.Null(deltaT0.Associations);

            // the T0 reversing and non-reversing heat flows, as the T1 ones
            Assert.Equal(ThermalVariableConstants.Modulated_T0HeatFlowNonReversing,
                signals.Get(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_NONREVERSING_HEATCAP_PRESPECIFIED_COND).VariableDisplay.Id);
            Assert.Equal(ThermalVariableConstants.Modulated_T0ReversingHeatFlow,
                signals.Get(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_REVERSING_HEATCAP_PRESPECIFIED_COND).VariableDisplay.Id);

            // a run's DATA records reach every variable the T-zero calibration reads
            var variables = Registrations(signals).Select(r => r.Value.VariableDisplay.Id).ToList();
            // Assert.Single requires each variable to appear exactly once. A missing registration
            // fails, and so does a variable that two signals map to.
            Assert.All(new[]
            {
                VariableConstants.ExperimentTimeSeconds, ThermalVariableConstants.SampleTCUnc, ThermalVariableConstants.DeltaTUncUVFilt,
                ThermalVariableConstants.DeltaT0UncUVFilt, ThermalVariableConstants.T0UncorrectedCFilt
            }, v => Assert.Single(variables, v));
        }

        [Fact]
        public void PopulateSignalToVariableDictionary_EachSignalsAssociationsCarryItsOwnSignalId()
        {
            var signals = Host(new HostApp());

            DscSignalToVariableDictionary.PopulateSignalToVariableDictionary();

            // Signals registered without associations, such as KEY_DELTAT0UV, are skipped here.
            // Casting both ids back to DSCSignalIds makes any failure list readable signal names.
            var wrong = Registrations(signals).Where(r => r.Value.Associations != null && r.Value.Associations.SignalId != r.Key)
                .Select(r => $"{(DSCSignalIds)r.Key} carries {(DSCSignalIds)r.Value.Associations.SignalId}").ToList();
            Assert.Empty(wrong);
            // the four that once carried another signal's associations
            foreach (var id in new[] { DSCSignalIds.KEY_EXPERIMENTTC, DSCSignalIds.KEY_POWER_DELIVERED, DSCSignalIds.KEY_SAMPLE_HEAT_RATE, DSCSignalIds.KEY_AMPLITUDE_MDSC })
            {
                // Checks these four directly, so they are covered even though the filter above
                // also takes them in.
                Assert.Equal((int)id, signals.Get(MercuryInstrumentTypes.DscDtaMercury, (int)id).Associations.SignalId);
            }
        }

        [Theory]
        [InlineData(false, true)]   // no signals service in the locator
        [InlineData(true, false)]   // an application that handles no variables
        public void PopulateSignalToVariableDictionary_WithoutSignalsServiceOrVariablesApp_RegistersNothing(bool signalsServiceInLocator, bool variablesApp)
        {
            // The case (false, true) keeps the variables app but leaves out the signals service.
            // The case (true, false) keeps the service but uses PlainApp.
            var signals = Host(variablesApp ? new HostApp() : (IMainApp)new PlainApp(), signalsServiceInLocator);

            DscSignalToVariableDictionary.PopulateSignalToVariableDictionary();

            // The returned service is inspected even when the locator doesn't serve it, so nothing
            // can reach it by another route.
            Assert.Empty(Registrations(signals));
        }

        [Theory]
        [InlineData(0x01030000u, typeof(DSCCmdFEPIsothermalSegment))]
        [InlineData(0x01030001u, typeof(DSCCmdFEPEquilibrateSegment))]
        [InlineData(0x01030002u, typeof(DSCCmdFEPRampSegment))]
        [InlineData(0x01030003u, typeof(DSCCmdFEPInitialTemperatureSegment))]
        [InlineData(0x01030004u, typeof(DSCCmdFEPJumpSegment))]
        [InlineData(0x01030005u, typeof(DSCCmdFEPModulateTemperatureSegment))]
        [InlineData(0x01030006u, typeof(DSCCmdFEPStepSegment))]
        [InlineData(0x01030007u, typeof(DSCCmdFEPIncrementSegment))]
        [InlineData(0x30006u, typeof(MercuryRampSegment))]       // handed to the base factory
        [InlineData(0x30004u, typeof(MercuryIsothermalSegment))]
        [InlineData(0x01030008u, null)]                           // unknown to both
        public void CreateSegmentForId_GivesTheFepSegmentOrHandsTheIdToTheBase(uint id, Type expected)
        {
            // When neither this factory nor the base one knows the id, the result is null.
            var segment = new DSCInstrumentItemSegmentFactory().CreateSegmentForId(id);

            // The null-conditional turns a null segment into a null type, so the unknown-id case
            // compares equal to the expected null.
            Assert.Equal(expected, segment?.GetType());
            if (segment != null)
            {
                // Every segment created must carry the id it was asked for, including the ones the
                // base factory builds.
                Assert.Equal(id, segment.Id);
            }
        }

        [Fact]
        public void SupportedSegmentInstances_ListsTheBaseEntriesFirstThenTheFepSegments()
        {
            var types = new DSCInstrumentItemSegmentFactory().SupportedSegmentInstances.Select(s => s.GetType()).ToList();

            // Assert.Equal on sequences compares position by position, so the order counts. The
            // base entries come first, then the FEP ones with equilibrate before isothermal, which
            // is not the order of their ids.
            var expected = new MercuryInstrumentItemSegmentFactory().SupportedSegmentInstances.Select(s => s.GetType()).Concat(new[]
            {
                typeof(DSCCmdFEPEquilibrateSegment), typeof(DSCCmdFEPIsothermalSegment), typeof(DSCCmdFEPRampSegment),
                typeof(DSCCmdFEPInitialTemperatureSegment), typeof(DSCCmdFEPJumpSegment), typeof(DSCCmdFEPModulateTemperatureSegment),
                typeof(DSCCmdFEPStepSegment), typeof(DSCCmdFEPIncrementSegment)
            });
            // Any extra, missing or reordered entry fails the comparison.
            Assert.Equal(expected, types);
        }

        [Theory]
        [InlineData(LoginLevel.Factory, true)]
        [InlineData(LoginLevel.Service, true)]
        [InlineData(LoginLevel.HighEnd, true)]
        [InlineData(LoginLevel.Admin, false)]
        [InlineData(LoginLevel.Engineer, false)]
        [InlineData(LoginLevel.Operator, false)]
        public void Tokens_AddCellSerialNumberOnlyAtHighEndOrMorePrivileged(LoginLevel level, bool withCellSerial)
        {
            // The helper judges the user level from MainApp.App. Dispose puts the saved
            // application back after the test.
            MainApp.App = new HostApp { UserLevel = level };
            var helper = new MercuryDSCFileTokenHelper();

            // The first enumeration is discarded and only the second is checked. A helper that
            // appended the cell token on every read would then count it twice.
            helper.Tokens.ToList();  // a second read must not add the token again
            var names = helper.Tokens.Select(t => t.MetadataName).ToList();

            Assert.Contains("serialnumber", names);
            // Exactly one cell token is expected at Factory, Service and HighEnd, and none at
            // Admin, Engineer and Operator.
            Assert.Equal(withCellSerial ? 1 : 0, names.Count(n => n == "cellserialnumber"));

            // The serial numbers come from the cell-info reply the file records; without it they are empty.
            const string pattern = "{samplename}-{serialnumber}-{cellserialnumber}";
            var file = new ResultsFileMercuryDSC();
            file.Sample.Name = "Indium";
            // Without the cell-info record, each serial token known at this level expands to
            // empty, which gives "Indium--". At the lower levels the unknown token stays in the
            // text as written.
            Assert.Equal(withCellSerial ? "Indium--" : "Indium--{cellserialnumber}", helper.Expand(pattern, file.Metadata));
            // The record is keyed by the FEP_GET_CELL_INFO command id and holds the response's
            // binary form. Once it is added, both serial tokens expand to "C-7".
            file.AddRecord(new MercuryGetRecord((uint)TA_DSC_CMD_EXTID.FEP_GET_CELL_INFO,
                new CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP.DSCCmdGetFEPCellInfoResponse { CellSerialNumber = "C-7" }.ToBinary()));
            Assert.Equal(withCellSerial ? "Indium-C-7-C-7" : "Indium-C-7-{cellserialnumber}", helper.Expand(pattern, file.Metadata));
        }

        /// <summary>An application object that is not an IVariablesApp.</summary>
        private class PlainApp : IMainApp
        {
            /// <summary>
            /// Operator is the least privileged level used in the theory above.
            /// </summary>
            public LoginLevel UserLevel => LoginLevel.Operator;
            public bool InvokeRequiredForUI => false;
            /// <summary>
            /// Runs the delegate at once on the calling thread, with no UI marshalling.
            /// </summary>
            public object InvokeForUI(Delegate d) => d.DynamicInvoke();
            public void BeginInvokeForUI(Delegate d) => d.DynamicInvoke();
            public IUserPreferences Prefs { get; } = new UserPreferences();
            public System.Windows.Forms.IWin32Window MainForm => null;
        }
    }
}

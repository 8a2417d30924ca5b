/*
 * Exercises the DSC instrument plug-in through a TestHost, which supplies a simulated device, the
 * instrument under test, a document selection and an application shell. Each test builds its own
 * host, sets device state such as heat flow type, temperatures, calibration or a run to replay,
 * then calls one instrument job and asserts on its result or on the messages the application
 * received. Notifications are read from the shared MainAppNotify.Messages list by first noting its
 * count and then taking only the entries added after that point. Dialogs are answered by placing
 * text on standard input. The calibration-standard tests swap the container's IApplicationService
 * for one rooted in a temporary folder and restore it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalroVex.AppCommonContainer;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentSupport.TrayAndPans;
using CalroVex.Mercury.General;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonHistoryService;
using CalroVex.MercuryDSCTestService;
using CalroVex.PublicInterfaces.Utils.Enums;
using CalroVex.ThermalCommon;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk.Units;
using Unity;
using Xunit;
using HistoryRecord = CalroVex.MercuryCommonHistoryService.Record;
using RunProxy = CalroVex.InstrumentTriosMercuryDSC.TriosMercuryDSCInstrument.IMercuryDSCInstrRunProxy;

namespace CalroVex.InstrumentTriosMercuryDSC.Tests
{
    /// <summary>
    /// The host-facing jobs of the plug-in: test catalogue and tray, calibration standards, test start checks, menu
    /// commands, history, run proxy, data import and display strings.
    /// </summary>
    public class HostJobsTests
    {
        #region Test catalogue and tray

        /// <summary>
        /// At the default user level only the listed modes appear, and VERIFICATION appears once
        /// the Service level is requested. A T1 instrument lists exactly three calibration
        /// procedures even though CALIBRATION is not among its default modes, while a T4P
        /// instrument must at least offer INITTZERO.
        /// </summary>
        [Theory]
        [InlineData(MercuryHeatFlowType.T4P, new[] { MercuryTestMode.STANDARD, MercuryTestMode.CALIBRATION, MercuryTestMode.SPECIALTY })]
        [InlineData(MercuryHeatFlowType.T1, new[] { MercuryTestMode.STANDARD, MercuryTestMode.SPECIALTY })]
        public void TestCatalogueFollowsTheHeatFlowType(MercuryHeatFlowType heatFlow, MercuryTestMode[] modes)
        {
            var host = new TestHost();
            // The heat flow type is set on the device before the instrument is queried, because
            // the mode and test lists are expected to follow it.
            host.Device.DscCortex.HeatFlowType = heatFlow;
            var dsc = host.Instrument;

            Assert.Equal(modes.ToList(), dsc.GetModeList().Select(m => m.Key).ToList());
            Assert.Contains(MercuryTestMode.VERIFICATION, dsc.GetModeList(ApplicationUserLevel.Service).Select(m => m.Key));
            var calibration = dsc.GetTestList(MercuryTestMode.CALIBRATION).Select(t => t.Key).ToList();
            if (heatFlow == MercuryHeatFlowType.T1)
                Assert.Equal(new List<MercuryProcedureType>
                    { MercuryProcedureType.MeasureTemperature, MercuryProcedureType.MeasureEnthalpy, MercuryProcedureType.Shrinkage }, calibration);
            else
                Assert.Contains(MercuryProcedureType.INITTZERO, calibration);
            // StabilityVerification is hidden from the verification list at the default level and
            // shown at the Service level.
            Assert.DoesNotContain(MercuryProcedureType.StabilityVerification, dsc.GetTestList(MercuryTestMode.VERIFICATION).Select(t => t.Key));
            Assert.Contains(MercuryProcedureType.StabilityVerification,
                dsc.GetTestList(MercuryTestMode.VERIFICATION, ApplicationUserLevel.Service).Select(t => t.Key));

            // With no mode given, GetTestList returns type and name pairs for all tests, and the
            // name checked here must agree with GetTestTypeName.
            var all = dsc.GetTestList();
            Assert.Contains(new KeyValuePair<MercuryProcedureType, string>(MercuryProcedureType.INITTZERO, "Tzero Calibration"), all);
            Assert.Contains(MercuryProcedureType.TriosBaseline, all.Select(t => t.Key));
            Assert.Equal("Tzero Calibration", dsc.GetTestTypeName(MercuryProcedureType.INITTZERO));
        }

        [Fact]
        public void DefaultTrayHasTwoReferenceSlots49SamplePansAnd5ReferenceSidePans()
        {
            // Expected layout: two Reference-typed pans numbered 0, the first at the sample
            // location and the second at the reference location, plus 54 Sample-typed pans
            // numbered 1 to 54, so 2 + 54 = 56. Of those 54, numbers 50 to 54 sit at the reference
            // location, which leaves 49 at the sample location.
            var tray = new TestHost().Instrument.GetDefaultTray().Cast<ThermalPan>().ToList();

            Assert.Equal(56, tray.Count);
            Assert.Equal(new List<MercurySensorLocation> { MercurySensorLocation.Sample, MercurySensorLocation.Reference },
                tray.Where(p => p.Type == MercuryPanTypesEnum.Reference).Select(p => p.Location).ToList());
            Assert.All(tray.Where(p => p.Type == MercuryPanTypesEnum.Reference), p => Assert.Equal(0, p.PanNumber));
            var samples = tray.Where(p => p.Type == MercuryPanTypesEnum.Sample).ToList();
            Assert.Equal(Enumerable.Range(1, 54), samples.Select(p => p.PanNumber));
            Assert.Equal(Enumerable.Range(50, 5), samples.Where(p => p.Location == MercurySensorLocation.Reference).Select(p => p.PanNumber));
            // Every pan starts empty: pan mass plus sample mass is 0 for each entry.
            Assert.All(tray, p => Assert.Equal(0, p.PanMass.DoubleValue + p.SampleMass.DoubleValue));
        }

        #endregion

        #region Calibration standards

        [Fact]
        public void TemperatureStandardTableIsACopyOfTheDefaultsSharedWithTheTestService()
        {
            var host = new TestHost();

            // The nine standards come back in a fixed order, with Indium first at 156.598 and
            // 28.71.
            var table = host.Instrument.GetTemperatureStandardTable();
            Assert.Equal(new List<DefaultStandardsEnum>
            {
                DefaultStandardsEnum.Indium, DefaultStandardsEnum.Cyclopentane, DefaultStandardsEnum.Adamantane,
                DefaultStandardsEnum.Mercury, DefaultStandardsEnum.Water, DefaultStandardsEnum.Tin, DefaultStandardsEnum.Lead,
                DefaultStandardsEnum.Zinc, DefaultStandardsEnum.Aluminum
            }, table.Select(s => s.Standard).ToList());
            var indium = table[0];
            Assert.Equal((156.598f, 28.71f, "Indium"), (indium.UserTemperature, indium.UserEnthalpy, indium.UserName));
            // The returned list is the same object held by the test service and by the instrument
            // property, so an edit made through any one of them is visible through the others.
            Assert.Same(table, host.Instrument.TheTestService.TemperatureStandardList);
            Assert.Same(table, host.Instrument.TemperatureStandardsList);

            // Changing an entry of the returned table leaves the matching default entry untouched,
            // so the entries are distinct objects from the defaults.
            indium.UserTemperature = 157;
            Assert.Equal(156.598f, host.Instrument.DefaultTemperatureKCellStandards[0].UserTemperature);
        }

        [Fact]
        public void HeatCpStandardsSavedToTheFileAreLoadedByTheNextInstrument()
        {
            // Three hosts share one temporary folder. The first writes a custom table, the second
            // saves without reading it first, and the third must still load the custom table.
            InDataFolder(() =>
            {
                var first = new TestHost();
                // The service is pointed at the temporary folder after the host is built, so the
                // file is written there.
                UseDataFolder();
                var defaults = first.Instrument.GetHeatCpStandards();
                Assert.Equal(new List<DefaultStandardsEnum> { DefaultStandardsEnum.Sapphire, DefaultStandardsEnum.Polystyrene },
                    defaults.Select(s => s.Standard).ToList());
                // A custom standard with three points, where temperatures 0, 50 and 100 map to
                // 1.0, 1.5 and 2.0.
                var custom = new MercuryHeatCpStandard(DefaultStandardsEnum.CUSTOM, "Custom", 100, 0,
                    new Dictionary<float, float> { { 0, 1.0f }, { 50, 1.5f }, { 100, 2.0f } });
                first.Instrument.HeatCpStandardsList = new List<MercuryHeatCpStandard> { defaults[0], custom };
                Assert.True(first.Instrument.SaveHeatCpStandardTableToFile());
                // An instrument that saves before it has read the table writes the stored table back.
                var unread = new TestHost();
                UseDataFolder();
                Assert.True(unread.Instrument.SaveHeatCpStandardTableToFile());

                var second = new TestHost();
                UseDataFolder();
                var loaded = second.Instrument.GetHeatCpStandards();
                // The comparison goes through Describe, which flattens each standard to text, so
                // values are matched rather than object identity.
                Assert.Equal(new[] { defaults[0], custom }.Select(Describe), loaded.Select(Describe));
                // The loaded list is handed to the test service as the same instance.
                Assert.Same(loaded, second.Instrument.TheTestService.HeatCpStandardsList);
            });
        }

        [Fact]
        public void HeatCpStandardsFileThatCannotBeReadGivesAnErrorAndTheDefaults()
        {
            InDataFolder(() =>
            {
                var first = new TestHost();
                UseDataFolder();
                Assert.True(first.Instrument.SaveHeatCpStandardTableToFile());
                // Single also checks that exactly one standards file was written anywhere under
                // the folder.
                var file = Directory.GetFiles(_dataFolder, "*HeatCpStandards.std", SearchOption.AllDirectories).Single();
                // Keeping only the first 40 bytes leaves a file that exists but cannot be read
                // back.
                File.WriteAllBytes(file, File.ReadAllBytes(file).Take(40).ToArray());

                var second = new TestHost();
                UseDataFolder();
                // Remembering the count before the load lets the check skip messages that were
                // already in the shared list.
                int from = MainAppNotify.Messages.Count;
                var loaded = second.Instrument.GetHeatCpStandards();
                // The instrument's own default list is expected back, together with an error
                // notice coded 1174.
                Assert.Equal(second.Instrument.DefaultHeatCpStandards, loaded);
                Assert.Contains(Notices(from), m => m.StartsWith("[Error 1174]"));
            });
        }

        /// <summary>
        /// Text form of a standard used for value comparison: kind, name and limits, then the
        /// temperature list and the Cp list in their stored order.
        /// </summary>
        private static string Describe(MercuryHeatCpStandard s) =>
            $"{s.Standard} {s.UserName} {s.LowLimit}..{s.HighLimit}: {string.Join(",", s.Temps)} / {string.Join(",", s.CPs)}";

        /// <summary>
        /// Folder shared by InDataFolder and UseDataFolder. It is only meaningful inside an
        /// InDataFolder body and is removed when that body ends.
        /// </summary>
        private static string _dataFolder;

        /// <summary>Runs the body with a data folder of its own for the application service; removes it after.</summary>
        private static void InDataFolder(Action body)
        {
            new TestHost();  // registers the application service when this test runs first
            // The registration in place before the body runs is kept, so it can be restored
            // whatever the body does.
            var original = BootstrapperSingleton.Container.Resolve<IApplicationService>();
            // A fresh GUID in the folder name keeps folders from separate runs from colliding.
            _dataFolder = Path.Combine(Path.GetTempPath(), "DscHostJobs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dataFolder);
            try
            {
                body();
            }
            finally
            {
                // The original service is registered again before the folder is deleted, so later
                // tests do not resolve a service rooted in a removed folder.
                BootstrapperSingleton.Container.RegisterInstance(original);
                Directory.Delete(_dataFolder, true);
            }
        }

        /// <summary>
        /// Registers a new application service whose instrument path is the Instrument subfolder of
        /// the temporary folder. Tests call this right after each new TestHost, so this
        /// registration comes after whatever the host set up.
        /// </summary>
        private static void UseDataFolder() => BootstrapperSingleton.Container.RegisterInstance<IApplicationService>(
            new ApplicationService { AllUsersInstrumentPath = Path.Combine(_dataFolder, "Instrument") });

        #endregion

        #region Running a test

        [Theory]
        [InlineData(MercuryHeatFlowType.T4P, MercuryProcedureType.TempRamp, false, "[Warning 2524] No Tzero calibration is applied to the instrument.")]
        [InlineData(MercuryHeatFlowType.T1, MercuryProcedureType.TempRamp, false, "[Warning 2525] No T1 calibration is applied to the instrument.")]
        [InlineData(MercuryHeatFlowType.T4P, MercuryProcedureType.INITTZERO, false, null)]
        [InlineData(MercuryHeatFlowType.T4P, MercuryProcedureType.TempRamp, true, null)]
        [InlineData(MercuryHeatFlowType.T1, MercuryProcedureType.TempRamp, true, null)]
        public void TestStartWarnsWhenTheHeatFlowsCalibrationIsMissing(MercuryHeatFlowType heatFlow, MercuryProcedureType type,
            bool calibrated, string warning)
        {
            // The expected warning depends on the heat flow and on whether its own calibration is
            // present. T4P without Tzero gives 2524, T1 without T1 calibration gives 2525, an
            // INITTZERO test gives none, and either heat flow gives none once calibrated.
            var host = new TestHost();
            // The calibration applied matches the heat flow the replayed run reports: a T1
            // response for T1 and a Tzero response otherwise.
            if (calibrated)
                host.Device.ApplyCalibration(heatFlow == MercuryHeatFlowType.T1
                    ? (IMercuryCalibration)new DSCCmdGetT1CalibrationResponse() : new DSCCmdGetTZeroCalibrationResponse());

            var warnings = StartWarnings(host, host.NewTest(type), heatFlow);
            // Among the messages that begin with [Warning, expects exactly the one given warning,
            // or none at all.
            Assert.Equal(warning == null ? new string[0] : new[] { warning }, warnings);
        }

        [Theory]
        [InlineData(MercuryHeatFlowType.T4P, 15.0, 20.0, false)]
        [InlineData(MercuryHeatFlowType.T4P, 14.8, 20.0, true)]
        [InlineData(MercuryHeatFlowType.T4P, 25.0, 20.0, false)]
        [InlineData(MercuryHeatFlowType.T4PX, 25.2, 20.0, true)]
        [InlineData(MercuryHeatFlowType.T4P, 30.0, 0.0, false)]
        [InlineData(MercuryHeatFlowType.T4, 30.0, 20.0, false)]
        public void TestStartWarnsWhenThePanMassRatioLeaves075To125OnT4P(MercuryHeatFlowType heatFlow, double samplePanMg,
            double referencePanMg, bool warns)
        {
            // The ratio is sample pan mass over reference pan mass. 15/20 = 0.75 and 25/20 = 1.25
            // raise nothing, so both ends are allowed, while 14.8/20 = 0.74 and 25.2/20 = 1.26
            // warn. A zero reference mass gives no warning, and T4 at 30/20 = 1.5 gives none
            // either, so the check applies to T4P and T4PX only.
            var host = new TestHost();
            // The Tzero calibration is applied first, so the missing-calibration warning does not
            // appear alongside the ratio warning.
            host.Device.ApplyCalibration(new DSCCmdGetTZeroCalibrationResponse());
            var test = host.NewTest(MercuryProcedureType.TempRamp, panMg: samplePanMg);
            test.ReferencePan.PanMass.DoubleValue = referencePanMg;

            var warnings = StartWarnings(host, test, heatFlow);
            const string warning = "[Warning 2528] The sample and reference pan masses differ by more than the allowed ratio.";
            Assert.Equal(warns ? new[] { warning } : new string[0], warnings);
        }

        [Fact]
        public void CreateExperimentGivesAnEmptyDscFileWithItsOwnProcedureAndBlankPreamble()
        {
            var host = new TestHost();

            // CreateExperiment must return a DSC results file with separate current and original
            // procedure objects, a preamble of empty strings and a zero id, an epilogue, and no
            // steps.
            var file = Assert.IsType<ResultsFileMercuryDSC>(host.Instrument.CreateExperiment());
            var procedure = Assert.IsType<DSCCmdSetProcedureAction>(file.InstrumentLayerProcedure);
            Assert.IsType<DSCCmdSetProcedureAction>(file.OriginalInstrumentLayerProcedure);
            Assert.NotSame(procedure, file.OriginalInstrumentLayerProcedure);
            Assert.False(procedure.IsCalibration);
            var preamble = Assert.IsType<MercuryProcedurePreamble>(file.ProcedurePreamble);
            Assert.Equal(("", "", "", "", 0),
                (preamble.AbsoluteFilePath, preamble.Test_Name, preamble.Test_SampleName, preamble.Test_ProcedureName, preamble.Test_Id));
            Assert.IsType<MercuryProcedureEpilogue>(file.ProcedureEpilogue);
            Assert.Empty(file);
            // Creating the file leaves no preamble or epilogue set on the instrument itself.
            Assert.Null(host.Instrument.ProcedurePreamble);
            Assert.Null(host.Instrument.ProcedureEpilogue);
        }

        /// <summary>Runs the test on the device (a short ramp) and gives the warnings the application was notified of.</summary>
        private static List<string> StartWarnings(TestHost host, DscTest test, MercuryHeatFlowType heatFlow)
        {
            // The count is taken before the run, so only notices raised by this run are returned.
            int from = MainAppNotify.Messages.Count;
            // The device is loaded with the run it will replay before RunTest starts the test.
            host.Device.LoadRun(RampRun(heatFlow));
            host.Instrument.RunTest(test);
            return Notices(from).Where(m => m.StartsWith("[Warning")).ToList();
        }

        #endregion

        #region Menu commands

        [Theory]
        [InlineData("ViewParameters", false, true, true, "MercuryRealTimePanel|False|False|lidDown")]
        [InlineData("StopAfterRun", true, false, true, "|True|False|lidDown")]
        [InlineData("StopAndContinueNext", true, false, true, "|False|True|lidDown")]
        [InlineData("LidAction", true, true, true, "|False|False|lidUp")]
        [InlineData("ViewCamera", true, false, false, "MercuryCameraPanel|False|False|lidDown")]
        public void MenuCommandHasItsStateAndDoesItsAction(string command, bool tweaked, bool enabled, bool visible, string after)
        {
            // The expected after-state is the open tool windows, the stop-after-current flag, the
            // stop-current flag and the lid status, joined by bars. ViewCamera reports a tweak
            // that leaves it disabled and hidden, yet HandleCmd still returns true and opens the
            // camera panel. ViewParameters is not tweaked but stays enabled and visible.
            var host = new TestHost();
            var item = new MenuItemWrapper(command);

            // TweakMenuItem's return value says whether it changed the item, and it must run
            // before Enabled and Visible are read.
            Assert.Equal(tweaked, host.Instrument.TweakMenuItem(item));
            Assert.Equal((enabled, visible), (item.Enabled, item.Visible));
            Assert.True(host.Instrument.HandleCmd(item));
            Assert.Equal(after, MenuState(host));
        }

        [Theory]
        [InlineData(14.9, false, "No", MercuryMoveLidState.lidDown, null)]
        [InlineData(14.9, false, "Yes", MercuryMoveLidState.lidUp, "[warning 2529]")]
        [InlineData(15.0, false, null, MercuryMoveLidState.lidUp, null)]
        [InlineData(400.0, false, "No", MercuryMoveLidState.lidDown, null)]
        [InlineData(400.0, false, "Yes", MercuryMoveLidState.lidUp, "[warning 2533]")]
        [InlineData(100.0, true, "No", MercuryMoveLidState.lidDown, null)]
        [InlineData(100.0, true, "Yes", MercuryMoveLidState.lidUp, null)]
        public void LidActionAsksBeforeOpeningACellThatIsColdHotOrRunning(double controlTemperature, bool running, string answer,
            MercuryMoveLidState lid, string warning)
        {
            // A cell at 14.9 or at 400 prompts for confirmation and opens only on Yes, each case
            // with its own warning code. At 15.0 the lid opens at once without reading any input.
            // While a run is in progress the question is asked even at 100, and Yes opens the lid
            // with no warning.
            var host = new TestHost();
            host.Device.DscCortex.CurrentControlTemperature = controlTemperature;
            if (running)
                host.Device.DscCortex.ProcedureRunStatus = MercuryProcedureRunStatus.RUNNING;
            // These messages come from the instrument's notification service, not from
            // MainAppNotify.
            var messages = host.Instrument.TheNotificationService.Messages;

            // When no question is expected, the input holds the word unasked, so finding it still
            // unread shows the command never read standard input.
            string unread = WithConsoleAnswer(answer == null ? "unasked" : answer,
                () => Assert.True(host.Instrument.HandleCmd(new MenuItemWrapper("LidAction"))));
            Assert.Equal(answer == null ? "unasked" : "", unread);
            Assert.Equal(lid, host.Device.DscAutoSampler.LidStatus);
            // Only the bracketed code at the start of each lower-case warning is compared, not the
            // rest of its wording.
            Assert.Equal(warning == null ? new string[0] : new[] { warning },
                messages.Where(m => m.StartsWith("[warning")).Select(m => m.Substring(0, m.IndexOf(']') + 1)));
        }

        [Fact]
        public void LidActionIsDisabledWhileTheAutosamplerMoves()
        {
            var host = new TestHost();
            var item = new MenuItemWrapper("LidAction");
            var duringMove = new List<bool>();
            // The handler runs while the autosampler reports itself in motion and records whether
            // LidAction is enabled at that moment.
            host.Device.DscAutoSampler.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsInMotion" && host.Device.DscAutoSampler.IsInMotion)
                {
                    host.Instrument.TweakMenuItem(item);
                    duringMove.Add(item.Enabled);
                }
            };

            ((RunProxy)host.Instrument.CommandProxy).AutosamplerReset();
            // AutosamplerReset must raise exactly one start of motion, during which the item is
            // disabled. Once the call returns, the item is enabled again.
            Assert.Equal(new[] { false }, duringMove);
            host.Instrument.TweakMenuItem(item);
            Assert.True(item.Enabled);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]  // a document that holds no results is selected too, and skipped
        public void FileCopyExperimentSendsTheSelectedRunsTestToTheRunningQueue(bool otherDocument)
        {
            var host = new TestHost();
            var item = new MenuItemWrapper("FileCopyExperiment");
            // With nothing selected, the command starts disabled.
            host.Instrument.TweakMenuItem(item);
            Assert.False(item.Enabled);

            // A finished ramp run with sample mass 5 and pan mass 21 provides the DSC document to
            // copy.
            var file = RunRamp(host, 5, 21);
            // In the second case a PlainDoc, which holds no results, is selected as well and must
            // be skipped rather than block the command.
            host.Documents.Select(otherDocument ? new[] { DocumentManager.DocOf(file), new PlainDoc() } : new[] { DocumentManager.DocOf(file) });
            host.Instrument.TweakMenuItem(item);
            Assert.True(item.Enabled);
            Assert.True(host.Instrument.HandleCmd(item));

            // Exactly one test is queued, with status RunningQueue, carrying the run's test type
            // and masses.
            var queued = (DscTest)host.Instrument.TheExecutionService.RunningQueue.Single();
            Assert.Equal((MercuryProcedureType.TempRamp, MercuryTestStatus.RunningQueue, 5.0, 21.0),
                (queued.TestType, queued.Status, queued.SamplePan.SampleMass.DoubleValue, queued.ReferencePan.PanMass.DoubleValue));
            // Handling the command also switches the application to the Experiments context.
            Assert.Equal("Experiments", host.App.CurrentContext);
        }

        [Fact]
        public void FileCopyExperimentWithANonDscDocumentSelectedIsRefusedAndQueuesNothing()
        {
            var host = new TestHost();
            var item = new MenuItemWrapper("FileCopyExperiment");
            var imported = host.Instrument.CreateResultsFileForImport();
            // The DSC run and an import file are selected together.
            host.Documents.Select(new[] { DocumentManager.DocOf(RunRamp(host, 5, 21)), DocumentManager.DocOf(imported) });

            // With an import file in the selection the command is disabled. HandleCmd still
            // returns true, but it queues nothing and leaves the context empty.
            host.Instrument.TweakMenuItem(item);
            Assert.False(item.Enabled);
            Assert.True(host.Instrument.HandleCmd(item));
            Assert.Empty(host.Instrument.TheExecutionService.RunningQueue);
            Assert.Equal("", host.App.CurrentContext);
        }

        /// <summary>
        /// A selectable document type with no members and no results of its own.
        /// </summary>
        private sealed class PlainDoc : IAppDoc
        {
        }

        /// <summary>
        /// Builds the after-state string compared in MenuCommandHasItsStateAndDoesItsAction. Tool
        /// windows are sorted, so the order they were opened in does not affect the comparison.
        /// </summary>
        private static string MenuState(TestHost host)
        {
            var execution = host.Instrument.TheExecutionService;
            return $"{string.Join(",", host.App.VisibleToolWindows.OrderBy(k => k))}|{execution.StopAfterCurrentRequested}|" +
                   $"{execution.StopCurrentRequested}|{host.Device.DscAutoSampler.LidStatus}";
        }

        #endregion

        #region History

        /// <summary>
        /// Independently actions reset the reference pan to number 0, zero masses and
        /// TzeroAluminum. New actions keep the recorded pan: number 52, pan mass 21, sample mass 2
        /// and type Unknown. The sample mass of 5 survives either way. The answer only decides
        /// whether the application moves to the Experiments context, and the console message is
        /// singular or plural by record count.
        /// </summary>
        [Theory]
        [InlineData(Actions.OpenForViewIndependently, 1, MercuryTestStatus.RunningQueue, true, "Yes", "1 procedure was sent to the running queue.")]
        [InlineData(Actions.SendProcToRunningNew, 2, MercuryTestStatus.RunningQueue, false, "No", "2 procedures were sent to the running queue.")]
        [InlineData(Actions.SendProcToTestIndependently, 2, MercuryTestStatus.TestQueue, true, "No", "2 procedures were sent to the test queue.")]
        [InlineData(Actions.SendProcToTestNew, 1, MercuryTestStatus.TestQueue, false, "Yes", "1 procedure was sent to the test queue.")]
        public void HistoryActionSendsTheRecordsProceduresToTheirQueue(Actions action, int records, MercuryTestStatus queue,
            bool sampleCleared, string answer, string message)
        {
            var host = new TestHost();
            // Each record is a completed run on its own file. Reference pan 52 is set before
            // running, so a kept pan can be told apart from a cleared one.
            var paths = Enumerable.Range(0, records).Select(i =>
            {
                var test = host.NewTest(MercuryProcedureType.TempRamp, 5, 2, 21);
                test.ReferencePanNumber = 52;
                host.Run(test, RampRun(MercuryHeatFlowType.T4P));
                return test.AbsoluteFilePath;
            }).ToList();
            var output = new StringWriter();
            var stdout = Console.Out;
            // Console output is captured to read the message about sent procedures. The original
            // writer is restored in finally even if the event handler throws.
            Console.SetOut(output);
            try
            {
                WithConsoleAnswer(answer, () => host.Instrument.TheHistoryService_HistoryEvent(action, paths.Select(p => new HistoryRecord(p)).ToList()));
            }
            finally
            {
                Console.SetOut(stdout);
            }

            var dsc = host.Instrument;
            // Running-queue actions are read from the execution service, and test-queue actions
            // from the test service's test list.
            var sent = (queue == MercuryTestStatus.RunningQueue ? dsc.TheExecutionService.RunningQueue : dsc.TheTestService.Tests).Cast<DscTest>().ToList();
            Assert.Equal(records, sent.Count);
            Assert.All(sent, t => Assert.Equal(
                sampleCleared ? (0, 0.0, 0.0, MercuryPanType.TzeroAluminum) : (52, 21.0, 2.0, MercuryPanType.Unknown),
                (t.ReferencePanNumber, t.ReferencePan.PanMass.DoubleValue, t.ReferencePan.SampleMass.DoubleValue, t.ReferencePan.PanType)));
            Assert.All(sent, t => Assert.Equal(5.0, t.SamplePan.SampleMass.DoubleValue));
            Assert.Contains(message, output.ToString());
            Assert.Equal(answer == "Yes" ? "Experiments" : "", host.App.CurrentContext);
        }

        #endregion

        #region Run proxy

        [Fact]
        public void RunProxyCallsChangeTheDevicesState()
        {
            var host = new TestHost();
            var proxy = (RunProxy)host.Instrument.CommandProxy;
            var device = host.Device;
            // Fields of the state line, in order: lid, sample loaded, reference loaded, pans
            // discarded, event one, event two, air cool, cooler, standby temperature, control
            // temperature.
            Func<string> state = () =>
                $"{device.DscAutoSampler.LidStatus} {device.DscAutoSampler.SampleLoaded} {device.DscAutoSampler.ReferenceLoaded} " +
                $"{device.DscAutoSampler.PansDiscarded} {device.DscCortex.Event1On} {device.DscCortex.Event2On} {device.DscGDM.AirCool} " +
                $"{device.DscCortex.CoolerOn} {device.DscFEP.StandbyTemperature} {device.DscCortex.CurrentControlTemperature}";
            // Both pans start loaded, so the unload calls can be seen clearing them and raising
            // the discard count from 0 to 1 to 2.
            device.DscAutoSampler.SampleLoaded = device.DscAutoSampler.ReferenceLoaded = true;
            // The steps run in order, and each expected line builds on the state left by the steps
            // before it. Standby temperature is held in Celsius, so 212 °F becomes 100 and 300 K
            // becomes 26.85. GoToStandbyTemperature copies the standby value of 100 into the
            // control temperature, and the later Kelvin change leaves the control temperature at
            // 100.
            var steps = new List<KeyValuePair<Action, string>>
            {
                Step(proxy.OpenLid, "lidUp True True 0 False False Off False 40 25"),
                Step(proxy.AutosamplerReset, "lidDown True True 0 False False Off False 40 25"),
                Step(proxy.UnloadSample, "lidDown False True 1 False False Off False 40 25"),
                Step(proxy.UnloadReference, "lidDown False False 2 False False Off False 40 25"),
                Step(proxy.OpenLid, "lidUp False False 2 False False Off False 40 25"),
                Step(proxy.CloseLid, "lidDown False False 2 False False Off False 40 25"),
                Step(proxy.EventOneOn, "lidDown False False 2 True False Off False 40 25"),
                Step(proxy.EventTwoOn, "lidDown False False 2 True True Off False 40 25"),
                Step(proxy.EventOneOff, "lidDown False False 2 False True Off False 40 25"),
                Step(proxy.EventTwoOff, "lidDown False False 2 False False Off False 40 25"),
                Step(proxy.AirCoolOn, "lidDown False False 2 False False On False 40 25"),
                Step(proxy.AirCoolOff, "lidDown False False 2 False False Off False 40 25"),
                Step(proxy.SetCoolerOn, "lidDown False False 2 False False Off True 40 25"),
                Step(proxy.SetCoolerOff, "lidDown False False 2 False False Off False 40 25"),
                Step(() => proxy.SetStandbyTemperature(212, TemperatureUnits.Fahrenheit), "lidDown False False 2 False False Off False 100 25"),
                Step(proxy.GoToStandbyTemperature, "lidDown False False 2 False False Off False 100 100"),
                Step(() => proxy.SetStandbyTemperature(300, TemperatureUnits.Kelvin), "lidDown False False 2 False False Off False 26.85 100"),
            };
            foreach (var step in steps)
            {
                step.Key();
                Assert.Equal(step.Value, state());
            }
        }

        /// <summary>
        /// Pairs a proxy call with the state line expected right after it.
        /// </summary>
        private static KeyValuePair<Action, string> Step(Action call, string state) => new KeyValuePair<Action, string>(call, state);

        #endregion

        #region Data import and display strings

        [Fact]
        public void ImportedDataMakesADscSignalVerificationFileThatSavesAndReopens()
        {
            var host = new TestHost();
            var dsc = host.Instrument;
            // The import columns are offered in this fixed order, six in all.
            Assert.Equal(new[]
            {
                VariableConstants.ExperimentTimeSeconds, VariableConstants.Temperature, VariableConstants.HeatFlow,
                ThermalVariableConstants.NormalizedHeatFlow, ThermalVariableConstants.DirectHeatCapacity,
                ThermalVariableConstants.NormalizedDirectHeatCapacity
            }, dsc.AllowedVariablesForImport);

            var file = dsc.CreateResultsFileForImport();
            var zone = file.AddZone();
            // Only the first three columns are filled: time, temperature and heat flow.
            var columns = dsc.AllowedVariablesForImport.Take(3).ToList();
            // Point i holds time 60i, temperature 30 + 10i and heat flow 0.001i, so the third
            // point (i = 2) has heat flow 0.002.
            for (int i = 0; i < 3; i++)
                zone.AddPoint(columns.Zip(new[] { 60.0 * i, 30 + 10.0 * i, 1e-3 * i }, (v, x) => new { v, x }).ToDictionary(p => p.v, p => p.x));
            // This is called after the points are added, with the same columns, so the zone's
            // procedure and ramp type are set from the filled data.
            dsc.SetProcedureAndRampTypeForImport(zone, columns);
            var path = Path.Combine(Path.GetTempPath(), "DscHostJobs-" + Guid.NewGuid().ToString("N") + ".tri");
            try
            {
                file.Save(path);
                // Reopening from disk must give an import file marked as DSC that holds a single
                // step.
                var reopened = Assert.IsType<ResultsFileDataImportThermal>(ResultsFile.Open(path));
                Assert.Equal(InstrumentType.DSC, reopened.InstrumentType);
                var step = reopened.Single();
                // The step must come back as SignalVerification with ramp type 100, holding the
                // three points that were added.
                Assert.Equal((ProcedureType.SignalVerification, 100, 3), (step.ProcedureType, step.RampType, step.Matrix.PointCount));
                Assert.Equal(2e-3, step.Matrix.GetDouble(VariableConstants.HeatFlow, 2));
            }
            finally
            {
                // The temporary file is deleted whether or not the assertions pass.
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(MercuryCoolerTypeEnum.FinedAirCooler, "Finned Air Cooler")]
        [InlineData(MercuryCoolerTypeEnum.RCS90, "RCS90")]
        [InlineData(MercuryCoolerTypeEnum.RCS40, "RCS40")]
        [InlineData(MercuryCoolerTypeEnum.RCS120, "RCS120")]
        [InlineData(MercuryCoolerTypeEnum.LNPCooler, "Liquid Nitrogen Pump")]
        [InlineData(MercuryCoolerTypeEnum.QuenchCooler, "Quench Cooler")]
        [InlineData(MercuryCoolerTypeEnum.WaterCooler, "Unknown")]
        [InlineData(MercuryHeatFlowType.T1, "T1")]
        [InlineData(MercuryHeatFlowType.T4, "T4")]
        [InlineData(MercuryHeatFlowType.T4P, "T4P")]
        [InlineData(MercuryHeatFlowType.T4PX, "T4PX")]
        [InlineData(MercuryHeatFlowType.Unknown, "Unknown")]
        public void CoolerAndHeatFlowTypesHaveTheirUserStrings(object value, string expected)
        {
            // Each cooler or heat flow value maps to a fixed user string. WaterCooler and the
            // Unknown heat flow both give Unknown.
            var dsc = new TestHost().Instrument;
            // The value arrives as object so one theory covers both enums. Its runtime type
            // decides whether it goes to the cooler converter or the heat flow converter.
            Assert.Equal(expected, value is MercuryCoolerTypeEnum cooler
                ? dsc.CoolerTypeEnumToUserString(cooler) : dsc.HeatFlowEnumToUserString((MercuryHeatFlowType)value));
        }

        #endregion

        #region Helpers

        private static List<string> Notices(int from)
        {
            // Copies the messages from index from onward while holding the list's lock, so code
            // that also locks the list cannot change it during the copy.
            lock (MainAppNotify.Messages)
            {
                return MainAppNotify.Messages.Skip(from).ToList();
            }
        }

        /// <summary>Runs the body with the answer on standard input (dialogs read it); gives what was left unread.</summary>
        private static string WithConsoleAnswer(string answer, Action body)
        {
            var stdin = Console.In;
            // The answer ends with a newline, so it is offered as one complete line.
            var input = new StringReader(answer + Environment.NewLine);
            Console.SetIn(input);
            try
            {
                body();
                // Whatever the body did not read is returned trimmed, so a fully consumed answer
                // gives an empty string.
                return (input.ReadToEnd() ?? "").Trim();
            }
            finally
            {
                // The previous input reader is restored in finally, even if the body throws.
                Console.SetIn(stdin);
            }
        }

        /// <summary>A short ramp (5 points, 30 to 34 degC) of a standard test, as the device records it.</summary>
        private static PreparedRun RampRun(MercuryHeatFlowType heatFlow)
        {
            // A replayed TempRamp run recorded with the given heat flow type, so the start checks
            // see that heat flow.
            var run = new PreparedRun { TestType = MercuryProcedureType.TempRamp, Template = MercuryProcedureType.TempRamp, HeatFlowType = heatFlow };
            // A single Ramp segment whose two columns are the time and temperature signal ids
            // listed next.
            var segment = new PreparedSegment { Id = 0x30006, Type = "Ramp" };
            segment.Columns.AddRange(new[] { (int)DSCSignalIds.KEY_EXPT_APP_TIME, (int)DSCSignalIds.KEY_TC });
            // Row i holds time 6i and temperature 30 + i, giving times 0, 6, 12, 18, 24 and
            // temperatures 30 to 34.
            for (int i = 0; i < 5; i++)
                segment.Rows.Add(new[] { 6.0 * i, 30.0 + i });
            run.Segments.Add(segment);
            return run;
        }

        /// <summary>A ramp run of a standard test with the given sample and pan masses (mg), saved and reopened.</summary>
        private static ResultsFile RunRamp(TestHost host, double sampleMg, double panMg) =>
            host.Run(host.NewTest(MercuryProcedureType.TempRamp, sampleMg, 0, panMg), RampRun(MercuryHeatFlowType.T4P));

        #endregion
    }
}

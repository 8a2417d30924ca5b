// Stand-in for the host's common Mercury instrument layer (CalroVex.Mercury.General, instrument part): the plug-in base
// TriosMercuryCommonInstrument with the run path (RunTest), calibration apply, auto-calibration sequencing, menus,
// history and connect; the run proxy base; the bootstrapper singleton; the file-token base; localized enum names.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using CalroVex.AppCommonContainer;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentSupport.TrayAndPans;
using CalroVex.Mercury.General.AutoCalClasses;
using CalroVex.Mercury.GeneralUI;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonExecutionService;
using CalroVex.MercuryCommonHistoryService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryDeviceSupport;
using CalroVex.PublicInterfaces.Utils.Enums;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk.Units;
using CalroVex.VideoCapture;
using CommonServiceLocator;
using Unity;

namespace CalroVex.Mercury.General
{
    /// <summary>Holds the application's bootstrapper and the service container of the host.</summary>
    public static class BootstrapperSingleton
    {
        public static MercuryCommonBootstrapper.Bootstrapper TheBootstrapper { get; set; }

        /// <summary>The host's service container (Unity); the host services are registered here.</summary>
        public static IUnityContainer Container { get; } = new UnityContainer();
    }

    public interface IMercuryInstrRunProxy
    {
    }

    /// <summary>Base of the run proxies: commands a running procedure may send to the instrument.</summary>
    public class MercuryInstrRunProxy : IMercuryInstrRunProxy
    {
        protected IInstrument _iinstrument;

        public MercuryInstrRunProxy(IInstrument iinstrument)
        {
            _iinstrument = iinstrument;
        }
    }

    /// <summary>Base of the plug-in's file-name token helper: the tokens every Mercury file offers.</summary>
    public class MercuryFileTokenHelper : FileTokenHelper
    {
        /// <summary>A new list each read: the general tokens plus the Mercury ones.</summary>
        protected List<FileNameToken> MercuryTokenList
        {
            get
            {
                var tokens = base.Tokens;
                tokens.Add(new FileNameToken { MetadataName = "procedurename", DisplayName = "Procedure name", AlternativeDisplayName = HolderDisplayName });
                tokens.Add(new FileNameToken { MetadataName = "serialnumber", DisplayName = "Serial number", AlternativeDisplayName = HolderDisplayName });
                return tokens;
            }
        }

        public override List<FileNameToken> Tokens => MercuryTokenList;
    }

    /// <summary>User strings of instrument enums.</summary>
    public static class LocalizedEnums
    {
        public static string GasSourceTypeToUserString(MercurySourceTwoGasType gas) =>
            gas == MercurySourceTwoGasType.Gas2Invalid ? "Invalid" : gas.ToString();

        public static string SelectedChannelToUserString(MercurySampleGasInputState channel) =>
            channel == MercurySampleGasInputState.SampleGasSource ? "Sample Gas Source" :
            channel == MercurySampleGasInputState.SourceOne ? "Source 1" : "Source 2";

        public static string HeatFlowEnumToUserString(MercuryHeatFlowType type)
        {
            switch (type)
            {
                case MercuryHeatFlowType.T1: return "T1";
                case MercuryHeatFlowType.T4: return "T4";
                case MercuryHeatFlowType.T4P: return "T4P";
                case MercuryHeatFlowType.T4PX: return "T4PX";
                case MercuryHeatFlowType.Unknown: return "Unknown";
                default: return type.ToString();
            }
        }
    }

    /// <summary>
    /// The host's base of Mercury instrument plug-ins. RunTest drives one test through the instrument: procedure, start
    /// checks, results file and header, then every record the instrument sends into ProcessRecord.
    /// </summary>
    public abstract class TriosMercuryCommonInstrument : IInstrument, INotifyPropertyChanged
    {
        protected IMercuryInstrument _theMercuryInstrument;
        protected IMercuryProcedure _procedure;
        protected IMercuryInstrRunProxy _command_proxy;
        protected IAutoCalInterface _autoCal;
        protected IInstrumentItem _procedurePreamble;
        protected IInstrumentItem _procedureEpilogue;
        protected ResultsFileMercury _resultsFile;
        protected ISignalsService _theSignalsService;
        protected VideoCaptureControlEx _videoCaptureControlEx;
        protected CameraPanel _cameraForm;
        protected ResultsZone _currentZone;
        private Dictionary<int, Guid> _signalVariables;
        private bool _isRunning;
        private bool _connected;

        public event PropertyChangedEventHandler PropertyChanged;

        protected TriosMercuryCommonInstrument(CalroVex.General.IUIHandler uiHandler, INST_ACCESS instAccess)
        {
            InstAccess = instAccess ?? new INST_ACCESS();
            MercuryCommonPublicInterfaces.MercuryServices.Register(BootstrapperSingleton.Container);
            _theSignalsService = Resolve<ISignalsService>();
            if (TheTestService != null)
                TheTestService.TriosPluginDelegate = this;
            var history = Resolve<IHistoryService>();
            if (history != null)
                history.HistoryEvent += TheHistoryService_HistoryEvent;
        }

        #region Host services

        /// <summary>Resolves a host service from the common service locator; default when none is registered.</summary>
        protected static T Resolve<T>() where T : class
        {
            try
            {
                return ServiceLocator.IsLocationProviderSet ? ServiceLocator.Current.GetInstance<T>() : null;
            }
            catch (ActivationException)
            {
                return null;
            }
        }

        public INST_ACCESS InstAccess { get; }
        public ITestService TheTestService => Resolve<ITestService>();
        public IExecutionService TheExecutionService => Resolve<IExecutionService>();
        public INotificationService TheNotificationService => Resolve<INotificationService>();
        public IApplicationService TheApplicationService => Resolve<IApplicationService>();
        public IUnitsService TheUnitsService => Resolve<IUnitsService>();
        public ISignalsService TheSignalsService => _theSignalsService ?? (_theSignalsService = Resolve<ISignalsService>());
        public MercuryCommonBootstrapper.Bootstrapper Bootstrapper => BootstrapperSingleton.TheBootstrapper;

        #endregion

        #region State

        public abstract IMercuryInstrument TheMercuryInstrument { get; }
        public ResultsFile Results => _resultsFile;
        public IMercuryInstrRunProxy CommandProxy => _command_proxy;
        public bool IsRunning => _isRunning;
        public bool IsOnline => !InstAccess.offline && _connected && TheMercuryInstrument.IsConnected;
        public bool IsConnected => _connected;
        public string InstrumentTypeName =>
            TheMercuryInstrument.Cortex.Model == MercuryInstrumentModels.X3DSC ? "X3 DSC" : TheMercuryInstrument.Cortex.Model.ToString();
        public virtual InstrumentType InstrumentType => default;
        public virtual int TriosInstrumentProtocolVersion => 1;
        public virtual IInstrumentItem ProcedurePreamble => _procedurePreamble;
        public virtual IInstrumentItem ProcedureEpilogue => _procedureEpilogue;
        public virtual FileTokenHelper TokenHelper => new MercuryFileTokenHelper();
        protected virtual List<Guid> VariablesToHideFromUser { get; set; } = new List<Guid>();
        public List<string> SysLog { get; } = new List<string>();

        protected void InitializeSyslog()
        {
            SysLog.Add($"{DateTime.Now:s} syslog started for {GetType().Name}");
        }

        protected void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        #endregion

        #region Run path

        /// <summary>Runs a test on the instrument and returns its results file (the host saves it).</summary>
        public ResultsFile RunTest(ITest test)
        {
            var procedure = CreateProcedure(test);
            ProcedureStartInstrumentSpecific(procedure, test, false);

            _procedure = procedure;
            _currentZone = null;
            _signalVariables = null;
            TheExecutionService.CurrentTest = test;

            // The calibrations the instrument holds at the start are the ones the run uses.
            test.AppliedCalibrations.Clear();
            foreach (var type in TheMercuryInstrument.Cortex.Calibrations.Keys.ToList())
            {
                var summary = CreateCalSummaryFromInstrument(type);
                if (summary != null)
                    test.AppliedCalibrations.Add(summary);
            }

            _resultsFile = CreateNewResultsFile();
            _resultsFile.InstrumentLayerProcedure = procedure;
            _resultsFile.OriginalInstrumentLayerProcedure = procedure;
            var preamble = new MercuryProcedurePreamble(false)
            {
                AbsoluteFilePath = test.AbsoluteFilePath ?? "",
                Test_Name = test.Name ?? "",
                Test_SampleName = test.SampleName ?? "",
                Test_Id = test.Id,
                Test_TestType = test.TestType,
                Test_Standard = test.Standard,
            };
            _resultsFile.ProcedurePreamble = preamble;
            _procedurePreamble = preamble;
            PopulateResultsHeader(_resultsFile, procedure);

            _isRunning = true;
            OnPropertyChanged(nameof(IsRunning));
            try
            {
                foreach (var record in TheMercuryInstrument.PlayBack(procedure))
                {
                    if (TheExecutionService.StopCurrentRequested)
                        break;
                    ProcessRecord(record, _resultsFile);
                }
            }
            finally
            {
                _isRunning = false;
                OnPropertyChanged(nameof(IsRunning));
            }
            TheExecutionService.FinishCurrent(true);
            RecordSamplingInterval(_resultsFile);

            var epilogue = new MercuryProcedureEpilogue();
            _resultsFile.ProcedureEpilogue = epilogue;
            _procedureEpilogue = epilogue;
            return _resultsFile;
        }

        /// <summary>Records the run's data sampling interval (s per point, from the zone with most points) in the file
        /// scalar DefaultSamplingRate, unless the file already has it.</summary>
        private static void RecordSamplingInterval(ResultsFile file)
        {
            var zone = file.OrderByDescending(z => z.Matrix.PointCount).FirstOrDefault();
            var bucket = file.ScalarPool.MainBucket;
            if (zone == null || zone.Matrix.PointCount < 2 || bucket.Contains(ThermalScalarIds.DefaultSamplingRate) ||
                !zone.Matrix.ContainsVariable(VariableConstants.ExperimentTimeSeconds))
                return;
            var m = zone.Matrix;
            double span = m.GetDouble(VariableConstants.ExperimentTimeSeconds, m.PointCount - 1) - m.GetDouble(VariableConstants.ExperimentTimeSeconds, 0);
            if (span > 0)
                bucket[ThermalScalarIds.DefaultSamplingRate].SetValue((float)(span / (m.PointCount - 1)));
        }

        /// <summary>Builds the procedure for a test; the instrument layer knows its set-procedure command.</summary>
        protected virtual IMercuryProcedure CreateProcedure(ITest test) => TheMercuryInstrument.CreateProcedure(test);

        public virtual void ProcedureStartInstrumentSpecific(IMercuryProcedure procedure, ITest test, bool resume)
        {
            if (procedure == null)
                throw new ArgumentNullException(nameof(procedure));
            if (!TheMercuryInstrument.IsConnected)
                throw new InvalidOperationException("The instrument is not connected.");
            TheNotificationService?.LogDebugMessage($"Procedure start: {test.TestType}, resume={resume}", false);
        }

        public abstract ResultsFileMercury CreateNewResultsFile();

        protected virtual void PopulateResultsHeader(ResultsFile resultsFile, IInstrumentItem procedure)
        {
            var rf = resultsFile as ResultsFileMercury;
            var test = TheExecutionService.CurrentTest;
            if (rf == null || test == null)
                return;
            rf.TestObject = test;
            rf.ScalarPool.MainBucket[ScalarIds.RunDateTime].SetValue(DateTime.Now);
        }

        protected abstract ResultsZone InitializeZone(IMercuryProcedure procedure, ResultsFile resultsFile);

        /// <summary>Records of a run: a segment starts a zone, data adds a point, every record is kept in the file.</summary>
        protected virtual void ProcessRecord(IMercuryRecord r, ResultsFile resultsFile = null, bool backupPoint = true)
        {
            var file = resultsFile ?? _resultsFile;
            if (file == null || r == null)
                return;

            switch (r.Tag)
            {
                case "SGMT":
                    _currentZone = InitializeZone(_procedure, file);
                    break;

                case "DATA":
                    if (_currentZone == null)
                        _currentZone = InitializeZone(_procedure, file);
                    AddDataPoint(r.Data);
                    break;
            }

            (file as ResultsFileMercury)?.AddRecord(r);
        }

        private void AddDataPoint(List<byte> data)
        {
            if (_signalVariables == null)
            {
                _signalVariables = new Dictionary<int, Guid>();
                foreach (var entry in TheSignalsService.GetEnumerator(TheMercuryInstrument.GetInstrumentType))
                    _signalVariables[entry.Key] = entry.Value.VariableDisplay.Id;
            }

            var signals = _procedure.SignalSection;
            var bytes = data.ToArray();
            var point = new Dictionary<Guid, double>();
            for (int i = 0; i < signals.Count && 8 * i + 8 <= bytes.Length; i++)
            {
                if (_signalVariables.TryGetValue(signals[i], out var variable))
                    point[variable] = BitConverter.ToDouble(bytes, 8 * i);
            }
            AddNormalizedSignals(point);
            if (_currentZone.AddPoint(point) == 0)
            {
                // The heat-flow variants not in use are kept but hidden from the user.
                foreach (var hidden in VariablesToHideFromUser.Where(_currentZone.Matrix.ContainsVariable))
                    _currentZone.Matrix.SetColumnFlag(hidden, ResultsColumnStoredFlags.Hidden, true);
            }
        }

        /// <summary>Signals the host also keeps per gram of sample (the calibrations read these normalized columns).</summary>
        private static readonly KeyValuePair<Guid, Guid>[] NormalizedSignals =
        {
            new KeyValuePair<Guid, Guid>(ThermalVariableConstants.HeatFlowT4PFilt, ThermalVariableConstants.NormalizedHeatFlowT4PFilt),
            new KeyValuePair<Guid, Guid>(ThermalVariableConstants.HeatFlowT4Filt, ThermalVariableConstants.NormalizedHeatFlowT4Filt),
            new KeyValuePair<Guid, Guid>(ThermalVariableConstants.HeatFlowT1Filt, ThermalVariableConstants.NormalizedHeatFlowT1Filt),
            new KeyValuePair<Guid, Guid>(ThermalVariableConstants.DirectHeatCapacityUnc, ThermalVariableConstants.NormalizedDirectHeatCapacityUnc),
            new KeyValuePair<Guid, Guid>(ThermalVariableConstants.Modulated_HeatCapacityReversingUncFinal,
                ThermalVariableConstants.NormalizedModulated_HeatCapacityReversingUncFinal),
        };

        /// <summary>Adds the per-gram value of each such signal of the point (sample mass in kg in the results file).</summary>
        private void AddNormalizedSignals(Dictionary<Guid, double> point)
        {
            double grams = ((_resultsFile?.Sample as CalroVex.ThermalCommon.SampleThermal)?.SampleSize ?? 0) * 1000.0;
            if (!(grams > 0))
                return;
            foreach (var pair in NormalizedSignals)
            {
                if (point.TryGetValue(pair.Key, out var value))
                    point[pair.Value] = value / grams;
            }
        }

        public virtual ResultsFile CreateExperiment() => CreateNewResultsFile();

        #endregion

        #region Connection, views, tool windows

        public virtual bool Connect()
        {
            var ok = TheMercuryInstrument.Connect();
            if (!ok)
                return false;

            TheMercuryInstrument.Cortex.PropertyChanged -= CortexOnPropertyChanged;
            TheMercuryInstrument.Cortex.PropertyChanged += CortexOnPropertyChanged;
            LoadInInstrumentSpecificUserViews();
            SwapViewsInRegions();
            Connected(InstrumentConnectionState.Connected);
            return true;
        }

        public virtual void Connected(InstrumentConnectionState state)
        {
            _connected = state == InstrumentConnectionState.Connected;
            OnPropertyChanged(nameof(IsConnected));
        }

        protected virtual void CortexOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            OnPropertyChanged("Cortex." + args.PropertyName);
        }

        protected virtual void LoadInInstrumentSpecificUserViews()
        {
        }

        public virtual void SwapViewsInRegions()
        {
            var regionManager = Prism.Unity.UnityContainerHelper.TryResolve<Prism.Regions.IRegionManager>(Bootstrapper.Container);
            regionManager?.RequestNavigate("ControlPanelRegion", "MercuryControlPanelView");
        }

        public virtual bool HandlesToolWindow(string key) => key == "MercuryCameraPanel";

        public virtual IDockCntrl CreateToolWindow(string key) => key == "MercuryCameraPanel" ? _cameraForm : null;

        public virtual bool BeforeCloseDocument(IAppDoc document) => true;

        #endregion

        #region Menus

        public virtual bool HandleCmd(MenuItemWrapper mi)
        {
            switch (mi.MenuCmd)
            {
                case "ViewCamera":
                    (CalroVex.MainApp.App as IToolWindowHost)?.ToggleToolWindowViewState("MercuryCameraPanel");
                    return true;
            }
            return false;
        }

        public virtual bool TweakMenuItem(MenuItemWrapper mi)
        {
            switch (mi.MenuCmd)
            {
                case "Calibrate":
                    mi.Enabled = IsConnected && !IsRunning;
                    return true;
            }
            return false;
        }

        public virtual void ExecutionServiceError(Exception e)
        {
            TheNotificationService?.LogErrorMessage(0, e.Message, true);
        }

        #endregion

        #region Tests, standards, signals

        public virtual List<MercuryTemperatureKCellStandard> TemperatureStandardsList { get; set; }

        public virtual List<MercuryTemperatureKCellStandard> DefaultTemperatureKCellStandards =>
            new List<MercuryTemperatureKCellStandard>();

        /// <summary>Loads the temperature standards table of the instrument folder, else the defaults (copied).</summary>
        protected List<MercuryTemperatureKCellStandard> GetTemperatureStandardsList()
        {
            var path = Path.Combine(TheApplicationService?.AllUsersInstrumentPath ?? "", "Misc", "TemperatureStandards.std");
            if (File.Exists(path))
            {
                try
                {
                    using (var reader = new BinaryReader(File.OpenRead(path)))
                    {
                        var result = new List<MercuryTemperatureKCellStandard>();
                        for (int n = reader.ReadInt32(); n > 0; n--)
                        {
                            var item = new MercuryTemperatureKCellStandard();
                            item.ReadFromBinary(reader);
                            result.Add(item);
                        }
                        return result;
                    }
                }
                catch (Exception e)
                {
                    MainAppNotify.NotifyNoDialog(NotificationLevel.Error, 1173, e.Message);
                }
            }
            return DefaultTemperatureKCellStandards.Select(x => (MercuryTemperatureKCellStandard)x.Clone()).ToList();
        }

        public virtual List<MercuryTemperatureKCellStandard> GetTemperatureStandardTable() => TemperatureStandardsList;
        public virtual List<MercuryHeatCpStandard> GetHeatCpStandards() => new List<MercuryHeatCpStandard>();

        public abstract List<KeyValuePair<MercuryProcedureType, string>> GetTestList(MercuryTestMode testMode,
            ApplicationUserLevel userLevel = ApplicationUserLevel.Normal);

        public abstract List<KeyValuePair<MercuryProcedureType, string>> GetTestList();

        public abstract List<KeyValuePair<MercuryTestMode, string>> GetModeList(
            ApplicationUserLevel userLevel = ApplicationUserLevel.Normal);

        public virtual string GetTestTypeName(MercuryProcedureType testType) => testType.ToString();
        public virtual Dictionary<int, string> ExtraSignalList(bool modulated) => new Dictionary<int, string>();
        public virtual List<int> AllKnownSignals() => new List<int>();
        public virtual List<int> GetUserLevelSignals(ApplicationUserLevel userLevel) => new List<int>();
        public virtual List<IThermalPan> GetDefaultTray() => new List<IThermalPan>();
        protected virtual IThermalPan CreateThermalPan() => new ThermalPan();

        protected virtual void ClearTestsSampleInfo(ITest test)
        {
        }

        public virtual void SetInstrumentVariablePreferences(IVariablePreferences preferences)
        {
        }

        #endregion

        #region Auto-calibration sequence

        /// <summary>Called by the execution service after each run of a queued sequence; false stops the queue.</summary>
        public virtual bool ContinueSequence(ITest test)
        {
            if (_autoCal == null)
                _autoCal = new EmptyAutoCal(TheExecutionService, Guid.Empty);
            return test != null && !(TheExecutionService?.StopAfterCurrentRequested ?? false);
        }

        protected virtual IAutoCalInterface CreateAutoCalFromProcedureType(MercuryProcedureType procedureType, Guid guid) =>
            new EmptyAutoCal(TheExecutionService, guid);

        #endregion

        #region Calibrations

        /// <summary>Sends each summary's calibration to the instrument, in order; false if any was refused.</summary>
        public virtual bool ApplyCalibration(List<ICalibrationSummaryBase> summaries, bool displayError = true)
        {
            bool all = true;
            foreach (var summary in summaries)
            {
                var response = summary.InstrumentResponse;
                bool ok = response != null && TheMercuryInstrument.ApplyCalibration(response);
                if (!ok)
                {
                    all = false;
                    var text = $"Calibration {response?.CalibrationType} could not be applied to the instrument.";
                    if (displayError)
                        MainAppNotify.NotifyNoDialog(NotificationLevel.Error, 1180, text);
                    else
                        TheNotificationService?.LogDebugMessage(text, false);
                }
            }
            return all;
        }

        public virtual ICalibrationSummaryBase CreateCalSummaryFromInstrument(CalibrationTypes type) => null;

        public virtual ICalibrationSummaryBase CreateSpecificCalSummary(CalibrationTypes type, ResultsFile analysisFile) => null;

        public virtual ICalibrationSummaryBase ReadDerivedCalSummary(CalibrationTypes type, BinaryReader reader,
            ITestService testService = null) => null;

        #endregion

        #region History

        public virtual void TheHistoryService_HistoryEvent(Actions action, List<Record> records)
        {
            TheNotificationService?.LogDebugMessage($"History action {action} not handled ({records.Count} records)", false);
        }

        /// <summary>Makes a test from a results file's test and sends it to the running queue or the test queue.</summary>
        protected void SendTestFromResultsFileToQueue(MercuryTestStatus queue, ResultsFileMercury resultsFile, bool populateSample)
        {
            var test = resultsFile?.TestObject;
            if (test == null)
                return;
            if (!populateSample)
                ClearTestsSampleInfo(test);
            if (queue == MercuryTestStatus.RunningQueue)
                TheExecutionService.PushTest(test, MercuryTestStatus.RunningQueue);
            else
                TheTestService.AddTest(test);
        }

        #endregion

        public override string ToString() => GetType().Name;
    }
}

namespace CalroVex.MercuryCommonBootstrapper
{
    using Unity;

    /// <summary>The common Mercury bootstrapper: owns the Unity container, the region manager and the control panel.</summary>
    public class Bootstrapper
    {
        public Bootstrapper(CalroVex.Mercury.General.TriosMercuryCommonInstrument instrument)
        {
            Instrument = instrument;
            Container = CalroVex.Mercury.General.BootstrapperSingleton.Container;
            if (!Container.IsRegistered<Prism.Regions.IRegionManager>())
                Container.RegisterInstance<Prism.Regions.IRegionManager>(new Prism.Regions.RegionManager());
        }

        public CalroVex.Mercury.General.TriosMercuryCommonInstrument Instrument { get; }
        public IUnityContainer Container { get; }

        /// <summary>The instrument control panel (a WPF element on Windows; not created on this machine).</summary>
        public object ControlPanel { get; protected set; }
    }
}

namespace CalroVex.MercuryDscBootstrapper
{
    /// <summary>The DSC bootstrapper: the common one plus the DSC views.</summary>
    public class Bootstrapper : MercuryCommonBootstrapper.Bootstrapper
    {
        public Bootstrapper(CalroVex.Mercury.General.TriosMercuryCommonInstrument instrument) : base(instrument)
        {
            var regions = (Prism.Regions.RegionManager)Container.Resolve(typeof(Prism.Regions.IRegionManager), null);
            foreach (var view in new[] { "DscTableView", "MultiDscTableView", "DscRunningTableView", "MultiDscRunningTableView", "DscFormView" })
                regions.RegisterView(view);
        }
    }
}

// Stand-in for the host's Mercury services: execution (the running queue and the test queue), notification (log to
// the console and a message list), application (paths, user level, console dialogs), history (history records and
// their event), signals (signal id -> variable registrations per instrument type), data processing (marker), and the
// registration of all of them in a Unity container that also serves CommonServiceLocator
// (CalroVex.MercuryCommonPublicInterfaces.MercuryServices).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentSupport;
using CalroVex.Mercury.General;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonDataProcessingService;
using CalroVex.MercuryCommonExecutionService;
using CalroVex.MercuryCommonHistoryService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonTestService;
using CalroVex.PublicInterfaces.SystemIntegrity;
using CalroVex.Utils.PyThunk.Units;
using CommonServiceLocator;
using Unity;

namespace CalroVex.MercuryCommonExecutionService
{
    /// <summary>A command that runs an action (the stop commands of the execution service).</summary>
    public class ActionCommand : ICommand
    {
        private readonly Action _action;

        public ActionCommand(Action action)
        {
            _action = action;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _action();
    }

    public interface IExecutionService
    {
        /// <summary>The test that runs (or ran last); set by StartNext or by the run path.</summary>
        ITest CurrentTest { get; set; }
        List<ITest> RunningQueue { get; }
        List<ITest> TestQueue { get; }
        bool StopAfterCurrentRequested { get; }
        bool StopCurrentRequested { get; }
        ICommand StopAfterCurrent { get; }
        ICommand StopCurrentContinueNext { get; }
        event EventHandler QueueChanged;
        ITest PeekTest();
        bool PushTest(ITest test, MercuryTestStatus status);
        bool RemoveTest(ITest test);
        ITest StartNext();
        void FinishCurrent(bool completed);
    }

    /// <summary>
    /// The run queues. The running queue holds the tests waiting to run: only tests whose status is still
    /// RunningQueue or PriorityRepeat count as waiting (setting another status takes a test off the head).
    /// PriorityRepeat puts a test at the head. The test queue holds tests sent to the design view.
    /// </summary>
    public class ExecutionService : IExecutionService
    {
        public ExecutionService()
        {
            StopAfterCurrent = new ActionCommand(() => StopAfterCurrentRequested = true);
            StopCurrentContinueNext = new ActionCommand(() => StopCurrentRequested = true);
        }

        public ITest CurrentTest { get; set; }
        public List<ITest> RunningQueue { get; } = new List<ITest>();
        public List<ITest> TestQueue { get; } = new List<ITest>();
        public bool StopAfterCurrentRequested { get; private set; }
        public bool StopCurrentRequested { get; private set; }
        public ICommand StopAfterCurrent { get; }
        public ICommand StopCurrentContinueNext { get; }
        public event EventHandler QueueChanged;

        private static bool IsWaiting(ITest t) =>
            t.Status == MercuryTestStatus.RunningQueue || t.Status == MercuryTestStatus.PriorityRepeat;

        public ITest PeekTest()
        {
            lock (RunningQueue)
            {
                RunningQueue.RemoveAll(t => !IsWaiting(t));
                return RunningQueue.FirstOrDefault();
            }
        }

        public bool PushTest(ITest test, MercuryTestStatus status)
        {
            if (test == null)
                return false;
            if (status == MercuryTestStatus.TestQueue)
            {
                lock (TestQueue)
                {
                    TestQueue.Add(test);
                }
            }
            else
            {
                lock (RunningQueue)
                {
                    if (status == MercuryTestStatus.PriorityRepeat)
                        RunningQueue.Insert(0, test);
                    else
                        RunningQueue.Add(test);
                }
                if (status != MercuryTestStatus.PriorityRepeat)
                    status = MercuryTestStatus.RunningQueue;
            }
            test.Status = status;
            QueueChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public bool RemoveTest(ITest test)
        {
            bool removed;
            lock (RunningQueue)
            {
                removed = RunningQueue.Remove(test);
            }
            lock (TestQueue)
            {
                removed |= TestQueue.Remove(test);
            }
            if (removed)
                QueueChanged?.Invoke(this, EventArgs.Empty);
            return removed;
        }

        /// <summary>Takes the next waiting test as the current test (null when none, or after "stop after run").</summary>
        public ITest StartNext()
        {
            if (StopAfterCurrentRequested)
            {
                StopAfterCurrentRequested = false;
                return null;
            }
            StopCurrentRequested = false;
            ITest next;
            lock (RunningQueue)
            {
                next = PeekTest();
                if (next != null)
                    RunningQueue.Remove(next);
            }
            if (next != null)
            {
                next.Status = MercuryTestStatus.Running;
                CurrentTest = next;
                QueueChanged?.Invoke(this, EventArgs.Empty);
            }
            return next;
        }

        /// <summary>Marks the current test finished; it stays CurrentTest until the next one starts.</summary>
        public void FinishCurrent(bool completed)
        {
            if (CurrentTest != null)
                CurrentTest.Status = completed && !StopCurrentRequested ? MercuryTestStatus.Completed : MercuryTestStatus.Incomplete;
            StopCurrentRequested = false;
        }
    }
}

namespace CalroVex.MercuryCommonNotificationService
{
    public interface INotificationService
    {
        List<string> Messages { get; }
        void LogDebugMessage(string message, bool flag = false);
        void LogErrorMessage(int code, string message, bool flag = false);
        void LogWarningMessage(int code, string message);
        void LogDebugButtonPressMessage(string message);
    }

    /// <summary>Writes messages to the console (debug ones only when <see cref="PrintDebug"/>) and keeps them all.</summary>
    public class NotificationService : INotificationService
    {
        public List<string> Messages { get; } = new List<string>();
        public bool PrintDebug { get; set; }

        private void Log(string kind, string text, bool print)
        {
            var line = $"[{kind}] {text}";
            lock (Messages)
            {
                Messages.Add(line);
            }
            if (print)
                Console.WriteLine(line);
        }

        public void LogDebugMessage(string message, bool flag = false) => Log("debug", message, PrintDebug);

        public void LogErrorMessage(int code, string message, bool flag = false) => Log("error " + code, message, true);

        public void LogWarningMessage(int code, string message) => Log("warning " + code, message, true);

        public void LogDebugButtonPressMessage(string message) => Log("button", message, PrintDebug);
    }
}

namespace CalroVex.MercuryCommonApplicationService
{
    public interface IApplicationService
    {
        string AllUsersInstrumentPath { get; }
        LoginLevel UserLevel { get; }
        System.Windows.Forms.DialogResult PostTAMessageBox(string caption, string text,
            System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon);
    }

    /// <summary>
    /// Application data: the instrument data folder (default: "TriosData" under the temp folder) and the user
    /// level (the application object's when not set here). Questions go to the console dialog.
    /// </summary>
    public class ApplicationService : IApplicationService
    {
        private LoginLevel? _userLevel;

        public string AllUsersInstrumentPath { get; set; } = Path.Combine(Path.GetTempPath(), "TriosData");

        public LoginLevel UserLevel
        {
            get { return _userLevel ?? MainApp.App.UserLevel; }
            set { _userLevel = value; }
        }

        public System.Windows.Forms.DialogResult PostTAMessageBox(string caption, string text,
            System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
        {
            return Resources.Xaml.DialogsAndNotifiers.PostTAMessageBox.Show(caption, text, buttons, icon);
        }
    }
}

namespace CalroVex.MercuryCommonHistoryService
{
    /// <summary>What the user asked for on history records.</summary>
    public enum Actions
    {
        OpenForViewIndependently = 0, SendProcToRunningNew, SendProcToTestIndependently, SendProcToTestNew
    }

    /// <summary>A history record: a finished run and its file.</summary>
    public class Record
    {
        public Record(string itemPath)
        {
            ItemPath = itemPath;
        }

        public string ItemPath { get; }
    }

    public delegate void HistoryEventHandler(Actions action, List<Record> records);

    public interface IHistoryService
    {
        List<Record> Records { get; }
        event HistoryEventHandler HistoryEvent;
        void Add(string itemPath);
        void Raise(Actions action, List<Record> records);
    }

    /// <summary>The run history: records of saved runs; Raise passes a user action on records to the subscribers.</summary>
    public class HistoryService : IHistoryService
    {
        public List<Record> Records { get; } = new List<Record>();
        public event HistoryEventHandler HistoryEvent;

        public void Add(string itemPath)
        {
            lock (Records)
            {
                Records.Add(new Record(itemPath));
            }
        }

        public void Raise(Actions action, List<Record> records) => HistoryEvent?.Invoke(action, records);
    }
}

namespace CalroVex.MercuryCommonSignalsService
{
    /// <summary>How a registered signal is displayed: the variable.</summary>
    public class MercuryVariableDisplay
    {
        public Guid Id { get; set; }
    }

    public interface IMercuryVariable
    {
        int SignalId { get; }
        MercuryVariableDisplay VariableDisplay { get; }
        string Description { get; }
        string Units { get; }
        MercuryVariableAssociations Associations { get; }
    }

    public class MercuryVariable : IMercuryVariable
    {
        public int SignalId { get; set; }
        public MercuryVariableDisplay VariableDisplay { get; set; } = new MercuryVariableDisplay();
        public string Description { get; set; } = "";
        public string Units { get; set; } = "";
        public MercuryVariableAssociations Associations { get; set; }
    }

    public interface ISignalsService
    {
        bool Add(MercuryInstrumentTypes instrumentType, int signalId, VariablesHandler handler, Guid variableId,
            string units, MercuryVariableAssociations associations);
        bool Add(MercuryInstrumentTypes instrumentType, int signalId, VariablesHandler handler, Guid variableId,
            MercuryVariableAssociations associations);
        bool ContainsKey(MercuryInstrumentTypes instrumentType, int signalId);
        IEnumerable<int> Keys(MercuryInstrumentTypes instrumentType);
        IMercuryVariable Get(MercuryInstrumentTypes instrumentType, int signalId);
        IEnumerable<KeyValuePair<int, IMercuryVariable>> GetEnumerator(MercuryInstrumentTypes instrumentType);
    }

    /// <summary>
    /// Signal registrations per instrument type, in registration order: signal id -> variable, units and
    /// associations. Registering a signal id again for the same type fails (returns false). The variable is made
    /// known to the variables handler when it is not registered yet.
    /// </summary>
    public class SignalsService : ISignalsService
    {
        private readonly Dictionary<MercuryInstrumentTypes, List<KeyValuePair<int, IMercuryVariable>>> _signals =
            new Dictionary<MercuryInstrumentTypes, List<KeyValuePair<int, IMercuryVariable>>>();

        private List<KeyValuePair<int, IMercuryVariable>> List(MercuryInstrumentTypes type)
        {
            if (!_signals.TryGetValue(type, out var list))
                _signals[type] = list = new List<KeyValuePair<int, IMercuryVariable>>();
            return list;
        }

        public bool Add(MercuryInstrumentTypes instrumentType, int signalId, VariablesHandler handler, Guid variableId,
            string units, MercuryVariableAssociations associations)
        {
            lock (_signals)
            {
                var list = List(instrumentType);
                if (list.Any(x => x.Key == signalId))
                    return false;
                handler?.EnsureVariable(variableId, "Signal " + signalId, units ?? "");
                list.Add(new KeyValuePair<int, IMercuryVariable>(signalId, new MercuryVariable
                {
                    SignalId = signalId, VariableDisplay = new MercuryVariableDisplay { Id = variableId },
                    Units = units ?? "", Associations = associations
                }));
                return true;
            }
        }

        public bool Add(MercuryInstrumentTypes instrumentType, int signalId, VariablesHandler handler, Guid variableId,
            MercuryVariableAssociations associations)
        {
            return Add(instrumentType, signalId, handler, variableId, "", associations);
        }

        public bool ContainsKey(MercuryInstrumentTypes instrumentType, int signalId) =>
            Get(instrumentType, signalId) != null;

        public IEnumerable<int> Keys(MercuryInstrumentTypes instrumentType)
        {
            lock (_signals)
            {
                return List(instrumentType).Select(x => x.Key).ToList();
            }
        }

        public IMercuryVariable Get(MercuryInstrumentTypes instrumentType, int signalId)
        {
            lock (_signals)
            {
                return List(instrumentType).FirstOrDefault(x => x.Key == signalId).Value;
            }
        }

        public IEnumerable<KeyValuePair<int, IMercuryVariable>> GetEnumerator(MercuryInstrumentTypes instrumentType)
        {
            lock (_signals)
            {
                return List(instrumentType).ToList();
            }
        }
    }
}

namespace CalroVex.MercuryCommonDataProcessingService
{
    /// <summary>The data-processing service (nothing of it is called by the plug-in).</summary>
    public interface IDataProcessingService
    {
    }

    public class DataProcessingService : IDataProcessingService
    {
    }
}

namespace CalroVex.MercuryCommonPublicInterfaces
{
    /// <summary>Registers the Mercury services in a Unity container and serves them through CommonServiceLocator.</summary>
    public static class MercuryServices
    {
        /// <summary>
        /// Registers a singleton of each service not registered yet (test service: the DSC one), and makes
        /// ServiceLocator.Current resolve from the container.
        /// </summary>
        public static IUnityContainer Register(IUnityContainer container)
        {
            Ensure<IUnitsService>(container, () => new UnitsService());
            Ensure<IApplicationService>(container, () => new ApplicationService());
            Ensure<INotificationService>(container, () => new NotificationService());
            Ensure<IExecutionService>(container, () => new ExecutionService());
            Ensure<IHistoryService>(container, () => new HistoryService());
            Ensure<ISignalsService>(container, () => new SignalsService());
            Ensure<IDataProcessingService>(container, () => new DataProcessingService());
            Ensure<ITestService>(container, () => new MercuryDSCTestService.DscTestService(
                container.Resolve<IUnitsService>(), null, container.Resolve<IApplicationService>(),
                container.Resolve<INotificationService>(), container.Resolve<ISignalsService>()));
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocator(container));
            return container;
        }

        private static void Ensure<T>(IUnityContainer container, Func<T> create)
        {
            if (!container.IsRegistered<T>())
                container.RegisterInstance(create());
        }
    }

    /// <summary>CommonServiceLocator over a Unity container (unregistered interfaces resolve to null).</summary>
    public class UnityServiceLocator : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _container;

        public UnityServiceLocator(IUnityContainer container)
        {
            _container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            if (serviceType.IsInterface && !_container.IsRegistered(serviceType, key))
                return null;
            return _container.Resolve(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) => _container.ResolveAll(serviceType);
    }
}

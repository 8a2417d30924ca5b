// Stand-in for the host application's utility layer: the application object (CalroVex.MainApp.App and the static
// CalroVex.Utils.MainApp.App), notifications (MainAppNotify), the document manager that runs registered
// transformations ("Type#Mode"; CommitApply also applies the resulting calibration summaries to the instrument),
// user preferences, user levels (CalroVex.PublicInterfaces.SystemIntegrity / .Utils.Enums), units
// (CalroVex.Utils.PyThunk.Units) and the empty CalroVex.GeneralHelpers / PublicInterfaces.Utils / IDEUtilities.
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.CommonComponents.Analysis;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.Mercury.General;
using CalroVex.PublicInterfaces.SystemIntegrity;
using CalroVex.PublicInterfaces.Utils.Enums;
using CalroVex.ThermalCommon.Calibration;

namespace CalroVex
{
    /// <summary>The host's application object. The host sets <see cref="App"/> at start-up.</summary>
    public static class MainApp
    {
        private static Utils.IMainApp _app;

        public static Utils.IMainApp App
        {
            get { return _app ?? (_app = new Utils.HostApp()); }
            set { _app = value; }
        }
    }
}

namespace CalroVex.PublicInterfaces.SystemIntegrity
{
    /// <summary>User level, from the most to the least privileged user (synonyms share a value); the plug-in
    /// tests "this level or more privileged" with <c>&lt;=</c>.</summary>
    public enum LoginLevel
    {
        Factory = 0, Service = 1, HighEnd = 2, Admin = 3, Engineer = 4, Operator = 5, Normal = 5
    }
}

namespace CalroVex.PublicInterfaces.Utils.Enums
{
    public enum NotificationLevel { DEBUG = 0, DebugOnly, Information, Notify, Warning, Error, CriticalError }

    /// <summary>User level as the plug-in API takes it; same names and values as LoginLevel.</summary>
    public enum ApplicationUserLevel
    {
        Factory = 0, Service = 1, HighEnd = 2, Admin = 3, Engineer = 4, Operator = 5, Normal = 5
    }
}

namespace CalroVex.PublicInterfaces.Utils { }

namespace CalroVex.GeneralHelpers { }

namespace CalroVex.Utils.IDEUtilities { }

namespace CalroVex.Utils.MainApp
{
    /// <summary>Static access to the application object (CalroVex.MainApp.App).</summary>
    public static class App
    {
        public static LoginLevel UserLevel => CalroVex.MainApp.App.UserLevel;

        public static bool InvokeRequiredForUI => CalroVex.MainApp.App.InvokeRequiredForUI;

        public static object InvokeForUI(Delegate d) => CalroVex.MainApp.App.InvokeForUI(d);
    }
}

namespace CalroVex.Utils.Document { }

namespace CalroVex.Utils
{
    /// <summary>A document of the application (results documents implement it).</summary>
    public interface IAppDoc
    {
    }

    public enum DocumentType { Experiment }

    /// <summary>User settings of the application (key/value; a section prefixes the key).</summary>
    public interface IUserPreferences
    {
        void SetUserSetting(string key, string value);
        object GetUserSetting(string key);
        object GetUserSetting(string section, string key);
    }

    public class UserPreferences : IUserPreferences
    {
        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();

        public void SetUserSetting(string key, string value)
        {
            lock (_settings)
            {
                _settings[key] = value;
            }
        }

        public object GetUserSetting(string key)
        {
            lock (_settings)
            {
                return _settings.TryGetValue(key, out var v) ? v : null;
            }
        }

        public object GetUserSetting(string section, string key) => GetUserSetting(section + "/" + key);
    }

    public interface IMainApp
    {
        LoginLevel UserLevel { get; }
        bool InvokeRequiredForUI { get; }
        object InvokeForUI(Delegate d);
        void BeginInvokeForUI(Delegate d);
        IUserPreferences Prefs { get; }
        System.Windows.Forms.IWin32Window MainForm { get; }
    }

    public interface IDocViewApp
    {
        IDocumentManager DocumentManager { get; }
        List<IAppDoc> LoadFilesSynchronous(DocumentType type, string[] fileNames);
        string CurrentContext { get; set; }
        List<IAppDoc> GetSelectedDocuments();
    }

    public interface IDocumentManager
    {
        List<IAppDoc> GetDocuments();
        List<IAppDoc> GetSelectedDocuments();
        List<IAppDoc> Transform(IEnumerable<object> items, string transformType);
    }

    /// <summary>
    /// The console host's application object: user level, preferences, open documents, the instrument plug-in.
    /// There is no UI thread, so UI invocations run at once on the calling thread.
    /// </summary>
    public class HostApp : IMainApp, IDocViewApp, IVariablesApp, IHasInstrument, AppCommonContainer.IToolWindowHost
    {
        public HostApp()
        {
            DocumentManager = new DocumentManager(this);
        }

        public LoginLevel UserLevel { get; set; } = LoginLevel.Operator;
        public bool InvokeRequiredForUI => false;
        public IUserPreferences Prefs { get; } = new UserPreferences();
        public System.Windows.Forms.IWin32Window MainForm => null;
        public IDocumentManager DocumentManager { get; }
        public string CurrentContext { get; set; } = "";
        public VariablesHandler VariablesHandler { get; } = new VariablesHandler();

        /// <summary>The instrument plug-in the host loaded (a TriosMercuryCommonInstrument).</summary>
        public object Instrument { get; set; }

        /// <summary>Tool windows toggled visible (by key).</summary>
        public HashSet<string> VisibleToolWindows { get; } = new HashSet<string>();

        public object InvokeForUI(Delegate d) => d.DynamicInvoke();

        public void BeginInvokeForUI(Delegate d) => d.DynamicInvoke();

        public void ToggleToolWindowViewState(string key)
        {
            if (!VisibleToolWindows.Remove(key))
                VisibleToolWindows.Add(key);
        }

        public List<IAppDoc> LoadFilesSynchronous(DocumentType type, string[] fileNames)
        {
            return fileNames.Select(f => ((DocumentManager)DocumentManager).Open(f)).Where(d => d != null).ToList();
        }

        public List<IAppDoc> GetSelectedDocuments() => DocumentManager.GetSelectedDocuments();
    }

    /// <summary>
    /// Open documents and the transformation entry point. Transform looks the type up in the transformation
    /// registry (AnalysisManager), runs it on the results files of the given items (documents or results files)
    /// and opens the results as new documents. A type ending in "#CommitApply" also applies the calibration
    /// summaries of the resulting analysis files to the instrument.
    /// </summary>
    public class DocumentManager : IDocumentManager
    {
        private readonly HostApp _app;
        private readonly List<IAppDoc> _documents = new List<IAppDoc>();
        private readonly List<IAppDoc> _selected = new List<IAppDoc>();

        public DocumentManager(HostApp app)
        {
            _app = app;
        }

        public static IAppDoc DocOf(ResultsFile file) => file == null ? null : (IAppDoc)file.Doc;

        public static ResultsFile FileOf(object item) => item as ResultsFile ?? (item as IResultsDoc)?.Results;

        /// <summary>Opens a saved results file as a document (null when it cannot be read).</summary>
        public IAppDoc Open(string fileName)
        {
            try
            {
                var doc = DocOf(ResultsFile.Open(fileName));
                if (doc != null)
                    Add(doc);
                return doc;
            }
            catch (Exception e)
            {
                MainAppNotify.NotifyNoDialog(NotificationLevel.Error, 0, "Cannot open " + fileName + ": " + e.Message, e);
                return null;
            }
        }

        public void Add(IAppDoc doc)
        {
            lock (_documents)
            {
                if (!_documents.Contains(doc))
                    _documents.Add(doc);
            }
        }

        /// <summary>Makes the given documents the selection (opening them if needed).</summary>
        public void Select(IEnumerable<IAppDoc> docs)
        {
            lock (_documents)
            {
                _selected.Clear();
                foreach (var d in docs)
                {
                    if (!_documents.Contains(d))
                        _documents.Add(d);
                    _selected.Add(d);
                }
            }
        }

        public List<IAppDoc> GetDocuments()
        {
            lock (_documents)
            {
                return _documents.ToList();
            }
        }

        public List<IAppDoc> GetSelectedDocuments()
        {
            lock (_documents)
            {
                return _selected.ToList();
            }
        }

        /// <summary>
        /// Runs the transformation registered for the type ("Type" or "Type#Mode"; the mode is handed to the
        /// transformation as its Parameter). Analysis files are applied to the instrument when the mode is
        /// CommitApply, given here or recorded by the transformation in the file (ThermalScalarIds.AutoAnalysisMode).
        /// </summary>
        public List<IAppDoc> Transform(IEnumerable<object> items, string transformType)
        {
            int hash = transformType.IndexOf('#');
            string type = hash < 0 ? transformType : transformType.Substring(0, hash);
            string mode = hash < 0 ? null : transformType.Substring(hash + 1);
            var transformation = AnalysisManager.Instance.GetTransformation(type);
            if (transformation == null)
                throw new InvalidOperationException("No transformation registered for type " + type);

            transformation.Parameter = mode;
            var inputs = items.Select(FileOf).Where(f => f != null).ToList();
            var results = transformation.Transform(inputs, out int baseFileIndex) ?? new List<ResultsFile>();
            var docs = new List<IAppDoc>();
            foreach (var result in results.Where(r => r != null))
            {
                var doc = DocOf(result);
                Add(doc);
                docs.Add(doc);
                if (result is ResultsFileMercuryCalAnalysis analysis && IsCommitApply(mode, analysis))
                    analysis.CalIsApplied = Apply(analysis);
            }
            return docs;
        }

        private static bool IsCommitApply(string mode, ResultsFile analysis)
        {
            if (mode != null)
                return mode == AutoCalAction.CommitApply.ToString();
            var bucket = analysis.ScalarPool.MainBucket;
            return bucket.Contains(ThermalScalarIds.AutoAnalysisMode) &&
                   bucket[ThermalScalarIds.AutoAnalysisMode].GetInt() == (int)AutoCalAction.CommitApply;
        }

        private bool Apply(ResultsFileMercuryCalAnalysis analysis)
        {
            var instrument = _app.Instrument as TriosMercuryCommonInstrument;
            var summaries = analysis.AnalysisSummaries?.Where(s => s != null).ToList();
            if (instrument == null || summaries == null || summaries.Count == 0)
                return false;
            return instrument.ApplyCalibration(summaries);
        }
    }

    /// <summary>Notifications of the application: written to the console and kept in <see cref="Messages"/>.</summary>
    public static class MainAppNotify
    {
        public static List<string> Messages { get; } = new List<string>();

        /// <summary>When false, debug notifications are kept but not printed.</summary>
        public static bool PrintDebug { get; set; }

        private static void Write(NotificationLevel level, int id, string text, object ex, bool dialog)
        {
            var line = $"[{level}{(id != 0 ? " " + id : "")}{(dialog ? " dialog" : "")}] {text}" +
                       (ex is Exception e ? " (" + e.Message + ")" : "");
            lock (Messages)
            {
                Messages.Add(line);
            }
            if (PrintDebug || (level != NotificationLevel.DEBUG && level != NotificationLevel.DebugOnly))
                Console.WriteLine(line);
        }

        public static void NotifyNoDialog(NotificationLevel level, int id, string text, object ex = null, bool b = false)
        {
            Write(level, id, text, ex, false);
        }

        public static void NotifyDialog(NotificationLevel level, int id, string text)
        {
            Write(level, id, text, null, true);
        }

        public static void NotifyNoDialogDebug(string text, object ex = null, bool b = false)
        {
            Write(NotificationLevel.DEBUG, 0, text, ex, false);
        }
    }
}

namespace CalroVex.Utils.PyThunk.Units
{
    public enum TemperatureUnits { Celsius = 0, Kelvin, Fahrenheit }

    /// <summary>Conversion of user units to the internal units (temperature: °C).</summary>
    public class UnitsHandlerBase
    {
        public static double ToInternal(double value, TemperatureUnits units)
        {
            switch (units)
            {
                case TemperatureUnits.Kelvin:
                    return value - 273.15;
                case TemperatureUnits.Fahrenheit:
                    return (value - 32.0) * 5.0 / 9.0;
                default:
                    return value;
            }
        }
    }

    /// <summary>The units service: the user's temperature unit.</summary>
    public interface IUnitsService
    {
        TemperatureUnits TemperatureUnit { get; set; }
    }

    public class UnitsService : IUnitsService
    {
        public TemperatureUnits TemperatureUnit { get; set; } = TemperatureUnits.Celsius;
    }
}

// The console host: it plays the host application's part for the DSC plug-in. It sets up the stand-in application
// and services, constructs the plug-in's instrument (TriosMercuryDSCInstrument), connects it to the device stand-in,
// then reads typed commands (standard input, or a script file given as argument). Each command calls one plug-in
// entry point the way the host would and prints what comes back. "help" lists the commands.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using CalroVex.AppCommonContainer;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentSupport.TrayAndPans;
using CalroVex.InstrumentTriosMercuryDSC;
using CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms;
using CalroVex.Mercury.General;
using CalroVex.Mercury.General.Transformations;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonExecutionService;
using CalroVex.MercuryCommonHistoryService;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonTestService.Enums;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.MercuryDSCTestService;
using CalroVex.PublicInterfaces.SystemIntegrity;
using CalroVex.PublicInterfaces.Utils.Enums;
using CalroVex.ThermalCommon;
using CalroVex.Utils;
using Unity;
using Handler = System.Action<string[]>;

namespace DscHost
{
    public static class Program
    {
        /// <summary>
        /// Host application object created in Start and also assigned to MainApp.App. This field
        /// and the two below stay null until Start has run, and every command handler dereferences
        /// them, so Main calls Start before reading any command.
        /// </summary>
        private static HostApp _app;
        private static TriosMercuryDSCInstrument _dsc;
        /// <summary>
        /// The plug-in's underlying device, taken from _dsc by a cast in Start. Commands read and
        /// set its state directly, for example heatflow sets DscCortex.HeatFlowType.
        /// </summary>
        private static DSCInstrument _device;
        /// <summary>
        /// Folder of the script file, or empty when commands come from standard input. With the
        /// empty value, Path.Combine(_scriptDir, p) yields p, which resolves against the current
        /// directory.
        /// </summary>
        private static string _scriptDir = "";

        /// <summary>The prepared run each test plays (the device stand-in loads it before the run).</summary>
        private static readonly Dictionary<ITest, PreparedRun> RunOf = new Dictionary<ITest, PreparedRun>();

        /// <summary>
        /// Invariant culture for parsing and printing numbers, so "1.5" reads and prints the same
        /// on every machine culture.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>The commands: name, arguments shown by help, handler.</summary>
        private static readonly List<Tuple<string, string, Handler>> Commands = new List<Tuple<string, string, Handler>>
        {
            C("run", "<prepared run> <results file>", a => RunAndSave(Test(PreparedRun.Load(In(a[0]))), Out(a[1]))),
            C("info", "<results file>", a => Info(Open(a[0]))),
            C("print", "<results file>", a => Console.Write(((ResultsFileMercury)Open(a[0])).PrintHelper.BuildReport())),
            C("clone", "<results file> <copy>", a => Clone(Open(a[0]), Out(a[1]))),
            C("tokens", "[<results file> <pattern>]", Tokens),
            C("transforms", "", a => Transforms()),
            C("transform", "<type>[#Mode] <files...> [-o <analysis file>]", a => Transform(a[0], a.Skip(1).TakeWhile(f => f != "-o").Select(Open).ToList(),
                a.SkipWhile(f => f != "-o").Skip(1).FirstOrDefault())),
            C("summaries", "<analysis file>", a => Summaries((ResultsFileMercuryCalAnalysis)Open(a[0]))),
            C("apply", "<analysis file>", a => Apply((ResultsFileMercuryCalAnalysis)Open(a[0]))),
            C("cals", "", a => Calibrations()),
            C("sequence", "<prepared runs...>", a => Sequence(a.Select(f => PreparedRun.Load(In(f))).ToList())),
            C("select", "<results files...>", a => ((DocumentManager)_app.DocumentManager).Select(a.Select(f => DocumentManager.DocOf(Open(f))))),
            C("menu", "<command>", a => Menu(a[0])),
            C("proxy", "[<call> <args...>]", Proxy),
            C("device", "", a => Device()),
            C("heatflow", "<T1|T4|T4P|T4PX>", a => _device.DscCortex.HeatFlowType = Parse<MercuryHeatFlowType>(a[0])),
            C("signals", "[modulated]", a => Signals(a.Length > 0)),
            C("tests", "", a => Tests()),
            C("modes", "", a => Line("modes", _dsc.GetModeList(Level).Select(m => m.Value))),
            C("tray", "", a => Tray()),
            C("standards", "", a => Standards()),
            C("cpstandards", "save|load", a => CpStandards(a[0])),
            C("history", "<action> <results files...>", a => History(Parse<Actions>(a[0]), a.Skip(1).Select(In).ToList())),
            C("import", "[<data file> <results file>]", Import),
            C("user", "<level>", a => User(Parse<LoginLevel>(a[0]))),
            C("display", "", a => Display()),
            C("about", "", a => About()),
            C("experiment", "", a => Experiment()),
            C("toolwindow", "<key>", a => ToolWindow(a[0])),
            C("help", "", a => Commands.ForEach(c => Console.WriteLine($"  {c.Item1} {c.Item2}"))),
        };

        /// <summary>
        /// Builds one command entry: name, usage text printed by help, and handler.
        /// </summary>
        private static Tuple<string, string, Handler> C(string name, string args, Handler handler) => Tuple.Create(name, args, handler);

        /// <summary>
        /// Converts the host's login level to the application user level by numeric value, so each
        /// login level maps to the member with the same number.
        /// </summary>
        private static ApplicationUserLevel Level => (ApplicationUserLevel)(int)_app.UserLevel;

        private static IExecutionService Execution => _dsc.TheExecutionService;

        /// <summary>
        /// Runs every command line and keeps going after a failing one. The exit code is 0 only
        /// when no command failed, otherwise 1.
        /// </summary>
        public static int Main(string[] args)
        {
            Start();
            // Only the first argument is used, as a script path. Any later arguments are ignored.
            var input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            _scriptDir = args.Length > 0 ? Path.GetDirectoryName(Path.GetFullPath(args[0])) : "";
            int failed = 0;
            // The loop ends when ReadLine returns null at end of input.
            for (string line; (line = input.ReadLine()) != null;)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped. They are not echoed and not
                // counted as failures.
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                // Echoes the command so the output transcript shows each command above its result.
                Console.WriteLine("> " + line);
                // Splits on spaces and tabs, so no argument can contain a space. After the trim
                // and the empty check, there is at least one word.
                var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                // Command names match case-insensitively, and the first entry with that name wins.
                var command = Commands.FirstOrDefault(c => c.Item1.Equals(words[0], StringComparison.OrdinalIgnoreCase));
                try
                {
                    // An unknown command is thrown rather than printed, so it is counted as a
                    // failure like any other error.
                    if (command == null)
                        throw new ArgumentException("unknown command (help lists them)");
                    // The handler gets only the arguments. For example, "run a.run b.tri" passes
                    // ["a.run", "b.tri"].
                    command.Item3(words.Skip(1).ToArray());
                }
                catch (Exception e)
                {
                    // Calls made through reflection, such as proxy, wrap the real exception in
                    // TargetInvocationException. Unwrapping every layer makes the message printed
                    // below the real one.
                    while (e is TargetInvocationException && e.InnerException != null)
                        e = e.InnerException;
                    failed++;
                    // A handler that reads a[i] past the given words throws
                    // IndexOutOfRangeException. That case prints the command's usage text instead
                    // of the bare exception message.
                    Console.WriteLine($"error: {(e is IndexOutOfRangeException ? "missing arguments: " + command?.Item2 : e.Message)}");
                    // Setting DSCHOST_TRACE to any value also prints the full exception, including
                    // the stack trace.
                    if (Environment.GetEnvironmentVariable("DSCHOST_TRACE") != null)
                        Console.WriteLine(e);
                }
            }
            Console.WriteLine(failed == 0 ? "done" : $"done, {failed} command(s) failed");
            return failed == 0 ? 0 : 1;
        }

        /// <summary>The host's start: application object, services, the plug-in's instrument, connection.</summary>
        private static void Start()
        {
            // The application object is published before any service or the instrument is created.
            // The application service is registered with a folder under the temp path, and DataDir
            // and the Misc folder used by cpstandards both build on AllUsersInstrumentPath.
            _app = new HostApp();
            CalroVex.MainApp.App = _app;
            BootstrapperSingleton.Container.RegisterInstance<IApplicationService>(
                new ApplicationService { AllUsersInstrumentPath = Path.Combine(Path.GetTempPath(), "DscHost") });
            CalroVex.MercuryCommonPublicInterfaces.MercuryServices.Register(BootstrapperSingleton.Container);
            // The INST_ACCESS passed here is the object whose userLevel string the user command
            // later changes, and which ExtraSignalList reports.
            _dsc = new TriosMercuryDSCInstrument(null, new INST_ACCESS());
            _app.Instrument = _dsc;
            // The cast throws InvalidCastException if the plug-in's instrument is not a
            // DSCInstrument, which aborts Start before the read loop.
            _device = (DSCInstrument)_dsc.TheMercuryInstrument;
            // Connect is called inside the message, so connecting happens here and its result is
            // printed.
            Console.WriteLine($"{_dsc.InstrumentTypeName} plug-in loaded; connect: {_dsc.Connect()}; data folder {DataDir}");
        }

        #region Paths

        /// <summary>
        /// Results folder under the application service's instrument path. It is the default place
        /// for input lookups and for bare output names.
        /// </summary>
        private static string DataDir => Path.Combine(_dsc.TheApplicationService.AllUsersInstrumentPath, "Results");

        /// <summary>An input file: as given, else beside the script, else in the data folder.</summary>
        private static string In(string path) =>
            new[] { path, Path.Combine(_scriptDir, path), Path.Combine(DataDir, path) }.FirstOrDefault(File.Exists) ?? path;

        /// <summary>An output file: a bare name goes to the data folder, a path is taken beside the script.</summary>
        private static string Out(string path)
        {
            // "x.tri" goes to DataDir/x.tri, and "out/x.tri" goes to <script folder>/out/x.tri. A
            // rooted path stays as given, because Path.Combine drops the first part when the
            // second is rooted.
            var full = path.IndexOfAny(new[] { '/', '\\' }) < 0 ? Path.Combine(DataDir, path) : Path.Combine(_scriptDir, path);
            // The parent folder is created here, so a later Save into a new subfolder finds it.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(full)));
            return full;
        }

        /// <summary>Opens a saved results file as a document of the host (the plug-in's file type reads itself).</summary>
        private static ResultsFile Open(string path)
        {
            // A null document from the document manager becomes an IOException naming the path as
            // typed.
            var doc = ((DocumentManager)_app.DocumentManager).Open(In(path)) ?? throw new IOException("cannot open " + path);
            return ((IResults)doc).Results;
        }

        #endregion

        #region Runs

        /// <summary>The test the host's test editor would make for a prepared run: type, masses (mg), standard, segments.</summary>
        private static DscTest Test(PreparedRun run)
        {
            // Starts from the test service's empty test, which must be a DscTest for the cast to
            // succeed.
            var test = (DscTest)_dsc.TheTestService.CreateEmptyTest();
            // The test name is the prepared run's file name without its extension. Sequence uses
            // it to name output files, and SampleName falls back to it.
            test.Name = Path.GetFileNameWithoutExtension(run.Path);
            test.SampleName = run.Values.TryGetValue("SampleName", out var name) ? name : test.Name;
            test.TestType = run.TestType;
            test.AutoCalibrationGuid = run.AutoCalGuid;
            test.SamplePan.SampleMass.DoubleValue = run.SampleMass;
            test.SamplePan.PanMass.DoubleValue = run.SamplePanMass;
            test.ReferencePan.SampleMass.DoubleValue = run.ReferenceMass;
            test.ReferencePan.PanMass.DoubleValue = run.ReferencePanMass;
            // An empty standard name means no standard. Otherwise the name is matched against
            // Standard.ToString(), first among the temperature standards and then the heat
            // capacity standards. No match throws ArgumentException.
            test.Standard = run.Standard.Length == 0 ? null
                : (MercuryStandardBase)_dsc.TemperatureStandardsList.FirstOrDefault(s => s.Standard.ToString() == run.Standard)
                  ?? _dsc.GetHeatCpStandards().FirstOrDefault(s => s.Standard.ToString() == run.Standard)
                  ?? throw new ArgumentException("unknown standard " + run.Standard);
            // Each prepared segment becomes one procedure segment, with start and end taken as the
            // first and last temperature; an empty list gives the element type's default. A type
            // name that parses case-insensitively wins. Otherwise the type is Ramp when the low 16
            // bits of Id equal 6 or Id equals 0x01030002, else Isothermal. For example, 0x00050006
            // gives Ramp and 0x00050007 gives Isothermal.
            foreach (var s in run.Segments)
            {
                var temps = s.Temperatures;
                test.Procedure.Segments.Add(new Segment
                {
                    Id = s.Id, StartTemperature = temps.FirstOrDefault(), EndTemperature = temps.LastOrDefault(),
                    Type = Enum.TryParse(s.Type, true, out SegmentType type) ? type
                        : (s.Id & 0xFFFF) == 6 || s.Id == 0x01030002 ? SegmentType.Ramp : SegmentType.Isothermal
                });
            }
            // Keyed by the test object that RunAndSave and Sequence later look up. Entries are
            // never removed, so each test made keeps its run for the whole session.
            RunOf[test] = run;
            return test;
        }

        /// <summary>The device plays the run back through the plug-in's run path; the host saves the results file.</summary>
        private static ResultsFileMercury RunAndSave(DscTest test, string path)
        {
            // The device must hold this test's run before RunTest starts. A test not made by Test
            // throws KeyNotFoundException here.
            _device.LoadRun(RunOf[test]);
            var file = (ResultsFileMercury)_dsc.RunTest(test);
            // The sample name is copied onto the results file before saving, so it is stored in
            // the file.
            file.Sample.Name = test.SampleName;
            // Saving comes first, and only then are the path set on the test and the file added to
            // the history service, so both record a file that exists.
            file.Save(path);
            test.AbsoluteFilePath = path;
            BootstrapperSingleton.Container.Resolve<IHistoryService>().Add(path);
            // Point count is summed over all zones. For example, zones of 100 and 250 points print
            // 350.
            Console.WriteLine($"{test.Name}: {_dsc.GetTestTypeName(test.TestType)} ({test.Status}), {file.Count} zones, " +
                              $"{file.Sum(z => z.Matrix.PointCount)} points, {file.Records.Count} records -> {path}");
            return file;
        }

        /// <summary>Runs queued with one auto-calibration GUID, one after another, each followed by ContinueSequence.</summary>
        private static void Sequence(List<PreparedRun> runs)
        {
            // One new GUID is shared by every queued test, replacing the AutoCalGuid each prepared
            // run gave in Test.
            var guid = Guid.NewGuid();
            foreach (var run in runs)
            {
                var test = Test(run);
                test.AutoCalibrationGuid = guid;
                // Tests are pushed in the given order with RunningQueue status. StartNext below
                // decides which comes out next.
                Execution.PushTest(test, MercuryTestStatus.RunningQueue);
            }
            Console.WriteLine($"queued {runs.Count} tests, auto-calibration {guid}");
            int n = 0;
            // StartNext returning null ends the loop. The count bounds it at 4 starts per run plus
            // 8, so 3 runs allow at most 20.
            for (ITest next; n < 4 * runs.Count + 8 && (next = Execution.StartNext()) != null; n++)
            {
                // A queued test that Test did not make here has no prepared run, so it is finished
                // as not successful and skipped. It still counts toward n.
                if (!(next is DscTest test) || !RunOf.ContainsKey(test))
                {
                    Console.WriteLine($"{next.Name}: no prepared run for this queued test, not run");
                    Execution.FinishCurrent(false);
                    continue;
                }
                // Output is named from the test name and the 1-based start count, for example
                // "melt-2.tri" in the data folder for the second start.
                RunAndSave(test, Out($"{test.Name}-{n + 1}.tri"));
                // A false result ends the loop, and any tests still queued stay in the running
                // queue, as the printed count shows.
                bool goOn = _dsc.ContinueSequence(test);
                Console.WriteLine($"ContinueSequence({test.Name}) = {goOn}; {Execution.RunningQueue.Count} waiting");
                if (!goOn)
                    break;
            }
            // n stays 0 only when the very first StartNext returned null.
            if (n == 0)
                Console.WriteLine($"the running queue did not start ({Execution.RunningQueue.Count} waiting; a stop after run was requested)");
            // Prints the instrument's calibrations after the sequence, so any change made while
            // the sequence ran shows up.
            Calibrations();
        }

        #endregion

        #region Results files

        /// <summary>
        /// Works for any results file. The Mercury-specific sections print only when the file is a
        /// ResultsFileMercury, and the mass line only when the sample is a SampleThermal.
        /// </summary>
        private static void Info(ResultsFile file)
        {
            var rf = file as ResultsFileMercury;
            var sample = file.Sample as SampleThermal;
            Console.WriteLine($"{file.GetType().Name} '{file.Name}', test {rf?.TestObject?.TestType}, exotherm down {sample?.IsExothermDown}");
            if (sample != null)
                Console.WriteLine($"sample: size {sample.SampleSize:G4} kg, pan {sample.SamplePanMass:G4} kg; reference: size {sample.ReferenceSize:G4} kg, pan {sample.ReferencePanMass:G4} kg");
            foreach (var zone in file)
                Console.WriteLine($"zone {zone.Index}: {zone.ProcedureType}, ramp type {zone.RampType}, segment {rf?.GetProcedureSegment(zone)?.GetType().Name}, " +
                                  $"{zone.Matrix.PointCount} points of {string.Join(", ", zone.Matrix.Variables.Select(Name))}");
            Console.WriteLine("Metadata: " + string.Join("; ", file.Metadata.Select(p => $"{p.Key}={p.Value}")));
            Scalars("Scalars", file.ScalarPool.MainBucket);
            if (rf == null)
                return;
            Table("Procedure parameters", rf.GetProcedureParameters(rf.GetRecords));
            Table("Configuration parameters", rf.GetConfigurationParameters(rf.GetRecords));
            Table("Version parameters", rf.GetVersionParameters(rf.GetRecords));
            Table("Calibration log", rf.GetCalibrationLog(rf.GetRecords));
            // Summary scalars are recomputed first, so the list below reflects the file as loaded.
            rf.UpdateSummaryScalars();
            Scalars("Summary scalars", rf.SummaryScalars);
            Console.WriteLine("WriteKCell:");
            (rf as ResultsFileMercuryDSC)?.WriteKCell(Console.Out, sample);
            if (file.Count > 0)
            {
                // Shows the default graph and table variables of the last zone's calculator only.
                var calculator = file[file.Count - 1].Matrix.Calculator;
                Console.WriteLine("Last zone defaults: graph " + string.Join(", ", calculator.DefaultGraphVariables.Select(v => $"{v.Key}:{Name(v.Value)}")) +
                                  "; table " + string.Join(", ", calculator.DefaultSpreadsheetVariables.Select(Name)));
            }
        }

        private static void Clone(ResultsFile file, string path)
        {
            // Checks content equality twice: once for the in-memory clone, then after the copy is
            // saved and reopened. The reopen goes through Open and In, which find the saved path
            // directly.
            var copy = (ResultsFile)file.Clone();
            Console.WriteLine($"clone: {copy.GetType().Name}, equal content: {copy.ContentEquals(file)}");
            copy.Save(path);
            Console.WriteLine($"saved and reopened: equal content {Open(path).ContentEquals(file)} -> {path}");
        }

        private static void Tokens(string[] a)
        {
            // With no arguments, or only a file, just the token list prints. With more, every word
            // after the file is joined with single spaces into the pattern and expanded against
            // that file's metadata.
            var helper = _dsc.TokenHelper;
            Line("tokens", helper.Tokens.Select(t => $"{t.MetadataName} ({t.DisplayName})"));
            if (a.Length > 1)
                Console.WriteLine("file name: " + helper.Expand(string.Join(" ", a.Skip(1)), Open(a[0]).Metadata));
        }

        #endregion

        #region Transformations and calibrations

        private static void Transforms()
        {
            // Reads every public field of MercuryDscTransformationTypes with GetValue(null) and a
            // string cast, so each such field must be a static string. The three-run heat capacity
            // type comes from a fresh transformation instance.
            var types = typeof(MercuryDscTransformationTypes).GetFields().Select(f => (string)f.GetValue(null))
                .Concat(new[] { new CalroVex.CommonComponents.Analysis.ThermalTransforms.HeatCapacityThreeRunsTransformation().Type });
            foreach (var type in types)
                Console.WriteLine($"  {type}: {CalroVex.CommonComponents.Analysis.AnalysisManager.Instance.GetTransformation(type)?.TransformationName ?? "(not registered)"}");
        }

        private static void Transform(string type, List<ResultsFile> files, string output)
        {
            // The type text is passed as given, including any #Mode suffix shown in the usage,
            // both to the lookup here and to the document manager's Transform.
            var transformation = CalroVex.CommonComponents.Analysis.AnalysisManager.Instance.GetTransformation(type)
                                 ?? throw new ArgumentException("no transformation registered for " + type);
            // When CanTransform refuses the files, nothing is transformed or saved. LastResult
            // prints only for Mercury transformations.
            if (!transformation.CanTransform(files))
            {
                Console.WriteLine($"CanTransform: false{((transformation as IMercuryTransformationBase) != null ? ", LastResult " + ((IMercuryTransformationBase)transformation).LastResult : "")}");
                return;
            }
            Console.WriteLine("CanTransform: true");
            // The document manager runs the transformation and may return no documents or several.
            // Each one is printed and saved below.
            var docs = _app.DocumentManager.Transform(files, type);
            if (docs.Count == 0)
                Console.WriteLine($"no result, LastResult {(transformation as IMercuryTransformationBase)?.LastResult}");
            foreach (var result in docs.Select(d => ((IResults)d).Results))
            {
                Console.WriteLine($"{result.GetType().Name}{(result is ResultsFileMercuryCalAnalysis a ? $", applied {a.CalIsApplied}" : "")}");
                Scalars("Scalars", result.ScalarPool.MainBucket);
                foreach (var zone in result)
                    Matrix(zone);
                if (result is ResultsFileMercuryCalAnalysis analysis)
                    Summaries(analysis);
                // Because + binds tighter than ??, a -o name is used exactly as typed. Otherwise
                // ".tri" is appended either to the name after its 10-character "[override]" prefix
                // (so "[override]Cal" gives "Cal.tri"), or to the first input's base name plus the
                // transformation's file name modifier.
                var name = output ?? (result.FullFileName.StartsWith("[override]") ? result.FullFileName.Substring(10)
                    : Path.GetFileNameWithoutExtension(files[0].FullFileName) + transformation.FileNameModifier) + ".tri";
                result.Save(Out(name));
                Console.WriteLine("saved -> " + result.FullFileName);
            }
        }

        private static void Summaries(ResultsFileMercuryCalAnalysis analysis)
        {
            // A null summary list is treated as empty. Each summary is written to memory in
            // binary, read back, and also cloned, and both copies are compared with the original.
            foreach (var summary in analysis.AnalysisSummaries ?? new List<ICalibrationSummaryBase>())
            {
                Summary(summary);
                var stream = new MemoryStream();
                CalibrationSummaryBase.WriteSummary(new BinaryWriter(stream), summary);
                stream.Position = 0;
                // ReadSummary is given the device and the test service. A null result prints "not
                // read" instead of a comparison.
                var read = CalibrationSummaryBase.ReadSummary(new BinaryReader(stream), _device, _dsc.TheTestService, null);
                var clone = (ICalibrationSummaryBase)((ICloneable)summary).Clone();
                Console.WriteLine($"  binary write/read ({stream.Length} bytes): {(read == null ? "not read" : Differences(read, summary))}; clone: {Differences(clone, summary)}");
            }
        }

        /// <summary>"same", or the properties (of the summary and its instrument response) whose values differ.</summary>
        private static string Differences(ICalibrationSummaryBase a, ICalibrationSummaryBase b)
        {
            // Both objects and their instrument responses are flattened by Text into "Name=value"
            // parts. Parts of a missing from b are kept and cut to the name before '=' or '['. For
            // example, "X=1, Y=2" against "X=1, Y=3" gives "Y". Only a's side is checked.
            var differ = new[] { Text(a), Text(a.InstrumentResponse) }.Zip(new[] { Text(b), Text(b.InstrumentResponse) },
                (x, y) => x.Split(new[] { ", " }, StringSplitOptions.None).Except(y.Split(new[] { ", " }, StringSplitOptions.None)))
                .SelectMany(d => d).Select(d => d.Split('=', '[')[0]).Distinct().ToList();
            return differ.Count == 0 ? "same" : "differs in " + string.Join(", ", differ);
        }

        private static void Apply(ResultsFileMercuryCalAnalysis analysis)
        {
            // The analysis file's summaries go to the plug-in's ApplyCalibration, an empty list
            // when there are none. Its result prints, followed by what the instrument now holds.
            Console.WriteLine($"ApplyCalibration: {_dsc.ApplyCalibration(analysis.AnalysisSummaries ?? new List<ICalibrationSummaryBase>())}");
            Calibrations();
        }

        /// <summary>The instrument's calibrations as the plug-in reads them back (CreateCalSummaryFromInstrument).</summary>
        private static void Calibrations()
        {
            if (_device.Cortex.Calibrations.Count == 0)
                Console.WriteLine("instrument holds no calibrations");
            // The keys are copied first, so the loop does not enumerate the calibration dictionary
            // itself while the plug-in reads each calibration back.
            foreach (var type in _device.Cortex.Calibrations.Keys.ToList())
            {
                var summary = _dsc.CreateCalSummaryFromInstrument(type);
                Console.WriteLine(summary == null ? $"{type}: no summary"
                    : $"{summary.LocalizedType} ({summary.GetType().Name}, {summary.InstrumentResponse?.GetType().Name}): {Text(summary.InstrumentResponse)}");
            }
        }

        private static void Summary(ICalibrationSummaryBase s)
        {
            Console.WriteLine($"{s.GetType().Name} {s.LocalizedType}: {Text(s)}");
            Console.WriteLine($"  instrument response {s.InstrumentResponse?.GetType().Name}: {Text(s.InstrumentResponse)}");
        }

        #endregion

        #region Instrument

        private static void Menu(string command)
        {
            // TweakMenuItem sets the item's enabled and visible flags. HandleCmd is then called
            // whatever those flags are, and the queues and device state print afterwards to show
            // its effect.
            var item = new MenuItemWrapper(command);
            bool tweaked = _dsc.TweakMenuItem(item);
            Console.WriteLine($"TweakMenuItem: {tweaked}, enabled {item.Enabled}, visible {item.Visible}");
            Console.WriteLine($"HandleCmd: {_dsc.HandleCmd(item)}");
            Queues();
            Console.WriteLine($"tool windows shown: {string.Join(", ", _app.VisibleToolWindows)}; lid {_device.DscAutoSampler.LidStatus}; " +
                              $"stop after run {Execution.StopAfterCurrentRequested}, stop current {Execution.StopCurrentRequested}");
        }

        private static void Proxy(string[] a)
        {
            // Reflects over the proxy interface. With no arguments it lists each call and its
            // parameter names. With a call name, the first case-insensitive match is used.
            var methods = typeof(TriosMercuryDSCInstrument.IMercuryDSCInstrRunProxy).GetMethods();
            if (a.Length == 0)
            {
                Line("proxy calls", methods.Select(m => m.Name + string.Concat(m.GetParameters().Select(p => $" <{p.Name}>"))));
                return;
            }
            var method = methods.FirstOrDefault(m => m.Name.Equals(a[0], StringComparison.OrdinalIgnoreCase)) ?? throw new ArgumentException("no proxy call " + a[0]);
            // Words convert by position: enum parameters parse case-insensitively, and all others
            // go through Convert.ChangeType with the invariant culture, so "1.5" becomes 1.5 for a
            // double. Too few words surface as missing arguments in Main, and extra words are
            // ignored.
            var args = method.GetParameters().Select((p, i) => p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, a[i + 1], true)
                : Convert.ChangeType(a[i + 1], p.ParameterType, Inv)).ToArray();
            // Exceptions from the call arrive wrapped in TargetInvocationException, which Main
            // unwraps. The device state prints after a successful call.
            method.Invoke(_dsc.CommandProxy, args);
            Device();
        }

        private static void Device()
        {
            // Read-only snapshot of device state. Nothing here changes the device.
            var c = _device.DscCortex;
            Console.WriteLine($"device: heat flow {c.HeatFlowType}, lid {_device.DscAutoSampler.LidStatus}, sample loaded {_device.DscAutoSampler.SampleLoaded}, " +
                              $"reference loaded {_device.DscAutoSampler.ReferenceLoaded}, pans discarded {_device.DscAutoSampler.PansDiscarded}, " +
                              $"event1 {c.Event1On}, event2 {c.Event2On}, cooler {c.CoolerOn}, air cool {_device.DscGDM.AirCool}, " +
                              $"standby {_device.DscFEP.StandbyTemperature} °C, control {c.CurrentControlTemperature} °C, run {c.ProcedureRunStatus}");
        }

        private static void Signals(bool modulated)
        {
            var service = _dsc.TheSignalsService;
            // The list depends on InstAccess.userLevel, which the user command sets.
            var extra = _dsc.ExtraSignalList(modulated);
            Console.WriteLine($"ExtraSignalList({modulated}) for user level '{_dsc.InstAccess.userLevel}': {extra.Count} signals");
            foreach (var s in extra)
            {
                // Each signal key is looked up in the signals service for the device's instrument
                // type.
                var v = service.Get(_device.GetInstrumentType, s.Key);
                // Text yields parts such as "Flag=False" and "List[0]". These, along with the
                // SignalId and InstrumentTypes parts, are dropped to leave the associations that
                // carry information.
                var associations = Text(v.Associations).Split(new[] { ", " }, StringSplitOptions.None)
                    .Where(x => !x.EndsWith("=False") && !x.EndsWith("[0]") && !x.StartsWith("SignalId") && !x.StartsWith("InstrumentTypes"));
                Console.WriteLine($"  {s.Key} {s.Value} -> {Name(v.VariableDisplay.Id)} [{v.Units}] {string.Join(" ", associations)}");
            }
            var all = _dsc.AllKnownSignals();
            Console.WriteLine($"AllKnownSignals: {all.Count}: {string.Join(" ", all)}");
        }

        private static void Tests()
        {
            // Lists tests for every test mode at the current user level, then the plug-in's full
            // test list with display names.
            foreach (MercuryTestMode mode in Enum.GetValues(typeof(MercuryTestMode)))
                Line($"GetTestList({mode}, {Level})", _dsc.GetTestList(mode, Level).Select(t => $"{t.Key}={t.Value}"));
            Line("GetTestList()", _dsc.GetTestList().Select(t => $"{t.Key}={_dsc.GetTestTypeName(t.Key)}"));
        }

        private static void Tray()
        {
            var tray = _dsc.GetDefaultTray();
            // Each tray position is cast to ThermalPan. A position of any other type throws
            // InvalidCastException.
            Line($"GetDefaultTray: {tray.Count} positions", tray.Cast<ThermalPan>().Select(p => $"{p.PanNumber}:{p.Type}/{p.Location}"));
        }

        private static void Standards()
        {
            foreach (var s in _dsc.GetTemperatureStandardTable())
                Console.WriteLine($"  {s.Standard} '{s.UserName}': onset {s.UserTemperature} °C, enthalpy {s.UserEnthalpy} J/g");
        }

        private static void CpStandards(string action)
        {
            // save writes the table and prints the file size; FileInfo.Length throws if no file
            // was written. load only reads. Any other word, including a differently cased "Save",
            // is rejected. Both paths then list the standards with Cp evaluated at 25 °C from each
            // standard's limits and points.
            var file = Path.Combine(_dsc.TheApplicationService.AllUsersInstrumentPath, "Misc", "HeatCpStandards.std");
            if (action == "save")
                Console.WriteLine($"SaveHeatCpStandardTableToFile: {_dsc.SaveHeatCpStandardTableToFile()} -> {file} ({new FileInfo(file).Length} bytes)");
            else if (action != "load")
                throw new ArgumentException("save or load");
            Console.WriteLine($"from file {file}: {File.Exists(file)}");
            foreach (var s in _dsc.GetHeatCpStandards())
                Console.WriteLine($"  {s.Standard} '{s.UserName}': {s.LowLimit}..{s.HighLimit} °C, {s.Temps.Count()} points, " +
                                  $"Cp(25 °C) = {new CalroVex.CommonComponents.Analysis.ThermalTransforms.CpTempToCpStandard(s.LowLimit, s.HighLimit, s.Temps, s.CPs).Cp(25):F4} J/(g °C)");
        }

        private static void History(Actions action, List<string> files)
        {
            // Raises the parsed history action with one record per resolved path, then shows both
            // queues so any tests the action added or changed appear.
            var history = BootstrapperSingleton.Container.Resolve<IHistoryService>();
            history.Raise(action, files.Select(f => new Record(f)).ToList());
            Queues();
        }

        private static void Queues()
        {
            Line("running queue", Execution.RunningQueue.Select(Describe));
            Line("test queue", _dsc.TheTestService.Tests.Select(Describe));
        }

        /// <summary>
        /// Casts to IDscTest for the reference pan, so any queued test not implementing it throws
        /// InvalidCastException.
        /// </summary>
        private static string Describe(ITest t) =>
            $"{t.Name} ({t.TestType}, {t.Status}, sample {t.SamplePan.SampleMass} mg, reference pan {((IDscTest)t).ReferencePan.PanMass} mg)";

        /// <summary>
        /// Without both file arguments, only the importable variable names are listed.
        /// </summary>
        private static void Import(string[] a)
        {
            var allowed = _dsc.AllowedVariablesForImport;
            Line("AllowedVariablesForImport", allowed.Select(Name));
            if (a.Length < 2)
                return;
            // The first non-blank line not starting with # holds the column names, and every later
            // such line holds one point. Only a # in the first column marks a comment.
            var lines = File.ReadAllLines(In(a[0])).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).ToList();
            // Each header name must equal Name of an allowed variable. An unmatched name throws
            // ArgumentException naming it.
            var columns = lines[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(n => allowed.FirstOrDefault(v => Name(v) == n) is var id && id != Guid.Empty ? id : throw new ArgumentException(n + " cannot be imported")).ToList();
            var file = _dsc.CreateResultsFileForImport();
            var zone = file.AddZone();
            // Numbers parse with the invariant culture and pair with columns by position. For a
            // header "A B" and a row "0.5 30", the point is A=0.5, B=30. Zip drops extra numbers,
            // and a short row gives a point with fewer variables.
            foreach (var line in lines.Skip(1))
                zone.AddPoint(columns.Zip(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries), (v, s) => new { v, s })
                    .ToDictionary(x => x.v, x => double.Parse(x.s, Inv)));
            // Procedure and ramp type are set after all points are added, from the zone and the
            // imported column list.
            _dsc.SetProcedureAndRampTypeForImport(zone, columns);
            file.Save(Out(a[1]));
            Console.WriteLine($"{file.GetType().Name}: zone {zone.ProcedureType}, ramp type {zone.RampType}, {zone.Matrix.PointCount} points -> {file.FullFileName}");
        }

        /// <summary>
        /// Sets the host's level, which drives Level for the modes and tests commands, and the
        /// instrument access string used by ExtraSignalList. Operator maps to "Normal", and every
        /// other level to its enum name.
        /// </summary>
        private static void User(LoginLevel level)
        {
            _app.UserLevel = level;
            _dsc.InstAccess.userLevel = level == LoginLevel.Operator ? "Normal" : level.ToString();
            Console.WriteLine($"user level {level} ({_dsc.InstAccess.userLevel})");
        }

        private static void Display()
        {
            // Distinct drops repeated enum values, so members that share a value print once.
            Line("CoolerTypeEnumToUserString", Enum.GetValues(typeof(MercuryCoolerTypeEnum)).Cast<MercuryCoolerTypeEnum>().Distinct().Select(c => $"{c}={_dsc.CoolerTypeEnumToUserString(c)}"));
            Line("HeatFlowEnumToUserString", Enum.GetValues(typeof(MercuryHeatFlowType)).Cast<MercuryHeatFlowType>().Distinct().Select(h => $"{h}={_dsc.HeatFlowEnumToUserString(h)}"));
        }

        private static void About()
        {
            Console.WriteLine($"{_dsc.GetType().Name}: {_dsc.InstrumentType}, model {_dsc.InstrumentTypeName}, protocol {_dsc.TriosInstrumentProtocolVersion}, " +
                              $"device {_device.GetInstrumentType} v{_device.InstrumentProtocolVersion}, connected {_dsc.IsConnected}, online {_dsc.IsOnline}, " +
                              $"bootstrapper {_dsc.Bootstrapper?.GetType().FullName}, {_dsc.AllKnownSignals().Count} signals registered");
            // A fresh preferences object is filled by the plug-in and then listed. The
            // transformation list follows.
            var preferences = new VariablePreferences();
            _dsc.SetInstrumentVariablePreferences(preferences);
            Line("variable preferences", preferences.Keys.Select(k => $"{k}={preferences[k]}"));
            Transforms();
        }

        private static void Experiment()
        {
            var file = (ResultsFileMercury)_dsc.CreateExperiment();
            Console.WriteLine($"CreateExperiment: {file.GetType().Name}, procedure {file.InstrumentLayerProcedure?.GetType().Name}, " +
                              $"preamble {file.ProcedurePreamble?.GetType().Name}, epilogue {file.ProcedureEpilogue?.GetType().Name}; " +
                              $"instrument preamble {_dsc.ProcedurePreamble?.GetType().Name}, epilogue {_dsc.ProcedureEpilogue?.GetType().Name}");
        }

        private static void ToolWindow(string key)
        {
            // CreateToolWindow is only called when HandlesToolWindow is true. TypeLoadException is
            // caught here, and any other exception reaches Main as a failure.
            bool handles = _dsc.HandlesToolWindow(key);
            Console.Write($"HandlesToolWindow: {handles}; CreateToolWindow: ");
            try
            {
                Console.WriteLine(handles ? _dsc.CreateToolWindow(key)?.GetType().Name ?? "null" : "-");
            }
            catch (TypeLoadException e)
            {
                Console.WriteLine($"needs WPF, which does not run here ({e.Message})");
            }
        }

        #endregion

        #region Printing

        /// <summary>
        /// Case-insensitive enum parse. An unknown name throws ArgumentException, which Main prints
        /// as the error.
        /// </summary>
        private static T Parse<T>(string s) => (T)Enum.Parse(typeof(T), s, true);

        private static void Line(string title, IEnumerable<string> items)
        {
            // The items are materialized once, so the count and the joined text come from the same
            // enumeration.
            var list = items.ToList();
            Console.WriteLine($"{title} ({list.Count}): {string.Join(", ", list)}");
        }

        private static void Table(string title, IEnumerable<string[]> rows)
        {
            Console.WriteLine(title + ":");
            // Null rows print only the title.
            foreach (var row in rows ?? Enumerable.Empty<string[]>())
                Console.WriteLine("  " + string.Join(" | ", row));
        }

        private static void Scalars(string title, ScalarBucket bucket) =>
            Line(title, bucket.Where(s => !s.IsEmpty).Select(s => $"{Name(s.Id)}={Format(s.Value)}"));

        private static void Matrix(ResultsZone zone)
        {
            var m = zone.Matrix;
            Console.WriteLine($"zone '{zone.Name}' ({m.PointCount} points): " + string.Join(" | ", m.Variables.Select(Name)));
            // Prints about five sample rows. For example, 12 points give step 2 and rows 0, 2, 4,
            // 6, 8, 10, and 3 points give step 1 and all rows.
            int step = Math.Max(1, m.PointCount / 5);
            for (int i = 0; i < m.PointCount; i += step)
                Console.WriteLine("  " + string.Join(" | ", m.Variables.Select(v => double.IsNaN(m.GetDouble(v, i)) ? m.GetString(v, i) : Format(m.GetDouble(v, i)))));
        }

        /// <summary>
        /// Doubles and floats use five significant digits, so 123.456789 prints as 123.46. Other
        /// values use invariant conversion.
        /// </summary>
        private static string Format(object value) => value is double d ? d.ToString("G5", Inv) : value is float f ? f.ToString("G5", Inv) : Convert.ToString(value, Inv);

        /// <summary>Public properties of an object in one line (lists: count and first/last element).</summary>
        private static string Text(object o)
        {
            // Flattens the public, non-indexed properties, except one named Key, into "Name=value"
            // parts. Differences and Signals split these parts on ", ", so their format is relied
            // on there.
            if (o == null)
                return "null";
            var parts = new List<string>();
            foreach (var p in o.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0 && p.Name != "Key"))
            {
                object v;
                // A property whose getter throws is left out rather than failing the whole line.
                try { v = p.GetValue(o); } catch { continue; }
                // Strings count as single values even though they are enumerable. Other non-list
                // objects that are not simple values print only their type name.
                if (v is string || !(v is IEnumerable list))
                    parts.Add($"{p.Name}={(v == null || v.GetType().IsPrimitive || v is string || v is Enum || v is Guid || v is DateTime ? Format(v) : v.GetType().Name)}");
                else
                {
                    var items = list.Cast<object>().ToList();
                    var named = items.FirstOrDefault()?.GetType().GetProperty("Name");
                    // Lists print their count. Value-type or string items show the first six.
                    // Items with a Name property show every name, and any other items show the
                    // Text of the first and last, for example "Points[3]=(X=1)..(X=9)".
                    parts.Add($"{p.Name}[{items.Count}]" + (items.Count == 0 ? "" : items[0] is ValueType || items[0] is string ? "=" + string.Join(",", items.Take(6).Select(Format))
                        : named != null ? "=" + string.Join(",", items.Select(named.GetValue)) : $"=({Text(items[0])})..({Text(items[items.Count - 1])})"));
                }
            }
            return string.Join(", ", parts);
        }

        /// <summary>
        /// Built once on first use. It maps each public static Guid constant of the six classes to
        /// its field name. When several fields share a value, the first field found wins.
        /// </summary>
        private static readonly Lazy<Dictionary<Guid, string>> Names = new Lazy<Dictionary<Guid, string>>(() =>
            new[] { typeof(ScalarIds), typeof(ThermalScalarIds), typeof(VariableConstants), typeof(ThermalVariableConstants),
                    typeof(MercuryMDSCVariableConstants), typeof(MultiSampleVariableConstants) }
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).Where(f => f.FieldType == typeof(Guid))
                .GroupBy(f => (Guid)f.GetValue(null)).ToDictionary(g => g.Key, g => g.First().Name));

        /// <summary>
        /// Falls back to the variables manager's name, and then to the GUID's own text, so every id
        /// prints something.
        /// </summary>
        private static string Name(Guid id) => Names.Value.TryGetValue(id, out var n) ? n : VariablesManager.Instance.FindVariable(id)?.Name ?? id.ToString();

        #endregion
    }
}

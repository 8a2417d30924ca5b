using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.Analysis;
using CalroVex.CommonComponents.Analysis.ThermalTransforms;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentSupport;
using CalroVex.Mercury.General;
using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonExecutionService;
using CalroVex.MercuryCommonHistoryService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonPublicInterfaces;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonTestService.Enums;
using CalroVex.MercuryCommonTestService.Model;
using CalroVex.MercuryDSCTestService;
using CalroVex.PublicInterfaces.SystemIntegrity;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk.Units;
using Unity;

namespace CalroVex.InstrumentTriosMercuryDSC.Tests
{
    /// <summary>
    /// Plays the host's part: a fresh application object and host services, the DSC plug-in created and connected as
    /// the program creates it, tests run through RunTest over in-memory prepared runs, saved and reopened as documents.
    /// </summary>
    internal sealed class TestHost
    {
        /// <summary>Where the host saves the runs (one folder per test process, removed at its end).</summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "DscPluginTests-" + Guid.NewGuid().ToString("N"));

        static TestHost()
        {
            EventHandler remove = (s, e) =>
            {
                try
                {
                    Directory.Delete(Folder, true);
                }
                catch (IOException)
                {
                }
            };
            AppDomain.CurrentDomain.DomainUnload += remove;
            AppDomain.CurrentDomain.ProcessExit += remove;
        }

        public TestHost(LoginLevel userLevel = LoginLevel.Operator)
        {
            App = new HostApp { UserLevel = userLevel };
            MainApp.App = App;
            var container = BootstrapperSingleton.Container;
            var units = new UnitsService();
            var application = new ApplicationService { AllUsersInstrumentPath = Path.Combine(Folder, "Instrument") };
            var notification = new NotificationService();
            var signals = new SignalsService();
            container.RegisterInstance<IUnitsService>(units);
            container.RegisterInstance<IApplicationService>(application);
            container.RegisterInstance<INotificationService>(notification);
            container.RegisterInstance<IExecutionService>(new ExecutionService());
            container.RegisterInstance<IHistoryService>(new HistoryService());
            container.RegisterInstance<ISignalsService>(signals);
            container.RegisterInstance<ITestService>(new DscTestService(units, null, application, notification, signals));
            MercuryServices.Register(container);

            Instrument = new TriosMercuryDSCInstrument(null, new INST_ACCESS());
            App.Instrument = Instrument;
            Instrument.Connect();
            Directory.CreateDirectory(Folder);
        }

        public HostApp App { get; }
        public TriosMercuryDSCInstrument Instrument { get; }
        public DSCInstrument Device => (DSCInstrument)Instrument.TheMercuryInstrument;
        public DocumentManager Documents => (DocumentManager)App.DocumentManager;

        /// <summary>A new DSC test of the test service; masses in mg, as the user enters them.</summary>
        public DscTest NewTest(MercuryProcedureType type, double sampleMg = 0, double referenceMg = 0,
            double panMg = 0, MercuryStandardBase standard = null, Guid autoCal = default(Guid))
        {
            var test = (DscTest)Instrument.TheTestService.CreateEmptyTest();
            test.Name = type.ToString();
            test.TestType = type;
            test.Standard = standard;
            test.AutoCalibrationGuid = autoCal;
            test.SamplePan.SampleMass.DoubleValue = sampleMg;
            test.SamplePan.PanMass.DoubleValue = panMg;
            test.ReferencePan.SampleMass.DoubleValue = referenceMg;
            test.ReferencePan.PanMass.DoubleValue = panMg;
            return test;
        }

        /// <summary>
        /// Runs a test over a prepared run (its procedure segments are the run's), saves the results file at the
        /// test's path and opens it again as a document of the host.
        /// </summary>
        public ResultsFile Run(ITest test, PreparedRun run)
        {
            test.Procedure.Segments.Clear();
            foreach (var s in run.Segments)
            {
                var temps = s.Temperatures;
                test.Procedure.Segments.Add(new Segment
                {
                    Id = s.Id,
                    Type = s.Id == 0x30006 ? SegmentType.Ramp : s.Id == 0x30001 ? SegmentType.IsoMessage : SegmentType.Isothermal,
                    StartTemperature = temps.FirstOrDefault(),
                    EndTemperature = temps.LastOrDefault()
                });
            }
            test.AbsoluteFilePath = Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".tri");
            Device.LoadRun(run);
            Instrument.RunTest(test).Save(test.AbsoluteFilePath);
            return DocumentManager.FileOf(Documents.Open(test.AbsoluteFilePath));
        }

        /// <summary>Runs the registered transformation as the host's document manager does ("Type" or "Type#Mode").</summary>
        public List<ResultsFile> Transform(string type, params ResultsFile[] files) =>
            Documents.Transform(files.Select(DocumentManager.DocOf), type).Select(DocumentManager.FileOf).ToList();

        /// <summary>The two T-zero calibration tests: empty-cell baseline, then sapphire on both sensors.</summary>
        public DscTest[] NewTZeroPair(Guid autoCal = default(Guid)) => new[]
        {
            NewTest(MercuryProcedureType.INITTZERO, autoCal: autoCal),
            NewTest(MercuryProcedureType.INITTZERO, SapphireSampleMg, SapphireReferenceMg, autoCal: autoCal)
        };

        /// <summary>A T-zero calibration run of the cell with the test's sapphire masses.</summary>
        public ResultsFile RunTZero(DscTest test) =>
            Run(test, TZeroRun(test.SamplePan.SampleMass.DoubleValue, test.ReferencePan.SampleMass.DoubleValue));

        public ResultsFile[] RunTZeroPair() => NewTZeroPair().Select(RunTZero).ToArray();

        public ResultsFile RunT1Baseline(DscTest test = null, int rampPoints = 4000, int isotherms = 1) =>
            Run(test ?? NewTest(MercuryProcedureType.INITT1), T1Run(rampPoints, isotherms));

        public ResultsFile RunIndium() => RunMelt(DefaultStandardsEnum.Indium, 0);

        /// <summary>The indium run of a standard, its temperatures shifted by the given degrees.</summary>
        public ResultsFile RunMelt(DefaultStandardsEnum standard, double shift) => Run(NewTest(MercuryProcedureType.DscTemperatureCalibration, IndiumMg,
            standard: Instrument.DefaultTemperatureKCellStandards.First(s => s.Standard == standard)), IndiumRun(shift));

        public ResultsFile RunHeatCapacity(MercuryProcedureType type)
        {
            var sapphire = Instrument.HeatCpStandardsList.First(s => s.Standard == DefaultStandardsEnum.Sapphire);
            return Run(NewTest(type, CpSampleMg, standard: sapphire), HeatCapacityRun(type, sapphire));
        }

        public ResultsFile RunBaseline(MercuryProcedureType type, MercuryProcedureType template, int zones) =>
            Run(NewTest(type), BaselineRun(template, zones));

        #region Prepared runs

        // Made-up runs in the units of the plug-in and its stand-ins: time s, temperatures degC, masses kg in the results
        // file (mg on the test), heat flow W, deltaT signals V, Cp J/(g K). Ramps at 10 Hz.
        private static readonly DSCSignalIds[] TZeroColumns =
        {
            DSCSignalIds.KEY_EXPT_APP_TIME, DSCSignalIds.KEY_TC, DSCSignalIds.KEY_SAMPLE_UNC, DSCSignalIds.KEY_MDSC_DELTATUNCUVFILT,
            DSCSignalIds.KEY_MDSC_DELTAT0UNCUVFILT, DSCSignalIds.KEY_EXPERIMENT_TC_UNCORRECTED
        };

        /// <summary>T-zero cell: sample and reference sensors of heat capacity C on thermal resistance R to the base (T0).</summary>
        public const double Cs = 1.0e-2, Rs = 100, Cr = 1.2e-2, Rr = 110, SapphireSampleMg = 25, SapphireReferenceMg = 24;

        /// <summary>
        /// A T-zero run (30 s at 30 degC, 400 s at 20 degC/min, 30 s isotherm) with sapphire of the given masses (mg; 0 for
        /// the empty-cell baseline): the sample sensor follows the ramp, T0 = Ts + Rs (Cs + ms cp) dTs/dt, the reference
        /// sensor follows T0 through Rr (Cr + mr cp) (integrated); deltaT = Ts - Tr, deltaT0 = T0 - Ts as thermocouple volts.
        /// </summary>
        private static PreparedRun TZeroRun(double sampleMg, double referenceMg)
        {
            const double start = 30, rate = 20 / 60.0, dt = 0.1;
            double ms = sampleMg * 1e-6, mr = referenceMg * 1e-6, end = start + rate * 400;
            Func<double, double> t0 = t => start + rate * t + Rs * (Cs + ms * ThermalUtils.SapphireCp(start + rate * t)) * rate;
            Func<double, double, double> dTr = (t, tr) => (t0(t) - tr) / (Rr * (Cr + mr * ThermalUtils.SapphireCp(tr)));
            Func<double, double, double, double, double, double[]> row = (time, ts, deltaT, deltaT0, tz) =>
                new[] { time, ts, ts, deltaT * ThermalUtils.SeebeckCoeff(ts), deltaT0 * ThermalUtils.SeebeckCoeff(ts), tz };
            var ramp = new List<double[]>();
            double tref = start;
            for (int i = 0; i < 4000; i++)
            {
                double t = dt * i, ts = start + rate * t;
                ramp.Add(row(30 + t, ts, ts - tref, t0(t) - ts, t0(t)));
                double k1 = dTr(t, tref), k2 = dTr(t + dt / 2, tref + dt / 2 * k1), k3 = dTr(t + dt / 2, tref + dt / 2 * k2);
                tref += dt / 6 * (k1 + 2 * k2 + 2 * k3 + dTr(t + dt, tref + dt * k3));
            }
            return PreparedRun(MercuryProcedureType.INITTZERO, MercuryHeatFlowType.T4P,
                Segment(0x30004, TZeroColumns, 300, i => row(dt * i, start, 0, 0, start)),
                Segment(0x30006, TZeroColumns, 4000, i => ramp[i]),
                Segment(0x30004, TZeroColumns, 300, i => row(430 + dt * i, end, 0, 0, end)));
        }

        /// <summary>
        /// T1 baseline: deltaT = T1OffsetUv + T1SlopeUv (Ts - 30) (uV), 30 s isotherms at 30 degC, a ramp from 30 degC at
        /// 20 degC/min (4000 points: to 163.3 degC), an isotherm.
        /// </summary>
        public const double T1SlopeUv = 0.05, T1OffsetUv = 2;

        private static PreparedRun T1Run(int rampPoints, int isotherms)
        {
            var cols = new[] { DSCSignalIds.KEY_EXPT_APP_TIME, DSCSignalIds.KEY_TC, DSCSignalIds.KEY_SAMPLE_UNC, DSCSignalIds.KEY_MDSC_DELTATUNCUVFILT };
            Func<double, double, double[]> row = (t, ts) => new[] { t, ts, ts, (T1OffsetUv + T1SlopeUv * (ts - 30)) * 1e-6 };
            double start = 30 * isotherms, end = start + 0.1 * rampPoints;
            var segments = Enumerable.Range(0, isotherms).Select(z => Segment(0x30004, cols, 300, i => row(30 * z + 0.1 * i, 30))).ToList();
            segments.Add(Segment(0x30006, cols, rampPoints, i => row(start + 0.1 * i, 30 + 0.1 * i / 3)));
            segments.Add(Segment(0x30004, cols, 300, i => row(end + 0.1 * i, 30 + 0.1 * rampPoints / 3)));
            return PreparedRun(MercuryProcedureType.INITT1, MercuryHeatFlowType.T1, segments.ToArray());
        }

        /// <summary>
        /// Indium (5 mg) melting at 10 degC/min after an equilibrate at 140 degC: the heat flow rises from the onset
        /// IndiumOnset with slope k (W/g per degC) for 1 degC, then decays with a 3 s time constant; k is chosen so the
        /// peak area is IndiumEnthalpy (J/g). The same signal on the T4P, T4 and T1 heat flows and both sensors.
        /// Temperatures are shifted by the given degrees.
        /// </summary>
        public const double IndiumOnset = 157.0, IndiumEnthalpy = 28.0, IndiumMg = 5;

        private static PreparedRun IndiumRun(double shift)
        {
            var cols = new[]
            {
                DSCSignalIds.KEY_EXPT_APP_TIME, DSCSignalIds.KEY_TC, DSCSignalIds.KEY_SAMPLE_UNC_CALIB, DSCSignalIds.KEY_SAMPLE_PAN_UNC_CALIB,
                DSCSignalIds.KEY_HEAT_FLOW_T4P_FILT, DSCSignalIds.KEY_HEATFLOWT4FILT, DSCSignalIds.KEY_HEATFLOWT1FILT
            };
            const double rate = 10 / 60.0, tau = 3, k = IndiumEnthalpy / (1 / (2 * rate) + tau);
            Func<double, double[]> row = t =>
            {
                double temp = 140 + shift + rate * t, peakTime = (IndiumOnset + 1 - 140) / rate;
                double q = temp < IndiumOnset + shift ? 0 : t <= peakTime ? k * (temp - IndiumOnset - shift) : k * Math.Exp(-(t - peakTime) / tau);
                double w = q * IndiumMg * 1e-3;
                return new[] { t, temp, temp, temp, w, w, w };
            };
            return PreparedRun(MercuryProcedureType.DscTemperatureCalibration, MercuryHeatFlowType.T4P,
                Segment(0x30001, cols, 100, i => row(0)),
                Segment(0x30006, cols, 2100, i => row(0.1 * i)));
        }

        /// <summary>
        /// Sapphire (20 mg) heat capacity run: equilibrate at 0 degC, ramp to 200 degC at 20 degC/min (2 Hz), isotherm;
        /// the measured Cp (direct and reversing, J/degC) is CpRatio times the sapphire table of the instrument.
        /// </summary>
        public const double CpRatio = 0.95, CpSampleMg = 20;

        private static PreparedRun HeatCapacityRun(MercuryProcedureType type, MercuryHeatCpStandard sapphire)
        {
            var cols = new[]
            {
                DSCSignalIds.KEY_EXPT_APP_TIME, DSCSignalIds.KEY_TC, DSCSignalIds.KEY_SAMPLEPANTC, DSCSignalIds.KEY_DIRECTHEATCAPACITY_UNC,
                DSCSignalIds.KEY_UNCORR_REV_HEFT_PRESPECIFIED_FINAL
            };
            var table = new CpTempToCpStandard(sapphire.LowLimit, sapphire.HighLimit, sapphire.Temps, sapphire.CPs);
            Func<double, double, double[]> row = (t, temp) =>
            {
                double cp = CpRatio * table.Cp(temp) * CpSampleMg * 1e-3;
                return new[] { t, temp, temp, cp, cp };
            };
            return PreparedRun(type, MercuryHeatFlowType.T4P,
                Segment(0x30001, cols, 100, i => row(0.5 * i, 0)),
                Segment(0x30006, cols, 1200, i => row(50 + 0.5 * i, i / 6.0)),
                Segment(0x30004, cols, 100, i => row(650 + 0.5 * i, 200)));
        }

        /// <summary>
        /// A verification run of zones (low isotherm, ramp, high isotherm) repeated: a flat heat-flow baseline of 0.1 mW
        /// and deltaT signals of 1 uV.
        /// </summary>
        private static PreparedRun BaselineRun(MercuryProcedureType template, int zones)
        {
            var cols = new[]
            {
                DSCSignalIds.KEY_EXPT_APP_TIME, DSCSignalIds.KEY_TC, DSCSignalIds.KEY_HEATFLOW, DSCSignalIds.KEY_DELTATUV,
                DSCSignalIds.KEY_DELTAT0UV
            };
            return PreparedRun(template, MercuryHeatFlowType.T4P, Enumerable.Range(0, zones).Select(z =>
                Segment(z % 3 == 1 ? 0x30006u : 0x30004u, cols, 300, i => new[]
                    { 30.0 * z + 0.1 * i, z % 3 == 1 ? 30 + i / 30.0 : z % 3 == 0 ? 30 : 40, 1e-4, 1e-6, 1e-6 })).ToArray());
        }

        /// <summary>
        /// A manufacturing baseline of two cycles (30 s isotherms, ramp 30 -> 230 degC at 20 degC/min, 1 Hz): a heat flow
        /// straight in temperature plus a bow of the given height (W) in the middle of the ramp.
        /// </summary>
        public ResultsFile RunManufacturingBaseline(double bow)
        {
            var cols = new[] { DSCSignalIds.KEY_EXPT_APP_TIME, DSCSignalIds.KEY_TC, DSCSignalIds.KEY_HEATFLOW };
            Func<double, double, double[]> row = (t, temp) => new[] { t, temp, 1e-4 + 2e-7 * (temp - 30) + bow * Math.Sin(Math.PI * (temp - 30) / 200) };
            var segments = new List<PreparedSegment>();
            for (int c = 0; c < 2; c++)
            {
                double t0 = 660 * c;
                segments.Add(Segment(0x30004, cols, 30, i => row(t0 + i, 30)));
                segments.Add(Segment(0x30006, cols, 600, i => row(t0 + 30 + i, 30 + i / 3.0)));
                segments.Add(Segment(0x30004, cols, 30, i => row(t0 + 630 + i, 230)));
            }
            return Run(NewTest(MercuryProcedureType.TriosBaseline), PreparedRun(MercuryProcedureType.DscBaselineFast, MercuryHeatFlowType.T4P, segments.ToArray()));
        }

        private static PreparedRun PreparedRun(MercuryProcedureType template, MercuryHeatFlowType heatFlow,
            params PreparedSegment[] segments)
        {
            var run = new PreparedRun { TestType = template, Template = template, HeatFlowType = heatFlow };
            run.Segments.AddRange(segments);
            return run;
        }

        private static PreparedSegment Segment(uint id, DSCSignalIds[] columns, int points, Func<int, double[]> row)
        {
            var segment = new PreparedSegment { Id = id, Type = id == 0x30006 ? "Ramp" : "Isothermal" };
            segment.Columns.AddRange(columns.Select(c => (int)c));
            for (int i = 0; i < points; i++)
                segment.Rows.Add(row(i));
            return segment;
        }

        #endregion
    }
}

// Stand-in for the host's auto-calibration framework (CalroVex.Mercury.General.AutoCalClasses) and the calibration
// verification validator (CalroVex.Mercury.General.ResultValidations): the sequence state machine the plug-in's
// T1/T-zero/temperature/heat-capacity/stability auto-calibrations derive from.
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonExecutionService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.ThermalCommon.Calibration;
using CalroVex.Utils;

namespace CalroVex.Mercury.General.AutoCalClasses
{
    public interface IAutoCalInterface
    {
        Guid Guid { get; }

        /// <summary>Called after each finished test of the sequence; false stops the sequence.</summary>
        bool ContinueSequence(ITest test);
    }

    /// <summary>No auto-calibration: the sequence always continues.</summary>
    public class EmptyAutoCal : IAutoCalInterface
    {
        public EmptyAutoCal(IExecutionService executionService, Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }

        public bool ContinueSequence(ITest test) => true;
    }

    /// <summary>
    /// An auto-calibration over the tests that share one auto-calibration GUID. Finished runs are collected (calibration
    /// runs in ResultsFiles, verification runs in ValidationFiles); when IsReadyToAnalyze, the calibration (DoCalibration)
    /// or, after it, the verification (DoValidation) runs, and CanResume decides whether the queue goes on.
    /// </summary>
    public abstract class AutoCal : IAutoCalInterface
    {
        private static readonly MercuryProcedureType[] ValidationTypes =
        {
            MercuryProcedureType.MeasureEnthalpy, MercuryProcedureType.MeasureTemperature,
            MercuryProcedureType.BaselineVerification, MercuryProcedureType.TriosBaseline, MercuryProcedureType.TriosBaseline2
        };

        private bool _calibrated;

        protected AutoCal(IMercuryInstrument instrument, IExecutionService executionService, Guid guid,
            INotificationService logger = null)
        {
            Instrument = instrument;
            ExecutionService = executionService;
            Guid = guid;
            NotificationService = logger ?? Resolve();
        }

        private static INotificationService Resolve()
        {
            try
            {
                return CommonServiceLocator.ServiceLocator.IsLocationProviderSet
                    ? CommonServiceLocator.ServiceLocator.Current.GetInstance<INotificationService>() : null;
            }
            catch (CommonServiceLocator.ActivationException)
            {
                return null;
            }
        }

        public Guid Guid { get; }
        public IMercuryInstrument Instrument { get; }
        public IExecutionService ExecutionService { get; }
        public INotificationService NotificationService { get; }
        public List<ResultsFile> ResultsFiles { get; } = new List<ResultsFile>();
        public List<ResultsFile> ValidationFiles { get; } = new List<ResultsFile>();
        public bool CalibrationSuccess { get; set; }
        public bool IsValidation { get; private set; }
        public ITest CurrentTest { get; private set; }
        public virtual bool CancelOnError => true;

        public abstract void DoCalibration();

        public virtual bool DoValidation() => true;

        public virtual bool CanResume() => CalibrationSuccess;

        /// <summary>Ready when a run is collected and the next queued test is not another run of this calibration.</summary>
        public virtual bool IsReadyToAnalyze
        {
            get
            {
                int count = IsValidation ? ValidationFiles.Count : ResultsFiles.Count;
                if (count == 0)
                    return false;
                var next = ExecutionService?.PeekTest();
                if (next == null || next.AutoCalibrationGuid != Guid)
                    return true;
                return !IsValidation && IsValidationTest(next);
            }
        }

        public bool IsValidationTest(ITest test) =>
            test != null && test.AutoCalibrationGuid == Guid && ValidationTypes.Contains(test.TestType);

        public bool ContinueSequence(ITest test)
        {
            CurrentTest = test;
            var resultsFile = LoadResultsFile(test);
            if (resultsFile == null)
            {
                NotificationService?.LogDebugMessage($"Auto Cal: no results file for test {test?.TestType}", false);
                return true;
            }
            return ContinueCalibration(resultsFile);
        }

        /// <summary>Collects a finished run and, when ready, calibrates or verifies.</summary>
        public virtual bool ContinueCalibration(ResultsFile resultsFile)
        {
            if (_calibrated && IsValidationTest(CurrentTest))
            {
                IsValidation = true;
                ValidationFiles.Add(resultsFile);
            }
            else
            {
                ResultsFiles.Add(resultsFile);
            }

            if (!IsReadyToAnalyze)
                return true;

            if (IsValidation)
            {
                bool valid = DoValidation();
                NotificationService?.LogDebugMessage($"Auto Cal: validation {(valid ? "passed" : "failed")}", false);
                return CanResume();
            }

            if (_calibrated)
                return true;
            DoCalibration();
            _calibrated = true;
            return CanResume() || !CancelOnError;
        }

        /// <summary>Opens the finished run's file as a document of the host (the autocals transform documents).</summary>
        protected virtual ResultsFile LoadResultsFile(ITest test)
        {
            var path = test?.AbsoluteFilePath;
            if (string.IsNullOrEmpty(path) || !(CalroVex.MainApp.App is IDocViewApp app))
                return null;
            var docs = app.LoadFilesSynchronous(DocumentType.Experiment, new[] { path });
            return (docs?.FirstOrDefault() as IResults)?.Results;
        }
    }
}

namespace CalroVex.Mercury.General.ResultValidations
{
    /// <summary>The Mercury verification of a temperature/enthalpy calibration (the checks are the thermal validator's).</summary>
    public class MercuryCalValidator : CalValidator
    {
    }
}

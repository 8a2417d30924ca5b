using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.ElementClasses;
using CalroVex.Interface;
using CalroVex.Mercury.General;
using CalroVex.Mercury.General.AutoCalClasses;
using CalroVex.Mercury.General.ResultValidations;
using CalroVex.Mercury.General.Transformations;
using CalroVex.MercuryCommonDataProcessingService;
using CalroVex.MercuryCommonExecutionService;
using CalroVex.MercuryCommonNotificationService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonTestService.Parameters;
using CalroVex.CommonComponents.Analysis;
using CalroVex.ThermalCommon.Calibration;
using CalroVex.ThermalResources.Properties;
using CalroVex.Utils;
using CalroVex.Utils.Document;
using RenmeDor;
using CalroVex.ElementClasses.ResultsHandler;
using CalroVex.InstrumentTriosMercuryDSC.Properties;
using CalroVex.PublicInterfaces.Utils.Enums;
using CalroVex.ThermalCommon.Interface;
using CalroVex.ThermalCommon.Analysis;
using CalroVex.Mercury.TypesLibrary;
using CalroVex.Mercury.DesktopSupport.Results;
using CalroVex.Mercury.DeviceSupport;
using CalroVex.Resources.Xaml.DialogsAndNotifiers;
using CalroVex.MercuryCommonHistoryService;
using CalroVex.Thermal.TestElements;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms;
using CalroVex.InstrumentSupport;

namespace CalroVex.InstrumentTriosMercuryDSC.AutoCalClasses
{
    /// <summary>
    /// Auto-calibration step that applies the temperature calibration, then verifies the
    /// temperature and enthalpy calibration, trimming the queued verification runs when they are no
    /// longer needed.
    /// </summary>
    public class TempAutoCal : AutoCal
    {
        #region Fields
        protected AutoCalResult lastVerificationResult;
        private bool isMultiSample = false;
        #endregion

        #region Constructor(s)

        public TempAutoCal(IMercuryInstrument instrument, IExecutionService executionService, Guid guid, INotificationService logger = null)
            : base(instrument, executionService, guid, logger)
        {
            isMultiSample = (instrument as DSCInstrument).IsMultiSample;
        }

        #endregion

        #region Properties

        //even if there is a problem we still want to perform the HeatCap calibration
        //to be able to perform the verification later
        ///<summary>
        ///<para>To force autocal to continue calibrating even when it runs into a problem</para>
        /// </summary> 
        public override bool CancelOnError
        {
            // Returning false keeps the auto-calibration sequence going after a temperature
            // failure.
            get { return false; }
        }

        #endregion

        #region Public Methods
		public override void DoCalibration()
        {
            Utils.MainAppNotify.NotifyNoDialog(NotificationLevel.Notify, (ushort)Msg.OK, String.Format(Resources.AutoCalibration, String.Format(Resources.Analyzing, Resources.TemperatureCalibrationTransform)));
            IDocViewApp app = MainApp.App as IDocViewApp;

            //if the MainApp is not recognized as an IDocViewApp then something is wrong 
            //log an error and bail
            if (null == app)
            {
                MainAppNotify.NotifyNoDialogDebug("MainApp as IDocViewApp is null! Not completing AutoCalibration");
                return;
            }

            IDocumentManager dm = app.DocumentManager;

            List<IAppDoc> docs = new List<IAppDoc>();

            //load up list first b/c we can't transform results on top of results
            foreach (CommonComponents.ResultsHandler.ResultsFile resultsFile in ResultsFiles)
            {
                docs.Add(resultsFile.Doc);
            }

            AutoCalResult result = default(AutoCalResult);

            if (docs.Count > 0)
            {
                // Multi-sample instruments use their own temperature transformation, and this type
                // string is used for both the lookup and the transform.
                string transformationType = isMultiSample ? MercuryDscTransformationTypes.TemperatureMultiSample : MercuryDscTransformationTypes.Temperature;
                var temperatureTransformation = AnalysisManager.Instance.GetTransformation(transformationType) as IMercuryTransformationBase;
                if (null == temperatureTransformation)
                {
                    throw new Exception("No TEMPERATURE Transformation registered with plugin instrument");
                }
                
                if (((IMercuryAutoCalSupportedTransformation)temperatureTransformation).CanTransform(ResultsFiles, ref result))
                {
                    List<IAppDoc> tdocs = dm.Transform(docs, transformationType + "#CommitApply");

                    if (tdocs.Count > 0)
                    {
                        CalibrationSuccess = true;  //verify that transformation applied properly

                        foreach (var d in tdocs)
                        {
                            if ((d as IResultsDoc).Results is ResultsFileMercuryCalAnalysis)
                            {
                                ResultsFileMercuryCalAnalysis res = (d as IResultsDoc).Results as ResultsFileMercuryCalAnalysis;

                                if (!res.CalIsApplied)
                                {
                                    CalibrationSuccess = false;
                                    break;
                                }
                            }
                        }

                        if (CalibrationSuccess)
                        {
                            Utils.MainAppNotify.NotifyNoDialog(NotificationLevel.Notify, (ushort)Msg.OK, String.Format(Resources.AutoCalibration, String.Format(Resources.Successfull, Resources.TemperatureCalibrationTransform)));
                        }
                        else
                        {
                            // Here, unlike the heat-capacity step, a calibration that was not
                            // applied is reported to the operator with a dialog.
                            Utils.MainAppNotify.NotifyDialog(NotificationLevel.CriticalError, (ushort)Msg.MercPPSUnhandledError, String.Format(Resources.AutoCalFailed, Resources.CalibrationFailedToApplyCheckValues));
                        }
                    }
                    else
                    {
                        Utils.MainAppNotify.NotifyDialog(NotificationLevel.CriticalError, (ushort)Msg.MercPPSUnhandledError, String.Format(Resources.AutoCalFailed, AutoCalStates.GetLocalizedAutoCalResult(((IMercuryAutoCalSupportedTransformation)temperatureTransformation).LastResult)));
                        // Not throwing error for temp cal failure, as we intend to continue calibration
                    }
                }
                else
                {
                    Utils.MainAppNotify.NotifyDialog(NotificationLevel.CriticalError, (ushort)Msg.OK, String.Format(Resources.AutoCalFailed, AutoCalStates.GetLocalizedAutoCalResult(((IMercuryAutoCalSupportedTransformation)temperatureTransformation).LastResult)));
                    // Not throwing error for temp cal failure, as we intend to continue calibration
                }
            }
            else
            {
                Utils.MainAppNotify.NotifyNoDialog(NotificationLevel.Notify, (ushort)Msg.OK, "Auto Cal:Temperature calibdation \"No results found!\"");
            }
		}

        public override bool DoValidation()
        {
           
            NotificationService.LogDebugMessage("About to start verification analysis on TempCal");

            try
            {
                MercuryCalValidator validator = new MercuryCalValidator();

                // The stored result is read again by CanResume during validation.
                lastVerificationResult = validator.VerifyTempEnthalpyCalibration(ValidationFiles);

                if (lastVerificationResult != AutoCalResult.Success)
                {
                    // A visual-check result fails validation without a dialog; every other
                    // non-success result gets a critical dialog.
                    if (lastVerificationResult != AutoCalResult.Fail_VisuallyVerifyResults)
                    {
                        Utils.MainAppNotify.NotifyDialog(NotificationLevel.CriticalError, (ushort)Msg.MercuryResultAnalysisCalNoAlphaFound, String.Format(Resources.FailedToPerformVerificationAnalysis, AutoCalStates.GetLocalizedAutoCalResult(lastVerificationResult)));
                       
                    }
                    NotificationService.LogDebugMessage("Temp cal verification analysis failed result = " + lastVerificationResult.ToString());
                    return false;
                }

                NotificationService.LogDebugMessage("Temp cal verification success");
            }
            catch (Exception ex)
            {
                // A validator that throws fails the validation.
                NotificationService.LogDebugMessage("AutoCal verification failed: " + ex);
                return false;
            }

           
            return true;
        }

        public override bool CanResume()
        {
            // During validation, resuming is always allowed; the remaining verification runs are
            // removed from the queue only after a successful verification.
            if (IsValidation)
            {
                if (lastVerificationResult == AutoCalResult.Success)
                {
                    CleanUpQueue();
                }
                return true;
            }
            return CalibrationSuccess;
        }

        public override bool ContinueCalibration(CommonComponents.ResultsHandler.ResultsFile resultsFile)
        {
            bool ret = base.ContinueCalibration(resultsFile);

            ResultsFileMercury results = resultsFile as ResultsFileMercury;
            if (results != null)
            {
                var status = results.LastStatusInFile;
                // A run with no status or with an error end status ends validation early by
                // clearing the verification runs still in the queue.
                if (status == null || status.ErrorEndStatus)
                {
                    if (IsValidation)
                    {
                        CleanUpQueue();
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Removes consecutive enthalpy or temperature runs of the current auto-calibration from
        /// the head of the queue, stopping at the first other test or when the queue is empty.
        /// </summary>
        private void CleanUpQueue()
        {
            bool stop = false;
            while (!stop)
            {
                var nextTest = ExecutionService.PeekTest();
                if (nextTest == null)
                {
                    stop = true;
                }
                else if ((nextTest.TestType == MercuryProcedureType.MeasureEnthalpy ||
                         nextTest.TestType == MercuryProcedureType.MeasureTemperature) &&
                         (nextTest.AutoCalibrationGuid == ExecutionService.CurrentTest.AutoCalibrationGuid))
                {
                    ExecutionService.RemoveTest(nextTest);
                }
                else
                {
                    stop = true;
                }
            }

        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Everytime in between test runs AutoCalControl checks whether or not it's
        /// ready to do the analysis and calibrations. We cannot rely on the execution
        /// Queue because if the run before the cal failed  then the rest of the tests 
        /// will be popped off the queue so we should look instead at the test that 
        /// we are verifying/calibrating to make sure that it has been completed
        /// </summary>
        public override bool IsReadyToAnalyze
        {
            get
            {
                // Readiness is checked against the next queued test, not the running one.
                ITest peekTest = ExecutionService.PeekTest();

                if (peekTest == null)
                {
                    //the queue is empty so quickly check if we have any files to 
                    //compute the analysis with and if we don't then don't be ready 
                    return ResultsFiles.Count > 0;
                }

                // The next test belongs to another auto-calibration, so this calibration's runs
                // are finished.
                if (peekTest != null &&
                    peekTest.AutoCalibrationGuid != Guid &&
                    ResultsFiles.Count > 0)
                {
                    //if there are still tests to run but the currently executing test is not the
                    //test that we are performing an autocal for and we have a finished results file
                    //then we still should be able to analyze
                    return true;
                }

                // The next test is a different procedure type than the current one, so the runs
                // for this calibration are taken as complete.
                if (peekTest != null &&
                    peekTest.TestType != CurrentTest.TestType &&
                    ResultsFiles.Count > 0)
                {
                    //we could also check if the test is any type of test from the test definitions which should be the test
                    //type that we are performing an autocal for, i.e. Enthalpy/HeatCap
                    return true;
                }

                if (IsValidationTest(peekTest) && ResultsFiles.Count > 0) return true;

                return false;
            }
        }
        #endregion
    }
}

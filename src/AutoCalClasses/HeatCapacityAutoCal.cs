/*
 * Runs the heat-capacity auto-calibration for a DSC instrument. The constructor reads a
 * multi-sample flag, and DoCalibration uses it to pick either the single-sample or the
 * multi-sample heat-capacity transformation. DoCalibration gathers the documents of the finished
 * results files, asks the transformation whether it can handle them, and then commits it through
 * the document manager. The base CalibrationSuccess flag ends true only if no returned
 * calibration-analysis result reports CalIsApplied false. Each outcome is posted through
 * MainAppNotify. IsReadyToAnalyze holds the analysis back until there is exactly one results file.
 */
using System;
using System.Collections.Generic;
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
    public class HeatCapacityAutoCal : AutoCal
    {
        /// <summary>
        /// Set once in the constructor. When true, DoCalibration requests the multi-sample
        /// heat-capacity transformation instead of the single-sample one.
        /// </summary>
        private bool isMultiSample = false;
        
        #region Constructor(s)

        public HeatCapacityAutoCal(IMercuryInstrument instrument, IExecutionService executionService, Guid guid, INotificationService logger = null)
            : base(instrument, executionService, guid, logger)
        {
            // The instrument must be a DSCInstrument. For any other type the as-cast yields null,
            // and reading IsMultiSample then throws.
            isMultiSample = (instrument as DSCInstrument).IsMultiSample;
        }

        #endregion

        #region Properties
        #endregion
        #region Public Methods
		/// <summary>
		/// Reports outcomes through notifications rather than a return value. The base
		/// CalibrationSuccess flag is the only state it changes, and it is assigned only when the
		/// transform returns at least one document.
		/// </summary>
		public override void DoCalibration()
        {
            Utils.MainAppNotify.NotifyNoDialog(NotificationLevel.Notify, (ushort)Msg.OK, String.Format(Resources.AutoCalibration, String.Format(Resources.Analyzing, Resources.TransformationNameCpCal)));
            IDocViewApp app = MainApp.App as IDocViewApp;

            //if the MainApp is not recognized as an IDocViewApp then something is wrong 
            //log an error and bail
            if (null == app)
            {
                // Only a debug message is logged here: no dialog is shown and CalibrationSuccess
                // is not touched.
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

            // Passed by ref to CanTransform. The failure messages below are built from the
            // transformation's LastResult, not from this value.
            AutoCalResult result = default(AutoCalResult);

            if (docs.Count > 0)
            {
                string transformationType = isMultiSample ? MercuryDscTransformationTypes.HeatCapMultiSample : MercuryDscTransformationTypes.HeatCap;
                // Null both when nothing is registered under this type and when the registered
                // object is not an IMercuryTransformationBase. Either case throws instead of
                // notifying.
                var HeatCapTransformation = AnalysisManager.Instance.GetTransformation(transformationType) as IMercuryTransformationBase;
                if (null == HeatCapTransformation)
                {
                    throw new Exception("No HeatCap Transformation registered with plugin instrument");
                }
                
                if (((IMercuryAutoCalSupportedTransformation)HeatCapTransformation).CanTransform(ResultsFiles, ref result))
                {

                    // The transformation type with the "#CommitApply" suffix is the name handed to
                    // the document manager. An empty returned list is reported as a failure below.
                    List<IAppDoc> tdocs = dm.Transform(docs, transformationType + "#CommitApply");

                    if (tdocs.Count > 0)
                    {
                        // The flag starts true and is cleared by the first result that is a
                        // ResultsFileMercuryCalAnalysis with CalIsApplied false. Results of other
                        // types are skipped. Example: with three documents where the second is an
                        // unapplied calibration analysis, the loop stops after two passes with the
                        // flag false.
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

                        // When the flag was cleared, no message is posted; only the flag records
                        // the failure.
                        if (CalibrationSuccess)
                        {
                            Utils.MainAppNotify.NotifyNoDialog(NotificationLevel.Notify, (ushort)Msg.OK, String.Format(Resources.AutoCalibration, String.Format(Resources.Successfull, Resources.TransformationNameCpCal)));
                        }
                    }
                    else
                    {
                        Utils.MainAppNotify.NotifyDialog(NotificationLevel.CriticalError, (ushort)Msg.MercPPSUnhandledError, String.Format(Resources.AutoCalFailed, AutoCalStates.GetLocalizedAutoCalResult(((IMercuryAutoCalSupportedTransformation)HeatCapTransformation).LastResult)));
                    }
                }
                else
                {
                    // Reached when CanTransform rejects the results files. The dialog text comes
                    // from the transformation's LastResult.
                    Utils.MainAppNotify.NotifyDialog(NotificationLevel.CriticalError, (ushort)Msg.OK, String.Format(Resources.AutoCalFailed, AutoCalStates.GetLocalizedAutoCalResult(((IMercuryAutoCalSupportedTransformation)HeatCapTransformation).LastResult)));
                }
            }
            else
            {
                // With no results files, the step posts only a non-dialog notice and leaves
                // CalibrationSuccess unchanged.
                Utils.MainAppNotify.NotifyNoDialog(NotificationLevel.Notify, (ushort)Msg.OK, "Auto Cal:Heat Capacity calibration \"No results found!\"");
            }
		}

        /// <summary>
        /// Zero results files and two or more both report not ready, so the analysis waits for
        /// exactly one file.
        /// </summary>
        public override bool IsReadyToAnalyze
        {
            //We cannot rely on the execution Queue because if the run before the cal failed
            //then the rest of the tests will be popped off the queue so we should look instead 
            //at the test that we are verifying/calibrating to make sure that it has been completed
            get { return ResultsFiles.Count == 1; }
        }
        #endregion
    }
}

/*
 * Runs the T1 auto-calibration. DoCalibration gathers the documents of the finished results files
 * and fetches the registered T1 transformation from AnalysisManager. It asks the transformation
 * whether the files can be transformed and, if so, commits it through the document manager.
 * Success is kept in this class's own _calibrationSuccess field rather than the base
 * CalibrationSuccess flag, and CanResume returns that field. Failures are shown as critical
 * dialogs built from the transformation's LastResult, and DoValidation passes unconditionally.
 */
using System;
using System.Collections.Generic;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms;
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
using CalroVex.InstrumentMercuryDSC.DesktopSupport.Results.Validations;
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
using CalroVex.InstrumentMercuryDSC.TestService;
using CalroVex.InstrumentSupport;

namespace CalroVex.InstrumentTriosMercuryDSC.AutoCalClasses
{
    public class T1AutoCal : AutoCal
    {
        /// <summary>
        /// Starts false and is assigned only in DoCalibration, where it is set true once the
        /// transform returns documents. This class never writes the base CalibrationSuccess flag.
        /// </summary>
        private bool _calibrationSuccess;

        #region Constructors

        public T1AutoCal(IMercuryInstrument instrument, IExecutionService executionService, Guid guid, INotificationService logger = null)
            : base(instrument, executionService, guid, logger)
        {
        }

        #endregion

        #region Public Methods

		/// <summary>
		/// Unlike a status-returning call, results are posted as notifications. The only lasting
		/// effect on this object is setting _calibrationSuccess.
		/// </summary>
		public override void DoCalibration()
        {
            Utils.MainAppNotify.NotifyNoDialog(NotificationLevel.Notify, (ushort)Msg.OK,
                                               String.Format(
                                                   Resources.AutoCalibration,
                                                   String.Format(Resources.Analyzing,
                                                                 Resources.TransformationNameT1Calibration)));
            IDocViewApp app = MainApp.App as IDocViewApp;

            //if the MainApp is not recognized as an IDocViewApp then something is wrong 
            //log an error and bail
            if (null == app)
            {
                // Only a debug message is logged; _calibrationSuccess keeps its previous value, so
                // CanResume is unaffected by this call.
                MainAppNotify.NotifyNoDialogDebug("MainApp as IDocViewApp is null! Not completing AutoCalibration");
                return;
            }

            // The document manager is the one that runs and commits the transformation below.
            IDocumentManager dm = app.DocumentManager;

            List<IAppDoc> docs = new List<IAppDoc>();

            //load up list first b/c we can't transform results on top of results
            foreach (CommonComponents.ResultsHandler.ResultsFile resultsFile in ResultsFiles)
            {
                docs.Add(resultsFile.Doc);
            }

            // Filled by CanTransform, but the failure dialogs below read the transformation's
            // LastResult instead.
            AutoCalResult result = default(AutoCalResult);
            if (docs.Count > 0)
            {
                // There is no multi-sample variant here: the single T1 transformation type is
                // always requested.
                var T1Transformation = AnalysisManager.Instance.GetTransformation(MercuryDscTransformationTypes.T1) as IMercuryTransformationBase;

                if (null == T1Transformation)
                {
                    // Thrown both when nothing is registered under the T1 type and when the
                    // registered object is not an IMercuryTransformationBase.
                    throw new Exception("No T1 Transformation registered with plugin instrument");
                }

                if (((IMercuryAutoCalSupportedTransformation)T1Transformation).CanTransform(ResultsFiles, ref result))
                {
                    // The T1 type name with the "#CommitApply" suffix is the name passed to the
                    // document manager. An empty returned list is handled as a failure.
                    List<IAppDoc> tdocs = dm.Transform(docs, MercuryDscTransformationTypes.T1 + "#CommitApply");

                    if (tdocs.Count > 0)
                    {
                        // Any non-empty result counts as success. Whether the calibration was
                        // actually applied to each returned document is not examined.
                        _calibrationSuccess = true;
                        Utils.MainAppNotify.NotifyNoDialog(NotificationLevel.Notify, (ushort)Msg.OK,
                                                           String.Format(Resources.AutoCalibration, String.Format(Resources.Successfull, Resources.TransformationNameT1Calibration)));
                    }
                    else
                    {
                        // Reached when the transform produced no documents. The critical dialog
                        // quotes the localized LastResult of the T1 transformation.
                        Utils.MainAppNotify.NotifyDialog(NotificationLevel.CriticalError, (ushort)Msg.MercPPSUnhandledError, String.Format(Resources.AutoCalFailed, AutoCalStates.GetLocalizedAutoCalResult(((IMercuryAutoCalSupportedTransformation)T1Transformation).LastResult)));
                    }
                }
                else
                {
                    // Reached when CanTransform rejects the results files. The message is built
                    // the same way as for an empty transform result.
                    Utils.MainAppNotify.NotifyDialog(NotificationLevel.CriticalError, (ushort)Msg.OK, String.Format(Resources.AutoCalFailed, AutoCalStates.GetLocalizedAutoCalResult(((IMercuryAutoCalSupportedTransformation)T1Transformation).LastResult)));
                }
            }
            else
            {
                // With no results files, only a non-dialog notice is posted and
                // _calibrationSuccess is left unchanged.
                Utils.MainAppNotify.NotifyNoDialog(NotificationLevel.Notify, (ushort)Msg.OK,
                                                   "Auto Cal:T1 calibration \"No results found!\"");
            }
		}
        /// <summary>
        /// No separate verification analysis exists for T1, so validation passes unconditionally.
        /// </summary>
        public override bool DoValidation()
        {
            return true;
        }

        /// <summary>
        /// Resuming depends only on whether a commit in DoCalibration returned documents. A call
        /// that failed, found no results or returned early does not clear an earlier true value.
        /// </summary>
        public override bool CanResume()
        {
            return _calibrationSuccess;
        }
        #endregion
    }
}

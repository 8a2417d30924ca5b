/*
 * Runs a stability verification over the finished results files and queues the test again when the
 * check does not pass. DoCalibration sets CalibrationSuccess to true before anything else. It then
 * hands every results document to the document manager under the type name of a new
 * StabilityVerificationManufacturingTransformation and reads the outcome from that class's static
 * Result. A Fail or TooFewRuns outcome pushes the first results file's test back onto the
 * execution queue with repeat priority. DoValidation passes unconditionally, and CanResume returns
 * CalibrationSuccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.ElementClasses;
using CalroVex.Interface;
using CalroVex.Mercury.General.AutoCalClasses;
using CalroVex.Mercury.General.ResultValidations;
using CalroVex.Mercury.General.Transformations;
using CalroVex.Resources.Xaml.DialogsAndNotifiers;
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
using CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.Mercury.General;
using CalroVex.InstrumentMercuryDSC.DesktopSupport.Results.Validations;
using CalroVex.Mercury.TypesLibrary;
using CalroVex.InstrumentMercuryDSC.TestService;
using CalroVex.InstrumentSupport;

namespace CalroVex.InstrumentTriosMercuryDSC.AutoCalClasses
{
    public class StabilityAutoCal : AutoCal
    {
        /// <summary>
        /// No notification service is passed on; the base gets only the instrument, execution
        /// service and guid.
        /// </summary>
        public StabilityAutoCal(IMercuryInstrument instrument, IExecutionService executionService, Guid guid) :
            base(instrument, executionService, guid)
        {
        }

        /// <summary>
        /// Does the calibration of the instrument. Usually calls the calibration transform
        /// to calculate and apply the new calibration factors. The results of the calibration are then 
        /// reported through the notification service.
        /// </summary>
        public override void DoCalibration()
        {
            // Nothing in this method sets the flag false, so it is true after every call, even
            // when no document manager or no results files are available.
            CalibrationSuccess = true;
            IDocumentManager dm = null;

            // If the app is not an IDocViewApp, dm stays null and the guarded block below is
            // skipped entirely.
            if ((MainApp.App is IDocViewApp))
                dm = (MainApp.App as IDocViewApp).DocumentManager;

            if ((dm != null) && (ResultsFiles.Count>0)) {


                List<IAppDoc> docs = new List<IAppDoc>();
                foreach (CommonComponents.ResultsHandler.ResultsFile resultsFile in ResultsFiles) {
                    docs.Add(resultsFile.Doc);
                }

                Utils.MainAppNotify.NotifyNoDialog(NotificationLevel.Notify, (ushort)Msg.OK, String.Format(
                        "Auto calibration: performing stability check on {0} files", docs.Count));

                // A fresh instance supplies both the transform name and the CanTransform check.
                // The outcome itself is read from the class, not from this instance.
                var verificationTransformation = new StabilityVerificationManufacturingTransformation();
                string transformName = verificationTransformation.Type;
                // CanTransform receives the results files, while the transform itself runs on
                // their documents.
                if (verificationTransformation.CanTransform(ResultsFiles)) {

                    // The returned document list is ignored. Success is judged only from the
                    // static Result read next.
                    dm.Transform(docs, transformName);

                    StabilityVerificationManufacturingTransformation.StabilityVerificationResult result = 
                        StabilityVerificationManufacturingTransformation.Result;
                    // Fail and TooFewRuns both trigger a repeat; any other result value ends the
                    // step without queuing anything.
                    bool redoVerification = (result == StabilityVerificationManufacturingTransformation.StabilityVerificationResult.Fail) 
                            || (result == StabilityVerificationManufacturingTransformation.StabilityVerificationResult.TooFewRuns);

                    Utils.MainAppNotify.NotifyNoDialog(NotificationLevel.Notify, (ushort)Msg.OK, String.Format(
                        "Auto calibration: stability check result: {0}", result));

                    if (redoVerification) {
                        // Queue another instance of the stability verification test
                        ITest origTest = (ResultsFiles[0] as ResultsFileMercuryDSC).TestObject;
                        if (origTest != null) {
                            ExecutionService.PushTest(origTest, MercuryTestStatus.PriorityRepeat);
                        }
                    }
                }
                else {
                    Utils.MainAppNotify.NotifyNoDialog(NotificationLevel.Notify, (ushort)Msg.MercPPSUnhandledError, String.Format(
                        "Auto calibration: input not valid for stability verification."));
                }
            } // DocumentManager
        }

 
        /// <summary>
        /// Verification happens inside DoCalibration, so validation always passes.
        /// </summary>
        public override bool DoValidation()
        {
            return true;
        }

        public override bool CanResume()
        {
            return CalibrationSuccess;
        }
    }
}

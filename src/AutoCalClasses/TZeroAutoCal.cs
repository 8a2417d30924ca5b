/*
 * Drives the T-zero automatic calibration. Readiness is judged from the execution queue, the user
 * level and how many results files have been collected. The matching T-zero transformation is then
 * run and committed through the document manager. DoCalibration and DoValidation both write
 * CalibrationSuccess, which CanResume reads, so the resume decision reflects whichever of them ran
 * last. When the base class refuses to continue, queued tests carrying this autocal's Guid are
 * marked Incomplete. Validation files are split between user and manufacturing baseline
 * verification, and outcomes reach the user through notifications rather than return values.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 

namespace CalroVex.InstrumentTriosMercuryDSC.AutoCalClasses
{
    public class TZeroAutoCal : CalroVex.Mercury.General.AutoCalClasses.AutoCal
    { 
        /// <summary>
        /// The autocal for the T-zero calibration
        /// </summary> 
        public TZeroAutoCal(CalroVex.InstrumentSupport.IMercuryInstrument instrument, CalroVex.MercuryCommonExecutionService.IExecutionService executionService,
            Guid guid, CalroVex.MercuryCommonNotificationService.INotificationService logger = null)
            : base(instrument, executionService, guid, logger)
        { 
        }

        /// <summary>
        /// Returns an flag indicating whether the autocal is in the
        /// right states to run or not.
        /// </summary>
        public override bool IsReadyToAnalyze
        {
            get
            {
                // Peeks at the next queued test without taking it; a null result is treated as no
                // test running.
                CalroVex.MercuryCommonTestService.ITest test = ExecutionService.PeekTest();
                //either we haven't observed an active test and none is running
                //or we have observed one group, two result files are enough as one is opened already in user level group
                if (test == null) 
                {
                    // With nothing queued, a single collected results file is enough to start
                    // analysis.
                    return ResultsFiles.Count > 0;
                }
                else 
                {
                    // At or below Operator level, two files always suffice, and one suffices when
                    // the queued test is not the initial T-zero procedure. Example: an Operator
                    // with one file and an INITTZERO test queued falls through to the checks
                    // below.
                    if (CalroVex.Utils.MainApp.App.UserLevel <= CalroVex.PublicInterfaces.SystemIntegrity.LoginLevel.Operator)
                    {
                        if (ResultsFiles.Count >= 2)
                        {
                            return true;
                        }
                        else if (test != null && (test.TestType != CalroVex.InstrumentSupport.MercuryProcedureType.INITTZERO && ResultsFiles.Count > 0))
                        {
                            return true;
                        }
                    } 

                    // A queued test carrying another autocal's Guid lets analysis start with a
                    // single file, whatever the user level.
                    if (test != null && test.AutoCalibrationGuid != Guid && ResultsFiles.Count > 0)
                    {
                        return true;
                    }

                    // Otherwise it is ready only for a validation test with at least one file.
                    // Example: a same-Guid INITTZERO test that is not a validation test, with one
                    // file, gives false.
                    return IsValidationTest(test) && ResultsFiles.Count > 0;
                }
            }
        }

        /// <summary>
        /// Continue the calibration.
        /// </summary>
        /// <param name="resultsFile"></param>
        /// <returns></returns>
        public override bool ContinueCalibration(CalroVex.CommonComponents.ResultsHandler.ResultsFile resultsFile)
        {
            // The base class decides whether calibration continues; only a refusal triggers the
            // status changes below.
            var result = base.ContinueCalibration(resultsFile);

            if (!result)
            {
                var test = ExecutionService.PeekTest();
                // Each peeked test of this autocal is set Incomplete and logged; the loop stops
                // only when the peek returns null or a test with another Guid.
                while (test != null && test.AutoCalibrationGuid == Guid)
                {
                    test.Status = CalroVex.InstrumentSupport.MercuryTestStatus.Incomplete;
                    NotificationService.LogDebugMessage("Test Status changed to Incomplete from ContinueCalibration method");
                    test = ExecutionService.PeekTest();
                }
            }
            return result;
        }

        /// <summary>
        /// Actual implementation of the DoCalibration call. This method runs the operation and 
        /// returns back to the driver once finished.
        /// </summary>
        public override void DoCalibration()
        {
            NotificationService.LogDebugMessage("Auto Cal:T-zero calibration \"Running Calibration\"");

            CalroVex.Utils.MainAppNotify.NotifyNoDialog(CalroVex.PublicInterfaces.Utils.Enums.NotificationLevel.Information,
                CalroVex.ThermalCommon.EventId.InstrumentNotificationGroupId,
                string.Format(CalroVex.ThermalResources.Properties.Resources.AutoCalibration,
                              string.Format(CalroVex.ThermalResources.Properties.Resources.Analyzing,
                              CalroVex.ThermalResources.Properties.Resources.TransformationNameTZeroCalibration)));

            // The document manager is taken only when the running app is a document/view app;
            // otherwise it stays null.
            CalroVex.Utils.IDocumentManager docmgr = CalroVex.MainApp.App is CalroVex.Utils.IDocViewApp ? (CalroVex.MainApp.App as CalroVex.Utils.IDocViewApp).DocumentManager : null;
            // Starts at its default and is passed by ref to CanTransform, which can fill it in.
            CalroVex.ThermalCommon.Calibration.AutoCalResult calResult = default(CalroVex.ThermalCommon.Calibration.AutoCalResult);

            // With no collected files nothing is transformed and only a warning is shown, leaving
            // CalibrationSuccess as it was.
            if (ResultsFiles.Count > 0)
            {
                string transformationToRun;

                //use the transformation for mulit sample or not
                var mercuryInstrument = Instrument as CalroVex.InstrumentMercuryDSC.DSCInstrument;

                // Multi-sample instruments use a separate transformation name; the same name is
                // used to look the transformation up and, with the CommitApply suffix, to run it.
                if (mercuryInstrument.IsMultiSample)
                {
                    transformationToRun = CalibrationTransforms.MercuryDscTransformationTypes.TZeroMultiSample;
                }
                else 
                {
                    transformationToRun = CalibrationTransforms.MercuryDscTransformationTypes.TZero;
                }
                //get the IMercuryAutoCalSupportedTransformation object
                var transformation = CalroVex.CommonComponents.Analysis.AnalysisManager.Instance.GetTransformation(transformationToRun)
                    as Mercury.General.Transformations.IMercuryTransformationBase;
                
                // The transformation must implement IMercuryTransformationBase or the calibration
                // stops with an exception; it is then cast to
                // IMercuryAutoCalSupportedTransformation for CanTransform and LastResult.
                if (transformation == null)
                    throw new Exception("No TZERO Transformation registered with plugin instrument");
                
                //check for validation otherwise notify
                if (((CalroVex.Mercury.General.Transformations.IMercuryAutoCalSupportedTransformation)transformation).CanTransform(ResultsFiles, ref calResult))
                {
                    // Results files are copied, in their existing order, into a plain object list
                    // for the document manager's Transform call.
                    var resultList = new List<object>();
                    foreach (CalroVex.CommonComponents.ResultsHandler.ResultsFile fileObj in ResultsFiles)
                        resultList.Add(fileObj);

                    //call the transformation
                    var resultDocs = docmgr.Transform(resultList, transformationToRun + "#CommitApply");

                    // Any returned document counts toward success; an empty list is reported as
                    // failure, using the transformation's LastResult as the localized reason.
                    if (resultDocs.Count > 0)
                    {
                        CalibrationSuccess = true;

                        foreach (var resultDoc in resultDocs)
                        {
                            // Only results of the calibration-analysis type can veto success.
                            // Example: with three documents where the second has CalIsApplied
                            // false, CalibrationSuccess becomes false and the third is not
                            // checked.
                            var localResult = ((resultDoc as CalroVex.CommonComponents.ResultsHandler.IResultsDoc).Results as CalroVex.Mercury.General.ResultsFileMercuryCalAnalysis);
                            if (localResult != null)
                                if (localResult.CalIsApplied == false)
                                {
                                    CalibrationSuccess = false;
                                    break;
                                }
                        }

                        // The success notice is shown without a dialog, whereas both failure paths
                        // raise an error dialog.
                        if (CalibrationSuccess)
                        {
                            CalroVex.Utils.MainAppNotify.NotifyNoDialog(CalroVex.PublicInterfaces.Utils.Enums.NotificationLevel.Information,
                                CalroVex.ThermalCommon.EventId.InstrumentNotificationGroupId,
                                string.Format(CalroVex.ThermalResources.Properties.Resources.AutoCalibration,
                                 string.Format(CalroVex.ThermalResources.Properties.Resources.Successfull,
                                 CalroVex.ThermalResources.Properties.Resources.TransformationNameTZeroCalibration)));
                        }
                    }
                    else
                    {
                        CalroVex.Utils.MainAppNotify.NotifyDialog(CalroVex.PublicInterfaces.Utils.Enums.NotificationLevel.Error,
                            CalroVex.ThermalCommon.EventId.InstrumentNotificationGroupId,
                            string.Format(CalroVex.ThermalResources.Properties.Resources.AutoCalFailed,
                            CalroVex.ThermalCommon.Calibration.AutoCalStates.GetLocalizedAutoCalResult(((CalroVex.Mercury.General.Transformations.IMercuryAutoCalSupportedTransformation)transformation).LastResult)));
                    }
                }
                else
                {
                    // CanTransform rejected the files; its LastResult supplies the failure text,
                    // and CalibrationSuccess keeps its earlier value.
                    CalroVex.Utils.MainAppNotify.NotifyDialog(CalroVex.PublicInterfaces.Utils.Enums.NotificationLevel.Error,
                        CalroVex.ThermalCommon.EventId.InstrumentNotificationGroupId,
                        string.Format(CalroVex.ThermalResources.Properties.Resources.AutoCalFailed,
                        CalroVex.ThermalCommon.Calibration.AutoCalStates.GetLocalizedAutoCalResult(((CalroVex.Mercury.General.Transformations.IMercuryAutoCalSupportedTransformation)transformation).LastResult)));
                }
            }
            else
            {
                CalroVex.Utils.MainAppNotify.NotifyNoDialog(CalroVex.PublicInterfaces.Utils.Enums.NotificationLevel.Warning,
                    CalroVex.ThermalCommon.EventId.InstrumentNotificationGroupId,
                    @"Auto Cal:TZero calibration ""No results found!""");
            }
        }

        /// <summary>
        /// Sorts validation files into user and manufacturing baseline groups and runs the matching
        /// verification on each. Always returns true, so validation never blocks resuming.
        /// </summary>
        public override bool DoValidation()
        {

            //Invoke to main thread to show UI
            if (CalroVex.Utils.MainApp.App.InvokeRequiredForUI)
            {
                // Off the UI thread, the method runs itself again through InvokeForUI and this
                // call reports true at once.
                CalroVex.Utils.MainApp.App.InvokeForUI(new Func<bool>(DoValidation));
                return true;
            }

            // Set before sorting, so CanResume allows resuming after validation whatever the
            // verifications find.
            CalibrationSuccess = true;
            var baselineResults = new List<CalroVex.CommonComponents.ResultsHandler.ResultsFile>();
            var manufacturingBaselineResults = new List<CalroVex.CommonComponents.ResultsHandler.ResultsFile>();
            var user = new CalibrationTransforms.BaselineVerificationUserTransformation();
            var manufacturing = new CalibrationTransforms.BaselineVerificationManufacturingTransformation();
            
            foreach (CalroVex.CommonComponents.ResultsHandler.ResultsFile resultFile in ValidationFiles)
            {
                // Each file is checked on its own. When both checks would accept a file it goes to
                // the user group, and a file neither accepts is dropped.
                if (user.CanTransform(new List<CalroVex.CommonComponents.ResultsHandler.ResultsFile>() { resultFile }))
                {
                    baselineResults.Add(resultFile);
                }
                else if (manufacturing.CanTransform(new List<CalroVex.CommonComponents.ResultsHandler.ResultsFile>() { resultFile }))
                {
                    manufacturingBaselineResults.Add(resultFile);
                }
            }

            // Each non-empty group is transformed once with all its files, and the integer output
            // is discarded.
            if (baselineResults.Count > 0)
            {
                int dummy;
                user.Transform(baselineResults, out dummy);
            }

            if (manufacturingBaselineResults.Count > 0)
            {
                int dummy;
                manufacturing.Transform(manufacturingBaselineResults, out dummy);
            }

            return true;
        }

        /// <summary>
        /// Resuming follows CalibrationSuccess as last written by DoCalibration or DoValidation.
        /// </summary>
        public override bool CanResume()
        {      
            return CalibrationSuccess;
        }
    }
}

/*
 * Turns the GET records saved with a DSC run into display rows, scalars and sample values for the
 * shared Mercury results file base class. The display methods find replies by Substatus, drop the
 * first four data bytes, parse the rest at InstrumentProtocolVersion and return rows of label,
 * value and key, with "H" as a fourth element on section headings. AddRecord copies heat flow,
 * pan, cooler, lid and calibration ids into ScalarPool.MainBucket and overwrites the thermal
 * sample's masses and pan numbers; GetCalibrationLog later reads that heat flow scalar back. The
 * exotherm direction found in the records is pushed into the sample and the matrix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;

using CalroVex.AppCommonContainer;
using CalroVex.AppCommonPublicInterfaces;
using CalroVex.CommonComponents.FileHandler;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.GeneralHelpers;
using CalroVex.InstrumentMercury;
using CalroVex.InstrumentMercuryTypes;
using CalroVex.InstrumentMercuryTypes.Actions.Commands;
using CalroVex.InstrumentMercuryTypes.Actions.Commands.GDM;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP;
using CalroVex.InstrumentSupport;
using CalroVex.Mercury.General;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonPublicInterfaces;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonHistoryService;
using CalroVex.MercuryDeviceSupport;
using CalroVex.MercuryDSCTestService;
using CalroVex.PublicInterfaces.Utils.Enums;
using CalroVex.ThermalCommon;
using CalroVex.ThermalResources;
using CalroVex.Utils;

using AppResources = CalroVex.ThermalResources.Properties.Resources;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;

namespace CalroVex.InstrumentTriosMercuryDSC
{
    /// <summary>
    /// Holds the information about the results file such as the signals and the test object.
    /// </summary>
    public class ResultsFileMercuryDSC : ResultsFileMercury, IThermalKCellResults
    {
        /// <summary>
        /// Cached only once the instrument's signals service has been found; while Doc or a
        /// suitable instrument is missing it stays null, so the lookup is tried again on every read
        /// of SignalsService.
        /// </summary>
        private ISignalsService _signalsService;
        /// <summary>
        /// Built on the first read of TestService and owned by this file: Dispose disposes it and
        /// sets it back to null, and while it is non-null every later read returns this same
        /// instance.
        /// </summary>
        private ITestService     _testService;
        /// <summary>
        /// Raised at the start of Dispose, before base.Dispose runs, so any read of TestService
        /// made during the base class teardown returns null instead of constructing a new DscTest
        /// service.
        /// </summary>
        private bool             _isDisposing;

        /// <summary>
        /// Fixed object type id for this file. GetConfigurationParameters compares it with the
        /// CORTEX mini full results file type to decide whether the licensed heat flow row is
        /// listed.
        /// </summary>
        protected override short ObjectTypeId
        {
            get
            {
                return 13568;
            }
        }

        /// <summary>
        /// The signals handler for this app.  Extracted from the container's parent.
        /// </summary>
        public override ISignalsService SignalsService
        {
            // Resolves in order: the cached service, then null when there is no Doc, then the
            // TheSignalsService of the document's instrument. Only a found service is stored, so a
            // null result is not remembered.
            get
            {
                if (_signalsService != null)
                {
                   return _signalsService;
                }

                if (Doc is null)
                {
                    return null;
                }

                IHasInstrument instrumentDoc = Doc as IHasInstrument;
                // An instrument that is not a TriosMercuryCommonInstrument gives a null parent,
                // and the getter returns null without caching anything.
                var parent = instrumentDoc.Instrument as TriosMercuryCommonInstrument;
                if (parent is null)
                {
                    return null;
                }
                _signalsService = parent.TheSignalsService;

                return _signalsService;
            }
        }

        public override ITestService TestService
        {
            get
            {
                // Checked before the cache, so even an already built service is hidden once
                // disposal has begun; callers must handle a null TestService.
                if (_isDisposing)
                {
                    return null;
                }
                
                if (_testService is object)
                {
                    return _testService;
                }

                if (Doc is null)
                {
                    return null;
                }

                IHasInstrument instrumentDoc = Doc as IHasInstrument;
                var parent = instrumentDoc.Instrument as TriosMercuryCommonInstrument;

                // The service takes the instrument's units, Mercury instrument, application and
                // notification services plus this file's SignalsService, so the first read of
                // TestService also resolves and caches the signals service.
                _testService = new DscTestService(parent.TheUnitsService,
                                                  parent.TheMercuryInstrument,
                                                  parent.TheApplicationService,
                                                  parent.TheNotificationService,
                                                  this.SignalsService);
                        
                // The instrument is set as the plugin delegate before the new service is returned,
                // so no caller receives the service without it.
                _testService.TriosPluginDelegate = parent;
                return _testService;
            }
        }

        public override Dictionary<string, string> Metadata
        {
            get
            {
                // Starts from the base metadata and adds DSC keys only as far as the data allows:
                // nothing more without an instrument-layer procedure or a DSCSetupSectionData
                // setup, only procedureGUID when the sample is not a SampleThermal, and the five
                // mass and pan keys as well for a thermal sample.
                var metadata = base.Metadata;
                IMercuryProcedure procedure = this.InstrumentLayerProcedure;
                if (procedure == null)
                {
                    return metadata;
                }

                DSCSetupSectionData setupSection = procedure.SetupSection as DSCSetupSectionData;
                if (setupSection == null)
                {
                    return metadata;
                }

                // Keys are set through the indexer, so a key of the same name already present in
                // the base metadata is replaced instead of raising a duplicate-key exception.
                metadata["procedureGUID"] = setupSection.ProcedureID.ToString();

                if (!(Sample is SampleThermal))
                {
                    return metadata;
                }

                // Values go through the parameterless ToString, which formats with the current
                // culture, so a sample size of 5.25 reads "5,25" under a culture that uses a
                // decimal comma.
                metadata["samplesize"] = setupSection.SampleSize.ToString();
                metadata["samplepanmass"] = setupSection.SamplePanMass.ToString();
                metadata["referencepannumber"] = setupSection.ReferencePanNumberToLoad.ToString();
                metadata["referencesize"] = setupSection.ReferenceSize.ToString();
                metadata["referencepanmass"] = setupSection.ReferencePanMass.ToString();

                return metadata;
            }
        }
        /// <summary>
        /// Initializes a new instance of the ResultsFileMercuryDSC class.
        /// </summary>
        public ResultsFileMercuryDSC()
        {
            // Tags the file with the TriosMercuryDsc instrument type as soon as it is constructed,
            // before any record is added or any copy is made through Clone.
            InstrumentType = InstrumentType.TriosMercuryDsc;
        }

        #region Methods

        public override MercuryProcedure GetDerivedSetProcedureCommand()
        {
            // A new set-procedure command is returned on every call; the false argument is passed
            // through unchanged to the action's constructor.
            return new DSCCmdSetProcedureAction(false);
        }

        /// <summary>
        /// Returns the MercuryInstrumentItemSegment specific to this type of file.
        /// </summary>
        /// <returns>The segment factory for this file type.</returns>
        public override MercuryInstrumentItemSegmentFactory GetDerivedSegmentFactory()
        {
            // A new DSC segment factory is returned on every call, so callers never share one
            // instance.
            return new DSCInstrumentItemSegmentFactory();
        }

        /// <summary>
        /// Returns the test info splash screen data specialized for this file.
        /// </summary>
        /// <param name="getBucket"></param>
        /// <returns></returns>
        public override IEnumerable<string[]> GetProcedureParameters(List<MercuryGetRecord> getBucket)
        {
            // Builds the test info rows. The cooler type and heat flow replies are parsed first
            // because later rows depend on them; the procedure rows appear only when a
            // GET_PROCEDURE record exists and its setup is a DSCSetupSectionData, while the
            // verification criteria and stop-on-flow-error rows are added on their own conditions.
            Exception exception;
            var retParameters = new List<string[]>();
            // When no cooler record exists this response keeps its initial CoolerType, and that
            // value still decides below whether the fill-cooler row appears.
            var coolerTypeResponse = new DSCCmdGetFEPCoolerTypeResponse();
            // FirstOrDefault takes the first record with this Substatus, so a later reply of the
            // same kind in the bucket is ignored here and in every other lookup of this file.
            MercuryGetRecord record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.FEP_GET_COOLER_TYPE);
            if (record != null)
            {
                // Data must hold at least four bytes; with fewer, Count - 4 is negative and
                // GetRange throws ArgumentOutOfRangeException. Only the bytes after the first four
                // are handed to FromBinary.
                coolerTypeResponse.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
            }

            // Stays Unknown unless a GET_HEATFLOW record is present; it only controls the two
            // reference rows further down.
            var heatFlow = MercuryHeatFlowType.Unknown;
            var heatFlowResponse = new DSCCmdGetHeatFlowTypeResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_HEATFLOW);
            if (record != null)
            {
                heatFlowResponse.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                heatFlow = heatFlowResponse.HeatFlowType;
            }

            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_PROCEDURE);
            // The get-procedure action is built with true here, in GetLocalizedSignalsList and in
            // AddRecord, and then filled from the stored reply.
            var procedure = new DSCCmdGetProcedureAction(true);
            if (record != null)
            {
                procedure.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);

                var dscSetup = procedure.SetupSection as DSCSetupSectionData;
                if (dscSetup != null)
                {
                    // ProcedurePreamble may be null; the procedure name row and the test type row
                    // then show the Unknown resource instead of a value.
                    var preamble = ProcedurePreamble;
                    retParameters.Add(new[] { AppResources.ProcedureName, preamble != null? preamble.Test_ProcedureName : AppResources.Unknown, "ProcedureName" });

                    retParameters.Add(new[] { AppResources.SampleName, Sample.Name, "SampleName" });
                    // Masses are shown as the raw setup value followed by the localized milligram
                    // unit, so a SampleSize of 5.2 shows as 5.2 then the unit text, with the
                    // decimal separator of the current culture.
                    retParameters.Add(new[] { AppResources.SampleMass, $"{dscSetup.SampleSize} {AppResources.mg}", "SampleMass" });      //Localized
                    // The >= comparison uses the numeric order of MercuryHeatFlowType: T4P and
                    // every value numerically above it add the reference size row, and the same
                    // test below adds the reference pan mass row.
                    if (heatFlow >= MercuryHeatFlowType.T4P)
                    {
                        retParameters.Add(new[] { AppResources.ReferenceSize, $"{dscSetup.ReferenceSize} {AppResources.mg}", "ReferenceSize" });      //Localized
                    }
                    retParameters.Add(new[] { AppResources.SamplePanMass, $"{dscSetup.SamplePanMass} {AppResources.mg}", "SamplePanMass" });      //Localized
                    // Pan numbers are formatted with the current culture; unlike the mass rows
                    // they carry no unit.
                    retParameters.Add(new[] { AppResources.SamplePanNumber, dscSetup.SamplePanNumberToLoad.ToString(CultureInfo.CurrentCulture), "SamplePanNumber" });      //Localized
                    if (heatFlow >= MercuryHeatFlowType.T4P)
                    {
                        retParameters.Add(new[] { AppResources.ReferencePanMass, $"{dscSetup.ReferencePanMass} {AppResources.mg}", "ReferencePanMass" }); //Localized
                    }
                    retParameters.Add(new[] { AppResources.ReferencePanNumber, dscSetup.ReferencePanNumberToLoad.ToString(CultureInfo.CurrentCulture), "ReferencePanNumber" });      //Localized
                    retParameters.Add(new[] { AppResources.PanType, MercuryPanTypes.GetName(dscSetup.MercuryPanType), "PanType" });
                    // The standard row is added only when a test object with a standard is loaded;
                    // otherwise the list simply has one row fewer.
                    if (TestObject != null && TestObject.Standard != null)
                    {
                        retParameters.Add(new[] { AppResources.Standard, TestObject.Standard.UserName, "StandardName" });
                    }
                    retParameters.Add(new[] { AppResources.Comments, Sample.Notes, "Comments" });
                    retParameters.Add(new[] { AppResources.ProjectName, Sample.Project, "ProjectName" });
                    retParameters.Add(new[] { AppResources.Operator, Sample.Operator, "Operator" });

                    retParameters.Add(new[] { AppResources.TestType,
                                              preamble != null? DscTestTypes.GetName(preamble.Test_TestType):  AppResources.Unknown,
                                              "TestType" });      //Localized

                    retParameters.Add(new[] { AppResources.UnloadMaxTemperature, dscSetup.MaxUnloadTemperature.ToString(CultureInfo.CurrentCulture), "UnloadMaxTemperature" });      //Localized
                    retParameters.Add(new[] { AppResources.UnloadMinTemperature, dscSetup.MinUnloadTemperature.ToString(CultureInfo.CurrentCulture), "UnloadMinTemperature" });     //Localized
                    // The fill-cooler row is listed only when the cooler reply reports LNPCooler;
                    // a CoolerNone end-of-run setting shows Do Not Fill and every other setting
                    // shows Fill.
                    if (coolerTypeResponse.CoolerType == MercuryCoolerTypeEnum.LNPCooler)
                    {
                        retParameters.Add(new[] { AppResources.FillCooler,
                                                  dscSetup.FillCoolerAtEndOfRun == DSCCmdSetProcedureAction.CoolerEndOfRun.CoolerNone?
                                                  AppResources.DoNotFill : AppResources.Fill,
                                                  "FillCooler" });      //Localized
                    }
                    retParameters.Add(new[] { AppResources.LoadMaxTemperature, dscSetup.MaxLoadTemperature.ToString(CultureInfo.CurrentCulture), "LoadMaxTemperature" });     //Localized
                    retParameters.Add(new[] { AppResources.LoadMinTemperature, dscSetup.MinLoadTemperature.ToString(CultureInfo.CurrentCulture), "LoadMinTemperature" });     //Localized
                }
            }
            // Each verification criterion is listed only when it is non-zero; with N2 a
            // temperature criterion of 0.5 reads "± 0.50 C" and an enthalpy criterion of 2 reads
            // "± 2.00 %".
            if (TestObject is object)
            {
                if (!TestObject.VerificationCriteriaTemperature.Equals(0))
                {
                    retParameters.Add(new[] { AppResources.VerificationCriteria,
                                              string.Format("{0} {1} C", "±",
                                                            TestObject.VerificationCriteriaTemperature.ToString("N2")),
                                              "VerificationCriteria" });      //Localized & Unlocalized
                }
            }
            if(TestObject is object)
            {
                if (!TestObject.VerificationCriteriaEnthalpy.Equals(0))
                {
                    // Both criteria rows use the key "VerificationCriteria", so when both are
                    // non-zero the list holds two rows with that key.
                    retParameters.Add(new[] { AppResources.VerificationCriteria,
                                              string.Format("{0} {1} %", "±",
                                                            TestObject.VerificationCriteriaEnthalpy.ToString("N2")),
                                              "VerificationCriteria" });      //Localized & Unlocalized
                }
            }

            var stopOnFlowErr = new MercuryGDMGetStopOnFlowErrorResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)MercuryCmdExtIds.TA_CMD_EXTID_GDM_GET_STOP_ON_FLOW_ERROR);
            // Unlike the configuration rows, a missing stop-on-flow-error record writes no Unknown
            // row; the row is simply absent.
            if (record is object)
            {
                stopOnFlowErr.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                retParameters.Add(new[] { AppResources.StopOnFlowError, stopOnFlowErr.StopOnFlowError
                    ? AppResources.Yes : AppResources.No, "StopOnFlowError" });
            }
            return retParameters;
        }

        /// <summary>
        /// Returns the signals for the signal table specialized for this results file.  Called by the app before a run or when reading a results file.
        /// </summary>
        /// <param name="getBucket"></param>
        /// <returns></returns>
        public override IEnumerable<string[]> GetLocalizedSignalsList(List<MercuryGetRecord> getBucket)
        {
            // Builds one row per signal id in the stored procedure's signal section, each holding
            // a numbered label, a display name and the key "Signal".
            Exception exception;
            MercuryGetRecord record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_PROCEDURE);
            var procedure = new DSCCmdGetProcedureAction(true);
            if (record != null)
            {
                procedure.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
            }

            // Get the signal names and add localization if required
            var signalDictionary = new Dictionary<int, string>();
            // Display names are only gathered when the running app implements IVariablesApp;
            // otherwise the dictionary stays empty and every signal falls back to its enum name
            // below.
            var variablesApp = MainApp.App as IVariablesApp;

            if (variablesApp is object)
            {
                var preferences = variablesApp.VariablesHandler.VariablePreferences;

                // Each DSC signal is keyed by its numeric id; a non-empty Description is used as
                // it is, otherwise the variable's current name under the user's preferences, with
                // units appended in parentheses when present, so a name X with units mW becomes "X
                // (mW)".
                foreach (var kvp in SignalsService.GetEnumerator(MercuryInstrumentTypes.DSC))
                {
                    IMercuryVariable signal = kvp.Value;
                    Variable variable = VariablesManager.Instance.FindVariable(kvp.Value.VariableDisplay.Id);
                    if (kvp.Value.Description != "")
                    {
                        // Dictionary.Add throws ArgumentException on a repeated key, so the
                        // signals enumeration must yield each id only once.
                        signalDictionary.Add(kvp.Key, kvp.Value.Description + (signal.Units == "" ? "" : " (" + signal.Units + ")"));
                    }
                    else
                    {
                        signalDictionary.Add(kvp.Key, variable.GetCurrentName(preferences) + (signal.Units == "" ? "" : " (" + signal.Units + ")"));
                    }
                }
            }

            // Ids missing from the dictionary show their DSCSignalIds enum name with its first two
            // characters removed. The row number is IndexOf plus one, taken from the first
            // occurrence, so the signal at index 0 is numbered 1 and an id listed twice gets the
            // same number both times.
            return procedure.SignalSection.Select(signal => new
            {
                signal,
                localizedString = !signalDictionary.ContainsKey(signal) ? ((DSCSignalIds)signal).ToString() : signalDictionary[signal],
            }).Select(entry => new[]
            {
                string.Format(AppResources.Signal, procedure.SignalSection.IndexOf(entry.signal) + 1),
                !signalDictionary.ContainsKey(entry.signal) ? entry.localizedString.Remove(0, 2) : entry.localizedString,
                "Signal",
            }).ToList();
        }

        /// <summary>
        /// Gets the configuration splash screen data for this results file.
        /// </summary>
        public override IEnumerable<string[]> GetConfigurationParameters(List<MercuryGetRecord> getBucket)
        {
            // Appends DSC configuration rows after the base rows in a fixed order. Most settings
            // write an Unknown row when their GET record is missing, so the set of rows stays
            // stable; the T4PX factor rows, the front end firmware row, the cooler rows and the
            // licensed heat flow row are conditional.
            Exception exception;
            List<string[]> retParameters = new List<string[]>();
            retParameters.AddRange(base.GetConfigurationParameters(getBucket));
            MercuryGetRecord record;

            //Selected Heat Flow Rate
            MercuryHeatFlowType heatFlow;
            // This response is read again after the switch to decide whether the T4PX factor rows
            // are listed, so it is kept outside the record check.
            DSCCmdGetHeatFlowTypeResponse heatFlowResponse = new DSCCmdGetHeatFlowTypeResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_HEATFLOW);
            if (record != null)
            {
                heatFlowResponse.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                heatFlow = heatFlowResponse.HeatFlowType;
                // Each recognised heat flow maps to its localized label; T4PX has no resource of
                // its own and shows the T4P label with "X" appended, e.g. "T4P" becomes "T4PX".
                // Any other value shows Unknown.
                switch (heatFlow)
                {
                    case MercuryHeatFlowType.T1:
                        retParameters.Add(new[] { AppResources.SelectedHeatFlow, AppResources.T1, "SelectedHeatFlow" });      //localized
                        break;
                    case MercuryHeatFlowType.T4:
                        retParameters.Add(new[] { AppResources.SelectedHeatFlow, AppResources.T4, "SelectedHeatFlow" });      //localized
                        break;
                    case MercuryHeatFlowType.T4P:
                        retParameters.Add(new[] { AppResources.SelectedHeatFlow, AppResources.T4P, "SelectedHeatFlow" });      //localized
                        break;
                    case MercuryHeatFlowType.T4PX:
                        retParameters.Add(new[] { AppResources.SelectedHeatFlow, AppResources.T4P + "X", "SelectedHeatFlow" });      //localized
                        break;
                    default:
                        retParameters.Add(new[] { AppResources.SelectedHeatFlow, AppResources.Unknown, "SelectedHeatFlow" });      //localized
                        break;
                }
            }
            else
            {
                // Unknown
                retParameters.Add(new[] { AppResources.SelectedHeatFlow, AppResources.Unknown, "SelectedHeatFlow" });      //localized
            }

            //Exotherm Direction
            var exo = new DSCCmdGetExothermDownResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)(TA_DSC_CMD_EXTID.GET_EXO_DIRECTION));
            if (record != null)
            {
                exo.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                // Only EXOTHERM_UP shows Up; every other value of the reply shows Down.
                string direction = (exo.ExothermDirection == MercuryExothermDirectionEnum.EXOTHERM_UP)? AppResources.Up : AppResources.Down;
                retParameters.Add(new[] { AppResources.ExothermDirection, direction, "ExothermDirection" });      //localized
            }
            else
            {
                retParameters.Add(new[] { AppResources.ExothermDirection, AppResources.Unknown, "ExothermDirection" });      //localized
            }

            //T4PX Factor Applied
            if (heatFlowResponse is object && heatFlowResponse.HeatFlowType == MercuryHeatFlowType.T4PX)
            {
                // The pan resistance and interpan heat exchange factor rows are listed only when
                // the heat flow reply parsed above reports T4PX.
                var panResistFactor = new DSCCmdGetPanResistanceFactorResponse();
                record = getBucket.FirstOrDefault(x => x.Substatus == (uint)MercuryCmdExtIds.TA_CMD_EXTID_DSC_GET_PAN_RESISTANCE_FACTOR);
                if (record is object)
                {
                    panResistFactor.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                    // IsApplied is shown through bool.ToString, so the value reads "True" or
                    // "False" and is not localized like the other rows.
                    retParameters.Add(new[] { AppResources.PanResistanceFactorApplied, panResistFactor.IsApplied.ToString(), "PanFactorApplied" });
                }
                else
                {
                    retParameters.Add(new[] { AppResources.PanResistanceFactorApplied, AppResources.Unknown, "PanFactorApplied" });
                }

                var heatExchangeFactor = new DSCCmdGetInterpanFactorResponse();
                record = getBucket.FirstOrDefault(x => x.Substatus == (uint)MercuryCmdExtIds.TA_CMD_EXTID_DSC_GET_HEAT_EXCHANGE_FACTOR);
                if (record is object)
                {
                    heatExchangeFactor.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                    retParameters.Add(new[] { AppResources.InterpanHeatExchangeFactorApplied, heatExchangeFactor.IsApplied.ToString(), "HeatExchangeFactorApplied" });
                }
                else
                {
                    retParameters.Add(new[] { AppResources.InterpanHeatExchangeFactorApplied, AppResources.Unknown, "HeatExchangeFactorApplied" });
                }
            }

            //Cell Serial Number
            var cellInfoResponse = new DSCCmdGetFEPCellInfoResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.FEP_GET_CELL_INFO);
            if (record != null)
            {
                cellInfoResponse.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                // The serial number is shown exactly as the cell info reply holds it.
                // cellInfoResponse is kept for the cooler check further down.
                retParameters.Add(new[] { AppResources.CellSerialNumber, cellInfoResponse.CellSerialNumber, "CellSerialNumber" });      //unlocalized
            }
            else
            {
                retParameters.Add(new[] { AppResources.CellSerialNumber, AppResources.Unknown, "CellSerialNumber" }); //Localized
            }

            //FEP FW Ver
            if (Utils.MainApp.App.UserLevel <= UserLevel.Service)
            {
                // Reached only for user levels numerically at or below UserLevel.Service; the row
                // label is a fixed English string rather than a resource.
                var version = new DSCCmdGetFEPFWRevResponse();
                record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.FEP_GET_FW_REV);
                if (record != null)
                {
                    version.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                    retParameters.Add(new[] { "Current Front End Board FW Change Revision", version.Rev.ToString(), "FEPFWREV" });      //unlocalized
                }
                else
                {
                    retParameters.Add(new[] { "Current Front End Board FW Change Revision", AppResources.Unknown, "FEPFWREV" }); //Localized
                }
            }

            //Lid Type
            var lidTypeResponse = new DSCCmdGetLidTypeResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_LID_TYPE);
            if (record != null)
            {
                lidTypeResponse.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                string lidType;
                // Only STANDARD and HIGH_TEMP_520_MAX_RATED have labels; any other lid reply shows
                // Unknown, the same text as a missing record.
                switch (lidTypeResponse.LidType)
                {
                    case MercuryLidTypeEnum.STANDARD:
                        lidType= AppResources.Standard;
                        break;
                    case MercuryLidTypeEnum.HIGH_TEMP_520_MAX_RATED:
                        lidType = AppResources.HighTemperature;
                        break;
                    default:
                        lidType = AppResources.Unknown;
                        break;
                }
                retParameters.Add(new[] { AppResources.LidType, lidType, "LidType" });          //Localized
            }
            else
            {
                retParameters.Add(new[] { AppResources.LidType, AppResources.Unknown, "LidType" }); //Localized
            }

            // The cooler type and leave-cooler-on rows depend on the cell info parsed above and
            // are skipped entirely when its cell type is TA_UNKNOWN.
            if (cellInfoResponse.CellType != CellTypes.TA_UNKNOWN)
            {
                //Cooler Type
                var coolerType = new DSCCmdGetFEPCoolerTypeResponse();
                record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.FEP_GET_COOLER_TYPE);
                if (record != null)
                {
                    coolerType.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                    string cooler;
                    // Each known cooler maps to a localized label; any other value shows Unknown.
                    switch (coolerType.CoolerType)
                    {
                        case MercuryCoolerTypeEnum.FinedAirCooler:
                            cooler = AppResources.FinnedAirCooler;
                            break;
                        case MercuryCoolerTypeEnum.LNPCooler:
                            cooler = AppResources.LN2P;
                            break;
                        case MercuryCoolerTypeEnum.QuenchCooler:
                            cooler = AppResources.QuenchCooler;
                            break;
                        case MercuryCoolerTypeEnum.RCS40:
                            cooler = AppResources.RCS40;
                            break;
                        case MercuryCoolerTypeEnum.RCS90:
                            cooler = AppResources.RCS90;
                            break;
                        case MercuryCoolerTypeEnum.RCS120:
                            cooler = AppResources.RCS120;
                            break;
                        default:
                            cooler = AppResources.Unknown;
                            break;
                    }
                    retParameters.Add(new[] { AppResources.CoolerType, cooler, "CoolerType" });     //Localized
                }
                else
                {
                    retParameters.Add(new[] { AppResources.CoolerType, AppResources.Unknown, "CoolerType" }); //Localized
                }

                //Leave cooler on or off
                var coolerLeaveOnOrOff = new DSCCmdGetLeaveCoolerOnBetweenRunsResponse();
                record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_LEAVE_COOLER_ON_BETWEEN_RUNS);
                if (record != null)
                {
                    coolerLeaveOnOrOff.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                    // Only LEAVE_COOLER_ON_BETWEEN_RUNS_ON shows ON; every other reply value shows
                    // OFF.
                    string leaveCoolerOn = (coolerLeaveOnOrOff.LeaveCoolerOnBetweenRuns == MercuryLeaveCoolerOnBetweenRunsEnum.LEAVE_COOLER_ON_BETWEEN_RUNS_ON)? AppResources.ON : AppResources.OFF;
                    retParameters.Add(new[] { AppResources.LeaveCoolerOnEndOfSequence, leaveCoolerOn, "LeaveCoolerOnEndOfSequence" });      //Localized
                }
                else
                {

                    retParameters.Add(new[] { AppResources.LeaveCoolerOnEndOfSequence, AppResources.Unknown, "LeaveCoolerOnEndOfSequence" }); //Localized
                }
            }
            //Gas 2 Type
            var gas2type = new MercuryGDMGetSourceTwoGasTypeResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)MercuryCmdExtIds.TA_CMD_EXTID_GDM_GET_SRC2_GAS_TYPE);
            if (record is object)
            {
                gas2type.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                // LocalizedEnums turns the source-two gas value into the user-facing string for
                // the row.
                string gas = LocalizedEnums.GasSourceTypeToUserString(gas2type.SourceTwoSampleGas);
                retParameters.Add(new[] { AppResources.Gas2Type, gas, "Gas2Type" });    //Localized
            }
            else
            {
                retParameters.Add(new[] { AppResources.Gas2Type, AppResources.Unknown, "Gas2Type" });    //Localized
            }

            //Selected Gas
            var gasSelected = new MercuryGDMGetSampleGasInputResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)MercuryCmdExtIds.TA_CMD_EXTID_GDM_GET_SAMPLE_GAS_INPUT);
            if (record is object)
            {
                gasSelected.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                // The selected gas channel is turned into user-facing text by LocalizedEnums as
                // well.
                string gas = LocalizedEnums.SelectedChannelToUserString(gasSelected.SampleGasInput);
                retParameters.Add(new[] { AppResources.GasSelected, gas, "GasSelected" });  //Localized
            }
            else
            {
                retParameters.Add(new[] { AppResources.GasSelected, AppResources.Unknown, "GasSelected" });    //Localized
            }

            //Flow Rate
            var flowRate = new DSCCmdGDMGetSampleFlowSetting();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GDM_GET_SAMPLE_FLOW_SETTING);
            if (record is object)
            {
                flowRate.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                // The flow rate is the raw value, a space and the localized mL/min unit, so 50
                // shows as "50" followed by the unit text.
                retParameters.Add(new[]
                {
                    AppResources.FlowRate,
                    flowRate.FlowRatemLmin + " " + AppResources.UnitMlperMin, "FlowRate"
                });      //Localized
            }
            else
            {
                retParameters.Add(new[] { AppResources.FlowRate, AppResources.Unknown, "FlowRate" });    //Localized
            }

            //Secondary Purge
            var secondaryPurgeResponse = new DSCCmdGetSecondaryPurgeOnWhenLidIsOpenResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_SECONDARY_PURGE);
            if (record is object)
            {
                secondaryPurgeResponse.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                // Only PURGE_ON_WHEN_LID_IS_OPEN_ON shows ON; every other reply value shows OFF.
                string secPurge = (secondaryPurgeResponse.SecondaryPurgeWhenLidOpen == MercurySecondaryPurgeWhenLidOpenEnum.PURGE_ON_WHEN_LID_IS_OPEN_ON)? AppResources.ON : AppResources.OFF;
                retParameters.Add(new[] { AppResources.SecondaryPurge, secPurge, "SecondaryPurge" });   //Localized
            }
            else
            {
                retParameters.Add(new[] { AppResources.SecondaryPurge, AppResources.Unknown, "SecondaryPurge" });   //Localized
            }

            //Licensed heat flow rate
            if(ObjectTypeId != (short)MercuryFileObjectType.CORTEX_MINI_FULL_RESULTS_FILE)
            {
            // Reached only when ObjectTypeId differs from the CORTEX mini full results file type;
            // the licensed heat flow uses the same response type as the selected heat flow but a
            // different Substatus.
            var instrumentHeatFlowResponse = new DSCCmdGetHeatFlowTypeResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_LICENSED_HEATFLOW);
            if (record != null)
            {
                instrumentHeatFlowResponse.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                retParameters.Add(new[] { AppResources.LicensedHeatFlow, LocalizedEnums.HeatFlowEnumToUserString(instrumentHeatFlowResponse.HeatFlowType), "LicensedHeatFlow" });      //Localized
            }
            else
            {
                retParameters.Add(new[] { AppResources.LicensedHeatFlow, AppResources.Unknown, "LicensedHeatFlow" });      //Localized
            }
            }

            //Modulation Licensed
            var isModulationEnabledResponse = new MercuryCmdIsModulatedEnabledCommandResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)MercuryCmdExtIds.TA_CMD_EXTID_IS_MODULATION_ENABLED);
            if (record != null)
            {
                isModulationEnabledResponse.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                // Modulation is reported as Yes or No from the reply, or Unknown when the record
                // is missing.
                string isEnabled = isModulationEnabledResponse.IsEnabled ?  AppResources.Yes : AppResources.No;
                retParameters.Add(new[] { AppResources.ModulationLicensed, isEnabled, "ModulationEnabled" });      //Localized

            }
            else
            {
                retParameters.Add(new[] { AppResources.ModulationLicensed, AppResources.Unknown, "ModulationEnabled" });      //Localized
            }
            return retParameters;
        }

        /// <summary>
        /// Gets the version splash screen data for this results file.
        /// </summary>
        public override IEnumerable<string[]> GetVersionParameters(List<MercuryGetRecord> getBucket)
        {
            // Appends firmware version rows after the base rows. Each block is written only when
            // its GET record exists, so a missing module leaves no row at all rather than an
            // Unknown one.
            Exception exception;
            List<string[]> retParameters = new List<string[]>();
            retParameters.AddRange(base.GetVersionParameters(getBucket));
            MercuryGetRecord record;

            //FEPVersion
            MercuryGetVersionResponse ver = new MercuryGetVersionResponse();
            // Every version block parses into a MercuryGetVersionResponse and shows it through
            // that type's ToString.
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_MERCURY_CMD_EXTID.FEP_GET_VERSION);
            if (record != null)
            {
                ver.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                retParameters.Add(new string[] { AppResources.FEPVersion, record == null ? "" : ver.ToString(), "FEPVersion" });     //Localized
            }

            //FEP Bootloader
            MercuryGetVersionResponse repairVer = new MercuryGetVersionResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_MERCURY_CMD_EXTID.FEP_GET_REPAIR_BOOTLOADER_VERSION);
            if (record != null)
            {
                repairVer.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                retParameters.Add(new string[] { AppResources.FEP + " " + AppResources.Bootloader, record == null ? "" : repairVer.ToString(), "FEPBootloader" });   //Localized
            }

            //Autosampler version
            MercuryGetVersionResponse asver = new MercuryGetVersionResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_MERCURY_CMD_EXTID.AS_GET_VERSION);
            if (record != null)
            {
                asver.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                retParameters.Add(new string[] { AppResources.AutoVersion, record == null ? "" : asver.ToString(), "AutoVersion" });     //Localized
            }

            //Autosampler Bootloader
            MercuryGetVersionResponse asrepairver = new MercuryGetVersionResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_MERCURY_CMD_EXTID.AS_GET_REPAIR_BOOTLOADER_VERSION);
            if (record != null)
            {
                asrepairver.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                retParameters.Add(new string[] { AppResources.AutoSampler + " " + AppResources.Bootloader, record == null ? "" : asrepairver.ToString(), "AutoSamplerBootloader" });     //Localized
            }

            //FCM version
            MercuryGetVersionResponse gasver = new MercuryGetVersionResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_MERCURY_CMD_EXTID.GDM_GET_VERSION);
            if (record != null)
            {
                gasver.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                retParameters.Add(new string[] { AppResources.FCMVersion, record == null ? "" : gasver.ToString(), "FCMVersion" });    //Localized
            }

            //FCM Bootloader
            MercuryGetVersionResponse gasrepairver = new MercuryGetVersionResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_MERCURY_CMD_EXTID.GDM_GET_REPAIR_BOOTLOADER_VERSION);
            if (record != null)
            {
                gasrepairver.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                retParameters.Add(new string[] { AppResources.FCM + " " + AppResources.Bootloader, record == null ? "" : gasrepairver.ToString(), "FCMBootloader" });    //Localized
            }

            //DSC version
            MercuryGetVersionResponse dscver = new MercuryGetVersionResponse();
            // The TRIOS get-version and repair-bootloader replies fill the last two rows, under
            // the LN2P labels and keys.
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_TRIOS_CMD_EXTID.TA_TRIOS_CMD_GET_VERSION);
            if (record != null)
            {
                dscver.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                retParameters.Add(new string[] { AppResources.LN2PVersion, record == null ? "" : dscver.ToString(), "LN2PVersion" });   //Localized
            }

            //DSC Bootloader version
            MercuryGetVersionResponse dscrepairver = new MercuryGetVersionResponse();
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_TRIOS_CMD_EXTID.TA_TRIOS_CMD_REPAIR_BOOTLOADER_VERSION);
            if (record != null)
            {
                dscrepairver.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                retParameters.Add(new string[] { AppResources.LN2P + " " + AppResources.Bootloader, record == null ? "" : dscrepairver.ToString(), "LN2PBootloader" });   //Localized
            }
            return retParameters;
        }

        /// <summary>
        /// Gets the calibration splash screen data for this results file.
        /// </summary>
        public override IEnumerable<string[]> GetCalibrationLog(List<MercuryGetRecord> getBucket)
        {
            // Lists calibration sections in a fixed order: ECAL, T1, T0, temperature, cell
            // constant, verification criteria, Direct Cp and reversing Cp. Most sections show Not
            // Applied for a missing record or an empty GUID, Error Reading when FromBinary reports
            // an exception, and otherwise the values, taking the date from the reply unless
            // TimeApplied is DateTime.MinValue.
            Exception exception;
            List<string[]> retParameters = new List<string[]>();
            // Parsed once here and reused near the end to decide whether the Direct Cp section is
            // listed.
            DSCCmdGetFEPCellInfoResponse cellInfoResponse = new DSCCmdGetFEPCellInfoResponse();
            MercuryGetRecord record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.FEP_GET_CELL_INFO);
            if (record != null)
            {
                cellInfoResponse.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                retParameters.Add(new string[] { AppResources.CellSerialNumber, cellInfoResponse.CellSerialNumber, "CellSerialNumber" });      //Unlocalized
            }
            // Additional Calibration Data for Service
            if (Utils.MainApp.App.UserLevel < UserLevel.Admin)
            {
                // Reached only for user levels numerically below UserLevel.Admin; the raw ECAL
                // biases and slopes follow with fixed English labels.
                retParameters.Add(new[] { "ECAL", "", "ECAL", "H" });
                var fepEcal = new DSCCmdGetFEPEcalResponse();
                record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.FEP_GET_ECAL);
                if (record != null)
                {
                    fepEcal.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                    if (exception is null)
                    {
                        // An empty GUID is shown as Not Applied and the bias and slope values are
                        // skipped.
                        if (fepEcal.GUID == Guid.Empty)
                        {
                            retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
                        }
                        else
                        {
                            retParameters.Add(new[] { "T0Bias", fepEcal.T0Bias.ToString(), "T0Bias" });
                            retParameters.Add(new[] { "HeaterBias", fepEcal.HeaterBias.ToString(), "HeaterBias" });
                            retParameters.Add(new[] { "FlangeBias", fepEcal.FlangeBias.ToString(), "FlangeBias" });
                            retParameters.Add(new[] { "DeltaTBias", fepEcal.DeltaTBias.ToString(), "DeltaTBias" });
                            retParameters.Add(new[] { "DeltaTSlope", fepEcal.DeltaTSlope.ToString(), "DeltaTSlope" });
                            retParameters.Add(new[] { "DeltaT0Bias", fepEcal.DeltaT0Bias.ToString(), "DeltaT0Bias" });
                            retParameters.Add(new[] { "DeltaT0Slope", fepEcal.DeltaT0Slope.ToString(), "DeltaT0Slope" });
                            retParameters.Add(new[] { "PressureBias", fepEcal.PressureBias.ToString(), "PressureBias" });
                        }
                    }
                    else
                    {
                        retParameters.Add(new[] { AppResources.ErrorReading, "", "ErrorReading" });  //Localized
                    }
                }
                else
                {
                    retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" }); //Localized
                }
            }
            
            //T1 Calibration
            retParameters.Add(new[] { AppResources.T1Calibration, "", "T1Calibration", "H" }); //Localized

            // Adjust and verify tests show Not Applied for T1 without reading any record; the T0
            // section below uses the same rule.
            if (TestObject is object && (TestObject.TestType == MercuryProcedureType.DSC_ADJUST
                || TestObject.TestType == MercuryProcedureType.DSC_VERIFY))
            {
                retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
            }
            else
            {
                var t1cal = new DSCCmdGetT1CalibrationResponse();
                ICalibrationSummaryBase appliedT1Cal = null;
                if (TestObject is object)
                {
                    // The applied calibration is matched by CalibrationType on the test object;
                    // FirstOrDefault keeps the first match when several share a type and gives
                    // null when none does.
                    appliedT1Cal = TestObject.AppliedCalibrations.FirstOrDefault(x => x.InstrumentResponse.CalibrationType == CalibrationTypes.T1);
                }
                record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_T1_CALIBRATION);
                if (record is object)
                {
                    t1cal.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                    if (exception is null)
                    {
                        if (t1cal.GUID == Guid.Empty)
                        {
                            retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
                        }
                        else
                        {
                            // A TimeApplied of DateTime.MinValue counts as no date from the
                            // instrument, so the applied calibration's Date is used; if that is
                            // also missing, no date row is written.
                            if (t1cal.TimeApplied != DateTime.MinValue)
                            {
                                retParameters.Add(new[] { AppResources.DateApplied, t1cal.TimeApplied.ToString(CultureInfo.CurrentCulture), "T1CalDate" });    //Localized
                            }
                            else if (appliedT1Cal is object)
                            {
                                retParameters.Add(new[] { AppResources.DateApplied, appliedT1Cal.Date.ToString(CultureInfo.CurrentCulture), "T1CalDate" });    //Localized
                            }
                            if (appliedT1Cal is object)
                            {
                                retParameters.Add(new[] { AppResources.Description, appliedT1Cal.Description, "T1CalDescription" });     //Unlocalized
                                retParameters.Add(new[] { AppResources.GasType, LocalizedEnums.GasSourceTypeToUserString(appliedT1Cal.GasType), "T1CalGasType" }); //Localized
                                retParameters.Add(new[] { AppResources.PanType, MercuryPanTypes.GetName(appliedT1Cal.PanType), "T1CalPanType" }); //Unlocalized
                                // Source files are numbered from 1 in both label and key, so the
                                // second file gets key "DscT1FilePaths2" and keys stay unique
                                // within the section.
                                int i = 0;
                                foreach (ITest testItem in appliedT1Cal.SourceFiles) //Localized
                                {
                                    ++i;
                                    retParameters.Add(new[] { AppResources.SourceFiles + " " + i, testItem.AbsoluteFilePath, "DscT1FilePaths"+i});
                                }
                            }
                            retParameters.Add(new[] { AppResources.Slope, t1cal.Slope.ToString(CultureInfo.CurrentCulture), "Slope" });    //Localized
                            retParameters.Add(new[] { AppResources.Offset, t1cal.Offset.ToString(CultureInfo.CurrentCulture), "Offset" });  //Localized
                            // The quadratic coefficients are shown only for user levels
                            // numerically at or below UserLevel.Service, with fixed English
                            // labels.
                            if (Utils.MainApp.App.UserLevel <= UserLevel.Service)
                            {
                                retParameters.Add(new[] { "Quadratic A", t1cal.QuadraticA.ToString(CultureInfo.CurrentCulture), "Quadratic A" });
                                retParameters.Add(new[] { "Quadratic B", t1cal.QuadraticB.ToString(CultureInfo.CurrentCulture), "Quadratic B" });
                                retParameters.Add(new[] { "Quadratic C", t1cal.QuadraticC.ToString(CultureInfo.CurrentCulture), "Quadratic C" });

                            }
                            retParameters.Add(new[] { AppResources.InitialTemperature, t1cal.InitTemp.ToString(CultureInfo.CurrentCulture), "InitialTemperature" });      //Localized
                            retParameters.Add(new[] { AppResources.GUID, t1cal.GUID.ToString(), "T1GUID" });    //Unlocalized
                            if (Utils.MainApp.App.UserLevel <= UserLevel.Service)
                            {
                                var correctionMode = new DSCCmdGetT1CorrectionMethodResponse();
                                // The correction mode is looked up by DSCCommandIds rather than
                                // TA_DSC_CMD_EXTID, and no row is written when the record is
                                // missing or fails to parse.
                                record = getBucket.FirstOrDefault(x => x.Substatus == (uint)DSCCommandIds.GET_T1_CORRECTION_METHOD);
                                if (record is object)
                                {
                                    correctionMode.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                    if (exception is null)
                                    {
                                        retParameters.Add(new[] { "Correction Mode: ", correctionMode.Mode.ToString(), "CorrectionMode"});
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        retParameters.Add(new[] { AppResources.ErrorReading, "", "ErrorReading" });  //Localized
                    }
                }
                else
                {
                    retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
                }
            }

            //T0 Calibration
            retParameters.Add(new[] { AppResources.TZeroCalibration, "", "TZeroCalibration", "H" });      //Localized
            // Same rule as T1: adjust and verify tests show Not Applied for T0 without reading any
            // record.
            if (TestObject is object && (TestObject.TestType == MercuryProcedureType.DSC_ADJUST
                || TestObject.TestType == MercuryProcedureType.DSC_VERIFY))
            {
                retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
            }
            else
            {
                var t0Cal = new DSCCmdGetTZeroCalibrationResponse();
                ICalibrationSummaryBase appliedT0Cal = null;
                if(TestObject is object)
                {
                    appliedT0Cal = TestObject.AppliedCalibrations.FirstOrDefault(x => x.InstrumentResponse.CalibrationType == CalibrationTypes.TZero);
                }
                record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_TZERO_CALIBRATION);
                if (record is object)
                {
                    t0Cal.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                    if (exception is null)
                    {
                        if (t0Cal.GUID == Guid.Empty)
                        {
                            retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
                        }
                        else
                        {
                            if (t0Cal.TimeApplied != DateTime.MinValue)
                            {
                                retParameters.Add(new[] { AppResources.DateApplied, t0Cal.TimeApplied.ToString(CultureInfo.CurrentCulture), "TzeroCalDate" });   //Localized
                            }
                            else if (appliedT0Cal is object)
                            {
                                retParameters.Add(new[] { AppResources.DateApplied, appliedT0Cal.Date.ToString(CultureInfo.CurrentCulture), "TzeroCalDate" });   //Localized
                            }
                            if (appliedT0Cal is object)
                            {
                                retParameters.Add(new[] { AppResources.Description, appliedT0Cal.Description, "TzeroCalDescription" });     //Unlocalized
                                retParameters.Add(new[] { AppResources.GasType, LocalizedEnums.GasSourceTypeToUserString(appliedT0Cal.GasType), "TzeroCalGasType" });   //Localized
                                retParameters.Add(new[] { AppResources.PanType, MercuryPanTypes.GetName(appliedT0Cal.PanType), "TzeroCalPanType" });  //Unlocalized
                                int i = 0;
                                foreach (ITest testItem in appliedT0Cal.SourceFiles)   //Localized
                                {
                                    ++i;
                                    retParameters.Add(new[] { AppResources.SourceFiles + " " + i, testItem.AbsoluteFilePath, "DscTzeroFilePaths"+i});
                                }
                            }
                            // The four delta T offsets and slopes are shown as the reply holds
                            // them, formatted with the current culture.
                            retParameters.Add(new[] { AppResources.DeltaTOffset, t0Cal.DeltaTuVOffset.ToString(CultureInfo.CurrentCulture), "DeltaTOffset" });   //Localized
                            retParameters.Add(new[] { AppResources.DeltaTSlope, t0Cal.DeltaTuVSlope.ToString(CultureInfo.CurrentCulture), "DeltaTSlope" });      //Localized
                            retParameters.Add(new[] { AppResources.DeltaT0Offset, t0Cal.DeltaT0uVOffset.ToString(CultureInfo.CurrentCulture), "DeltaT0Offset" }); //Localized
                            retParameters.Add(new[] { AppResources.DeltaT0Slope, t0Cal.DeltaT0uVSlope.ToString(CultureInfo.CurrentCulture), "DeltaT0Slope" });    //Localized
                            if (Utils.MainApp.App.UserLevel <= UserLevel.Service)
                            {
                                // The T0 GUID row is shown only for user levels numerically at or
                                // below UserLevel.Service, unlike the T1 GUID row, which every
                                // user sees.
                                retParameters.Add(new[] { AppResources.GUID, t0Cal.GUID.ToString(), "TzeroGUID" });    //Unlocalized
                            }
                        }
                    }
                    else
                    {
                        retParameters.Add(new[] { AppResources.ErrorReading, "", "ErrorReading" });  //Localized
                    }
                }
                else
                {
                    retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
                }
            }


            //Temperature Calibration
            retParameters.Add(new[] { AppResources.TempCalibration, "", "TempCalibration", "H" });       //Localized

            // The temperature section is listed for every test type, including adjust and verify
            // tests.
            var tempCal = new DSCCmdGetTemperatureCalibrationResponse();
            ICalibrationSummaryBase appliedTempCal = null;
            if (TestObject is object)
            {
                appliedTempCal = TestObject.AppliedCalibrations.FirstOrDefault(x => x.InstrumentResponse.CalibrationType == CalibrationTypes.TempTransform);
            }

            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_TEMPERATURE_CALIBRATION);
            if (record is object)
            {
                tempCal.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                if (exception is null)
                {
                    if (tempCal.GUID == Guid.Empty)
                    {
                        retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
                    }
                    else
                    {
                        if (tempCal.TimeApplied != DateTime.MinValue)
                        {
                            retParameters.Add(new[] { AppResources.DateApplied, tempCal.TimeApplied.ToString(CultureInfo.CurrentCulture), "DscTempCalDate" });  //Localized
                        }
                        else if (appliedTempCal is object)
                        {
                            retParameters.Add(new[] { AppResources.DateApplied, appliedTempCal.Date.ToString(CultureInfo.CurrentCulture), "DscTempCalDate" });  //Localized
                        }

                        if (appliedTempCal is object)
                        {
                            retParameters.Add(new[] { AppResources.Description, appliedTempCal.Description, "DscTempCalDescription" });
                            retParameters.Add(new[] { AppResources.GasType, LocalizedEnums.GasSourceTypeToUserString(appliedTempCal.GasType), "DscTempCalGasType" }); //Localized
                            retParameters.Add(new[] { AppResources.PanType, MercuryPanTypes.GetName(appliedTempCal.PanType), "DscTempCalPanType" });
                            int i = 0;
                            foreach (ITest testItem in appliedTempCal.SourceFiles)       //Localized
                            {
                                ++i;
                                retParameters.Add(new[] { AppResources.SourceFiles + " " + i, testItem.AbsoluteFilePath, "DscTempCalFilePaths"+i });
                            }
                        }

                        // The first table entry uses the bare keys "Measured" and "Known"; later
                        // entries add their number, so entry 2 gets "Measured2" and "Known2",
                        // while labels always carry the number.
                        int tableNumber=0;
                        foreach (var table in tempCal.TemperatureTableList)
                        {
                            ++tableNumber;
                            if (tableNumber == 1)
                            {
                                retParameters.Add(new[] { string.Format("{0} {1}", AppResources.Measured, tableNumber),
                                                      table.Measured.ToString(CultureInfo.CurrentCulture), "Measured" });      //Localized
                                retParameters.Add(new[] { string.Format("{0} {1}", AppResources.Known, tableNumber),
                                                      table.Correct.ToString(CultureInfo.CurrentCulture), "Known" });      //Localized
                            }
                            else
                            {
                                retParameters.Add(new[] { string.Format("{0} {1}", AppResources.Measured, tableNumber),
                                                      table.Measured.ToString(CultureInfo.CurrentCulture), "Measured"+tableNumber });      //Localized
                                retParameters.Add(new[] { string.Format("{0} {1}", AppResources.Known,  tableNumber),
                                                      table.Correct.ToString(CultureInfo.CurrentCulture), "Known"+tableNumber });      //Localized
                            }
                        }
                        if (Utils.MainApp.App.UserLevel <= UserLevel.Service)
                        {
                            retParameters.Add(new[] { AppResources.GUID, tempCal.GUID.ToString(), "tempCalGUID" });    //Unlocalized
                        }
                    }
                }
                else
                {
                    retParameters.Add(new[] { AppResources.ErrorReading, "", "ErrorReading" });  //Localized
                }
            }
            else
            {
                retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
            }


            //Cell Constant Calibration
            retParameters.Add(new[] { AppResources.CellConstantCalibration, "", "CellConstantCalibration", "H" });       //Localized
            // The cell constant section is listed for every test type; which constant is shown
            // depends on the SelectHeatFlow scalar, not on the GET_HEATFLOW record itself.
            var kcellCal = new DSCCmdGetCellConstantCalibrationResponse();
            ICalibrationSummaryBase appliedKcellCal = null;
            if (TestObject is object)
            {
                appliedKcellCal = TestObject.AppliedCalibrations.FirstOrDefault(x => x.InstrumentResponse.CalibrationType == CalibrationTypes.KCell);
            }

            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_KCELL_CALIBRATION);
            if (record is object)
            {
                kcellCal.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                if (exception is null)
                {
                    if (kcellCal.GUID == Guid.Empty)
                    {
                        retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
                    }
                    else
                    {
                        if (kcellCal.TimeApplied != DateTime.MinValue)
                        {
                            retParameters.Add(new[] { AppResources.DateApplied, kcellCal.TimeApplied.ToString(CultureInfo.CurrentCulture), "DscKCellCalDate" });      //Localized
                        }
                        else if (appliedKcellCal is object)
                        {
                            retParameters.Add(new[] { AppResources.DateApplied, appliedKcellCal.Date.ToString(CultureInfo.CurrentCulture), "DscKCellCalDate" });      //Localized
                        }

                        if (appliedKcellCal is object)
                        {
                            retParameters.Add(new[] { AppResources.Description, appliedKcellCal.Description, "DscKCellCalDescription" });
                            retParameters.Add(new[] { AppResources.GasType, LocalizedEnums.GasSourceTypeToUserString(appliedKcellCal.GasType), "DscKCellCalGasType" });     //Localized
                            retParameters.Add(new[] { AppResources.PanType, MercuryPanTypes.GetName(appliedKcellCal.PanType), "DscKCellCalPanType" });
                            int i = 0;
                            foreach (ITest testItem in appliedKcellCal.SourceFiles)    //Localized
                            {
                                ++i;
                                retParameters.Add(new[] { AppResources.SourceFiles + " " + i, testItem.AbsoluteFilePath, "DscKcellFilePaths"+i });
                            }
                        }

                        // The SelectHeatFlow scalar is set by AddRecord from a GET_HEATFLOW reply.
                        // If it is missing or does not hold an enum name, no cell constant rows
                        // are added.
                        switch (Enum.TryParse(ThermalCommonUI.ScalarFormHelper.FromScalarStr(ScalarPool.MainBucket, ThermalScalarIds.SelectHeatFlow), out MercuryHeatFlowType selectedHeatFlow) ? selectedHeatFlow : MercuryHeatFlowType.Unknown)
                        {
                            // T4P and T4PX share the T4P constant and onset slope.
                            case MercuryHeatFlowType.T4P:
                            case MercuryHeatFlowType.T4PX:
                                // A cell constant of exactly 1 shows as Not Applied and its onset
                                // slope row is dropped; any other value is shown with the onset
                                // slope scaled by 1000, so 0.0025 shows as 2.5 followed by the mW
                                // and degrees resources.
                                retParameters.Add(kcellCal.KcellEntry.KCellT4P == 1 ? new[] { AppResources.T4PKCell, AppResources.NotApplied, "KCell" } : new[] { AppResources.T4PKCell, kcellCal.KcellEntry.KCellT4P.ToString(CultureInfo.CurrentCulture), "KCell" });
                                if (kcellCal.KcellEntry.KCellT4P != 1)
                                {
                                    retParameters.Add(new[] { AppResources.OnsetSlope, (kcellCal.KcellEntry.OnsetSlopeT4P * 1000).ToString(CultureInfo.CurrentCulture) + " " + AppResources.mW + "/" + AppResources.DegreesC, "KCellSlope" });   //Localized
                                }
                                break;
                            case MercuryHeatFlowType.T4:
                                retParameters.Add(kcellCal.KcellEntry.KCellT4 == 1 ? new[] { AppResources.T4KCell, AppResources.NotApplied, "KCell" } : new[] { AppResources.T4KCell, kcellCal.KcellEntry.KCellT4.ToString(CultureInfo.CurrentCulture), "KCell" });
                                if (kcellCal.KcellEntry.KCellT4 != 1)
                                {
                                    retParameters.Add(new[] { AppResources.OnsetSlope, (kcellCal.KcellEntry.OnsetSlopeT4 * 1000).ToString(CultureInfo.CurrentCulture) + " " + AppResources.mW + "/" + AppResources.DegreesC, "KCellSlope" });   //Localized
                                }
                                break;
                            case MercuryHeatFlowType.T1:
                                retParameters.Add(kcellCal.KcellEntry.KCellT1 == 1 ? new[] { AppResources.T1KCell, AppResources.NotApplied, "KCell" } : new[] { AppResources.T1KCell, kcellCal.KcellEntry.KCellT1.ToString(CultureInfo.CurrentCulture), "KCell" });
                                if (kcellCal.KcellEntry.KCellT1 != 1)
                                {
                                    retParameters.Add(new[] { AppResources.OnsetSlope, (kcellCal.KcellEntry.OnsetSlopeT1 * 1000).ToString(CultureInfo.CurrentCulture) + " " + AppResources.mW + "/" + AppResources.DegreesC, "KCellSlope" });   //Localized
                                }
                                break;
                            default:
                                break;
                        }

                        // The cell constant GUID is shown only for user levels numerically at or
                        // below UserLevel.Service.
                        if (Utils.MainApp.App.UserLevel <= UserLevel.Service)
                        {
                            retParameters.Add(new[] { AppResources.GUID, kcellCal.GUID.ToString(), "KcellGUID" });    //Unlocalized
                        }
                    }
                }
                else
                {
                    retParameters.Add(new[] { AppResources.ErrorReading, "", "ErrorReading" });  //Localized
                }
            }
            else
            {
                retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
            }

            //Verification Criteria
            if (TestObject is object)
            {
                // The criteria section appears only for cell constant verify and reverify tests;
                // the temperature criterion is shown for both, the enthalpy criterion only for
                // reverify.
                if (TestObject.TestType == MercuryProcedureType.DSC_KCELL_VERIFY || TestObject.TestType == MercuryProcedureType.DSC_KCELL_REVERIFY)
                {
                    retParameters.Add(new[] { AppResources.VerificationCriteria, "", "VerificationCriteria", "H" });
                    retParameters.Add(new[] { AppResources.Verification_Criteria, string.Format("{0} {1}", TestObject.VerificationCriteriaTemperature.ToString(CultureInfo.CurrentCulture), AppResources.DegreesC), "Verification_Criteria" });        //Localized
                    if (TestObject.TestType == MercuryProcedureType.DSC_KCELL_REVERIFY)
                    {
                        retParameters.Add(new[] { AppResources.Verification_CriteriaEnthalpy, string.Format("{0} %", TestObject.VerificationCriteriaEnthalpy.ToString(CultureInfo.CurrentCulture)), "Verification_CriteriaEnthalpy" }); //Localized
                    }
                }
            }

            // Direct Cp is listed only when the cell info reply parsed at the top reports a cell
            // type other than TA_UNKNOWN.
            if (cellInfoResponse.CellType != CellTypes.TA_UNKNOWN)
            {
                //Direct Cp Calibration           
                retParameters.Add(new[] { AppResources.DirectCpCalibration, "", "DirectCpCalibration", "H" });       //Localized
                var directCpCal = new DSCCmdGetHeatCapacityCalibrationResponse();
                ICalibrationSummaryBase appliedDirectCpCal = null;
                if (TestObject is object)
                {
                    appliedDirectCpCal = TestObject.AppliedCalibrations.FirstOrDefault(x => x.InstrumentResponse.CalibrationType == CalibrationTypes.DirectCp);
                }

                record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_HEAT_CAPACITY_CALIBRATION);
                if (record is object)
                {
                    directCpCal.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                    if (exception is null)
                    {
                        if (directCpCal.GUID == Guid.Empty)
                        {
                            retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
                        }
                        else
                        {
                            if (directCpCal.TimeApplied != DateTime.MinValue)
                            {
                                retParameters.Add(new[] { AppResources.DateApplied, directCpCal.TimeApplied.ToString(CultureInfo.CurrentCulture), "DscCpCalDate" });      //Localized
                            }
                            else if (appliedDirectCpCal is object)
                            {
                                retParameters.Add(new[] { AppResources.DateApplied, appliedDirectCpCal.Date.ToString(CultureInfo.CurrentCulture), "DscCpCalDate" });      //Localized
                            }

                            if (appliedDirectCpCal is object)
                            {
                                retParameters.Add(new[] { AppResources.Description, appliedDirectCpCal.Description, "DscCpCalDescription" });
                                retParameters.Add(new[] { AppResources.GasType, LocalizedEnums.GasSourceTypeToUserString(appliedDirectCpCal.GasType), "DscCpCalGasType" });     //Localized
                                retParameters.Add(new[] { AppResources.PanType, MercuryPanTypes.GetName(appliedDirectCpCal.PanType), "DscCpCalPanType" });
                                int i = 0;
                                foreach (ITest testItem in appliedDirectCpCal.SourceFiles)          //Localized
                                {
                                    ++i;
                                    retParameters.Add(new[] { AppResources.SourceFiles + " " + i, testItem.AbsoluteFilePath, "DscDirectCpFilePaths"+i });
                                }
                            }

                            // The heat capacity table and GUID are shown only for user levels
                            // numerically at or below UserLevel.Service; other users see just the
                            // date, description, gas, pan and source file rows.
                            if (Utils.MainApp.App.UserLevel <= UserLevel.Service)
                            {
                                foreach (HeatCapacityValues item in directCpCal.HeatCapacityTable)
                                {
                                    // Each table entry adds a Temperature row and a Cp row with
                                    // the same keys, so the keys repeat once per entry.
                                    retParameters.Add(new[] { AppResources.Temperature, string.Format(item.Temp.ToString() + " {0}", AppResources.DegreesC), "Temperature" });     //Localized
                                    retParameters.Add(new[] { AppResources.Cp, item.Cp.ToString(CultureInfo.CurrentCulture), "Cp" });  //Localized
                                }

                                retParameters.Add(new[] { AppResources.GUID, directCpCal.GUID.ToString(), "CpGUID" });  //Unlocalized
                            }
                        }
                    }
                    else
                    {
                        retParameters.Add(new[] { AppResources.ErrorReading, "", "ErrorReading" });  //Localized
                    }
                }
                else
                {
                    retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
                }
            }


            //Reversing Cp Calibration
            retParameters.Add(new[] { AppResources.RevCpCalibration, "", "RevCpCalibration", "H" });       //Localized
            var revCpCal = new DSCCmdGetRevHeatCapacityCalibrationResponse();
            ICalibrationSummaryBase appliedRevCpCal = null;
            if (TestObject is object)
            {
                appliedRevCpCal = TestObject.AppliedCalibrations.FirstOrDefault(x => x.InstrumentResponse.CalibrationType == CalibrationTypes.RevCp);
            }

            // Unlike the other sections, a missing reversing Cp record adds nothing after the
            // heading, not even a Not Applied row.
            record = getBucket.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_HEAT_CAPACITY_REV_CALIBRATION);
            if (record is object)
            {
                revCpCal.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exception);
                if (exception is null)
                {
                    if (revCpCal.GUID == Guid.Empty)
                    {
                        retParameters.Add(new[] { AppResources.NotApplied, "", "NotApplied" });  //Localized
                    }
                    else
                    {
                        if (revCpCal.TimeApplied != DateTime.MinValue)
                        {
                            retParameters.Add(new[] { AppResources.DateApplied, revCpCal.TimeApplied.ToString(CultureInfo.CurrentCulture), "DscRevCpCalDate" });      //Localized
                        }
                        else if (appliedRevCpCal is object)
                        {
                            retParameters.Add(new[] { AppResources.DateApplied, appliedRevCpCal.Date.ToString(CultureInfo.CurrentCulture), "DscRevCpCalDate" });     //Localized
                        }

                        if (appliedRevCpCal is object)
                        {
                            retParameters.Add(new[] { AppResources.Description, appliedRevCpCal.Description, "DscRevCpCalDescription" });
                            retParameters.Add(new[] { AppResources.GasType, LocalizedEnums.GasSourceTypeToUserString(appliedRevCpCal.GasType), "DscRevCpCalGasType" });     //Localized
                            retParameters.Add(new[] { AppResources.PanType, MercuryPanTypes.GetName(appliedRevCpCal.PanType), "DscRevCpCalPanType" });
                            int i = 0;
                            foreach (ITest testItem in appliedRevCpCal.SourceFiles)       //Localized
                            {
                                ++i;
                                retParameters.Add(new[] { AppResources.SourceFiles + " " + i, testItem.AbsoluteFilePath, "DscRevCpFilePaths"+i });
                            }
                        }

                        if (Utils.MainApp.App.UserLevel <= UserLevel.Service)
                        {
                            foreach (HeatCapacityValues item in revCpCal.RevHeatCapacityTable)
                            {
                                retParameters.Add(new[] { AppResources.Temperature, string.Format(item.Temp.ToString() + " {0}", AppResources.DegreesC), "Temperature" });  //Localized
                                retParameters.Add(new[] { AppResources.Cp, item.Cp.ToString(CultureInfo.CurrentCulture), "Cp" });      //Localized
                            }
                            retParameters.Add(new[] { AppResources.GUID, revCpCal.GUID.ToString(), "RevCpGUID" });  //Unlocalized


                        }
                    }
                }
                else
                {
                    retParameters.Add(new[] { AppResources.ErrorReading, "", "ErrorReading" });  //Localized
                }
            }
            return retParameters;
        }

        /// <summary>
        /// Sets any data that must be unique at the summary level for this file.
        /// </summary>
        /// <param name="summaryScalars">Summary scalar bucket to be set.</param>
        protected override void SetUniqueSummaryScalars(ScalarBucket summaryScalars)
        {
            // Sample must be a SampleThermal, or each cast throws InvalidCastException. The pan
            // type, pan numbers and masses are copied into the summary as the sample holds them,
            // including values AddRecord may have overwritten from the stored procedure.
            summaryScalars[ScalarIds.ThermalPanType].SetValue(((SampleThermal)Sample).PanType);
            summaryScalars[ScalarIds.ThermalSamplePanNumber].SetValue(((SampleThermal)Sample).SamplePanNumber);
            summaryScalars[ScalarIds.ThermalSampleSize].SetValue(((SampleThermal)Sample).SampleSize);
            summaryScalars[ScalarIds.ThermalReferencePanMass].SetValue(((SampleThermal)Sample).ReferencePanMass);
            summaryScalars[ScalarIds.ThermalReferencePanNumber].SetValue(((SampleThermal)Sample).ReferencePanNumber);
            summaryScalars[ScalarIds.ThermalSamplePanMass].SetValue(((SampleThermal)Sample).SamplePanMass);
      }

        /// <summary>
        /// Gets the appropriate calculator for this file type.
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public override ResultsMatrixCalculator CreateCalculator(ResultsMatrix matrix)
        {
            // Locked on Key, the same object Clone locks, so a calculator is never built while
            // Clone is copying this file.
            lock (Key)
            {
                CheckParameter.ForNull(matrix, null);
                // A new calculator is built for the matrix on each call; nothing is cached on the
                // file.
                return new ResultsMatrixCalculatorMercuryDsc(matrix);
            }
        }

        /// <summary>
        /// Add a record to our list.
        /// </summary>
        /// <param name="record"></param>
        public override void AddRecord(IMercuryRecord record)
        {
            // The base class handles the record first; afterwards GET replies are inspected for
            // values later read from ScalarPool.MainBucket. Each case adds its scalar when absent
            // before setting it, so the last reply of a kind wins.
            base.AddRecord(record);

            Exception exception;
            // Tag is compared with the four-character "GET ", trailing space included; any other
            // tag is left to the base class alone.
            if (record.Tag == "GET ")
            {
                var response = record as MercuryGetRecord;
                if (response != null)
                {
                    try
                    {
                        // Substatus is cast to TA_DSC_CMD_EXTID; a value without a case falls
                        // through the switch and changes nothing.
                        switch ((TA_DSC_CMD_EXTID)response.Substatus)
                        {
                            case TA_DSC_CMD_EXTID.GET_HEATFLOW:
                                var heatFlowResponse = new DSCCmdGetHeatFlowTypeResponse();
                                heatFlowResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                // The scalar is added only when missing, so a second GET_HEATFLOW
                                // reply just overwrites the stored name.
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.SelectHeatFlow))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.SelectHeatFlow);
                                }
                                // The heat flow type is stored as its enum name. GetCalibrationLog
                                // parses that name back with Enum.TryParse, so the two must keep the
                                // same text form.
                                ScalarPool.MainBucket[ThermalScalarIds.SelectHeatFlow].SetValue(heatFlowResponse.HeatFlowType.ToString());
                                break;

                            case TA_DSC_CMD_EXTID.GET_TZERO_CALIBRATION:
                                var tzeroCalResponse = new DSCCmdGetTZeroCalibrationResponse();
                                tzeroCalResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.TZereoCalId))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.TZereoCalId);
                                }

                                ScalarPool.MainBucket[ThermalScalarIds.TZereoCalId].SetValue(tzeroCalResponse.GUID.ToString());
                                break;

                            // The single and multi T0 replies both write TZereoCalId, so whichever
                            // of the two is added later decides the stored id.
                            case TA_DSC_CMD_EXTID.GET_MULTI_TZERO:
                                var tzeroMultiResponse = new DSCCmdGetMultiTZeroResponse();
                                tzeroMultiResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.TZereoCalId))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.TZereoCalId);
                                }

                                ScalarPool.MainBucket[ThermalScalarIds.TZereoCalId].SetValue(tzeroMultiResponse.GUID.ToString());
                                break;

                            case TA_DSC_CMD_EXTID.GET_T1_CALIBRATION:
                                var t1CalResponse = new DSCCmdGetT1CalibrationResponse();
                                t1CalResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.TZereoCalId))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.TZereoCalId);
                                }

                                ScalarPool.MainBucket[ThermalScalarIds.TZereoCalId].SetValue(t1CalResponse.GUID.ToString());
                                break;

                            case TA_DSC_CMD_EXTID.GET_TEMPERATURE_CALIBRATION:
                                var tempCalResponse = new DSCCmdGetTemperatureCalibrationResponse();
                                tempCalResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.TempCalId))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.TempCalId);
                                }

                                ScalarPool.MainBucket[ThermalScalarIds.TempCalId].SetValue(tempCalResponse.GUID.ToString());
                                break;

                            // The single and multi temperature replies both write TempCalId; the
                            // later one wins.
                            case TA_DSC_CMD_EXTID.GET_MULTI_TEMP_CAL:
                                var multiTempCalResponse = new DSCCmdGetMultiTemperatureCalibrationResponse();
                                multiTempCalResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.TempCalId))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.TempCalId);
                                }

                                ScalarPool.MainBucket[ThermalScalarIds.TempCalId].SetValue(multiTempCalResponse.GUID.ToString());
                                break;

                            case TA_DSC_CMD_EXTID.GET_KCELL_CALIBRATION:
                                var kCellCalResponse = new DSCCmdGetCellConstantCalibrationResponse();
                                kCellCalResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.KCellCalId))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.KCellCalId);
                                }

                                ScalarPool.MainBucket[ThermalScalarIds.KCellCalId].SetValue(kCellCalResponse.GUID.ToString());
                                break;

                            // The single and multi cell constant replies both write KCellCalId;
                            // the later one wins.
                            case TA_DSC_CMD_EXTID.GET_MULTI_KCELL:
                                var kCellMultiCalResponse = new DSCCmdGetMultiCellConstantCalibrationResponse();
                                kCellMultiCalResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.KCellCalId))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.KCellCalId);
                                }

                                ScalarPool.MainBucket[ThermalScalarIds.KCellCalId].SetValue(kCellMultiCalResponse.GUID.ToString());
                                break;

                            case TA_DSC_CMD_EXTID.GET_HEAT_CAPACITY_CALIBRATION:
                                var directCpCalResponse = new DSCCmdGetHeatCapacityCalibrationResponse();
                                directCpCalResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.DirectCpCalId))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.DirectCpCalId);
                                }

                                ScalarPool.MainBucket[ThermalScalarIds.DirectCpCalId].SetValue(directCpCalResponse.GUID.ToString());
                                break;

                            // The single and multi-sample Cp replies both write DirectCpCalId; the
                            // later one wins.
                            case TA_DSC_CMD_EXTID.GET_CP_MULTI_CAL:
                                var multiDirectCpCalResponse = new DSCCmdGetMultiSampleHeatCapacityCalibrationResponse();
                                multiDirectCpCalResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.DirectCpCalId))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.DirectCpCalId);
                                }

                                ScalarPool.MainBucket[ThermalScalarIds.DirectCpCalId].SetValue(multiDirectCpCalResponse.GUID.ToString());
                                break;

                            case TA_DSC_CMD_EXTID.GET_HEAT_CAPACITY_REV_CALIBRATION:
                                var revCpCalResponse = new DSCCmdGetRevHeatCapacityCalibrationResponse();
                                revCpCalResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.RevCpCalId))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.RevCpCalId);
                                }

                                ScalarPool.MainBucket[ThermalScalarIds.RevCpCalId].SetValue(revCpCalResponse.GUID.ToString());
                                break;

                            // The single and multi-sample reversing Cp replies both write
                            // RevCpCalId; the later one wins.
                            case TA_DSC_CMD_EXTID.GET_REV_CP_MULTI_CAL:
                                var multiRevCpCalResponse = new DSCCmdGetMultiSampleRevHeatCapacityCalibrationResponse();
                                multiRevCpCalResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.RevCpCalId))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.RevCpCalId);
                                }

                                ScalarPool.MainBucket[ThermalScalarIds.RevCpCalId].SetValue(multiRevCpCalResponse.GUID.ToString());
                                break;

                            case TA_DSC_CMD_EXTID.GET_PROCEDURE:
                                var procedure = new DSCCmdGetProcedureAction(true);
                                var setup = procedure.SetupSection as DSCSetupSectionData;
                                procedure.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                // The pan type is stored for every procedure reply; the sample
                                // checks below run only for a thermal sample, and break leaves the
                                // switch otherwise.
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.PanTypeId))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.PanTypeId);
                                }
                                ScalarPool.MainBucket[ThermalScalarIds.PanTypeId].SetValue(setup.MercuryPanType.ToString());
                                SampleThermal sample = Sample as SampleThermal;
                                {
                                    if (sample is null)
                                    {
                                        break;
                                    }
                                    // Cross-check embedded with test object
                                    double referencePanMass = Convert.ToDouble(Convert.ToDecimal(setup.ReferencePanMass)) * 1e-6;
                                    // Setup masses, shown in milligrams elsewhere, are scaled by
                                    // 1e-6, so 5.2 becomes 5.2e-6; when the field is a float,
                                    // passing it through decimal keeps 5.2f from becoming
                                    // 5.19999980926514. Differences up to 1e-9 count as equal and
                                    // raise no notice.
                                    if(Math.Abs(sample.ReferencePanMass - referencePanMass) > 1e-9)
                                    {
                                        var msg = $"REFERENCE PAN MASS IN PROCEDURE GET RECORD ({referencePanMass}) DOES NOT MATCH VALUE IN TEST PROCEDURE ({sample.ReferencePanMass})";
                                        MainAppNotify.NotifyNoDialogDebug(msg, null, false);
                                    }
                                    // The stored procedure value is written to the sample whether
                                    // or not it matched, so the GET record always wins; a mismatch
                                    // only produces a debug notice naming both values.
                                    sample.ReferencePanMass = referencePanMass;

                                    double referenceMass = Convert.ToDouble(Convert.ToDecimal(setup.ReferenceSize)) * 1e-6;
                                    if (Math.Abs(sample.ReferenceSize - referenceMass) > 1e-9)
                                    {
                                        var msg = $"REFERENCE MASS IN PROCEDURE GET RECORD ({referenceMass}) DOES NOT MATCH VALUE IN TEST PROCEDURE ({sample.ReferenceSize})";
                                        MainAppNotify.NotifyNoDialogDebug(msg, null, false);
                                    }
                                    sample.ReferenceSize = referenceMass;

                                    // Pan numbers are compared directly, then cast to int for the
                                    // sample; the same compare-notify-overwrite order applies to
                                    // every field.
                                    if (sample.ReferencePanNumber != setup.ReferencePanNumberToLoad)
                                    {
                                        var msg = $"REFERENCE PAN NUMBER IN PROCEDURE GET RECORD ({setup.ReferencePanNumberToLoad}) DOES NOT MATCH VALUE IN TEST PROCEDURE ({sample.ReferencePanNumber})";
                                        MainAppNotify.NotifyNoDialogDebug(msg, null, false);
                                    }
                                    sample.ReferencePanNumber = (int)setup.ReferencePanNumberToLoad;

                                    double samplePanMass = Convert.ToDouble(Convert.ToDecimal(setup.SamplePanMass)) * 1e-6;
                                    if (Math.Abs(sample.SamplePanMass - samplePanMass) > 1e-9)
                                    {
                                        var msg = $"SAMPLE PAN MASS IN PROCEDURE GET RECORD ({samplePanMass}) DOES NOT MATCH VALUE IN TEST PROCEDURE ({sample.SamplePanMass})";
                                        MainAppNotify.NotifyNoDialogDebug(msg, null, false);
                                    }
                                    sample.SamplePanMass = samplePanMass;

                                    double sampleMass = Convert.ToDouble(Convert.ToDecimal(setup.SampleSize)) * 1e-6;
                                    if (Math.Abs(sample.SampleSize - sampleMass) > 1e-9)
                                    {
                                        var msg = $"SAMPLE MASS IN PROCEDURE GET RECORD ({sampleMass}) DOES NOT MATCH VALUE IN TEST PROCEDURE ({sample.SampleSize})";
                                        MainAppNotify.NotifyNoDialogDebug(msg, null, false);
                                    }
                                    sample.SampleSize = sampleMass;

                                    if (sample.SamplePanNumber != setup.SamplePanNumberToLoad)
                                    {
                                        var msg = $"SAMPLE PAN NUMBER IN PROCEDURE GET RECORD ({setup.SamplePanNumberToLoad}) DOES NOT MATCH VALUE IN TEST PROCEDURE ({sample.SamplePanNumber})";
                                        MainAppNotify.NotifyNoDialogDebug(msg, null, false);
                                    }
                                    sample.SamplePanNumber = (int)setup.SamplePanNumberToLoad;
                                }
                                break;
                            case TA_DSC_CMD_EXTID.FEP_GET_COOLER_TYPE:
                                var coolerTypeResponse = new DSCCmdGetFEPCoolerTypeResponse();
                                coolerTypeResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.CoolerTypeId))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.CoolerTypeId);
                                }
                                // The cooler and lid types are stored as their enum names, just as
                                // the heat flow is.
                                ScalarPool.MainBucket[ThermalScalarIds.CoolerTypeId].SetValue(coolerTypeResponse.CoolerType.ToString());
                                break;
                            case TA_DSC_CMD_EXTID.GET_LID_TYPE:
                                var lidResponse = new DSCCmdGetLidTypeResponse();
                                lidResponse.FromBinary(response.Data.GetRange(4, response.Data.Count - 4), InstrumentProtocolVersion, out exception);
                                if (!ScalarPool.MainBucket.Contains(ThermalScalarIds.LidType))
                                {
                                    ScalarPool.MainBucket.Add(ThermalScalarIds.LidType);
                                }
                                ScalarPool.MainBucket[ThermalScalarIds.LidType].SetValue(lidResponse.LidType.ToString());
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from parsing or scalar access is logged at DEBUG level
                        // with its InnerException and swallowed, so one bad reply does not stop
                        // the records that follow; base.AddRecord has already run.
                        MainAppNotify.NotifyNoDialog(NotificationLevel.DEBUG, 10000, "Exception creating scalar bucket in results file: " + ex.InnerException, null, false);
                        //can't do anything
                    }
                }
            }
        }

        /// <summary>
        /// Contaminates the data in matrix if inconsistent with some other part of the file..
        /// </summary>
        /// <param name="matrix"></param>
        public override void MakeDataConsistent(ResultsMatrix matrix)
        {
            // The matrix is toggled only when the sample carries an exotherm flag, a
            // GET_EXO_DIRECTION reply exists, and the two disagree; a sample saying down with a
            // reply saying up toggles once.
            SampleThermal sample = Sample as SampleThermal;
            if (!(sample is null) // just to be doubly sure.
                && sample.ContainsExothermDown
                && GetExothermDirection(out var exothermDown))  //only works if we get the response.
            {
                if(exothermDown != sample.IsExothermDown)
                {
                    ResultsMatrixCalculatorThermal.ToggleExotherm(matrix);
                }
            }
        }

        /// <summary>
        /// Try to get the direction of the exotherm from the GET log.
        /// </summary>
        /// <param name="exoThermDown">Value of the exotherm direction bit if there was a value present, otherwise true.</param>
        /// <returns>True if the value was extracted from the file, otherwise false.</returns>
        bool GetExothermDirection(out bool exoThermDown)
        {
            // Starts as not found with the direction set to down; only the first GET_EXO_DIRECTION
            // record is read.
            bool bRet = false;
            exoThermDown = true;
            var records = Records.OfType<MercuryGetRecord>().ToList();
            var response = new DSCCmdGetExothermDownResponse();

            MercuryGetRecord record = records.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_EXO_DIRECTION);
            if (record is object)
            {
                response.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out Exception exError);
                // Only EXOTHERM_DOWN gives true; every other reply value is read as up.
                exoThermDown = response.ExothermDirection == MercuryExothermDirectionEnum.EXOTHERM_DOWN;
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// Set the overall sample value from the first record encountered.
        /// </summary>
        /// <param name="scalarId">Id of the scalar to retrieve.</param>
        /// <returns>A scalar containing what we know about the requested item.</returns>
        public override Scalar GetGraphTextItem(Guid scalarId)
        {
            // For the exotherm scalar the record value is first written back to the sample, then
            // returned in a new Scalar; other ids, or a file without the reply, go to the base
            // class.
            if(scalarId == ScalarIds.IsExothermDown
                && GetExothermDirection(out var exoThermDown))
            {
                SetExotherm(exoThermDown);
                //Cannot just return the scalar as it is bound to get reset.
                Scalar scalar = new Scalar(ScalarIds.IsExothermDown);
                scalar.SetValue(exoThermDown);
                return scalar;
            }
            return base.GetGraphTextItem(scalarId);
        }

        /// <summary>
        /// Set the sample exotherm direction.
        /// </summary>
        /// <param name="isExothermDown">What to set.</param>
        void SetExotherm(bool isExothermDown)
        {
            // Samples that are not SampleThermal are left unchanged.
            if (Sample is SampleThermal sample)
            {
                sample.IsExothermDown = isExothermDown;
            }
        }

        public override void CompleteReloadData()
        {
            // Ensure the value is set at least once in case it never gets overwritten by GET
            GetExothermDirection(out bool exothermDown);
            // Without a GET_EXO_DIRECTION record the out value stays true, so a reload with no
            // reply marks the sample as exotherm down.
            SetExotherm(exothermDown);
        }

        /// <summary>
        /// Get the result files object clone for Comparison functions
        /// </summary>
        /// <returns>Cloned Result file object</returns>
        public override object Clone()
        {
            lock (Key)
            {
                // The copy is made under the Key lock shared with CreateCalculator, by filling a
                // fresh ResultsFileMercuryDSC through CopyFrom.
                var clone = new ResultsFileMercuryDSC();
                clone.CopyFrom(this);
                return clone;
            }
        }

        /// <summary>
        /// Create a Empty Test Object  
        /// </summary>
        /// <returns>Empty Test Object</returns>
        protected override ITest CreateEmptyTestForDeserializing()
        {
            // Doc must implement IHasInstrument with a TriosMercuryCommonInstrument. The DscTest
            // uses this file's TestService and Dispatcher.CurrentDispatcher, which ties it to the
            // thread that deserializes, and starts in UNDEFINED status.
            var theInstrument = ((IHasInstrument)Doc).Instrument as TriosMercuryCommonInstrument;
             return new DscTest(TestService, System.Windows.Threading.Dispatcher.CurrentDispatcher,
                          theInstrument.TheUnitsService, theInstrument.TheMercuryInstrument,
                          theInstrument.TheApplicationService, MercuryTestStatus.UNDEFINED);

        }

        protected override MercuryPrintHelper GetPrintHelper()
        {
            // A new DSC print helper is built for Doc on every call.
            return new MercuryDscPrintHelper(Doc);
        }

        /// <summary>
        /// Writes the Kcell data to the text stream.
        /// </summary>
        /// <param name="writer">Text stream to receive the items.</param>
        /// <param name="sample">Sample with Kcell info.</param>
        public virtual void WriteKCell(TextWriter writer, SampleThermal sample)
        {
            // Writes tab-separated Kcell and Onset Slope lines only when both the GET_HEATFLOW and
            // cell constant replies parse without error. Unlike GetCalibrationLog, the heat flow
            // comes from the record rather than the SelectHeatFlow scalar, and a constant of 1 is
            // written as it is.
            if (Records != null)
            {
                var records = Records.OfType<MercuryGetRecord>().ToList();
                var heatFlowResponse = new DSCCmdGetHeatFlowTypeResponse();
                MercuryGetRecord record = records.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_HEATFLOW);
                if (record is object)
                {
                    heatFlowResponse.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out Exception exError);
                    if (exError is null)
                    {
                        var kcellCalResponse = new DSCCmdGetCellConstantCalibrationResponse();
                        record = records.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_KCELL_CALIBRATION);
                        if (record is object)
                        {
                            kcellCalResponse.FromBinary(record.Data.GetRange(4, record.Data.Count - 4), InstrumentProtocolVersion, out exError);
                            if (exError is null)
                            {
                                float kCell = float.NaN;
                                float onsetSlope = float.NaN;
                                // Heat flow types other than T1, T4, T4P and T4PX leave both
                                // values NaN, and neither line is then written.
                                switch (heatFlowResponse.HeatFlowType)
                                {
                                    case MercuryHeatFlowType.T1:
                                        kCell = kcellCalResponse.KcellEntry.KCellT1;
                                        onsetSlope = kcellCalResponse.KcellEntry.OnsetSlopeT1;
                                        break;
                                    case MercuryHeatFlowType.T4:
                                        kCell = kcellCalResponse.KcellEntry.KCellT4;
                                        onsetSlope = kcellCalResponse.KcellEntry.OnsetSlopeT4;
                                        break;
                                    case MercuryHeatFlowType.T4P:
                                    case MercuryHeatFlowType.T4PX:
                                        kCell = kcellCalResponse.KcellEntry.KCellT4P;
                                        onsetSlope = kcellCalResponse.KcellEntry.OnsetSlopeT4P;
                                        break;
                                }
                                if (!float.IsNaN(kCell))
                                {
                                    var separatedValue = new StringBuilder("Kcell");
                                    separatedValue.Append("\t");
                                    // StringBuilder.Append(float) formats with the current
                                    // culture, so a constant of 1.05 gives the line "Kcell", a tab
                                    // and "1.05".
                                    separatedValue.Append(kCell);
                                    writer.WriteLine(separatedValue.ToString());
                                }
                                if (!float.IsNaN(onsetSlope))
                                {
                                    var separatedValue = new StringBuilder("Onset Slope");
                                    separatedValue.Append("\t");
                                    separatedValue.Append(onsetSlope * 1000);  //Scaled to mW/C.
                                    separatedValue.Append(" " + AppResources.mW + "/" + AppResources.DegreesC);
                                    writer.WriteLine(separatedValue.ToString());
                                }
                            }
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool isDisposing)
        {
            // Read before base.Dispose runs, so the test below uses the disposed state on entry
            // rather than the state base.Dispose leaves behind.
            bool isDisposed = AlreadyDisposed;

            // Set flag before base.Dispose(isDisposing) is called. It will prevent signals service from being created 
            // by a call to get_TestService() from a base class.
            _isDisposing = isDisposing;

            base.Dispose(isDisposing);
            
            // NOTE: leave the managed dispose stuff up here - things break if base.Dispose is called at the end of this function.

            if (_isDisposing && (!isDisposed) && (_testService!= null))
            {
                // The test service is disposed only on an explicit dispose of an object not
                // already disposed, and the field is cleared so the same service is not disposed
                // twice.
                _testService.Dispose();
                _testService = null;
            }

        }

       #endregion Methods
        
    }
}

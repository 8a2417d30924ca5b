/*
 * Holds the cell-constant (KCell) calibration data for a DSC instrument and turns the rows the
 * user applies into a DSCCmdGetCellConstantCalibrationResponse. The data is a dictionary of
 * analysis rows grouped by standard, plus a selected standard and a flag that is set once any row
 * is applied. The analysis-file constructor reads the rows from the file metadata, chooses which
 * standard is applied by default, hooks each row's PropertyChanged and fills the response with
 * averages. After that, each ApplyKCell toggle goes through AnalysisOnPropertyChanged, which keeps
 * applied rows within the selected standard. Clone/CopyFrom and FastWrite/FastRead copy and
 * serialize the dictionary and the selected standard, and Dispose unhooks the rows and clears the
 * dictionary.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentSupport;
using CalroVex.Mercury.General.CalibrationSummary;
using CalroVex.MercuryCommonTestService;
using CalroVex.MercuryCommonUI.Results.Common.CalibrationBase;
using CalroVex.MercuryDeviceSupport;
using CalroVex.ThermalCommon;
using CalroVex.ThermalResources.Properties;
using Prism.Events;
using CalroVex.InstrumentMercuryTypes.Actions.Commands;

#endregion

namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationSummaryDsc
{
    /// <summary>
    ///    kcell cal ui data class
    /// </summary>
    public class KcellCalData : DscCalData, IKcellCalData
    {
        #region Private Members

        /// <summary>
        ///     KCell Response List (known temperature/heat of fusion setting)
        /// </summary>
        private Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>> _kCellInputAnalysis;

        /// <summary>
        ///     selected known KCell standard
        /// </summary>
        private MercuryTemperatureKCellStandard _selectedStandard;

        /// <summary>
        ///    Boolean value depicting if standard is applied or not in response
        /// </summary>
        private bool _kcellAppliedChecked;

        #endregion

        #region constructors

        /// <summary>
        ///     Creates a new instance of the <see cref="KcellCalData"/> class.
        /// </summary>
        /// <param name="instrumentService">instrument that will be calibrated</param>
        /// <param name="testService">test service</param>
        /// <param name="analysisFile">the combined result file created with all of the new analysis</param>
        public KcellCalData(IDSCInstrument instrumentService, ITestService testService, ResultsFile analysisFile) : 
            base(instrumentService, testService, analysisFile, CalibrationTypes.KCell)
        {
            // from the file get the input analysis data
            ScalarBucket bucket = analysisFile.ScalarPool.MainBucket;
            // The "TempCalRows" entry of MetadataEx must hold exactly this dictionary type,
            // because the "as" cast yields null for anything else and the Count call below
            // dereferences the result.
            KCellInputAnalysis = analysisFile.MetadataEx["TempCalRows"] as Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>>;

            // if there are more than one standards
            if (KCellInputAnalysis.Count > 1)
            {
                // if there is a constant standard then we want to apply that case by default since it is more accurate
                if (KCellInputAnalysis.ContainsKey(DefaultStandardsEnum.TZeroConstantKCell))
                {
                    // When the constant standard is present, every row of every other standard is
                    // unapplied. The constant standard's own rows keep whatever ApplyKCell value
                    // they were stored with.
                    foreach (var nonConstantStandard in KCellInputAnalysis.Keys)
                    {
                        // Only keys other than TZeroConstantKCell reach the inner loop.
                        if (nonConstantStandard != DefaultStandardsEnum.TZeroConstantKCell)
                        {
                            foreach (var kCellAnalysis in KCellInputAnalysis[nonConstantStandard])
                            {
                                kCellAnalysis.ApplyKCell = false;
                            }
                        }
                    }
                }
                // if there is a not constant standard then we want to first one by default instead of the rest
                else
                {
                    // Without the constant standard, the rows of the first key, as the dictionary
                    // enumerates it, keep their ApplyKCell values and every later key's rows are
                    // unapplied.
                    foreach (var standard in KCellInputAnalysis.Keys)
                    {
                        // Keys.FirstOrDefault() is evaluated on each pass but always gives the
                        // same key, because the loop changes only rows and never keys. With more
                        // than one key it never falls back to a default value.
                        if (standard != KCellInputAnalysis.Keys.FirstOrDefault())
                        {
                            foreach (var kCellAnalysis in KCellInputAnalysis[standard])
                            {
                                kCellAnalysis.ApplyKCell = false;
                            }
                        }
                    }
                }
            }

            // create new instance of the instrument response
            InstrumentResponse = new DSCCmdGetCellConstantCalibrationResponse();

            // collect all rows and check whether any of them is applied
            List<TempCalKCellAnalysis> analysisList = new List<TempCalKCellAnalysis>();
            // Flattening in key order makes the first element of analysisList the first row of the
            // first key. That row supplies SelectedStandard below.
            foreach (var standard in KCellInputAnalysis.Keys)
                analysisList.AddRange(KCellInputAnalysis[standard]);
            // The flag must be set before FillResponseWithAverageApplied, which returns at once
            // when it is false. In that case the new response keeps its default entries.
            if (analysisList.Any(x => x.ApplyKCell))
            {
                // The flag is set only when at least one row is still applied after the defaulting
                // above.
                KcellAppliedChecked = true;
            }

            // This takes the first row's standard whether or not that row is applied. For example,
            // if an unapplied non-constant key is enumerated before TZeroConstantKCell, the
            // selected standard is that non-constant one.
            SelectedStandard = analysisList.FirstOrDefault().Standard;

            // Hooking runs after the default ApplyKCell changes, so those changes never reached
            // AnalysisOnPropertyChanged and its unapply rules.
            HookUpPropertyChangeForAnalysis();

            // The returned list is discarded here. Only the side effect on InstrumentResponse's
            // KcellEntry and AdditionalEntries matters.
            FillResponseWithAverageApplied();

            // create dictionary dependencies
            Dependencies = new Dictionary<CalibrationTypes, Guid>
            {
                {
                    SelectedHeatFlowType != MercuryHeatFlowType.T1 ? CalibrationTypes.TZero : CalibrationTypes.T1, 
                    new Guid(bucket[ThermalScalarIds.TZereoCalId].GetString())
                }
            };

            // read in the procedure guid if one was not set already
            Guid guidToUse = Guid.Empty;
            // The procedure GUID is read from the string Metadata, not MetadataEx. If the key is
            // missing or TryParse fails, guidToUse stays Guid.Empty.
            if (analysisFile.Metadata.ContainsKey("procedureGUID"))
            {
                Guid.TryParse(analysisFile.Metadata["procedureGUID"], out guidToUse);
            }

            //set the guid
            if (InstrumentResponse != null)
            {
                // An empty or unparsable procedure GUID is replaced by a freshly generated one, so
                // the response is never given Guid.Empty here.
                InstrumentResponse.GUID = guidToUse != Guid.Empty ? guidToUse : Guid.NewGuid();
            }

        }

        /// <summary>
        ///     Creates a new instance of the <see cref="KcellCalData"/> class.
        /// </summary>
        /// <param name="instrumentService">instrument that will be calibrated</param>
        /// <param name="testService">test service</param>
        public KcellCalData(IDSCInstrument instrumentService, ITestService testService) :
            base(instrumentService, testService)
        {

        }

        /// <summary>
        ///     Creates a new instance of the <see cref="KcellCalData"/> class. Response Lookup
        /// </summary>
        /// <param name="triosInstrument">the Trios Instrument</param>
        /// <param name="instrumentResponse">the DSCCmdGetCellConstantCalibrationResponse instrument response</param>
        public KcellCalData(TriosMercuryDSCInstrument triosInstrument,
            IMercuryCalibration instrumentResponse) :
            base((IDSCInstrument)triosInstrument.TheMercuryInstrument, instrumentResponse)
        {
            // cast response as needed
            var response = instrumentResponse as DSCCmdGetCellConstantCalibrationResponse;

            // The response-lookup constructor builds a dictionary with at most one key, Unknown,
            // holding one row made from the response's stored KcellEntry. If the response is not a
            // cell-constant response, the dictionary stays empty.
            var kCellInputAnalysis = new Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>>();
            if (response != null)
            {
                // The standard is Unknown, named from Resources.Unknown, with both numeric
                // arguments zero.
                var standard = new MercuryTemperatureKCellStandard(DefaultStandardsEnum.Unknown, 
                    Resources.Unknown, 0, 0);

                // The row's KCellMeasured values are the stored cell constants for T4P, T4 and T1.
                // OnsetSlope and ApplyKCell are left as TempCalKCellAnalysis initializes them.
                var kCellAnalysis = new TempCalKCellAnalysis
                {
                    KCellMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>
                    {
                        {
                            MercuryHeatFlowType.T4P, 
                            new FloatPropertyChangeWrapper {Float = response.KcellEntry.KCellT4P}
                        },
                        {
                            MercuryHeatFlowType.T4, 
                            new FloatPropertyChangeWrapper {Float = response.KcellEntry.KCellT4}
                        },
                        {
                            MercuryHeatFlowType.T1, 
                            new FloatPropertyChangeWrapper {Float = response.KcellEntry.KCellT1}
                        }
                    },
                    Standard = standard
                };
                // The dictionary was created just above and is still empty, so the Add branch is
                // the one taken.
                if (kCellInputAnalysis.ContainsKey(standard.Standard))
                    kCellInputAnalysis[standard.Standard].Add(kCellAnalysis);
                else
                    kCellInputAnalysis.Add(standard.Standard,
                        new List<TempCalKCellAnalysis> { kCellAnalysis });
            }

            // No property-change handlers are hooked in this constructor, so toggling rows does
            // not reach AnalysisOnPropertyChanged.
            KCellInputAnalysis = kCellInputAnalysis;

            // This is a new Unknown instance, separate from the one stored inside the row.
            SelectedStandard = new MercuryTemperatureKCellStandard(DefaultStandardsEnum.Unknown,
                Resources.Unknown, 0, 0);
        }

        /// <summary>
        ///     Creates a new instance of the <see cref="KcellCalData"/> class.
        /// </summary>
        public KcellCalData()
        {
        }

        #endregion

        #region Public Members

        /// <summary>
        ///     KCell response to be saved
        /// </summary>
        public Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>> KCellInputAnalysis
        {
            // Returns the live dictionary, so callers that edit its lists change this object's
            // data directly.
            get => _kCellInputAnalysis;
            set
            {
                // The setter only swaps the reference and raises the notification. Rows in a newly
                // assigned dictionary are not hooked to AnalysisOnPropertyChanged.
                _kCellInputAnalysis = value;
                RaisePropertyChanged("KCellInputAnalysis");
            }
        }

        /// <summary>
        ///     Selected known KCell standard
        /// </summary>
        public MercuryTemperatureKCellStandard SelectedStandard
        {
            get => _selectedStandard;
            set
            {
                // No check is made against the dictionary keys. AnalysisOnPropertyChanged uses
                // this value to decide which standard's rows may stay applied.
                _selectedStandard = value;
                RaisePropertyChanged("SelectedStandard");
            }
        }

        /// <summary>
        /// Set to true by the analysis-file constructor and by AnalysisOnPropertyChanged, and
        /// copied by CopyFrom. Unapplying every row never sets it back to false.
        /// </summary>
        public bool KcellAppliedChecked
        {
            get => _kcellAppliedChecked;
            set
            {
                _kcellAppliedChecked = value;
                RaisePropertyChanged("KcellAppliedChecked");
            }
        }

        #endregion

        /// <summary>
        ///     Fills the instrument response with averaged applied tempCalAnalysis
        /// </summary>
        public List<TempCalKCellAnalysis> FillResponseWithAverageApplied()
        {
            // A false flag returns null, which callers can tell apart from the empty list returned
            // when KCellInputAnalysis is null.
            switch (KcellAppliedChecked)
            {
                case false:
                    return null;
                default:
                {
                    var tempCalBases = new List<TempCalKCellAnalysis>();

                    // if there are existing points in the response
                    if (KCellInputAnalysis != null)
                    {
                        // cast response as needed
                        var response = InstrumentResponse as DSCCmdGetCellConstantCalibrationResponse;
                        // Null is also returned when InstrumentResponse is not a cell-constant
                        // response. In that case AdditionalEntries is left untouched.
                        if (response == null)
                            return null;

                        // creates the initial point from the first applied standard
                        response.AdditionalEntries = new List<KCellPoint>();
                        // KcellEntry is overwritten with the averages of the first standard that
                        // has any applied row. The TempCalKCellAnalysis returned by the helper is
                        // not used here.
                        SingleKcellImplementation(response);

                        // The loop covers every standard, including the one just written to
                        // KcellEntry. So the first AdditionalEntries point always repeats the
                        // KcellEntry averages, and later points follow in key order.
                        foreach (var standard in KCellInputAnalysis.Keys)
                        {
                            // Where is lazy, so Count() and the foreach below each run the filter
                            // again over the list.
                            var inputAnalysisList =
                                KCellInputAnalysis[standard].Where(x => x.ApplyKCell);

                            if (inputAnalysisList.Count() != 0)
                            {
                                float kCellT4P = 0;
                                float kCellT4 = 0;
                                float kCellT1 = 0;
                                float slopeT4P = 0;
                                float slopeT4 = 0;
                                float slopeT1 = 0;
                                int count = 0;
                                // KnownMeltTemp and the back-conversion below come from the first
                                // applied row's standard only, although each row's own
                                // UserEnthalpy goes into the averages.
                                var standardSelected = inputAnalysisList.FirstOrDefault().Standard;

                                //create average structure to add
                                foreach (var analysis in inputAnalysisList)
                                {
                                    // The Where filter already admits only applied rows, so count
                                    // equals the number of rows in inputAnalysisList.
                                    if (analysis.ApplyKCell)
                                    {
                                        // Each row contributes its own cell constant, enthalpy
                                        // divided by measured value. For example, with enthalpy 30
                                        // and measured 25 and 30, the terms are 1.2 and 1.0,
                                        // giving an average of 1.1.
                                        kCellT4P += analysis.Standard.UserEnthalpy /
                                                    analysis.KCellMeasured[MercuryHeatFlowType.T4P].Float;
                                        kCellT4 += analysis.Standard.UserEnthalpy /
                                                   analysis.KCellMeasured[MercuryHeatFlowType.T4].Float;
                                        kCellT1 += analysis.Standard.UserEnthalpy /
                                                   analysis.KCellMeasured[MercuryHeatFlowType.T1].Float;

                                        // Onset slopes are plain sums of the measured values and
                                        // are averaged without any division by enthalpy.
                                        slopeT4P +=
                                            analysis.OnsetSlope[MercuryHeatFlowType.T4P].Float;
                                        slopeT4 +=
                                            analysis.OnsetSlope[MercuryHeatFlowType.T4].Float;
                                        slopeT1 += analysis.OnsetSlope[MercuryHeatFlowType.T1].Float;
                                        count++;
                                    }
                                }

                                // The averaged point is the mean of per-row ratios, not enthalpy
                                // divided by the mean measured value. Slopes are simple means over
                                // the same count.
                                var kCellPoint = new KCellPoint
                                {
                                    KcellT4P = (kCellT4P / count),
                                    KcellT4 = (kCellT4 / count),
                                    KcellT1 = (kCellT1 / count),
                                    KnownMeltTemp = standardSelected.UserTemperature,
                                    OnsetSlopeT4P = (slopeT4P / count),
                                    OnsetSlopeT4 = (slopeT4 / count),
                                    OnsetSlopeT1 = (slopeT1 / count)
                                };

                                //add new point to the first point
                                response.AdditionalEntries.Add(kCellPoint);

                                // The returned row converts the averaged constant back into an
                                // equivalent measured value. With the numbers above, 30 / 1.1 is
                                // about 27.27, which differs from the mean of 25 and 30, 27.5.
                                tempCalBases.Add(new TempCalKCellAnalysis
                                {
                                    KCellMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>
                                    {
                                        {
                                            MercuryHeatFlowType.T4P, new FloatPropertyChangeWrapper
                                            {
                                                Float = standardSelected.UserEnthalpy / kCellPoint.KcellT4P
                                            }
                                        },
                                        {
                                            MercuryHeatFlowType.T4, new FloatPropertyChangeWrapper
                                            {
                                                Float = standardSelected.UserEnthalpy / kCellPoint.KcellT4
                                            }
                                        },
                                        {
                                            MercuryHeatFlowType.T1, new FloatPropertyChangeWrapper
                                            {
                                                Float = standardSelected.UserEnthalpy / kCellPoint.KcellT1
                                            }
                                        }
                                    },
                                    OnsetSlope = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>
                                    {
                                        {
                                            MercuryHeatFlowType.T4P, new FloatPropertyChangeWrapper
                                            {
                                                Float = kCellPoint.OnsetSlopeT4P
                                            }
                                        },
                                        {
                                            MercuryHeatFlowType.T4, new FloatPropertyChangeWrapper
                                            {
                                                Float = kCellPoint.OnsetSlopeT4
                                            }
                                        },
                                        {
                                            MercuryHeatFlowType.T1, new FloatPropertyChangeWrapper
                                            {
                                                Float = kCellPoint.OnsetSlopeT1
                                            }
                                        }
                                    },
                                    Standard = standardSelected,
                                    ApplyKCell = true
                                });
                            }
                        }
                    }

                    // The list holds one row per standard with applied rows, in the same order as
                    // AdditionalEntries. It is empty when KCellInputAnalysis is null.
                    return tempCalBases;
                }
            }
        }

        /// <summary>
        /// Averages the applied rows of the first standard that has any applied row. It writes the
        /// result into response.KcellEntry and returns that average as a single applied row.
        /// </summary>
        private TempCalKCellAnalysis SingleKcellImplementation(
            DSCCmdGetCellConstantCalibrationResponse response)
        {
            float kCellT4P = 0;
            float kCellT4 = 0;
            float kCellT1 = 0;
            float slopeT4P = 0;
            float slopeT4 = 0;
            float slopeT1 = 0;
            int count = 0;
            // The first key, in dictionary enumeration order, whose list contains at least one
            // applied row.
            var mercuryStandard = KCellInputAnalysis.FirstOrDefault(x => x.Value.Any(apply => apply.ApplyKCell));
            // Unapplied rows of this standard are skipped by the check below, so count is the
            // number of applied rows.
            foreach (var analysis in KCellInputAnalysis[mercuryStandard.Key])
            {
                if (analysis.ApplyKCell)
                {
                    kCellT4P += analysis.Standard.UserEnthalpy / analysis.KCellMeasured[MercuryHeatFlowType.T4P].Float;
                    kCellT4 += analysis.Standard.UserEnthalpy / analysis.KCellMeasured[MercuryHeatFlowType.T4].Float;
                    kCellT1 += analysis.Standard.UserEnthalpy / analysis.KCellMeasured[MercuryHeatFlowType.T1].Float;
                    slopeT4P += analysis.OnsetSlope[MercuryHeatFlowType.T4P].Float;
                    slopeT4 += analysis.OnsetSlope[MercuryHeatFlowType.T4].Float;
                    slopeT1 += analysis.OnsetSlope[MercuryHeatFlowType.T1].Float;
                    count++;
                }
            }

            // Example: two applied rows with constants 1.2 and 1.0 give KCellT4P = 2.2 / 2 = 1.1.
            // T4 and T1 are averaged the same way from their own measured values.
            response.KcellEntry.KCellT4P = (kCellT4P / count);
            response.KcellEntry.KCellT4 = (kCellT4 / count);
            response.KcellEntry.KCellT1 = (kCellT1 / count);
            // The melt temperature comes from the first row of this standard whether or not it is
            // applied, unlike the averages, which use applied rows only.
            response.KcellEntry.KnownMeltTemp = KCellInputAnalysis[mercuryStandard.Key].FirstOrDefault().Standard.UserTemperature;
            response.KcellEntry.OnsetSlopeT4P = (slopeT4P / count);
            response.KcellEntry.OnsetSlopeT4 = (slopeT4 / count);
            response.KcellEntry.OnsetSlopeT1 = (slopeT1 / count);

            // The returned row mirrors KcellEntry. Its measured values are the first row's
            // enthalpy divided by each averaged constant, and its onset slopes are the averaged
            // slopes.
            return new TempCalKCellAnalysis
            {
                KCellMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>
                {
                    {
                        MercuryHeatFlowType.T4P, new FloatPropertyChangeWrapper
                        {
                            Float = KCellInputAnalysis[mercuryStandard.Key].FirstOrDefault().Standard
                                .UserEnthalpy / response.KcellEntry.KCellT4P
                        }
                    },
                    {
                        MercuryHeatFlowType.T4, new FloatPropertyChangeWrapper
                        {
                            Float = KCellInputAnalysis[mercuryStandard.Key].FirstOrDefault().Standard
                                .UserEnthalpy / response.KcellEntry.KCellT4
                        }
                    },
                    {
                        MercuryHeatFlowType.T1, new FloatPropertyChangeWrapper
                        {
                            Float = KCellInputAnalysis[mercuryStandard.Key].FirstOrDefault().Standard
                                .UserEnthalpy / response.KcellEntry.KCellT1
                        }
                    }
                },
                OnsetSlope = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>
                {
                    {
                        MercuryHeatFlowType.T4P, new FloatPropertyChangeWrapper
                        {
                            Float = response.KcellEntry.OnsetSlopeT4P
                        }
                    },
                    {
                        MercuryHeatFlowType.T4, new FloatPropertyChangeWrapper
                        {
                            Float = response.KcellEntry.OnsetSlopeT4
                        }
                    },
                    {
                        MercuryHeatFlowType.T1, new FloatPropertyChangeWrapper
                        {
                            Float = response.KcellEntry.OnsetSlopeT1
                        }
                    }
                },
                Standard = KCellInputAnalysis[mercuryStandard.Key].FirstOrDefault().Standard,
                ApplyKCell = true
            };
        }

        /// <summary>
        ///     Hook the property change for each cal analysis
        /// </summary>
        private void HookUpPropertyChangeForAnalysis()
        {
            // Every row of every standard is subscribed once per call. Only the analysis-file
            // constructor calls this, and Dispose removes the subscriptions.
            foreach (var standard in KCellInputAnalysis.Keys)
            {
                foreach (var calAnalysis in KCellInputAnalysis[standard])
                {
                    // A second call would add a second subscription, and the handler would then
                    // run twice for each change.
                    calAnalysis.PropertyChanged += AnalysisOnPropertyChanged;
                }
            }
        }

        /// <summary>
        ///     Inner on property change when a cal analysis has property change triggered by the UI
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="propertyChangedEventArgs">event args</param>
        private void AnalysisOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Senders that are not analysis rows are ignored.
            var calAnalysis = sender as TempCalKCellAnalysis;
            if (calAnalysis == null)
                return;

            // Only ApplyKCell changes matter. Other row properties, such as ApplyTempOffset, pass
            // through without effect.
            if (propertyChangedEventArgs.PropertyName == "ApplyKCell")
            {
                if (calAnalysis.ApplyKCell)
                {
                    // Engineer level or above moves the selected standard to that of the row just
                    // applied. Lower levels keep the current selection, but applying any row still
                    // sets the flag.
                    if (_testService.ApplicationService.UserLevel >= UserLevel.Engineer)
                        // power user or admin
                        SelectedStandard = calAnalysis.Standard;

                    KcellAppliedChecked = true;
                }

                // Operator level and below leave here, so their toggles never unapply other rows.
                // For higher levels, unapplying a row also runs the loop below.
                if (_testService.ApplicationService.UserLevel <= UserLevel.Operator)
                    // standard users can't change anything after baseline they only have wizard
                    return;

                // Rows of every standard other than the selected one are unapplied. Inside the
                // selected standard, rows change only when it is TZeroConstantKCell. Each unapply
                // re-enters this handler, provided the row raises PropertyChanged for it. The
                // re-entry skips the block above and changes only rows that are still applied, so
                // the recursion ends.
                foreach (var standard in KCellInputAnalysis.Keys)
                {
                    if (standard == SelectedStandard.Standard)
                    {
                        if (SelectedStandard.Standard == DefaultStandardsEnum.TZeroConstantKCell)
                        {
                            // Rows of the constant standard are grouped by UserTemperature. Every
                            // row whose temperature differs from the selected standard's is turned
                            // off, so applied rows stay at one temperature.
                            var tOnSetsGrouped =
                                KCellInputAnalysis[standard].GroupBy(s => s.Standard.UserTemperature).Select(g => g.ToList()).ToList();

                            foreach (var tOnSetGroup in tOnSetsGrouped)
                            {
                                foreach (var analysis in tOnSetGroup)
                                {
                                    // Equals compares exactly. For example, with rows at 100 and
                                    // 200 and a selected temperature of 100, the applied 200 rows
                                    // are turned off and the 100 rows keep their state.
                                    if (!analysis.Standard.UserTemperature.Equals(SelectedStandard.UserTemperature) && analysis.ApplyKCell)
                                        analysis.ApplyKCell = false;
                                }
                            }
                        }
                    }
                    //not the standard
                    else
                    {
                        // Every applied row of a standard other than the selected one is turned
                        // off.
                        foreach (var analysis in KCellInputAnalysis[standard])
                        {
                            if (analysis.ApplyKCell)
                                analysis.ApplyKCell = false;
                        }
                    }
                }
            }
        }

        #region IDeepCopyableFrom implementation

        /// <summary>
        ///     Can be used to create a copy from this object
        /// </summary>
        /// <returns>returns a deep-copied instance of this object type</returns>
        public override object Clone()
        {
            // Clone locks this instance's Key while reading. CopyFrom on the new object locks that
            // object's Key, which is a separate lock.
            lock (Key)
            {
                // The parameterless constructor hooks nothing, so the clone's rows are not tracked
                // by AnalysisOnPropertyChanged.
                var clone = new KcellCalData();

                clone.CopyFrom(this);

                return clone;
            }
        }

        /// <summary>
        ///     Deep-copies all the contents of the passed object into this object
        /// </summary>
        /// <param name="o">the source object to copy from</param>
        public override void CopyFrom(object o)
        {
            lock (Key)
            {
                // Base fields are copied first, and only then is the source checked for null and
                // type.
                base.CopyFrom(o);

                CheckParameter.ForNull(o, null);

                var src = o as KcellCalData;

                CheckParameter.ForAsFailure(src, null);

                //copy from file
                var dictionary = new Dictionary<DefaultStandardsEnum,List<TempCalKCellAnalysis>>();
                // The standards are cloned. The measurement dictionaries are new, but they hold
                // the same wrapper objects as the source. A null standard or table stays null.
                SelectedStandard = (MercuryTemperatureKCellStandard)src.SelectedStandard?.Clone();
                // The flag is copied as stored and is not recomputed from the copied rows.
                KcellAppliedChecked = src.KcellAppliedChecked;
                // A null source table enumerates the empty local dictionary, so the loop is
                // skipped.
                foreach (var sourceStandardKey in (src.KCellInputAnalysis ?? dictionary).Keys)
                {
                    dictionary.Add(sourceStandardKey, new List<TempCalKCellAnalysis>());
                    foreach (var analysis in src.KCellInputAnalysis[sourceStandardKey])
                    {
                        // Each row is rebuilt through its setters, and none of the new rows is
                        // hooked to this object's handler.
                        dictionary[sourceStandardKey].Add(new TempCalKCellAnalysis
                        {
                            Standard = (MercuryTemperatureKCellStandard)analysis.Standard.Clone(),
                            TempMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>(analysis.TempMeasured),
                            KCellMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>(analysis.KCellMeasured),
                            OnsetSlope = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>(analysis.OnsetSlope),
                            ApplyTempOffset = analysis.ApplyTempOffset,
                            ApplyKCell = analysis.ApplyKCell,
                            ResultFileProcedureGuid = analysis.ResultFileProcedureGuid
                        });
                    }
                }
                // A null source table stays null here rather than becoming an empty dictionary.
                KCellInputAnalysis = src.KCellInputAnalysis == null ? null : dictionary;
            }
        }

        #endregion

        #region IVeryFastSerializable

        /// <summary>
        ///     Versioning information of this class' serialized representation.
        /// </summary>
        private short ObjectTypeId => 13579;

        /// <summary>
        /// This version is passed to both serialization helpers. FastReadContent receives the
        /// version read from the stream but does not branch on it.
        /// </summary>
        private byte Version => 1;

        /// <summary> writes the object. </summary>
        public override void FastWrite(System.IO.BinaryWriter writer, object o)
        {
            // PreWrite and PostWrite bracket the content, using this class's type id and version.
            var serializationHelper = new FastSerializationWriteHelper2(ObjectTypeId, Version, writer);
            serializationHelper.PreWrite();

            FastWriteContent(writer, o);

            serializationHelper.PostWrite();
        }

        /// <summary> Read the object and set its values. </summary>
        /// <returns> true if no errors occurred </returns>
        public override bool FastRead(System.IO.BinaryReader reader, IFastSerializationLog log, object o)
        {
            var serializationHelper = new FastSerializationReadHelper2(
                ObjectTypeId, Version, reader, log, this);

            byte thisVersion;
            int sizeOfData;

            // PreRead reports the stored version and data size. Content is read only when it
            // succeeds, and its result is what FastRead returns.
            var success = serializationHelper.PreRead(out thisVersion, out sizeOfData);

            if (success)
            {
                FastReadContent(reader, log, thisVersion, o);
                serializationHelper.PostRead();
            }

            return success;
        }

        private void FastWriteContent(System.IO.BinaryWriter writer, object o)
        {
            // The stream layout is: base content, then the standard count as an int. For each
            // standard come its enum value as an int, its row count as an int and each row's
            // FastWrite output. SelectedStandard's binary form comes last. FastReadContent reads
            // the same order, and KcellAppliedChecked is not part of the stream.
            base.FastWrite(writer, null);
            //write kcell input analysis
            writer.Write(KCellInputAnalysis.Count);
            foreach (var standard in KCellInputAnalysis.Keys)
            {
                // Each standard is written as its enum value cast to int, which FastReadContent
                // casts back.
                writer.Write((int) standard);
                writer.Write(KCellInputAnalysis[standard].Count);
                foreach (var kCellAnalysis in KCellInputAnalysis[standard])
                {
                    kCellAnalysis.FastWrite(writer, null);
                }
            }

            //write selected standard
            SelectedStandard.WriteToBinary(writer);
        }

        private void FastReadContent(System.IO.BinaryReader reader, IFastSerializationLog log, byte thisVersion, object o)
        {
            base.FastRead(reader, log, o);
            //read in dictionary
            var count = reader.ReadInt32();
            // The fields are assigned directly, so no change notifications are raised, and the
            // rows read here are not hooked.
            _kCellInputAnalysis = new Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>>();
            for (int i = 0; i < count; i++)
            {
                var standard = (DefaultStandardsEnum) reader.ReadInt32();
                _kCellInputAnalysis.Add(standard, new List<TempCalKCellAnalysis>());
                var listCount = reader.ReadInt32();
                for (int k = 0; k < listCount; k++)
                {
                    var analysis = new TempCalKCellAnalysis();
                    // A row whose FastRead returns false is dropped, so a list can end up shorter
                    // than listCount. Reading continues with the next row from the current stream
                    // position.
                    if (analysis.FastRead(reader, null, null))
                        _kCellInputAnalysis[standard].Add(analysis);
                }
            }

            //read in selected standard
            var selectedStandard = new MercuryTemperatureKCellStandard();
            // The selected standard is always read last as its own instance, separate from the
            // standards held by the rows.
            selectedStandard.ReadFromBinary(reader);
            _selectedStandard = selectedStandard;
        }

        #endregion

        /// <summary> Clean up of unmanaged resources </summary>
        public override void Dispose()
        {
            // The base class is disposed first. Then each row's subscription is removed, and
            // removing a handler that was never added has no effect.
            base.Dispose();

            if (KCellInputAnalysis != null)
            {
                foreach (var standard in KCellInputAnalysis.Keys)
                {
                    foreach (var row in KCellInputAnalysis[standard])
                        // event unsubscription
                        row.PropertyChanged -= AnalysisOnPropertyChanged;
                }

                // Clear empties the dictionary instance itself, so any other holder of the same
                // reference sees it empty. Clones made through CopyFrom hold their own dictionary
                // and are unaffected.
                KCellInputAnalysis.Clear();
            }
        }
    }
}

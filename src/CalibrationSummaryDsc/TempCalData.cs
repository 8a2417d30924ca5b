/*
 * Holds a DSC temperature calibration as lists of measured runs grouped by standard, plus an
 * instrument response whose offset table is built by averaging the applied runs. Three
 * constructors fill the grouped runs: from a results file's metadata, from an instrument
 * temperature response, or not at all when reviewing dependent calibrations.
 * FillResponseWithAverageApplied rebuilds the response's table from those runs, handing the CUSTOM
 * group to AverageCustomStandards, which regroups it by user temperature. CopyFrom and Clone copy
 * under a lock on Key. FastWrite and FastRead write and read the base data first, then the grouped
 * runs in the same layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.Mercury.General.CalibrationSummary;
using CalroVex.MercuryCommonTestService;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentSupport;
using CalroVex.ThermalCommon;
using CalroVex.ThermalResources.Properties;
using CalroVex.AppCommonContainer;

namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationSummaryDsc
{
   public class TempCalData : DscCalData, ITempCalData
   {
      #region Members

      #region Private Variables

      /// <summary>
      /// Backing field for the grouped runs. It stays null after the parameterless constructor, and
      /// can be null after the results-file constructor.
      /// </summary>
      private Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>> _temperatureKCellInputAnalysis;

      #endregion

      #endregion

      #region Constructor
      /// <summary>
      /// Constructor that also sets the CalibrationType to Temperature calibration.
      /// </summary>
      public TempCalData(IDSCInstrument instrumentService, ITestService testService, ResultsFile analysisFile)
         : base(instrumentService, testService, analysisFile, CalibrationTypes.TempTransform)
      {
         // The "as" cast yields null when the metadata entry holds any other type. In that case
         // FillResponseWithAverageApplied returns an empty list and leaves the table untouched.
         TemperatureKCellInputAnalysis = analysisFile.MetadataEx["TempCalRows"] as Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>>;

         // Must be created before the averaging call. FillResponseWithAverageApplied returns null
         // without filling anything when InstrumentResponse is not this response type.
         InstrumentResponse = new DSCCmdGetTemperatureCalibrationResponse();

         //Calc the average temps from KCellData
         FillResponseWithAverageApplied(SelectedHeatFlowType);
         // The dependency key follows the selected heat flow: T1 maps to the T1 calibration, and
         // any other value maps to TZero. Its guid is parsed from the calibration-id scalar, and
         // the Guid string constructor throws FormatException if that text is not a guid.
         var mainBucket = analysisFile.ScalarPool.MainBucket;

         //Since Temp can not be NA, We need to make sure we have these guid stuff saved, so calibration reset will work correctly.
         Dependencies = new Dictionary<CalibrationTypes, Guid>
         {
            {
               SelectedHeatFlowType == MercuryHeatFlowType.T1 ? CalibrationTypes.T1 : CalibrationTypes.TZero,
               new Guid(mainBucket[ThermalScalarIds.TZereoCalId].GetString())
            }
         };
         // If the "procedureGUID" entry is missing, does not parse, or parses to Guid.Empty, the
         // response gets a freshly generated guid instead.
         var guid = Guid.Empty;

         if (analysisFile.Metadata.ContainsKey("procedureGUID"))
            Guid.TryParse(analysisFile.Metadata["procedureGUID"], out guid);
         InstrumentResponse.GUID = guid != Guid.Empty ? guid : Guid.NewGuid();
      }

      /// <summary>
      /// Constructor used for dep cal review before running procedure
      /// </summary>
      public TempCalData(IDSCInstrument instrumentService, ITestService testService) : base(instrumentService, testService)
      {

      }

      /// <summary>
      /// TempCalData from a DSCCmdGetTemperatureCalibrationResponse
      /// </summary>
      public TempCalData(TriosMercuryDSCInstrument triosInstrument, IMercuryCalibration instrumentResponse)
         : base((IDSCInstrument)triosInstrument.TheMercuryInstrument, instrumentResponse)
      {
         // Any response that is not a temperature response leaves the instance with an empty,
         // non-null table.
         if (!(instrumentResponse is DSCCmdGetTemperatureCalibrationResponse tempResponse))
         {
            //KcellInput table is based on an xml file not an instrument response so is not needed for Review
            TemperatureKCellInputAnalysis = new Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>>();
            return;
         }

         var analysisByStandard = new Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>>();
         // Each row of the instrument's table becomes one run. Its Correct value identifies the
         // standard and its Measured value becomes the run's temperature.
         foreach (var s in tempResponse.TemperatureTableList)
         {

            //for each standard in temperatureComboLists, find an instrumentitembase to construct a calkcell analysis with
            var defaultStandard = triosInstrument.DefaultTemperatureKCellStandards
                  .FirstOrDefault(x => x.DefaultTemperature == s.Correct);
            // A default standard matches only when its temperature equals the row's Correct value
            // exactly as a float. An unmatched row becomes a CUSTOM standard named Unknown, with
            // the row's temperature and an enthalpy of 0.
            var standard = defaultStandard == null
               ? new MercuryTemperatureKCellStandard(DefaultStandardsEnum.CUSTOM,
                  Resources.Unknown, s.Correct, 0f)
               : new MercuryTemperatureKCellStandard(defaultStandard.Standard, defaultStandard.UserName,
                  defaultStandard.DefaultTemperature, defaultStandard.DefaultEnthalpy);
            // The measured value is stored only under the instrument's current heat flow type.
            // OnsetSlope is not set here.
            var calKCellTemp = new TempCalKCellAnalysis
            {
               TempMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>
                  {
                     {
                        ((IDSCInstrument)triosInstrument.TheMercuryInstrument).DscCortex.HeatFlowType,
                        new FloatPropertyChangeWrapper {Float = s.Measured}
                     }
                  },

               Standard = standard
            };
            // Rows that resolve to the same standard share one list, and every unmatched row lands
            // under CUSTOM. For example, three rows that match no default standard give a single
            // CUSTOM entry holding three runs.
            if (analysisByStandard.ContainsKey(standard.Standard))
            {
               analysisByStandard[standard.Standard].Add(calKCellTemp);
            }
            else
            {
               analysisByStandard.Add(standard.Standard, new List<TempCalKCellAnalysis>() { calKCellTemp });
            }
         }


         TemperatureKCellInputAnalysis = analysisByStandard;
      }

      /// <summary>
      /// Used by Clone. The table stays null until CopyFrom assigns it.
      /// </summary>
      public TempCalData()
      {
      }

      #endregion
      #region Properties

      public Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>> TemperatureKCellInputAnalysis
      {
         get
         {
            return _temperatureKCellInputAnalysis;
         }
         set
         {
            _temperatureKCellInputAnalysis = value;
            // Assigning through the property raises change notification. FastReadContent writes
            // the field directly and raises none.
            RaisePropertyChanged("TemperatureKCellInputAnalysis");
         }
      }

      #endregion

      #region DepCal App calls - Don't Remove

      /// <summary>
      /// Fills the Command's response (TempCalData.InstrumentResponse) with the currently stored average(s)
      /// </summary>
      /// <param name="heatFlow">Heat Flow Signal for Temp Calc.</param>
      /// <returns></returns>
      public List<TempCalKCellAnalysis> FillResponseWithAverageApplied(MercuryHeatFlowType heatFlow)
      {

         // Returns an empty list when there is no table, and null when the response is the wrong
         // type. Otherwise it returns one averaged run per standard that has at least one applied
         // run.
         var tempTables = TemperatureKCellInputAnalysis;
         var outputList = new List<TempCalKCellAnalysis>();
         if (tempTables != null)
         {
            var response = InstrumentResponse as DSCCmdGetTemperatureCalibrationResponse;
            if (response == null)
               return null;
            //reset the output table
            response.TemperatureTableList = new List<DSCTemperatureOffsetTable>();

            //loop every inputtemp
            foreach (var item in tempTables.Keys)
            {
               //if custom, we need to average custom temps here. otherwise we combine based on NON custom keys.
               if (item == DefaultStandardsEnum.CUSTOM)
               {
                  //Handle Custom
                  AverageCustomStandards(tempTables, ref outputList, ref response, heatFlow);

               }
               else
               {
                  //here we take all of the runs (of 1 specific standard) and avg the temp and onsetslope
                  float tempSum = 0f;
                  float onsetSum = 0f;
                  var appliedCount = 0;
                  // Every applied run must have an entry for heatFlow in both TempMeasured and
                  // OnsetSlope. A missing key makes the dictionary indexer throw
                  // KeyNotFoundException.
                  foreach (var temp in tempTables[item])
                  {
                     //we only average the applied ones
                     if (temp.ApplyTempOffset)
                     {
                        tempSum += temp.TempMeasured[heatFlow].Float;
                        onsetSum += temp.OnsetSlope[heatFlow].Float;
                        appliedCount++;

                     }

                  }

                  float avg = 0f;
                  float avgOnset = 0f;
                  if (appliedCount != 0)
                  {
                     // Example: applied runs measuring 156.5 and 156.7, plus one run that is not
                     // applied, give a count of 2 and an average of 156.6.
                     avg = tempSum / appliedCount;
                     avgOnset = onsetSum / appliedCount;
                  }


                  //construct the table
                  var tempTable = new DSCTemperatureOffsetTable
                  {
                     Correct = tempTables[item][0].Standard.UserTemperature,
                     Measured = float.IsNaN(avg) ? tempTables[item][0].Standard.UserTemperature : avg,

                  };
                  // A standard with no applied runs adds no row and no output entry. As a result,
                  // the row count only covers standards that contributed data.
                  if (appliedCount != 0)
                  {
                     response.TemperatureTableList.Add(tempTable);
                     outputList.Add(new TempCalKCellAnalysis
                     {
                        TempMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>
                        {
                           {
                              heatFlow, new FloatPropertyChangeWrapper {Float = avg}
                           }
                        },
                        OnsetSlope = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>
                        {
                           {
                              heatFlow, new FloatPropertyChangeWrapper {Float = avgOnset}
                           }
                        },
                        Standard = tempTables[item][0].Standard,
                        ApplyTempOffset = true
                     });
                  }
               }

            }



            // Counts every row added, including the custom rows appended by
            // AverageCustomStandards. Row order follows the order in which the dictionary
            // enumerates its keys.
            response.NumberOfPoints = (uint)response.TemperatureTableList.Count;
            RaisePropertyChanged("InstrumentResponse");
         }
         return outputList;
      }

      private void AverageCustomStandards(Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>> tempList,
         ref List<TempCalKCellAnalysis> outputList, ref DSCCmdGetTemperatureCalibrationResponse response,
         MercuryHeatFlowType heatFlow)
      {
         // Reached only while enumerating the CUSTOM key, so the lookup always finds a list.
         var customList = tempList.FirstOrDefault(x => x.Key == DefaultStandardsEnum.CUSTOM).Value;

         //Note- this gets all like-temps and averages them, but does not account for diff heat types or variances
         var newStandards = customList.GroupBy(s => s.Standard.UserTemperature).Select(g => g.ToList()).ToList();
         //average newStandards temp 
         foreach (var item in newStandards.ToList())
         {
            //here we take all of the runs (of 1 specific standard) and avg the temp and TC
            float tempSum = 0f;
            var appliedCount = 0;

            // Only temperature is averaged for custom groups. Their output entries carry no
            // OnsetSlope, unlike the default-standard path.
            foreach (var temp in item)
            {
               //we only average the applied ones
               if (temp.ApplyTempOffset)
               {
                  tempSum += temp.TempMeasured[heatFlow].Float;
                  appliedCount++;
               }
            }

            float avg = 0f;
            if (appliedCount != 0)
            {
               avg = tempSum / appliedCount;
            }
            //construct the table
            var tempTable = new DSCTemperatureOffsetTable
            {
               Correct = item[0].Standard.UserTemperature,
               Measured = float.IsNaN(avg) ? item[0].Standard.UserTemperature : avg,
            };
            // As in the default-standard path, a group with no applied runs contributes nothing.
            // The rows are appended after any already added for earlier keys.
            if (appliedCount != 0)
            {
               response.TemperatureTableList.Add(tempTable);
               outputList.Add(new TempCalKCellAnalysis
               {
                  TempMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>
                  {
                     {
                        heatFlow, new FloatPropertyChangeWrapper {Float = avg}
                     }
                  },
                  Standard = item[0].Standard,
                  ApplyTempOffset = true
               });
            }
         }

      }

      #endregion
      #region Clone

      /// <summary>
      /// Creates a deep copy of this object.
      /// </summary>
      public override object Clone()
      {
         // Builds an empty instance and lets CopyFrom fill it while holding the same lock on Key.
         lock (Key)
         {
            var obj = new TempCalData();
            obj.CopyFrom(this);
            return obj;
         }
      }

      #endregion
      #region Deep Copy

      /// <summary>
      /// Creates a deep copy of the specified object.
      /// </summary>
      public override void CopyFrom(object o)
      {
         lock (Key)
         {
            // Base data is copied before the argument is checked for null and for the correct
            // type.
            base.CopyFrom(o);
            CheckParameter.ForNull(o);
            var original = o as TempCalData;
            CheckParameter.ForAsFailure(original);

            // Builds new lists and cloned standards, so edits to the copy's lists do not change
            // the original's. A null input table stays null in the copy.
            var tempList = new Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>>();
            // When the source table is null, the empty local dictionary is enumerated, so the loop
            // does nothing.
            foreach (var key in (original.TemperatureKCellInputAnalysis ?? tempList).Keys)
            {
               tempList.Add(key, new List<TempCalKCellAnalysis>());

               foreach (var ana in original.TemperatureKCellInputAnalysis[key])
               {
                  // Each run is rebuilt with a cloned standard and new dictionaries. Dictionary
                  // entries are copied as they stand, so each source run must have non-null
                  // TempMeasured, KCellMeasured and OnsetSlope.
                  tempList[key].Add(new TempCalKCellAnalysis
                  {
                     Standard = (MercuryTemperatureKCellStandard)ana.Standard.Clone(),
                     TempMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>(ana.TempMeasured),
                     KCellMeasured = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>(ana.KCellMeasured),
                     OnsetSlope = new Dictionary<MercuryHeatFlowType, FloatPropertyChangeWrapper>(ana.OnsetSlope),
                     ApplyTempOffset = ana.ApplyTempOffset,
                     ApplyKCell = ana.ApplyKCell,
                     ResultFileProcedureGuid = ana.ResultFileProcedureGuid
                  });
               }
            }
            // A null source table stays null in the copy rather than becoming an empty dictionary.
            TemperatureKCellInputAnalysis = original.TemperatureKCellInputAnalysis == null ? null : tempList;

         }
      }

      #endregion
      #region FastSerialization

      /// <summary>
      /// The writer and reader helpers both use this type id and version, so they must match on
      /// both sides.
      /// </summary>
      private short ObjectTypeId => 13580;

      private byte Version => 1;

      public override void FastWrite(BinaryWriter writer, object o = null)
      {
         // Content is written between PreWrite and PostWrite, which the read side mirrors with
         // PreRead and PostRead.
         var helper = new FastSerializationWriteHelper2(ObjectTypeId, Version, writer);
         helper.PreWrite();

         FastWriteContent(writer, o);

         helper.PostWrite();
      }

      public override bool FastRead(BinaryReader reader, IFastSerializationLog log = null, object o = null)
      {
         var helper = new FastSerializationReadHelper2(ObjectTypeId, Version, reader, log, this);

         byte thisVersion;
         int objLength;
         // When PreRead returns false, no content is read and the table keeps its previous value.
         var result = helper.PreRead(out thisVersion, out objLength);
         if (result)
         {
            FastReadContent(reader, log, thisVersion, o);
            helper.PostRead();
         }
         return result;
      }

      private void FastWriteContent(BinaryWriter writer, object o = null)
      {
         // Layout after the base data: an int count of keys, then for each key its int value, an
         // int run count and each run's own serialized form. The table must be non-null here.
         base.FastWrite(writer, null);
         //write all the elements
         writer.Write(TemperatureKCellInputAnalysis.Count);
         foreach (var key in TemperatureKCellInputAnalysis.Keys)
         {
            writer.Write((int)key);
            writer.Write(TemperatureKCellInputAnalysis[key].Count);
            foreach (var analysis in TemperatureKCellInputAnalysis[key])
            {
               analysis.FastWrite(writer, null);
            }
         }
      }

      private void FastReadContent(BinaryReader reader, IFastSerializationLog log, byte thisVersion, object o = null)
      {
         base.FastRead(reader, log, o);
         var count = reader.ReadInt32();
         // Replaces the table through the field, so no change notification is raised for the newly
         // read data.
         _temperatureKCellInputAnalysis = new Dictionary<DefaultStandardsEnum, List<TempCalKCellAnalysis>>();
         for (var i = 0; i < count; i++)
         {
            var key = (DefaultStandardsEnum)reader.ReadInt32();
            _temperatureKCellInputAnalysis.Add(key, new List<TempCalKCellAnalysis>());
            var listCount = reader.ReadInt32();
            for (var j = 0; j < listCount; j++)
            {
               var analysis = new TempCalKCellAnalysis();
               // A run that fails to read is dropped and reading moves on to the next one. The
               // list can therefore end up shorter than the stored count.
               if (analysis.FastRead(reader, null, null))
               {
                  _temperatureKCellInputAnalysis[key].Add(analysis);
               }
            }
         }

      }

      #endregion
   }
}

/*
 * Tests the DSC results file by feeding it GET-reply records built from instrument reply objects,
 * then checking what the file derives from them. The checks cover scalars in the main bucket,
 * sample masses and pan numbers, the procedure, configuration, version and calibration-log tables,
 * metadata and summary scalars, and the KCell text. They also cover heat-flow sign flipping,
 * save/open and clone round trips, the print helper, the matrix calculator's variable choices and
 * the calibration-analysis view filter. The constructor swaps CalroVex.MainApp.App for a HostApp
 * and Dispose restores it, and xUnit creates a new instance per test, so a user level set in one
 * test never reaches another. Helpers build records (Get), the standard procedure and run
 * (Procedure, RunFile), and key-to-value maps of table rows (ByKey, Sections).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler.InstrumentThermal;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentMercuryTypes.Actions.Commands;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP;
using CalroVex.InstrumentSupport;
using CalroVex.Mercury.General;
using CalroVex.MercuryDeviceSupport;
using CalroVex.MercuryDSCTestService;
using CalroVex.PublicInterfaces.SystemIntegrity;
using CalroVex.ThermalCommon;
using CalroVex.Utils;
using Xunit;
using R = CalroVex.ThermalResources.Properties.Resources;

namespace CalroVex.InstrumentTriosMercuryDSC.Tests
{
    /// <summary>The DSC results file (issue 3): GET replies, info tables, metadata, KCell, exotherm, save/clone,
    /// print helper, matrix calculator and the calibration-analysis file.</summary>
    public class ResultsFileTests : IDisposable
    {
        /// <summary>
        /// A fixed procedure identifier written by Procedure(). Metadata, reopened files and clones
        /// are all checked against this known value.
        /// </summary>
        private static readonly Guid ProcedureId = new Guid("11111111-2222-3333-4444-555555555555");
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the global
        /// application object before the constructor replaces it. Dispose can then put back
        /// whatever was there before the test.
        /// </summary>
        private readonly IMainApp _savedApp = CalroVex.MainApp.App;
        private readonly HostApp _app = new HostApp();

        /// <summary>The host's application object (user level) is replaced per test and put back afterwards.</summary>
        public ResultsFileTests()
        {
            // From here on, any code that reads the global application object sees _app, whose
            // UserLevel the info-table tests set.
            CalroVex.MainApp.App = _app;
        }

        public void Dispose()
        {
            CalroVex.MainApp.App = _savedApp;
        }

        /// <summary>A GET record as the device stand-in sends it: substatus, then the reply's binary form.</summary>
        private static MercuryGetRecord Get(object substatus, MercuryInstrumentItem reply)
        {
            // The substatus arrives boxed as an enum member, for example
            // TA_DSC_CMD_EXTID.GET_HEATFLOW. Convert.ToUInt32 turns it into the record's numeric
            // tag, and the reply is stored in its binary form.
            return new MercuryGetRecord(Convert.ToUInt32(substatus), reply.ToBinary());
        }

        /// <summary>The run's procedure: 5.25 mg sample in a 48.5 mg pan (3), 0.75 mg reference in a 49.25 mg pan (1).</summary>
        private static DSCCmdSetProcedureAction Procedure()
        {
            // The masses are exact binary fractions (5.25, 48.5, 0.75, 49.25). Float-to-double
            // widening and mg-to-kg scaling therefore compare exactly, for example 5.25 mg becomes
            // 5.25e-6 kg.
            var procedure = new DSCCmdSetProcedureAction(false);
            var setup = procedure.Setup;
            setup.ProcedureID = ProcedureId;
            setup.SampleSize = 5.25f;
            setup.SamplePanMass = 48.5f;
            setup.ReferenceSize = 0.75f;
            setup.ReferencePanMass = 49.25f;
            // Pan numbers 3 and 1 are the values that the sample's SamplePanNumber and
            // ReferencePanNumber must end up with once this procedure is added as a GET_PROCEDURE
            // record.
            setup.SamplePanNumberToLoad = 3;
            setup.ReferencePanNumberToLoad = 1;
            setup.MercuryPanType = MercuryPanType.TzeroAluminum;
            setup.MinLoadTemperature = 15;
            setup.MaxLoadTemperature = 55;
            // The procedure table later reports this cooler choice under the FillCooler key, and
            // the maximum load temperature of 55 under LoadMaxTemperature.
            setup.FillCoolerAtEndOfRun = DSCCmdSetProcedureAction.CoolerEndOfRun.CoolerFill;
            return procedure;
        }

        private static ResultsFileMercuryDSC FileWith(params IMercuryRecord[] records)
        {
            // Each record goes through AddRecord in argument order. Files built here therefore
            // derive their scalars and sample values the same way the single-record tests do.
            var file = new ResultsFileMercuryDSC();
            foreach (var record in records)
            {
                file.AddRecord(record);
            }
            return file;
        }

        /// <summary>
        /// The cast throws if the file's Sample is not a SampleThermal. Every test here relies on
        /// the DSC results file creating one.
        /// </summary>
        private static SampleThermal SampleOf(ResultsFile file) => (SampleThermal)file.Sample;

        /// <summary>
        /// Reads a scalar from the file's main bucket as text. GUIDs and enum names are compared in
        /// this string form throughout.
        /// </summary>
        private static string Scalar(ResultsFile file, Guid id) => file.ScalarPool.MainBucket[id].GetString();

        private static Dictionary<string, string> ByKey(IEnumerable<string[]> rows)
        {
            // Groups rows on column 2 (the key) and takes column 1 of the first row in each group.
            // A repeated key therefore keeps its first value instead of making ToDictionary throw.
            // For example, rows (_, "3", "SamplePanNumber") then (_, "4", "SamplePanNumber") give
            // SamplePanNumber -> "3". Any row shorter than three columns throws.
            return rows.GroupBy(r => r[2]).ToDictionary(g => g.Key, g => g.First()[1]);
        }

        /// <summary>The calibration log cut at its heading rows (4th column "H"): heading key -> rows below it.</summary>
        private static List<KeyValuePair<string, List<string[]>>> Sections(IEnumerable<string[]> rows)
        {
            var sections = new List<KeyValuePair<string, List<string[]>>>();
            foreach (var row in rows)
            {
                // The length check comes first, so a short row is never indexed past its end. Each
                // heading row opens a new section keyed by its column 2.
                if (row.Length > 3 && row[3] == "H")
                {
                    sections.Add(new KeyValuePair<string, List<string[]>>(row[2], new List<string[]>()));
                }
                else if (sections.Count > 0)
                {
                    // Rows that come before any heading are dropped by the Count check above.
                    // Every other non-heading row joins the most recent section.
                    sections[sections.Count - 1].Value.Add(row);
                }
            }
            return sections;
        }

        /// <summary>The plug-in's own print texts (its Properties.Resources, internal to it).</summary>
        private static class P
        {
            /// <summary>
            /// These texts build the exact lines the print helper must produce, so they have to
            /// match the plug-in's texts character for character.
            /// </summary>
            public const string SamplePanNumber = "Sample Pan Number", SampleMass = "Sample Mass", SamplePanMass = "Sample Pan Mass",
                ReferencePanNumber = "Reference Pan Number", ReferenceSize = "Reference Size", ReferencePanMass = "Reference Pan Mass",
                PanType = "Pan Type", Operator = "Operator", project = "Project", Notes = "Notes", FilePath = "File Path",
                SampleName = "Sample Name", MinLoadTemperature = "Minimum Load Temperature",
                MinUnloadTemperature = "Minimum Unload Temperature", UseDefaultCalibrations = "Use Default Calibrations", mg = "mg";
        }

        /// <summary>
        /// Formats with the current culture, which is how the tables are expected to print numbers.
        /// The expectations therefore hold under any decimal separator, for example 1.5f gives
        /// "1.5" or "1,5".
        /// </summary>
        private static string Cur(float value) => value.ToString(CultureInfo.CurrentCulture);

        [Fact]
        public void AddRecord_GetReplies_SetScalarsAndSample()
        {
            // Each calibration reply gets its own new GUID, so a scalar can only match the reply
            // it came from.
            Guid tzero = Guid.NewGuid(), temp = Guid.NewGuid(), kcell = Guid.NewGuid(), revCp = Guid.NewGuid();
            var file = new ResultsFileMercuryDSC();
            var sample = SampleOf(file);
            // The test procedure's values, replaced by what the instrument reports.
            sample.SampleSize = 5e-6;
            sample.SamplePanNumber = 9;

            // Eight replies, each under its own substatus. Each reply is expected to set its own
            // scalar, and the procedure reply also sets the sample fields.
            file.AddRecord(Get(TA_DSC_CMD_EXTID.GET_HEATFLOW, new DSCCmdGetHeatFlowTypeResponse { HeatFlowType = MercuryHeatFlowType.T4 }));
            file.AddRecord(Get(TA_DSC_CMD_EXTID.GET_TZERO_CALIBRATION, new DSCCmdGetTZeroCalibrationResponse { GUID = tzero }));
            file.AddRecord(Get(TA_DSC_CMD_EXTID.GET_TEMPERATURE_CALIBRATION, new DSCCmdGetTemperatureCalibrationResponse { GUID = temp }));
            file.AddRecord(Get(TA_DSC_CMD_EXTID.GET_KCELL_CALIBRATION, new DSCCmdGetCellConstantCalibrationResponse { GUID = kcell }));
            file.AddRecord(Get(TA_DSC_CMD_EXTID.GET_HEAT_CAPACITY_REV_CALIBRATION, new DSCCmdGetRevHeatCapacityCalibrationResponse { GUID = revCp }));
            file.AddRecord(Get(TA_DSC_CMD_EXTID.GET_PROCEDURE, Procedure()));
            file.AddRecord(Get(TA_DSC_CMD_EXTID.FEP_GET_COOLER_TYPE, new DSCCmdGetFEPCoolerTypeResponse { CoolerType = MercuryCoolerTypeEnum.LNPCooler }));
            file.AddRecord(Get(TA_DSC_CMD_EXTID.GET_LID_TYPE, new DSCCmdGetLidTypeResponse { LidType = MercuryLidTypeEnum.HIGH_TEMP_520_MAX_RATED }));

            // Every GET record is kept, including the procedure reply, so the count equals the
            // number of records added.
            Assert.Equal(8, file.Records.Count);
            // The heat-flow scalar holds the enum member's name, so it is parsed back here. The
            // calibration IDs are held as GUID strings.
            Assert.Equal(MercuryHeatFlowType.T4, (MercuryHeatFlowType)Enum.Parse(typeof(MercuryHeatFlowType), Scalar(file, ThermalScalarIds.SelectHeatFlow)));
            Assert.Equal(tzero.ToString(), Scalar(file, ThermalScalarIds.TZereoCalId));
            Assert.Equal(temp.ToString(), Scalar(file, ThermalScalarIds.TempCalId));
            Assert.Equal(kcell.ToString(), Scalar(file, ThermalScalarIds.KCellCalId));
            Assert.Equal(revCp.ToString(), Scalar(file, ThermalScalarIds.RevCpCalId));
            Assert.Equal(MercuryPanType.TzeroAluminum.ToString(), Scalar(file, ThermalScalarIds.PanTypeId));
            Assert.Equal(MercuryCoolerTypeEnum.LNPCooler.ToString(), Scalar(file, ThermalScalarIds.CoolerTypeId));
            Assert.Equal(MercuryLidTypeEnum.HIGH_TEMP_520_MAX_RATED.ToString(), Scalar(file, ThermalScalarIds.LidType));
            // Masses in mg on the instrument, kg in the sample.
            Assert.Equal(5.25e-6, sample.SampleSize, 12);
            // xUnit's precision argument rounds both sides to 12 decimal places. A wrong scale
            // factor of 1000 therefore fails, while the exact binary mg values convert without
            // loss.
            Assert.Equal(48.5e-6, sample.SamplePanMass, 12);
            Assert.Equal(0.75e-6, sample.ReferenceSize, 12);
            Assert.Equal(49.25e-6, sample.ReferencePanMass, 12);
            // Pan numbers are copied without any unit scaling, replacing the 9 set before the
            // replies.
            Assert.Equal(3, sample.SamplePanNumber);
            Assert.Equal(1, sample.ReferencePanNumber);
        }

        /// <summary>Mend: the heat-capacity reply was decoded as a cell-constant reply.</summary>
        [Fact]
        public void AddRecord_HeatCapacityReply_SetsDirectCpCalIdToItsGuid()
        {
            // A fixed GUID keeps the expected scalar text known in advance.
            var guid = new Guid("0c0ffee0-1234-4321-abcd-0123456789ab");
            // HeatCapacityTableRows matches the two table entries added below.
            var reply = new DSCCmdGetHeatCapacityCalibrationResponse { GUID = guid, HeatCapacityTableRows = 2 };
            reply.HeatCapacityTable.Add(new HeatCapacityValues(50, 1.02f));
            reply.HeatCapacityTable.Add(new HeatCapacityValues(150, 0.98f));

            // Only the heat-capacity reply is added here. The check reads DirectCpCalId, which
            // must hold this reply's GUID.
            var file = FileWith(Get(TA_DSC_CMD_EXTID.GET_HEAT_CAPACITY_CALIBRATION, reply));

            Assert.Equal(guid.ToString(), Scalar(file, ThermalScalarIds.DirectCpCalId));
        }

        [Fact]
        public void InfoTables_ListWhatTheRepliesHold_WithAHeadingPerCalibration()
        {
            // This test runs at Service level and the empty-file test at Operator level. Only here
            // does the calibration log begin with an ECAL section.
            _app.UserLevel = LoginLevel.Service;
            Guid t1 = Guid.NewGuid(), tzero = Guid.NewGuid(), temp = Guid.NewGuid(), kcell = Guid.NewGuid(), cp = Guid.NewGuid();
            // The values set on the device reach the file only through the device's replies, which
            // the loop further down turns into GET records.
            var device = new DSCInstrument();
            var cortex = device.DscCortex;
            cortex.HeatFlowType = MercuryHeatFlowType.T4P;
            cortex.ExothermDirection = MercuryExothermDirectionEnum.EXOTHERM_DOWN;
            cortex.LidType = MercuryLidTypeEnum.HIGH_TEMP_520_MAX_RATED;
            // Versions are expected back as dotted Major.Minor.Build text: 4.2.17 here and 2.3.4
            // for the FEP.
            cortex.Version = new MercuryGetVersionResponse { Major = 4, Minor = 2, Build = 17 };
            device.DscFEP.CoolerType = MercuryCoolerTypeEnum.LNPCooler;
            device.DscFEP.CellSerialNumber = "CELL-42";
            device.DscFEP.Version = new MercuryGetVersionResponse { Major = 2, Minor = 3, Build = 4 };
            device.ApplyCalibration(new DSCCmdGetT1CalibrationResponse { GUID = t1, Slope = 1.5f, Offset = -0.25f });
            device.ApplyCalibration(new DSCCmdGetTZeroCalibrationResponse { GUID = tzero, DeltaTuVOffset = 12.5f });
            // NumberOfPoints matches the two table rows. The log is expected to list them as
            // Measured/Known and Measured2/Known2.
            var tempCal = new DSCCmdGetTemperatureCalibrationResponse { GUID = temp, NumberOfPoints = 2 };
            tempCal.TemperatureTableList.Add(new DSCTemperatureOffsetTable { Measured = 157.5f, Correct = 156.5f });
            tempCal.TemperatureTableList.Add(new DSCTemperatureOffsetTable { Measured = 232.25f, Correct = 231.875f });
            device.ApplyCalibration(tempCal);
            var kcellCal = new DSCCmdGetCellConstantCalibrationResponse { GUID = kcell };
            kcellCal.KcellEntry.KCellT4P = 1.125f;
            // The value 0.0078125 is 2^-7, exact in float. The log is expected to show it
            // multiplied by 1000, as 7.8125 with mW/°C units.
            kcellCal.KcellEntry.OnsetSlopeT4P = 0.0078125f;
            device.ApplyCalibration(kcellCal);
            var cpCal = new DSCCmdGetHeatCapacityCalibrationResponse { GUID = cp, HeatCapacityTableRows = 1 };
            cpCal.HeatCapacityTable.Add(new HeatCapacityValues(100, 1.25f));
            device.ApplyCalibration(cpCal);

            // The preamble is set directly because the table's ProcedureName is expected to come
            // from it, not from any reply.
            var file = FileWith(Get(TA_DSC_CMD_EXTID.GET_PROCEDURE, Procedure()));
            file.ProcedurePreamble = new MercuryProcedurePreamble(true) { Test_ProcedureName = "Indium melt" };
            // Only substatuses for which GetReply returns an object become records; a null reply
            // is skipped.
            foreach (var id in device.ReplySubstatuses)
            {
                var reply = device.GetReply(id);
                if (reply != null)
                {
                    file.AddRecord(new MercuryGetRecord(id, reply.ToBinary()));
                }
            }
            // GetRecords is read once and the same bucket is passed to every table method.
            var bucket = file.GetRecords;

            var procedure = ByKey(file.GetProcedureParameters(bucket));
            Assert.Equal("Indium melt", procedure["ProcedureName"]);
            // Masses appear in mg, as the procedure holds them, followed by the unit text.
            // Interpolating the float uses the current culture, matching the table.
            Assert.Equal($"{5.25f} {R.mg}", procedure["SampleMass"]);
            Assert.Equal($"{0.75f} {R.mg}", procedure["ReferenceSize"]);
            Assert.Equal($"{49.25f} {R.mg}", procedure["ReferencePanMass"]);
            Assert.Equal("3", procedure["SamplePanNumber"]);
            Assert.Equal("1", procedure["ReferencePanNumber"]);
            Assert.Equal(R.Fill, procedure["FillCooler"]);
            // StopOnFlowError is never set in Procedure(), so the table is expected to show No for
            // it.
            Assert.Equal(Cur(55), procedure["LoadMaxTemperature"]);
            Assert.Equal(R.No, procedure["StopOnFlowError"]);

            var configuration = ByKey(file.GetConfigurationParameters(bucket));
            Assert.Equal(R.T4P, configuration["SelectedHeatFlow"]);
            Assert.Equal(R.Down, configuration["ExothermDirection"]);
            Assert.Equal("CELL-42", configuration["CellSerialNumber"]);
            Assert.Equal(R.HighTemperature, configuration["LidType"]);
            Assert.Equal(R.LN2P, configuration["CoolerType"]);
            Assert.False(configuration.ContainsKey("PanFactorApplied")); // T4PX only

            var version = ByKey(file.GetVersionParameters(bucket));
            Assert.Equal("2.3.4", version["FEPVersion"]);
            // With the LNP cooler configured, the cortex version is reported under the LN2P key.
            Assert.Equal("4.2.17", version["LN2PVersion"]);

            // With five calibrations applied, the log holds seven sections in this order. RevCp
            // has no reply but still gets a section, holding only a NotApplied row.
            var log = Sections(file.GetCalibrationLog(bucket));
            Assert.Equal(new[] { "ECAL", "T1Calibration", "TZeroCalibration", "TempCalibration", "CellConstantCalibration",
                                 "DirectCpCalibration", "RevCpCalibration" }, log.Select(s => s.Key));
            var section = log.ToDictionary(s => s.Key, s => s.Value);
            var t1Rows = ByKey(section["T1Calibration"]);
            Assert.Equal(Cur(1.5f), t1Rows["Slope"]);
            Assert.Equal(Cur(-0.25f), t1Rows["Offset"]);
            Assert.Equal(t1.ToString(), t1Rows["T1GUID"]);
            Assert.Equal(Cur(12.5f), ByKey(section["TZeroCalibration"])["DeltaTOffset"]);
            var tempRows = ByKey(section["TempCalibration"]);
            Assert.Equal(new[] { Cur(157.5f), Cur(156.5f), Cur(232.25f), Cur(231.875f) },
                         new[] { tempRows["Measured"], tempRows["Known"], tempRows["Measured2"], tempRows["Known2"] });
            var kcellRows = ByKey(section["CellConstantCalibration"]);
            Assert.Equal(Cur(1.125f), kcellRows["KCell"]);
            Assert.Equal($"{Cur(7.8125f)} {R.mW}/{R.DegreesC}", kcellRows["KCellSlope"]);
            var cpRows = ByKey(section["DirectCpCalibration"]);
            Assert.Equal(Cur(1.25f), cpRows["Cp"]);
            Assert.Equal(cp.ToString(), cpRows["CpGUID"]);
            Assert.Equal(new[] { "NotApplied" }, section["RevCpCalibration"].Select(r => r[2]));
        }

        [Fact]
        public void InfoTables_WithoutReplies_ShowUnknownAndNotApplied()
        {
            // The file has no records at all, yet every table must still come back, filled with
            // Unknown or NotApplied values rather than throwing.
            _app.UserLevel = LoginLevel.Operator;
            var file = new ResultsFileMercuryDSC();
            var bucket = file.GetRecords;

            // Without a procedure reply the procedure table has no rows, while the configuration
            // table still lists its keys.
            Assert.Empty(file.GetProcedureParameters(bucket));
            var configuration = ByKey(file.GetConfigurationParameters(bucket));
            foreach (var key in new[] { "SelectedHeatFlow", "ExothermDirection", "CellSerialNumber", "LidType", "Gas2Type", "FlowRate" })
            {
                Assert.Equal(R.Unknown, configuration[key]);
            }
            Assert.False(configuration.ContainsKey("CoolerType")); // no cell info: no cooler rows
            var log = Sections(file.GetCalibrationLog(bucket));
            // Without replies there is no ECAL or DirectCp section. The first four sections each
            // hold a single NotApplied row, and the RevCp section is empty.
            Assert.Equal(new[] { "T1Calibration", "TZeroCalibration", "TempCalibration", "CellConstantCalibration", "RevCpCalibration" },
                         log.Select(s => s.Key));
            Assert.All(log.Take(4), s => Assert.Equal(new[] { "NotApplied" }, s.Value.Select(r => r[2])));
            Assert.Empty(log[4].Value);

            // a cell-constant reply without the heat-flow reply: the calibration without its constant
            var kcell = new DSCCmdGetCellConstantCalibrationResponse { GUID = Guid.NewGuid() };
            kcell.KcellEntry.KCellT4P = 1.125f;
            // A fresh file replaces the empty one. With no heat-flow reply the KCell row cannot be
            // chosen, and no NotApplied row is written in its place either.
            file = FileWith(Get(TA_DSC_CMD_EXTID.GET_KCELL_CALIBRATION, kcell));
            // Single throws unless there is exactly one CellConstantCalibration section.
            var rows = Sections(file.GetCalibrationLog(file.GetRecords)).Single(s => s.Key == "CellConstantCalibration").Value;
            Assert.DoesNotContain(rows, r => r[2] == "KCell" || r[2] == "NotApplied");
        }

        [Fact]
        public void MetadataAndSummaryScalars_CarryTheProcedureAndSample()
        {
            var file = FileWith(Get(TA_DSC_CMD_EXTID.GET_PROCEDURE, Procedure()));
            // Both the GET record and InstrumentLayerProcedure carry the same procedure, so the
            // metadata checks pass whichever of the two the file reads.
            file.InstrumentLayerProcedure = Procedure();
            // The sample's pan-type text is set directly because the summary's pan-type scalar is
            // expected to carry this text.
            SampleOf(file).PanType = "Tzero Aluminum";

            var metadata = file.Metadata;
            // Metadata needs no update call, but SummaryScalars are checked only after
            // UpdateSummaryScalars has run.
            file.UpdateSummaryScalars();

            Assert.Equal(ProcedureId.ToString(), metadata["procedureGUID"]);
            // Metadata holds the procedure's mg floats in default ToString form, while the summary
            // holds kg doubles (5.25 becomes 5.25e-6).
            Assert.Equal(5.25f.ToString(), metadata["samplesize"]);
            Assert.Equal(48.5f.ToString(), metadata["samplepanmass"]);
            Assert.Equal(0.75f.ToString(), metadata["referencesize"]);
            Assert.Equal(49.25f.ToString(), metadata["referencepanmass"]);
            Assert.Equal("1", metadata["referencepannumber"]);
            var summary = file.SummaryScalars;
            Assert.Equal("Tzero Aluminum", summary[ScalarIds.ThermalPanType].GetString());
            Assert.Equal(3, summary[ScalarIds.ThermalSamplePanNumber].GetInt());
            Assert.Equal(1, summary[ScalarIds.ThermalReferencePanNumber].GetInt());
            Assert.Equal(5.25e-6, summary[ScalarIds.ThermalSampleSize].GetDouble(), 12);
            Assert.Equal(48.5e-6, summary[ScalarIds.ThermalSamplePanMass].GetDouble(), 12);
            Assert.Equal(49.25e-6, summary[ScalarIds.ThermalReferencePanMass].GetDouble(), 12);
        }

        /// <summary>
        /// Each heat-flow type gets a distinct cell constant and onset slope, all exact binary
        /// fractions, so the type WriteKCell picks shows in its output. T4PX has no fields of its
        /// own, and the theory expects it to print the T4P values.
        /// </summary>
        private static DSCCmdGetCellConstantCalibrationResponse KCellReply()
        {
            var reply = new DSCCmdGetCellConstantCalibrationResponse { GUID = Guid.NewGuid() };
            reply.KcellEntry.KCellT1 = 1.25f;
            reply.KcellEntry.KCellT4 = 1.5f;
            reply.KcellEntry.KCellT4P = 1.125f;
            reply.KcellEntry.OnsetSlopeT1 = 0.001953125f;
            reply.KcellEntry.OnsetSlopeT4 = 0.00390625f;
            reply.KcellEntry.OnsetSlopeT4P = 0.0078125f;
            return reply;
        }

        private static string KCellText(ResultsFileMercuryDSC file)
        {
            // WriteKCell writes to a TextWriter, so an empty result string means nothing was
            // written.
            var writer = new StringWriter();
            file.WriteKCell(writer, SampleOf(file));
            return writer.ToString();
        }

        [Theory]
        [InlineData(MercuryHeatFlowType.T1, 1.25f, 0.001953125f)]
        [InlineData(MercuryHeatFlowType.T4, 1.5f, 0.00390625f)]
        [InlineData(MercuryHeatFlowType.T4P, 1.125f, 0.0078125f)]
        [InlineData(MercuryHeatFlowType.T4PX, 1.125f, 0.0078125f)]
        public void WriteKCell_WritesTheCellConstantAndOnsetSlopeOfTheHeatFlowType(MercuryHeatFlowType heatFlow, float kCell, float onsetSlope)
        {
            var file = FileWith(Get(TA_DSC_CMD_EXTID.GET_HEATFLOW, new DSCCmdGetHeatFlowTypeResponse { HeatFlowType = heatFlow }),
                                Get(TA_DSC_CMD_EXTID.GET_KCELL_CALIBRATION, KCellReply()));

            var nl = Environment.NewLine;
            // The expected text is two tab-separated lines. The onset slope is printed multiplied
            // by 1000, so T1's 0.001953125 appears as 1.953125 with mW/°C.
            Assert.Equal($"Kcell\t{kCell}{nl}Onset Slope\t{onsetSlope * 1000} {R.mW}/{R.DegreesC}{nl}", KCellText(file));
        }

        [Theory]
        [InlineData(MercuryHeatFlowType.T4P, false)]
        [InlineData(null, true)]
        [InlineData(MercuryHeatFlowType.Unknown, true)]
        public void WriteKCell_WithoutBothRepliesOrAKnownHeatFlow_WritesNothing(MercuryHeatFlowType? heatFlow, bool kcellReply)
        {
            // The three cases each suppress the output differently. The first has a heat-flow
            // reply but no KCell reply. The second has a KCell reply but no heat-flow reply. The
            // third has both replies, with the heat-flow type Unknown.
            var file = new ResultsFileMercuryDSC();
            if (heatFlow.HasValue)
            {
                file.AddRecord(Get(TA_DSC_CMD_EXTID.GET_HEATFLOW, new DSCCmdGetHeatFlowTypeResponse { HeatFlowType = heatFlow.Value }));
            }
            if (kcellReply)
            {
                file.AddRecord(Get(TA_DSC_CMD_EXTID.GET_KCELL_CALIBRATION, KCellReply()));
            }

            Assert.Equal("", KCellText(file));
        }

        [Theory]
        [InlineData(true, MercuryExothermDirectionEnum.EXOTHERM_UP, true)]
        [InlineData(false, MercuryExothermDirectionEnum.EXOTHERM_DOWN, true)]
        [InlineData(true, MercuryExothermDirectionEnum.EXOTHERM_DOWN, false)]
        [InlineData(false, MercuryExothermDirectionEnum.EXOTHERM_UP, false)]
        [InlineData(null, MercuryExothermDirectionEnum.EXOTHERM_UP, false)]
        public void MakeDataConsistent_FlipsHeatFlowOnlyWhenFileAndSampleDirectionsDiffer(bool? sampleDown, MercuryExothermDirectionEnum fileDirection, bool flipped)
        {
            // The file's direction comes from the GET_EXO_DIRECTION reply. The sample's
            // IsExothermDown is set only when sampleDown has a value, so the null case leaves the
            // sample's default in place.
            var file = FileWith(Get(TA_DSC_CMD_EXTID.GET_EXO_DIRECTION, new DSCCmdGetExothermDownResponse { ExothermDirection = fileDirection }));
            if (sampleDown.HasValue)
            {
                SampleOf(file).IsExothermDown = sampleDown.Value;
            }
            // Two points with opposite heat-flow signs show whether the column was negated.
            // Temperature must come through unchanged.
            var zone = file.AddZone(ProcedureType.DSC);
            zone.AddPoint(new Dictionary<Guid, double> { { VariableConstants.Temperature, 30 }, { VariableConstants.HeatFlow, 0.5e-3 } });
            zone.AddPoint(new Dictionary<Guid, double> { { VariableConstants.Temperature, 40 }, { VariableConstants.HeatFlow, -1.25e-3 } });

            // Per the cases, heat flow is negated when a down sample meets an up file, or an up
            // sample meets a down file. Matching directions leave it alone, and so does an unset
            // sample direction with an up file.
            file.MakeDataConsistent(zone.Matrix);

            // The sign is -1 for the flipped cases, so each expected value is the input negated,
            // for example 0.5e-3 becomes -0.5e-3.
            double sign = flipped ? -1 : 1;
            Assert.Equal(new[] { sign * 0.5e-3, sign * -1.25e-3 }, zone.Matrix.GetDoubles(VariableConstants.HeatFlow));
            Assert.Equal(new[] { 30.0, 40.0 }, zone.Matrix.GetDoubles(VariableConstants.Temperature));
        }

        /// <summary>A finished run: records, procedure, preamble, sample, test object and a zone of data.</summary>
        private static ResultsFileMercuryDSC RunFile()
        {
            // The four records, TZero included, mean a round trip must keep record bytes as well
            // as the derived scalars.
            var file = FileWith(Get(TA_DSC_CMD_EXTID.GET_PROCEDURE, Procedure()),
                                Get(TA_DSC_CMD_EXTID.GET_HEATFLOW, new DSCCmdGetHeatFlowTypeResponse { HeatFlowType = MercuryHeatFlowType.T4P }),
                                Get(TA_DSC_CMD_EXTID.GET_EXO_DIRECTION, new DSCCmdGetExothermDownResponse { ExothermDirection = MercuryExothermDirectionEnum.EXOTHERM_DOWN }),
                                Get(TA_DSC_CMD_EXTID.GET_TZERO_CALIBRATION, new DSCCmdGetTZeroCalibrationResponse { GUID = Guid.NewGuid() }));
            file.Name = "Indium";
            file.InstrumentLayerProcedure = Procedure();
            file.ProcedurePreamble = new MercuryProcedurePreamble(true) { Test_ProcedureName = "Indium melt" };
            var sample = SampleOf(file);
            sample.Name = "In 5 mg";
            sample.IsExothermDown = true;
            // The test object repeats the reference pan values in mg (0.75 and 49.25), which a
            // reopened test must still report.
            var test = new DscTest { Name = "Indium", SamplePanNumber = 3, ReferencePanNumber = 1 };
            test.ReferencePan.SampleMass.Value = 0.75;
            test.ReferencePan.PanMass.Value = 49.25;
            file.TestObject = test;
            var zone = file.AddZone(ProcedureType.DSC);
            zone.RampType = 2;
            // SegmentId is stored as an unsigned integer and read back with GetUInt. Its value is
            // only compared, never interpreted.
            zone.ScalarPool.MainBucket[ThermalScalarIds.SegmentId].SetValue(0x30006u);
            // Three points at 6 s spacing: times 0, 6 and 12, temperatures 150, 151 and 152, heat
            // flows 0, -0.001 and -0.002.
            for (int i = 0; i < 3; i++)
            {
                zone.AddPoint(new Dictionary<Guid, double>
                {
                    { VariableConstants.ExperimentTimeSeconds, 6.0 * i },
                    { VariableConstants.Temperature, 150 + i },
                    { VariableConstants.HeatFlow, -0.001 * i },
                });
            }
            return file;
        }

        private static void AssertSameRun(ResultsFileMercuryDSC expected, ResultsFileMercuryDSC actual)
        {
            // Count is the number of zones. Only the first zone is examined, so the runs compared
            // here must keep their DSC zone first.
            Assert.Equal(expected.Count, actual.Count);
            var zone = actual[0];
            Assert.Equal(ProcedureType.DSC, zone.ProcedureType);
            Assert.Equal(3, zone.Matrix.PointCount);
            foreach (var id in new[] { VariableConstants.ExperimentTimeSeconds, VariableConstants.Temperature, VariableConstants.HeatFlow })
            {
                Assert.Equal(expected[0].Matrix.GetDoubles(id), zone.Matrix.GetDoubles(id));
            }
            Assert.Equal(0x30006u, zone.ScalarPool.MainBucket[ThermalScalarIds.SegmentId].GetUInt());
            Assert.Equal(Scalar(expected, ThermalScalarIds.SelectHeatFlow), Scalar(actual, ThermalScalarIds.SelectHeatFlow));
            Assert.Equal(Scalar(expected, ThermalScalarIds.TZereoCalId), Scalar(actual, ThermalScalarIds.TZereoCalId));
            var sample = SampleOf(actual);
            Assert.Equal("In 5 mg", sample.Name);
            Assert.Equal(5.25e-6, sample.SampleSize, 12);
            Assert.Equal(49.25e-6, sample.ReferencePanMass, 12);
            Assert.Equal(3, sample.SamplePanNumber);
            // Records are compared in order by tag plus a hex dump of their bytes. Reordering,
            // dropping or altering any record fails the check.
            Assert.Equal(expected.Records.Select(r => r.Tag + BitConverter.ToString(r.Data.ToArray())),
                         actual.Records.Select(r => r.Tag + BitConverter.ToString(r.Data.ToArray())));
            // The instrument-layer procedure must come back with the GUID fixed by Procedure().
            Assert.Equal(ProcedureId, actual.InstrumentLayerProcedure.ProcedureGuid);
            Assert.Equal("Indium melt", actual.ProcedurePreamble.Test_ProcedureName);
        }

        [Fact]
        public void SaveAndOpen_GivesTheSameRun()
        {
            // A host is needed so that its document manager can open the saved file.
            var host = new TestHost();
            var file = RunFile();
            // Each run gets a unique temporary path, and the finally block deletes the file even
            // when an assertion fails.
            var path = Path.Combine(Path.GetTempPath(), "ResultsFileTests_" + Guid.NewGuid() + ".tri");
            try
            {
                file.Save(path);
                // The file is opened through the host's document manager, and the result must be
                // the DSC results file type.
                var reopened = Assert.IsType<ResultsFileMercuryDSC>(DocumentManager.FileOf(host.Documents.Open(path)));

                AssertSameRun(file, reopened);
                // The test object comes back through the plug-in's own empty test of its instrument.
                var test = Assert.IsType<DscTest>(reopened.TestObject);
                Assert.Same(host.Instrument.TheMercuryInstrument, test.Instrument);
                // The reference pan values are checked in mg (1 and 49.25), as they were set on
                // the original test object.
                Assert.Equal(1, test.ReferencePanNumber);
                Assert.Equal(49.25, test.ReferencePan.PanMass.Value);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Clone_GivesAnEqualSeparateFile()
        {
            var file = RunFile();

            var clone = Assert.IsType<ResultsFileMercuryDSC>(file.Clone());

            AssertSameRun(file, clone);
            // ContentEquals must hold right after cloning. The edits below then show that the
            // clone shares no zone matrix, sample or record list with the original.
            Assert.True(clone.ContentEquals(file));
            clone[0].Matrix.SetValue(VariableConstants.HeatFlow, 1, 9.0);
            clone.Sample.Name = "changed";
            // Adding a T1 heat-flow record to the clone must leave the original's record count at
            // 4 and its heat-flow scalar at T4P.
            clone.AddRecord(Get(TA_DSC_CMD_EXTID.GET_HEATFLOW, new DSCCmdGetHeatFlowTypeResponse { HeatFlowType = MercuryHeatFlowType.T1 }));
            Assert.Equal(-0.001, file[0].Matrix.GetDouble(VariableConstants.HeatFlow, 1));
            Assert.Equal("In 5 mg", file.Sample.Name);
            Assert.Equal(4, file.Records.Count);
            Assert.Equal(MercuryHeatFlowType.T4P, (MercuryHeatFlowType)Enum.Parse(typeof(MercuryHeatFlowType), Scalar(file, ThermalScalarIds.SelectHeatFlow)));
        }

        [Theory]
        [InlineData(MercuryHeatFlowType.T4P, true)]
        [InlineData(MercuryHeatFlowType.T4, false)]
        public void PrintHelper_GivesSampleTextAndParameters_ReferencePanLinesForT4P(MercuryHeatFlowType heatFlow, bool referenceLines)
        {
            // The heat-flow type alone decides whether the reference size and reference mass lines
            // appear: T4P shows them and T4 does not.
            var file = FileWith(Get(TA_DSC_CMD_EXTID.GET_HEATFLOW, new DSCCmdGetHeatFlowTypeResponse { HeatFlowType = heatFlow }));
            file.Sample.Name = "In 5 mg";
            file.Sample.Operator = "Ada";
            // The pan masses below are mg values on the test object, and the print lines show them
            // with the mg unit.
            var test = new DscTest
            {
                SamplePanNumber = 3, ReferencePanNumber = 1, Operator = "Ada", Project = "Cal", Comments = "fresh pan",
                AbsoluteFilePath = "/data/indium.tri", LoadWindowUseStandby = true, UseRunBasedCalibrations = true,
                SelectedPanType = new MercuryPanTypeInfo { PanType = MercuryPanType.TzeroAluminum, UserDescription = "Tzero Aluminum" },
            };
            test.SamplePan.SampleMass.Value = 5.25;
            test.SamplePan.PanMass.Value = 48.5;
            test.ReferencePan.SampleMass.Value = 0.75;
            test.ReferencePan.PanMass.Value = 49.25;
            file.TestObject = test;

            var helper = Assert.IsType<MercuryDscPrintHelper>(file.PrintHelper);
            // SampleText is split on newlines with empty entries dropped, so a trailing newline
            // does not add a line.
            var lines = helper.SampleText.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Parameters are keyed by label, so ToDictionary throws if two of them share a label.
            var parameters = helper.SampleParameters.ToDictionary(p => p.Label, p => p.ToString());
            var advanced = helper.AdvancedProcedureParameters.Select(p => p.Label).ToList();

            // Expected order: the pan numbers and sample masses, then the optional reference
            // lines, then pan type, operator, project, notes and file path.
            var expected = new List<string>
            {
                $"{P.SamplePanNumber} : 3", $"{P.SampleMass} : {5.25} {P.mg}", $"{P.SamplePanMass} : {48.5} {P.mg}",
                $"{P.ReferencePanNumber} : 1",
            };
            if (referenceLines)
            {
                expected.Add($"{P.ReferenceSize} : {0.75} {P.mg}");
                expected.Add($"{P.ReferencePanMass} : {49.25} {P.mg}");
            }
            expected.AddRange(new[] { $"{P.PanType} : Tzero Aluminum", $"{P.Operator} : Ada", $"{P.project} : Cal",
                                      $"{P.Notes} : fresh pan", $"{P.FilePath} : /data/indium.tri" });
            Assert.Equal(expected, lines);
            Assert.Equal($"{P.SampleName} : In 5 mg", parameters[P.SampleName]);
            Assert.Equal($"{P.ReferenceSize} : {0.75} {P.mg}", parameters[P.ReferenceSize]);
            Assert.Equal($"{P.ReferencePanMass} : {49.25} {P.mg}", parameters[P.ReferencePanMass]);
            Assert.Equal($"{P.Operator} : Ada", parameters[P.Operator]);
            // The count includes parameters not checked one by one, so adding or removing any
            // sample parameter breaks this assertion.
            Assert.Equal(12, parameters.Count);
            // Standby at load replaces the load window; run-based calibrations mean "no default calibrations".
            Assert.DoesNotContain(P.MinLoadTemperature, advanced);
            Assert.Contains(P.MinUnloadTemperature, advanced);
            Assert.Equal(false.ToString(), helper.AdvancedProcedureParameters.Single(p => p.Label == P.UseDefaultCalibrations).Value.ToString());
        }

        [Fact]
        public void MatrixCalculator_PicksStandardAndGraphVariables_ForDscAndCalibrationZones()
        {
            // The T1 heat-flow reply sets the file's heat-flow type, which the calibration zone's
            // calculator is expected to follow.
            var file = FileWith(Get(TA_DSC_CMD_EXTID.GET_HEATFLOW, new DSCCmdGetHeatFlowTypeResponse { HeatFlowType = MercuryHeatFlowType.T1 }));
            var dsc = file.AddZone(ProcedureType.DSC);
            dsc.Matrix.AddVariables(new[] { VariableConstants.Temperature, VariableConstants.HeatFlow, ThermalVariableConstants.DirectHeatCapacity });
            var cal = file.AddZone(ProcedureType.DSCCalibration);
            // The ramp is set to a value other than StopAfterRun, the one ramp the last test shows
            // being left out of the calibration-analysis views.
            cal.RampType = (int)DSCCalibrationRampType._7Temp1DSCCal;
            cal.Matrix.AddVariables(new[] { ThermalVariableConstants.HeatFlowT1Filt, ThermalVariableConstants.HeatFlowT4Filt });
            // Marking the T4 column Internal must keep it out of the calibration zone's standard
            // variables.
            cal.Matrix.SetColumnFlag(ThermalVariableConstants.HeatFlowT4Filt, ResultsColumnStoredFlags.Internal, true);

            // Both zones must carry the DSC calculator, whether the zone is a DSC zone or a DSC
            // calibration zone.
            var dscCalc = Assert.IsType<ResultsMatrixCalculatorMercuryDsc>(dsc.Matrix.Calculator);
            var calCalc = Assert.IsType<ResultsMatrixCalculatorMercuryDsc>(cal.Matrix.Calculator);

            // Only the first six standard variables are checked. Each heat-flow and heat-capacity
            // column is expected directly after its normalized form.
            Assert.Equal(new[] { VariableConstants.ExperimentTimeSeconds, VariableConstants.Temperature, ThermalVariableConstants.NormalizedHeatFlow,
                                 VariableConstants.HeatFlow, ThermalVariableConstants.NormalizedDirectHeatCapacity, ThermalVariableConstants.DirectHeatCapacity },
                         dscCalc.GetStandardVariables().Take(6));
            var dscGraph = dscCalc.DefaultGraphVariables;
            Assert.Equal(new[] { ThermalVariableConstants.SampleTCUncalib }, dscGraph.GetVariables((int)AxisDefaultType.MainYLeft));
            // The DSC zone's right axis lists normalized filtered heat flow for T1, T4 and T4P,
            // even though the file reports T1.
            Assert.Equal(new[] { ThermalVariableConstants.NormalizedHeatFlowT1Filt, ThermalVariableConstants.NormalizedHeatFlowT4Filt,
                                 ThermalVariableConstants.NormalizedHeatFlowT4PFilt }, dscGraph.GetVariables((int)AxisDefaultType.YRightPrimary));

            // The calibration ramp follows the file's heat-flow type (T1) and skips the internal T4 column.
            Assert.Equal(new[] { VariableConstants.ExperimentTimeSeconds, ThermalVariableConstants.SamplePanTCUncalib, ThermalVariableConstants.SampleTCUncalib,
                                 ThermalVariableConstants.HeatFlowT1Filt, ThermalVariableConstants.NormalizedHeatFlowT1Filt },
                         calCalc.GetStandardVariables());
            var calGraph = calCalc.DefaultGraphVariables;
            Assert.Equal(new[] { ThermalVariableConstants.SampleTCUncalib }, calGraph.GetVariables((int)AxisDefaultType.MainYLeft));
            // Unlike the DSC zone, the calibration zone's right axis keeps only the T1 column.
            Assert.Equal(new[] { ThermalVariableConstants.NormalizedHeatFlowT1Filt }, calGraph.GetVariables((int)AxisDefaultType.YRightPrimary));
        }

        [Theory]
        [InlineData(ProcedureType.DSCCalibration, DSCCalibrationRampType.StopAfterRun, false)]
        [InlineData(ProcedureType.DSCCalibration, DSCCalibrationRampType._7Temp1DSCCal, true)]
        [InlineData(ProcedureType.DSC, DSCCalibrationRampType.StopAfterRun, true)]
        public void CalAnalysisShouldAddView_LeavesOutOnlyTheStopAfterRunCalibrationZone(ProcedureType procedureType, DSCCalibrationRampType ramp, bool expected)
        {
            // The calibration-analysis file type decides zone by zone whether a view is added.
            var file = new ResultsFileMercuryDscCalAnalysis();
            var zone = file.AddZone(procedureType);
            zone.RampType = (int)ramp;
            // One variable is added to every zone; only the procedure type and the ramp type
            // differ between the cases.
            zone.Matrix.AddVariable(VariableConstants.Temperature);

            // Only a DSC calibration zone with the StopAfterRun ramp is left out. A DSC zone with
            // the same ramp value still gets a view.
            Assert.Equal(expected, file.ShouldAddView(zone));
        }
    }
}

/*
 * Produces the DSC sample and procedure details for printing. Sample details come in two forms, a
 * text block and a list of parameter entries, both read from the current test and empty when there
 * is none. The text form adds reference size and reference pan mass only when a Mercury results
 * document records a T4P heat flow type, while the list form always includes them. The advanced
 * procedure entries read the load and unload standby flags from the test and the temperature
 * limits from its DSC procedure. The base print helper supplies CurrentTest, AppDoc, GetSample and
 * AppendParameter.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using CalroVex.Utils;
using CalroVex.Mercury.General;
using CalroVex.MercuryDeviceSupport;
using CalroVex.InstrumentSupport;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.MercuryDSCTestService;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;


namespace CalroVex.InstrumentTriosMercuryDSC
{
    /// <summary>
    /// Represents an extended class derived from <see cref="MercuryPrintHelper"/> for handling 
    /// DSC specific printing functionality.
    /// </summary>
    public class MercuryDscPrintHelper : MercuryPrintHelper
    {
        /// <summary>
        /// Represents a parameterized constructor for <see cref="MercuryDscPrintHelper"/> class.
        /// </summary>
        /// <param name="appDoc">contains the current selected documents details.</param>
        public MercuryDscPrintHelper(IAppDoc appDoc) : base(appDoc)
        {
        }

        /// <summary>
        /// Builds one "label : value" line per item, with masses in mg; the hard casts to IDscTest
        /// require the current test to implement it.
        /// </summary>
        protected override string RetrieveSampleText()
        {
            var txtBld = new StringBuilder();

            if (CurrentTest != null)
            {
                txtBld.AppendLine(string.Format("{0} : {1}", Properties.Resources.SamplePanNumber, CurrentTest.SamplePanNumber));
                txtBld.AppendLine(string.Format("{0} : {1} {2}", Properties.Resources.SampleMass, CurrentTest.SamplePan.SampleMass.Value, Properties.Resources.mg));
                txtBld.AppendLine(string.Format("{0} : {1} {2}", Properties.Resources.SamplePanMass, CurrentTest.SamplePan.PanMass.Value, Properties.Resources.mg));
                txtBld.AppendLine(string.Format("{0} : {1}", Properties.Resources.ReferencePanNumber, ((IDscTest)CurrentTest).ReferencePanNumber));
                
                //Check if we need to use Reference Size
                MercuryHeatFlowType heatFlowType = MercuryHeatFlowType.Unknown; //Default
                // Reference size and reference pan mass are printed only for a results document
                // whose stored heat flow type is T4P; otherwise the heat flow type stays
                // Unknown and the lines are left out.
                if (AppDoc is IResults)
                {
                    MercuryRecord rec = null;
                    // The as-cast yields null for results that are not a Mercury results file,
                    // leaving the heat flow type Unknown and the reference lines unprinted.
                    var resFile = (AppDoc as IResults).Results as ResultsFileMercury;
                    if (resFile != null)
                    {
                        // Only get-records are searched; other record kinds in the file are
                        // ignored.
                        var recordList = resFile.Records.OfType<MercuryGetRecord>().ToList();
                        var heatFlowResponse = new DSCCmdGetHeatFlowTypeResponse();
                        // Only the first get-record with substatus GET_HEATFLOW is read; with no such
                        // record the default heat flow type is kept.
                        rec = recordList.FirstOrDefault(x => x.Substatus == (uint)TA_DSC_CMD_EXTID.GET_HEATFLOW);
                        if (rec != null)
                        {
                            Exception ex;
                            // The first four bytes of the record data are skipped and the rest is
                            // decoded with the protocol version of the results file; for example,
                            // a 10-byte record gives a 6-byte range starting at index 4.
                            heatFlowResponse.FromBinary(rec.Data.GetRange(4, rec.Data.Count() - 4), resFile.InstrumentProtocolVersion, out ex);
                            heatFlowType = heatFlowResponse.HeatFlowType;
                        }
                        
                    }
                    // Any other type, including the Unknown default, omits both reference lines.
                    if (heatFlowType == MercuryHeatFlowType.T4P)
                    {
                        txtBld.AppendLine(string.Format("{0} : {1} {2}", Properties.Resources.ReferenceSize, ((IDscTest)CurrentTest).ReferencePan.SampleMass.Value, Properties.Resources.mg));
                        txtBld.AppendLine(string.Format("{0} : {1} {2}", Properties.Resources.ReferencePanMass, ((IDscTest)CurrentTest).ReferencePan.PanMass.Value, Properties.Resources.mg));
                    }
                }

                // These lines follow regardless of heat flow type; operator, project and notes
                // come from the test here, unlike the parameter list, which reads them from the
                // sample.
                txtBld.AppendLine(string.Format("{0} : {1}", Properties.Resources.PanType, CurrentTest.SelectedPanType.UserDescription));
                txtBld.AppendLine(string.Format("{0} : {1}", Properties.Resources.Operator, CurrentTest.Operator));
                txtBld.AppendLine(string.Format("{0} : {1}", Properties.Resources.project, CurrentTest.Project));
                txtBld.AppendLine(string.Format("{0} : {1}", Properties.Resources.Notes, CurrentTest.Comments));
                txtBld.AppendLine(string.Format("{0} : {1}", Properties.Resources.FilePath, CurrentTest.AbsoluteFilePath));
            }
            return txtBld.ToString();
        }

        /// <summary>
        /// Returns an empty list unless both the current test and GetSample() are non-null.
        /// </summary>
        protected override List<IParameterInformation> RetrieveSampleParameters()
        {
			var sampleParameters = new List<IParameterInformation>();
			var sample = GetSample();

			if (CurrentTest != null && sample != null)
			{
				// Name, operator, project and notes come from the sample, and the pan numbers,
				// masses and pan type from the test; the reference size and pan mass are added
				// without the heat flow check that the text form makes.
				AppendParameter(sampleParameters, Properties.Resources.SampleName, sample.Name);
				AppendParameter(sampleParameters, Properties.Resources.SamplePanNumber, CurrentTest.SamplePanNumber);
				AppendParameter(sampleParameters, Properties.Resources.SampleMass, CurrentTest.SamplePan.SampleMass.Value, Properties.Resources.mg);
				AppendParameter(sampleParameters, Properties.Resources.SamplePanMass, CurrentTest.SamplePan.PanMass.Value, Properties.Resources.mg);
				AppendParameter(sampleParameters, Properties.Resources.ReferencePanNumber, ((IDscTest)CurrentTest).ReferencePanNumber);
				AppendParameter(sampleParameters, Properties.Resources.ReferenceSize, ((IDscTest)CurrentTest).ReferencePan.SampleMass.Value, Properties.Resources.mg);
				AppendParameter(sampleParameters, Properties.Resources.ReferencePanMass, ((IDscTest)CurrentTest).ReferencePan.PanMass.Value, Properties.Resources.mg);
				AppendParameter(sampleParameters, Properties.Resources.PanType, CurrentTest.SelectedPanType.UserDescription);
				AppendParameter(sampleParameters, Properties.Resources.Operator, sample.Operator);
				AppendParameter(sampleParameters, Properties.Resources.project, sample.Project);
				AppendParameter(sampleParameters, Properties.Resources.Notes, sample.Notes);
				AppendParameter(sampleParameters, Properties.Resources.FileName, CurrentTest.AbsoluteFilePath);
			}
            return sampleParameters;
        }

        protected override List<IParameterInformation> RetrieveAdvancedProcedureParameters()
        {
            var list = new List<IParameterInformation>();

            // The as-casts make a test that is not IDscTest, or whose procedure is not
            // IDscProcedure, yield an empty list instead of an exception.
            var test = CurrentTest as IDscTest;
            if (test != null)
            {
                var dscProcedure = test.Procedure as IDscProcedure;
                if (dscProcedure != null)
                {
                    // Load temperature limits are listed only when standby is not used, in the
                    // procedure's temperature units.
                    AppendParameter(list, Properties.Resources.UseStandbyTemperature, test.LoadWindowUseStandby);

                    if (!test.LoadWindowUseStandby)
                    {
                        AppendParameter(list, Properties.Resources.MinLoadTemperature, dscProcedure.MinLoadTemperature.Value, dscProcedure.TemperatureUnits);
                        AppendParameter(list, Properties.Resources.MaxLoadTemperature, dscProcedure.MaxLoadTemperature.Value, dscProcedure.TemperatureUnits);
                    }

                    AppendParameter(list, Properties.Resources.DiscardPanInWasteBin, dscProcedure.EndOfTestDiscardPan);
                    AppendParameter(list, Properties.Resources.EndOfTestUseStandbyTemperature, test.EndOfTestuseStandby);

                    // The same pattern applies to unloading: the limits appear only when
                    // end-of-test standby is off.
                    if (!test.EndOfTestuseStandby)
                    {
                        AppendParameter(list, Properties.Resources.MinUnloadTemperature, dscProcedure.MinUnloadTemperature.Value, dscProcedure.TemperatureUnits);
                        AppendParameter(list, Properties.Resources.MaxUnloadTemperature, dscProcedure.MaxUnloadTemperature.Value, dscProcedure.TemperatureUnits);
                    }

                    //append run based calibrations flag
                    var useRunBasedCalibrations = test.UseRunBasedCalibrations;

                    // The flag is inverted for display: UseRunBasedCalibrations true prints
                    // UseDefaultCalibrations as false, and false prints true.
                    AppendParameter(list, Properties.Resources.UseDefaultCalibrations, !useRunBasedCalibrations);
                }
            }

            return list;
        }
    }
}

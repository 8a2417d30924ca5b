/*
 * Ties a DSC signal id to the M3_DSC instrument type and to the Standard, FastStatic, FastDynamic
 * and FastStep heat-flow types, passing the id to the Mercury base associations as an int.
 */
namespace CalroVex.InstrumentTriosMercuryDSC
{
	using System.Collections.Generic;
	using CalroVex.CommonComponents.ResultsHandler;
	using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
	using CalroVex.InstrumentMercuryTypesDsc;

	public class DSCVariableAssociations : CalroVex.Mercury.General.MercuryVariableAssociations , CalroVex.Variables.IMercuryDSCVariableAssociations
		{
		public DSCVariableAssociations(DSCSignalIds signal)
			: base((int)signal)
			{
			this.InstrumentTypes = new List<InstrumentType> { InstrumentType.M3_DSC };
			this.HeatFlowType = new List<CalroVex.InstrumentSupport.MercuryHeatFlowType> { CalroVex.InstrumentSupport.MercuryHeatFlowType.Standard, CalroVex.InstrumentSupport.MercuryHeatFlowType.FastStatic, CalroVex.InstrumentSupport.MercuryHeatFlowType.FastDynamic, CalroVex.InstrumentSupport.MercuryHeatFlowType.FastStep };
			}

		/// <summary>
		/// Filled by the constructor; the public setter lets callers replace the list.
		/// </summary>
		public List<CalroVex.InstrumentSupport.MercuryHeatFlowType> HeatFlowType { get; set; }
		}
}

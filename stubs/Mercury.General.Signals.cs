// Stand-in for the host's signal-to-variable association data of the Mercury instruments
// (CalroVex.Mercury.General.MercuryVariableAssociations): what a registered signal applies to and how it is shown.
namespace CalroVex.Mercury.General
{
    using System.Collections.Generic;
    using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
    using CalroVex.InstrumentSupport;
    using CalroVex.MercuryCommonCalibrationService;
    using CalroVex.MercuryCommonSignalsService;
    using CalroVex.ThermalCommon;

    /// <summary>
    /// Flags of one instrument signal: instrument types it exists on, the node that produces it, whether it is raw,
    /// required, modulated, a service diagnostic, visible to normal users, and which calibrations act on it.
    /// </summary>
    public class MercuryVariableAssociations
    {
        public MercuryVariableAssociations(int signalId)
        {
            SignalId = signalId;
            InstrumentTypes = new List<InstrumentType>();
            CalibrationTypes = new List<CalibrationTypes>();
        }

        /// <summary>The instrument's signal id (as recorded in DATA records).</summary>
        public int SignalId { get; }

        public List<InstrumentType> InstrumentTypes { get; set; }

        public bool IsRaw { get; set; }

        public MercuryNodeRole Node { get; set; }

        public bool IsRequired { get; set; }

        public bool IsServiceDiagnostic { get; set; }

        public bool NormalUserPermitted { get; set; }

        public bool IsModulation { get; set; }

        public List<CalibrationTypes> CalibrationTypes { get; set; }
    }
}

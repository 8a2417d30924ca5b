/*
 * Specializes the Mercury calibration-analysis results file for the Mercury DSC instrument. The
 * constructor sets the instrument type, ObjectTypeId returns a fixed id, ShouldAddView drops views
 * for one calibration ramp type, and Clone builds a copy through CopyFrom while holding a lock on
 * Key.
 */
using CalroVex.CommonComponents.Exceptions;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.FileInterfaces;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler.InstrumentThermal;
using CalroVex.CommonComponents.Settings;
using CalroVex.CommonComponents.Variables;
using CalroVex.Mercury.General;

namespace CalroVex.InstrumentTriosMercuryDSC
{
    public class ResultsFileMercuryDscCalAnalysis : ResultsFileMercuryCalAnalysis
    {
        public ResultsFileMercuryDscCalAnalysis()
        {
            base.InstrumentType = InstrumentType.MercuryDsc;
        }

        protected override short ObjectTypeId
        {
            get { return 13617; }
        }

        public override bool ShouldAddView(ResultsZone zone)
        {
            // A view is added only if the base also allows it and the zone is not a DSCCalibration
            // zone with ramp type StopAfterRun; for example, a DSC zone with that same ramp value
            // still passes the first test.
            return ((zone.ProcedureType != ProcedureType.DSCCalibration) || (zone.RampType != (short)DSCCalibrationRampType.StopAfterRun)) &&
                base.ShouldAddView(zone);
        }      

        public override object Clone()
        {
            lock (Key)
            {
                var clone = new ResultsFileMercuryDscCalAnalysis();
                clone.CopyFrom(this);
                return clone;
            }
        }



    }
}

/*
 * Labels T-zero calibration result types; zero is Invalid, the others count up from one.
 */
namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms.Tzero
{
    public enum CalResultsType
    {
        Invalid = 0,
        BaselineBare = 1,
        BaselinePans,
        SapphireBare,
        SapphirePans,
    }
}

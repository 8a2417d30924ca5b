/*
 * Three public string constants; StopAndGo holds "HeatCapCal", while the other two each hold their
 * own name.
 */
namespace CalroVex.InstrumentTriosMercuryDSC
{
    public class MercuryDscCmdMenu
    {
        public const string StopAndGo = "HeatCapCal";
        public const string StopAfterRun = "StopAfterRun";
        public const string StopAndContinueNext = "StopAndContinueNext";
    }
}

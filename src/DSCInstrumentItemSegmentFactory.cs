/*
 * Extends the Mercury segment factory so DSC instrument file items can be read. The supported
 * segment list gains eight DSC segment types, and the id-based creator maps the DSC command ids to
 * new instances of those types, passing any other id to the base factory. Both members build on
 * the base results, so the shared Mercury segments remain available.
 */
using System.Collections.Generic;
using CalroVex.InstrumentMercury;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.FEP.Segments;
using CalroVex.InstrumentSupport;

namespace CalroVex.InstrumentTriosMercuryDSC
{
    /// <summary>
    /// Handles Instrument items of DSC instrument file format.
    /// </summary>
    public class DSCInstrumentItemSegmentFactory : MercuryInstrumentItemSegmentFactory
    {
        /// <summary>
        /// Each get returns the base list with the DSC segments appended after the base entries,
        /// each a fresh instance created during that get.
        /// </summary>
        public override List<InstrumentItemSegment> SupportedSegmentInstances
        {
            get
            {
                var items = base.SupportedSegmentInstances;

                // These eight types match the ones the id switch below creates, so a type added in
                // one place needs the matching entry in the other.
                items.AddRange(new List<InstrumentItemSegment>
                {
                    new DSCCmdFEPEquilibrateSegment(),
                    new DSCCmdFEPIsothermalSegment(),
                    new DSCCmdFEPRampSegment(),
                    new DSCCmdFEPInitialTemperatureSegment(),
                    new DSCCmdFEPJumpSegment(),
                    new DSCCmdFEPModulateTemperatureSegment(),
                    new DSCCmdFEPStepSegment(),
                    new DSCCmdFEPIncrementSegment()
                });

                return items;
            }
        }

        /// <summary>
        /// Creates the segment that matches the command id read from the file.
        /// </summary>
        /// <param name="id">The unique command key received in file.</param>
        public override InstrumentItemSegment CreateSegmentForId(uint id) => id switch
        {
            0x01030001 => new DSCCmdFEPEquilibrateSegment(),
            0x01030000 => new DSCCmdFEPIsothermalSegment(),
            0x01030002 => new DSCCmdFEPRampSegment(),
            0x01030003 => new DSCCmdFEPInitialTemperatureSegment(),
            0x01030004 => new DSCCmdFEPJumpSegment(),
            0x01030005 => new DSCCmdFEPModulateTemperatureSegment(),
            0x01030006 => new DSCCmdFEPStepSegment(),
            0x01030007 => new DSCCmdFEPIncrementSegment(),
            _ => base.CreateSegmentForId(id),
        };
    }
}

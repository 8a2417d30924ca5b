// Stand-in for the Mercury command/reply type library (CalroVex.InstrumentMercuryTypes and sub-namespaces): the
// set-procedure command base (setup section, signal section, segments), the common command ids, the common
// GET replies (versions, modulation licence, gas delivery module) and the generic procedure segments.
// Binary forms follow CalroVex.MercuryDeviceSupport.MercuryInstrumentItem.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalroVex.InstrumentMercury;
using CalroVex.InstrumentMercuryTypes.Segments;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryDeviceSupport;

namespace CalroVex.InstrumentMercuryTypes
{
    /// <summary>GET command ids common to all Mercury instruments (the GET record's substatus).</summary>
    public enum MercuryCmdExtIds : uint
    {
        TA_CMD_EXTID_GDM_GET_STOP_ON_FLOW_ERROR = 0x2000001,
        TA_CMD_EXTID_DSC_GET_PAN_RESISTANCE_FACTOR = 0x2000002,
        TA_CMD_EXTID_DSC_GET_HEAT_EXCHANGE_FACTOR = 0x2000003,
        TA_CMD_EXTID_GDM_GET_SRC2_GAS_TYPE = 0x2000004,
        TA_CMD_EXTID_GDM_GET_SAMPLE_GAS_INPUT = 0x2000005,
        TA_CMD_EXTID_IS_MODULATION_ENABLED = 0x2000006
    }

    /// <summary>Version GET command ids of the nodes.</summary>
    public enum TA_MERCURY_CMD_EXTID : uint
    {
        FEP_GET_VERSION = 0x3000001,
        FEP_GET_REPAIR_BOOTLOADER_VERSION = 0x3000002,
        AS_GET_VERSION = 0x3000003,
        AS_GET_REPAIR_BOOTLOADER_VERSION = 0x3000004,
        GDM_GET_VERSION = 0x3000005,
        GDM_GET_REPAIR_BOOTLOADER_VERSION = 0x3000006
    }

    /// <summary>Version GET command ids of the main controller.</summary>
    public enum TA_TRIOS_CMD_EXTID : uint
    {
        TA_TRIOS_CMD_GET_VERSION = 0x4000001,
        TA_TRIOS_CMD_REPAIR_BOOTLOADER_VERSION = 0x4000002
    }

    /// <summary>Fast-serialization object ids of instrument-written files.</summary>
    public enum MercuryFileObjectType : short
    {
        CORTEX_MINI_FULL_RESULTS_FILE = 13561
    }

    /// <summary>
    /// The set-procedure command: setup section (instrument specific), the signals recorded (in DATA record order),
    /// the template type and the segments. Binary form: the properties, then the segment count and per segment its
    /// id and length-prefixed binary form; the segments are rebuilt through SegmentFactory.
    /// </summary>
    public abstract class MercuryProcedure : MercuryInstrumentItem, IMercuryProcedure, IEnumerable<IMercurySegment>
    {
        protected MercuryProcedure(object setupSection)
        {
            SetupSection = setupSection;
        }

        public abstract Guid ProcedureGuid { get; }

        public object SetupSection { get; private set; }

        public List<int> SignalSection { get; private set; } = new List<int>();

        public MercuryProcedureType TemplateType { get; set; }

        public bool IsCalibration { get; set; }

        [NotInBinary]
        public List<IMercurySegment> Segments { get; } = new List<IMercurySegment>();

        [NotInBinary]
        public MercuryInstrumentItemSegmentFactory SegmentFactory { get; set; } = new MercuryInstrumentItemSegmentFactory();

        public IEnumerator<IMercurySegment> GetEnumerator() => Segments.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected override void WriteContent(BinaryWriter writer)
        {
            base.WriteContent(writer);
            writer.Write(Segments.Count);
            foreach (var segment in Segments.Cast<InstrumentItemSegment>())
            {
                var bytes = segment.ToBinary();
                writer.Write(segment.Id);
                writer.Write(bytes.Count);
                writer.Write(bytes.ToArray());
            }
        }

        protected override void ReadContent(BinaryReader reader, int protocolVersion)
        {
            base.ReadContent(reader, protocolVersion);
            Segments.Clear();
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                uint id = reader.ReadUInt32();
                var bytes = new List<byte>(reader.ReadBytes(reader.ReadInt32()));
                var segment = SegmentFactory?.CreateSegmentForId(id) ?? new MercuryRawSegment(id);
                if (!segment.FromBinary(bytes, protocolVersion, out var ex))
                    throw ex;
                Segments.Add(segment);
            }
        }
    }
}

namespace CalroVex.InstrumentMercuryTypes.Actions.Commands
{
    /// <summary>Firmware version reply of a node.</summary>
    public class MercuryGetVersionResponse : MercuryResponse
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }

        public override string ToString() => $"{Major}.{Minor}.{Build}";
    }

    public class MercuryCmdIsModulatedEnabledCommandResponse : MercuryResponse
    {
        public bool IsEnabled { get; set; }
    }
}

namespace CalroVex.InstrumentMercuryTypes.Actions.Commands.GDM
{
    public class MercuryGDMGetStopOnFlowErrorResponse : MercuryResponse
    {
        public bool StopOnFlowError { get; set; }
    }

    public class MercuryGDMGetSourceTwoGasTypeResponse : MercuryResponse
    {
        public MercurySourceTwoGasType SourceTwoSampleGas { get; set; }
    }

    public class MercuryGDMGetSampleGasInputResponse : MercuryResponse
    {
        public MercurySampleGasInputState SampleGasInput { get; set; }
    }
}

namespace CalroVex.InstrumentMercuryTypes.Segments
{
    /// <summary>A segment of a procedure, identified by its segment id (the id in SGMT records).</summary>
    public interface IMercurySegment
    {
        uint Id { get; }
    }

    /// <summary>Ids of the generic Mercury segments.</summary>
    public static class MercurySegmentIds
    {
        public const uint EquilibrateSegment = 0x30001;
        public const uint IsothermalSegment = 0x30004;
        public const uint RampSegment = 0x30006;
    }

    /// <summary>Bring the cell to a temperature (°C) and hold it there.</summary>
    public class MercuryEquilibrateSegment : InstrumentItemSegment
    {
        public override uint Id => MercurySegmentIds.EquilibrateSegment;

        public double EquilibrateTemperature { get; set; }

        protected internal override void DescribeData(IList<double> timeSeconds, IList<double> temperatures)
        {
            if (temperatures.Count > 0)
                EquilibrateTemperature = temperatures[temperatures.Count - 1];
        }
    }

    /// <summary>Hold the temperature for a time (min).</summary>
    public class MercuryIsothermalSegment : InstrumentItemSegment
    {
        public override uint Id => MercurySegmentIds.IsothermalSegment;

        public double Time { get; set; }

        protected internal override void DescribeData(IList<double> timeSeconds, IList<double> temperatures)
        {
            if (timeSeconds.Count > 1)
                Time = (timeSeconds[timeSeconds.Count - 1] - timeSeconds[0]) / 60.0;
        }
    }

    /// <summary>Ramp at a rate (°C/min) to a final temperature (°C).</summary>
    public class MercuryRampSegment : InstrumentItemSegment
    {
        public override uint Id => MercurySegmentIds.RampSegment;

        public double Rate { get; set; }

        public double FinalTemperature { get; set; }

        protected internal override void DescribeData(IList<double> timeSeconds, IList<double> temperatures)
        {
            int n = Math.Min(timeSeconds.Count, temperatures.Count);
            if (temperatures.Count > 0)
                FinalTemperature = temperatures[temperatures.Count - 1];
            if (n > 1 && timeSeconds[n - 1] > timeSeconds[0])
                Rate = (temperatures[n - 1] - temperatures[0]) / ((timeSeconds[n - 1] - timeSeconds[0]) / 60.0);
        }
    }
}

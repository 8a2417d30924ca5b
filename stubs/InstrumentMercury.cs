// Stand-in for the Mercury instrument layer (CalroVex.InstrumentMercury, .Nodes): procedure segments and their
// factory (segment id -> segment object), and the instrument's nodes (cortex, front-end processor, autosampler, gas
// delivery module) with the state they hold. The DSC device (CalroVex.InstrumentMercuryDSC) builds on these.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using CalroVex.InstrumentMercuryTypes.Actions.Commands;
using CalroVex.InstrumentMercuryTypes.Segments;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryDeviceSupport;

namespace CalroVex.InstrumentMercury
{
    /// <summary>A segment of a procedure (the instrument item that runs one step of the temperature program).</summary>
    public abstract class InstrumentItemSegment : MercuryInstrumentItem, IMercurySegment
    {
        public abstract uint Id { get; }

        /// <summary>Sets the segment's parameters from recorded data (time in s, temperature in °C).</summary>
        protected internal virtual void DescribeData(IList<double> timeSeconds, IList<double> temperatures)
        {
        }
    }

    /// <summary>A segment whose id no factory knows: its binary form is kept as it came.</summary>
    public class MercuryRawSegment : InstrumentItemSegment
    {
        private readonly uint _id;

        public MercuryRawSegment(uint id)
        {
            _id = id;
        }

        public override uint Id => _id;

        [NotInBinary]
        public byte[] Raw { get; set; } = new byte[0];

        protected override void WriteContent(BinaryWriter writer) => writer.Write(Raw);

        protected override void ReadContent(BinaryReader reader, int protocolVersion) =>
            Raw = reader.ReadBytes((int)(reader.BaseStream.Length - reader.BaseStream.Position));
    }

    /// <summary>Creates the segment object for a segment id (generic Mercury segments).</summary>
    public class MercuryInstrumentItemSegmentFactory
    {
        /// <summary>A fresh instance of each supported segment.</summary>
        public virtual List<InstrumentItemSegment> SupportedSegmentInstances => new List<InstrumentItemSegment>
        {
            new MercuryEquilibrateSegment(),
            new MercuryIsothermalSegment(),
            new MercuryRampSegment()
        };

        /// <summary>The segment for the id, or null when the id is not supported.</summary>
        public virtual InstrumentItemSegment CreateSegmentForId(uint id)
        {
            switch (id)
            {
                case MercurySegmentIds.EquilibrateSegment: return new MercuryEquilibrateSegment();
                case MercurySegmentIds.IsothermalSegment: return new MercuryIsothermalSegment();
                case MercurySegmentIds.RampSegment: return new MercuryRampSegment();
                default: return null;
            }
        }
    }
}

namespace CalroVex.InstrumentMercury.Nodes
{
    /// <summary>Base of the instrument's nodes: property change notification and the node's firmware version.</summary>
    public abstract class MercuryNode : IMercuryNode
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public MercuryGetVersionResponse Version { get; set; } = new MercuryGetVersionResponse { Major = 1 };

        public MercuryGetVersionResponse BootloaderVersion { get; set; } = new MercuryGetVersionResponse { Major = 1 };

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            RaisePropertyChanged(name);
        }

        protected void RaisePropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>The instrument's main controller: calibrations held, control temperature, run status.</summary>
    public class MercuryCortexNode : MercuryNode, IMercuryCortexNode
    {
        private double _controlTemperature = 25;
        private MercuryProcedureRunStatus _runStatus = MercuryProcedureRunStatus.IDLE;

        public int CommonIDDVersion { get; set; } = 3;

        public MercuryInstrumentModels Model { get; set; } = MercuryInstrumentModels.DSC25P;

        public Dictionary<CalibrationTypes, IMercuryCalibration> Calibrations { get; } =
            new Dictionary<CalibrationTypes, IMercuryCalibration>();

        /// <summary>The signals the instrument can add to a procedure beyond the standard ones.</summary>
        public List<int> ExtendedSignals { get; } = new List<int>();

        public double CurrentControlTemperature
        {
            get => _controlTemperature;
            set => Set(ref _controlTemperature, value);
        }

        public MercuryProcedureRunStatus ProcedureRunStatus
        {
            get => _runStatus;
            set => Set(ref _runStatus, value);
        }

        public IMercuryCalibration GetCalibration(CalibrationTypes type) =>
            Calibrations.TryGetValue(type, out var cal) ? cal : null;

        /// <summary>A fresh list each call (callers change it).</summary>
        public List<int> GetExtendedSignals() => new List<int>(ExtendedSignals);

        /// <summary>Stores a copy of the calibration (stamped with the time applied) under its calibration type.</summary>
        public virtual bool ApplyCalibration(IMercuryCalibration calibration)
        {
            if (calibration == null)
                return false;
            var held = calibration;
            if (calibration is MercuryCalibrationResponse response)
            {
                var copy = (MercuryCalibrationResponse)response.CloneThroughBinary();
                copy.TimeApplied = DateTime.Now;
                held = copy;
            }
            Calibrations[calibration.CalibrationType] = held;
            RaisePropertyChanged(nameof(Calibrations));
            return true;
        }
    }

    /// <summary>The front-end processor: furnace standby temperature and cooler.</summary>
    public class MercuryFEPNode : MercuryNode
    {
        private readonly MercuryCortexNode _cortex;
        private float _standbyTemperature = 40;

        public MercuryFEPNode(MercuryCortexNode cortex)
        {
            _cortex = cortex;
        }

        public float StandbyTemperature
        {
            get => _standbyTemperature;
            set => Set(ref _standbyTemperature, value);
        }

        public MercuryCoolerTypeEnum CoolerType { get; set; } = MercuryCoolerTypeEnum.RCS90;

        public int FirmwareRevision { get; set; } = 1;

        /// <summary>Drives the furnace to the standby temperature.</summary>
        public void GotoStandby() => _cortex.CurrentControlTemperature = StandbyTemperature;
    }

    /// <summary>The autosampler.</summary>
    public class MercuryASNode : MercuryNode, IMercuryAutoSampler
    {
        private bool _inMotion;

        public bool IsAvailable { get; set; } = true;

        public bool IsInMotion
        {
            get => _inMotion;
            protected set => Set(ref _inMotion, value);
        }

        public bool IsOnline { get; set; } = true;
    }

    /// <summary>The gas delivery module.</summary>
    public class MercuryGDMNode : MercuryNode, IMercuryGDMNode
    {
        private MercurySolenoidState _airCool = MercurySolenoidState.Off;

        public MercurySolenoidState AirCool
        {
            get => _airCool;
            set => Set(ref _airCool, value);
        }

        public float FlowRate { get; set; } = 50;

        public bool StopOnFlowError { get; set; }

        public MercurySourceTwoGasType SourceTwoGasType { get; set; } = MercurySourceTwoGasType.N2;

        public MercurySampleGasInputState SampleGasInput { get; set; } = MercurySampleGasInputState.SourceOne;
    }
}

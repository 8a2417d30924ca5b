// Stand-in for the host's results data model, general and thermal instrument parts
// (CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral / .InstrumentThermal / .FileInterfaces):
// procedure and instrument types, the sample, the link from a document to its instrument.
using System;
using System.IO;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;

namespace CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral
{
    public enum ProcedureType
    {
        Unknown = 0,
        DSC,
        DSCMDSC,
        DSCCalibration,
        Calibration,
        FlowTest,
        Modulated,
        Resultant_Stability,
        SignalVerification,
        T1Cal,
    }

    /// <summary>Procedure types beyond <see cref="ProcedureType"/>, stored in the same field.</summary>
    public enum ExtendedProcedureTypes
    {
        MercuryFastStep = 100,
    }

    public enum InstrumentType
    {
        Unknown = 0,
        DSC,
        M3_DSC,
        MercuryDsc,
        TriosMercuryDsc,
    }

    /// <summary>Implemented by documents and the application object that belong to an instrument.</summary>
    public interface IHasInstrument
    {
        object Instrument { get; }
    }

    /// <summary>The sample of a results file: descriptive texts and its own scalars.</summary>
    public class Sample : IDeepCopyableFrom, ICloneable, IVeryFastSerializable
    {
        private const short TypeId = 13401;

        public string Name { get; set; } = "";
        public string Notes { get; set; } = "";
        public string Project { get; set; } = "";
        public string Operator { get; set; } = "";
        public string FileName { get; set; } = "";
        public ScalarPool ScalarPool { get; } = new ScalarPool();

        protected virtual short ObjectTypeId => TypeId;

        public virtual object Clone()
        {
            var clone = (Sample)Activator.CreateInstance(GetType(), true);
            clone.CopyFrom(this);
            return clone;
        }

        public virtual void CopyFrom(object o)
        {
            var src = o as Sample;
            CheckParameter.ForAsFailure(src, nameof(o));
            Name = src.Name;
            Notes = src.Notes;
            Project = src.Project;
            Operator = src.Operator;
            FileName = src.FileName;
            ScalarPool.CopyFrom(src.ScalarPool);
        }

        public void FastWrite(BinaryWriter writer, object o)
        {
            var help = new FastSerializationWriteHelper2(ObjectTypeId, 1, writer);
            help.PreWrite();
            FastWriteContent(writer);
            help.PostWrite();
        }

        public bool FastRead(BinaryReader reader, IFastSerializationLog log, object o)
        {
            var help = new FastSerializationReadHelper2(ObjectTypeId, 1, reader, log, this);
            if (!help.PreRead(out var version, out var size))
            {
                return false;
            }
            FastReadContent(reader, log, version);
            help.PostRead();
            return true;
        }

        protected virtual void FastWriteContent(BinaryWriter writer)
        {
            FastData.WriteString(writer, Name);
            FastData.WriteString(writer, Notes);
            FastData.WriteString(writer, Project);
            FastData.WriteString(writer, Operator);
            FastData.WriteString(writer, FileName);
            ScalarPool.FastWrite(writer, null);
        }

        protected virtual void FastReadContent(BinaryReader reader, IFastSerializationLog log, byte version)
        {
            Name = FastData.ReadString(reader);
            Notes = FastData.ReadString(reader);
            Project = FastData.ReadString(reader);
            Operator = FastData.ReadString(reader);
            FileName = FastData.ReadString(reader);
            ScalarPool.FastRead(reader, log, null);
        }
    }
}

namespace CalroVex.CommonComponents.ResultsHandler.InstrumentThermal
{
    /// <summary>Ramp types of DSC calibration zones (stored in ResultsZone.RampType).</summary>
    public enum DSCCalibrationRampType : short
    {
        TaCTPolymer = 1,
        HeatCapacityShrinkageReference = 3,
        ShrinkageCalibration = 4,
        HeatCapacityMDSCTAuto = 5,
        HeatCapacityCalibrationTempMod = 6,
        _7Temp1DSCCal = 7,
        _8TempT4DSCCal = 8,
        StopAfterRun = 9,
        Enthalpy12 = 12,
        Enthalpy13 = 13,
        HeatCapacity12 = 22,
        HeatCapacity13 = 23,
    }
}

namespace CalroVex.CommonComponents.ResultsHandler.FileInterfaces { }
namespace CalroVex.CommonComponents.FileHandler { }
namespace CalroVex.CommonComponents.Settings { }
namespace CalroVex.CommonComponents.Exceptions { }
namespace CalroVex.CommonComponents.BaseDocument { }
namespace CalroVex.ElementClasses { }
namespace CalroVex.ElementClasses.ResultsHandler { }
namespace CalroVex.Mercury.DesktopSupport.Results { }

namespace CalroVex.PublicInterfaces.ResultsHandler.Enums
{
    public enum SignalType
    {
        Standard = 0,
        Oscillatory = 1,
    }
}

// Stand-in for the host's thermal sample and import results file (CalroVex.ThermalCommon, results
// part): sample and reference masses (kg), pan numbers and type, exotherm direction kept as a sample
// scalar; a results file type for imported thermal data.
using System;
using System.IO;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;

namespace CalroVex.ThermalCommon
{
    /// <summary>Sample of a thermal (DSC) run. Masses are in kg.</summary>
    public class SampleThermal : Sample
    {
        protected override short ObjectTypeId => 13403;

        public string PanType { get; set; } = "";
        public int SamplePanNumber { get; set; }
        public int ReferencePanNumber { get; set; }
        public double SampleSize { get; set; }
        public double SamplePanMass { get; set; }
        public double ReferenceSize { get; set; }
        public double ReferencePanMass { get; set; }

        /// <summary>True once an exotherm direction has been stored for this sample.</summary>
        public bool ContainsExothermDown => ScalarPool.MainBucket.Contains(ScalarIds.IsExothermDown);

        /// <summary>Exotherm direction (stored as the sample scalar IsExothermDown; down when never set).</summary>
        public bool IsExothermDown
        {
            get { return !ContainsExothermDown || ScalarPool.MainBucket[ScalarIds.IsExothermDown].GetBool(); }
            set { ScalarPool.MainBucket[ScalarIds.IsExothermDown].SetValue(value); }
        }

        public override void CopyFrom(object o)
        {
            base.CopyFrom(o);
            if (o is SampleThermal src)
            {
                PanType = src.PanType;
                SamplePanNumber = src.SamplePanNumber;
                ReferencePanNumber = src.ReferencePanNumber;
                SampleSize = src.SampleSize;
                SamplePanMass = src.SamplePanMass;
                ReferenceSize = src.ReferenceSize;
                ReferencePanMass = src.ReferencePanMass;
            }
        }

        protected override void FastWriteContent(BinaryWriter writer)
        {
            base.FastWriteContent(writer);
            FastData.WriteString(writer, PanType);
            writer.Write(SamplePanNumber);
            writer.Write(ReferencePanNumber);
            writer.Write(SampleSize);
            writer.Write(SamplePanMass);
            writer.Write(ReferenceSize);
            writer.Write(ReferencePanMass);
        }

        protected override void FastReadContent(BinaryReader reader, IFastSerializationLog log, byte version)
        {
            base.FastReadContent(reader, log, version);
            PanType = FastData.ReadString(reader);
            SamplePanNumber = reader.ReadInt32();
            ReferencePanNumber = reader.ReadInt32();
            SampleSize = reader.ReadDouble();
            SamplePanMass = reader.ReadDouble();
            ReferenceSize = reader.ReadDouble();
            ReferencePanMass = reader.ReadDouble();
        }
    }

    /// <summary>Results file built from imported thermal data; its ObjectTypeId is given at creation.</summary>
    public class ResultsFileDataImportThermal : ResultsFile
    {
        private short _objectTypeId = 13520;

        public ResultsFileDataImportThermal()
        {
        }

        public ResultsFileDataImportThermal(InstrumentType instrumentType, int objectTypeId)
        {
            InstrumentType = instrumentType;
            _objectTypeId = (short)objectTypeId;
            RegisterCreator(_objectTypeId, () => new ResultsFileDataImportThermal(instrumentType, objectTypeId));
        }

        protected override short ObjectTypeId => _objectTypeId;

        protected override Sample CreateSample() => new SampleThermal();

        public override void CopyFrom(object o)
        {
            base.CopyFrom(o);
            if (o is ResultsFileDataImportThermal src)
            {
                _objectTypeId = src._objectTypeId;
            }
        }
    }
}

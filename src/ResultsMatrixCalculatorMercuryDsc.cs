/*
 * Supplies Mercury DSC choices for a thermal results matrix: which variables are standard, which
 * sit on the default graph axes and spreadsheet columns, how Cp standards are looked up, and which
 * variables need temperature. Most choices key off the ProcedureType and RampType held by the base
 * class. A few cases also read the file's heat-flow selection scalar or the sample flags of the
 * DSC procedure. When no Mercury case matches, graph and spreadsheet defaults come from the base
 * class. StandardVariables is rebuilt on every call to InitializeStandardVariables, always
 * starting from experiment time.
 */
using System;
using System.Collections.Generic;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler.InstrumentThermal;
using CalroVex.CommonComponents.Variables;
using CalroVex.ThermalCommon.Analysis;
using CalroVex.CommonComponents.Analysis.ThermalTransforms;
using CalroVex.CommonComponents.General;
using CalroVex.InstrumentSupport;
using CalroVex.MercuryDSCTestService;

namespace CalroVex.InstrumentTriosMercuryDSC
{
    public class ResultsMatrixCalculatorMercuryDsc : ResultsMatrixCalculatorThermal
    {

        public ResultsMatrixCalculatorMercuryDsc(ResultsMatrix matrix): 
            base(matrix)
        {
        }

        /// <summary>
        /// PopulateInstrumentVariablesRequiredBy iterates this list, so it must be filled before
        /// that method runs.
        /// </summary>
        protected override void InitializeUserCpStandardsVariables()
        {
            _userCpStandardVariableList = CpStandardVariableFactory.Instance.GetCpUserVariables();
        }

        /// <summary>
        /// Resolves a Cp standard by variable id through the same factory singleton that supplies
        /// the user Cp list.
        /// </summary>
        protected override ICpStandardEx GetCpStandard(Guid variableId)
        {
            return CpStandardVariableFactory.Instance.FromVariable(variableId);
        }

        /// <summary>
        /// Adds to defaultsList by reference, along one of three paths. Enthalpy12 and Enthalpy13
        /// hand off to the multi-sample defaults. _7Temp1DSCCal and _8TempT4DSCCal add one
        /// temperature and heat-flow pair. Every other ramp type adds uncalibrated sample
        /// temperature plus all three filtered normalized heat flows, but only for thermal results
        /// files.
        /// </summary>
        protected override void GetTemperatureDataDefaults(int rampTypeIn, ref GraphAxisDefaultsCollection defaultsList)
        {
            if (rampTypeIn == (int)DSCCalibrationRampType.Enthalpy12 ||
                rampTypeIn == (int)DSCCalibrationRampType.Enthalpy13)
            {
                GetMultiTemperatureDataDefaults(rampTypeIn, ref defaultsList);
                return;
            }

            // This pair stays in use when the zone is null, when the file is not a
            // ResultsFileMercuryDSC, or when the parsed heat-flow type is none of T1, T4 or T4P.
            Guid tempVarId = ThermalVariableConstants.SamplePanTCUncalib;
            Guid hfVarId = ThermalVariableConstants.NormalizedHeatFlowT4PFilt;

            if ((rampTypeIn == (int)DSCCalibrationRampType._7Temp1DSCCal) ||
                (rampTypeIn == (int)DSCCalibrationRampType._8TempT4DSCCal))
            {
                if ((Matrix.Zone != null) && (Matrix.Zone.File is ResultsFileMercuryDSC))
                {
                    ScalarBucket mainBucket = Matrix.Zone.File.ScalarPool.MainBucket;

                    // Enum.Parse throws if the scalar's string is neither a MercuryHeatFlowType
                    // member name nor a number.
                    MercuryHeatFlowType heatFlowType = (MercuryHeatFlowType)Enum.Parse(typeof(MercuryHeatFlowType),
                        mainBucket[ThermalScalarIds.SelectHeatFlow].GetString());
                    // Worked cases: T1 gives sample temperature with T1 heat flow, T4 gives sample
                    // temperature with T4 heat flow, and T4P gives pan temperature with T4P heat
                    // flow. The T4P test is a separate if, but a single value can match only one
                    // branch, so the result is the same.
                    if (heatFlowType == MercuryHeatFlowType.T1)
                    {
                        tempVarId = ThermalVariableConstants.SampleTCUncalib;
                        hfVarId = ThermalVariableConstants.NormalizedHeatFlowT1Filt;
                    }
                    else if (heatFlowType == MercuryHeatFlowType.T4)
                    {
                        tempVarId = ThermalVariableConstants.SampleTCUncalib;
                        hfVarId = ThermalVariableConstants.NormalizedHeatFlowT4Filt;
                    }
                    if (heatFlowType == MercuryHeatFlowType.T4P)
                    {
                        tempVarId = ThermalVariableConstants.SamplePanTCUncalib;
                        hfVarId = ThermalVariableConstants.NormalizedHeatFlowT4PFilt;
                    }
                }

                // Temperature goes on the main left axis and the chosen heat flow on the right
                // primary axis, and the method returns before the generic path below.
                defaultsList.AddVariable((int)AxisDefaultType.MainYLeft, tempVarId);
                defaultsList.AddVariable((int)AxisDefaultType.YRightPrimary, hfVarId);
                return;
            }

            //Normally go through here for MDSC and DSC run.
            if (Matrix.Zone != null && Matrix.Zone.File.IsThermalResultsFile)
            {
                // With a null zone or a non-thermal file, nothing is added and defaultsList stays
                // as it was passed in. All three heat-flow variants share the right primary axis.
                defaultsList.AddVariable((int) AxisDefaultType.MainYLeft, ThermalVariableConstants.SampleTCUncalib);

                defaultsList.AddVariable((int) AxisDefaultType.YRightPrimary,
                    ThermalVariableConstants.NormalizedHeatFlowT1Filt);
                defaultsList.AddVariable((int) AxisDefaultType.YRightPrimary,
                    ThermalVariableConstants.NormalizedHeatFlowT4Filt);
                defaultsList.AddVariable((int) AxisDefaultType.YRightPrimary,
                    ThermalVariableConstants.NormalizedHeatFlowT4PFilt);
            }
        }

        /// <summary>
        /// Precondition: Matrix.Zone must be non-null and its file must be a ResultsFileMercuryDSC
        /// whose TestObject is an IDscTest with a DscProcedure. Otherwise the casts throw, or
        /// dscTest is null and reading Procedure throws.
        /// </summary>
        private void GetMultiTemperatureDataDefaults(int rampTypeIn, ref GraphAxisDefaultsCollection defaultsList)
        {
            Guid tempVarId = MultiSampleVariableConstants.IdMSReferenceTemperatureCommon;
            Guid sampleAVarId = MultiSampleVariableConstants.NormalizedUncalibratedHeatFlowA;
            Guid sampleBVarId = MultiSampleVariableConstants.NormalizedUncalibratedHeatFlowB;
            Guid sampleCVarId = MultiSampleVariableConstants.NormalizedUncalibratedHeatFlowC;

            IDscTest dscTest = ((ResultsFileMercuryDSC)Matrix.Zone.File).TestObject as IDscTest;
            DscProcedure procedure = (DscProcedure)dscTest.Procedure;

            // Each enabled sample gets its normalized uncalibrated heat flow on its own right
            // axis. For example, with only A and C enabled, A goes to YRightTertiary and C to
            // YRightSecondary, leaving YRightPrimary empty. The common reference temperature is
            // added last on the main left axis.
            if (procedure.UseSampleA)
                defaultsList.AddVariable((int)AxisDefaultType.YRightTertiary, sampleAVarId);
            if(procedure.UseSampleB)
                defaultsList.AddVariable((int)AxisDefaultType.YRightPrimary, sampleBVarId);
            if(procedure.UseSampleC)
                defaultsList.AddVariable((int)AxisDefaultType.YRightSecondary, sampleCVarId);

            defaultsList.AddVariable((int)AxisDefaultType.MainYLeft, tempVarId);

        }

        /// <summary>
        /// Only one case gets Mercury graph defaults here: a DSC procedure with RampType 100 on a
        /// ResultsFileMercuryDSC whose preamble test type is Shrinkage. That case puts generic
        /// Temperature on the left and HeatFlow on the right primary axis. Every other case returns
        /// the base defaults, and the local collection is discarded.
        /// </summary>
        protected override GraphAxisDefaultsCollection GetDefaultGraphVariables()
        {
            // Called before ProcedureType and RampType are read below.
            CheckProcedureAndRampTypeInitialized();
            
            bool useDscDefaults = false;

            GraphAxisDefaultsCollection graphAxisDefaults = new GraphAxisDefaultsCollection();

            // The order of the && terms matters. The type test runs before the `as` casts, and the
            // preamble null test runs before Test_TestType is read, so neither cast result can be
            // null when it is dereferenced.
            if ((ProcedureType == CommonComponents.ResultsHandler.InstrumentGeneral.ProcedureType.DSC)
                && (RampType == 100) && Matrix.Zone != null && Matrix.Zone.File is ResultsFileMercuryDSC &&
                (Matrix.Zone.File as ResultsFileMercuryDSC).ProcedurePreamble != null &&
                (Matrix.Zone.File as ResultsFileMercuryDSC).ProcedurePreamble.Test_TestType ==
                MercuryProcedureType.Shrinkage)
            {
                 graphAxisDefaults.AddVariable((int)AxisDefaultType.MainYLeft, 
                      CommonComponents.Variables.VariableConstants.Temperature);
                 graphAxisDefaults.AddVariable((int)AxisDefaultType.YRightPrimary, 
                      CommonComponents.Variables.VariableConstants.HeatFlow);           
                useDscDefaults = true;
            }


            if (!useDscDefaults)
             return base.GetDefaultGraphVariables();

            return graphAxisDefaults;
            
        }

        /// <summary>
        /// Each call replaces StandardVariables, beginning with experiment time. Procedure types
        /// with no case here keep only experiment time.
        /// </summary>
        protected override void InitializeStandardVariables()
        {
            StandardVariables = new List<Guid> {CommonComponents.Variables.VariableConstants.ExperimentTimeSeconds};
            // DSCMDSC and DSC add the same temperature, direct heat capacity and modulated set;
            // DSC additionally lists NormalizedHeatFlow and HeatFlow right after Temperature.
            switch (ProcedureType)
            {
                case ProcedureType.DSCMDSC:
                    StandardVariables.Add(CommonComponents.Variables.VariableConstants.Temperature);
                    // Normalized direct heat capacity is listed only when the raw column exists
                    // and is not flagged Internal. The raw DirectHeatCapacity is added after it
                    // either way, so the normalized form comes first in the list.
                    if (Matrix.ContainsVariable(ThermalVariableConstants.DirectHeatCapacity) && !Matrix.GetColumnFlag(ThermalVariableConstants.DirectHeatCapacity,ResultsColumnStoredFlags.Internal))
                    {
                         StandardVariables.Add(ThermalVariableConstants.NormalizedDirectHeatCapacity);
                    }
                    StandardVariables.Add(ThermalVariableConstants.DirectHeatCapacity);
                    StandardVariables.Add(ThermalVariableConstants.Modulated_Temperature);
                    StandardVariables.Add(ThermalVariableConstants.Modulated_HeatFlowFilt);
                    StandardVariables.Add(ThermalVariableConstants.NormalizedModulated_HeatFlowFilt);
                    StandardVariables.Add(ThermalVariableConstants.Modulated_HeatFlowNonReversingFinal);
                    StandardVariables.Add(ThermalVariableConstants.NormalizedModulated_HeatFlowNonReversingFinal);
                    StandardVariables.Add(ThermalVariableConstants.Modulated_ReversingHeatFlowFinal);
                    StandardVariables.Add(ThermalVariableConstants.NormalizedModulated_ReversingHeatFlowFinal);
                    StandardVariables.Add(ThermalVariableConstants.Modulated_TotalHeatFlowFinal);
                    StandardVariables.Add(ThermalVariableConstants.NormalizedModulated_TotalHeatFlowFinal);
                    StandardVariables.Add(ThermalVariableConstants.Modulated_ReversingHeatCapacityFinal);
                    StandardVariables.Add(ThermalVariableConstants.NormalizedModulated_ReversingHeatCapacityFinal);
                    break;
                
                case ProcedureType.DSC:
                    StandardVariables.Add(CommonComponents.Variables.VariableConstants.Temperature);
                    StandardVariables.Add(ThermalVariableConstants.NormalizedHeatFlow);
                    StandardVariables.Add(CommonComponents.Variables.VariableConstants.HeatFlow);
                    if (Matrix.ContainsVariable(ThermalVariableConstants.DirectHeatCapacity) && !Matrix.GetColumnFlag(ThermalVariableConstants.DirectHeatCapacity, ResultsColumnStoredFlags.Internal))
                    {
                        StandardVariables.Add(ThermalVariableConstants.NormalizedDirectHeatCapacity);
                    }
                    StandardVariables.Add(ThermalVariableConstants.DirectHeatCapacity);
                    StandardVariables.Add(ThermalVariableConstants.Modulated_Temperature);
                    StandardVariables.Add(ThermalVariableConstants.Modulated_HeatFlowFilt);
                    StandardVariables.Add(ThermalVariableConstants.NormalizedModulated_HeatFlowFilt);
                    StandardVariables.Add(ThermalVariableConstants.Modulated_HeatFlowNonReversingFinal);
                    StandardVariables.Add(ThermalVariableConstants.NormalizedModulated_HeatFlowNonReversingFinal);
                    StandardVariables.Add(ThermalVariableConstants.Modulated_ReversingHeatFlowFinal);
                    StandardVariables.Add(ThermalVariableConstants.NormalizedModulated_ReversingHeatFlowFinal);
                    StandardVariables.Add(ThermalVariableConstants.Modulated_TotalHeatFlowFinal);
                    StandardVariables.Add(ThermalVariableConstants.NormalizedModulated_TotalHeatFlowFinal);
                    StandardVariables.Add(ThermalVariableConstants.Modulated_ReversingHeatCapacityFinal);
                    StandardVariables.Add(ThermalVariableConstants.NormalizedModulated_ReversingHeatCapacityFinal);
                    break;

                // Only the first matching ramp type adds variables. A calibration ramp type not
                // tested here adds nothing beyond experiment time.
                case ProcedureType.DSCCalibration:
                 if (RampType == (short)DSCCalibrationRampType.TaCTPolymer)
                 {
                    StandardVariables.Add(ThermalVariableConstants.DeltaTUncUVFilt);
                    StandardVariables.Add(ThermalVariableConstants.T0CFilt);
                 }
                else if (RampType == (short)DSCCalibrationRampType.ShrinkageCalibration)
                    {
                    // ShrinkageCalibration and HeatCapacityShrinkageReference add the same four
                    // variables in the same order.
                    StandardVariables.Add(ThermalVariableConstants.SampleTCUnc);
                    StandardVariables.Add(ThermalVariableConstants.DeltaTUncUVFilt);
                    StandardVariables.Add(ThermalVariableConstants.DeltaT0UncUVFilt);
                    StandardVariables.Add(ThermalVariableConstants.T0UncorrectedCFilt);
                    }
                 else if (RampType == (short)DSCCalibrationRampType.HeatCapacityShrinkageReference)
                 {
                    StandardVariables.Add(ThermalVariableConstants.SampleTCUnc);
                    StandardVariables.Add(ThermalVariableConstants.DeltaTUncUVFilt);
                    StandardVariables.Add(ThermalVariableConstants.DeltaT0UncUVFilt);
                    StandardVariables.Add(ThermalVariableConstants.T0UncorrectedCFilt);
                 }
                  else if (RampType == (short)DSCCalibrationRampType._7Temp1DSCCal)
                    {
                    // _7Temp1DSCCal and _8TempT4DSCCal both add pan and sample uncalibrated
                    // temperatures, then whichever heat-flow pairs the matrix exposes.
                    StandardVariables.Add(ThermalVariableConstants.SamplePanTCUncalib);
                    StandardVariables.Add(ThermalVariableConstants.SampleTCUncalib);
                    AddStandardVariablesCalHeatFlowType();
                    }
                    else if (RampType == (short)DSCCalibrationRampType._8TempT4DSCCal)
                    {
                    StandardVariables.Add(ThermalVariableConstants.SamplePanTCUncalib);
                    StandardVariables.Add(ThermalVariableConstants.SampleTCUncalib);
                    AddStandardVariablesCalHeatFlowType();
                    }
                    else if (RampType == (short)DSCCalibrationRampType.HeatCapacityMDSCTAuto)
                    {
                    // The raw uncorrected direct heat capacity is always added. Its normalized
                    // form depends only on the raw column being present; the Internal flag plays
                    // no part here.
                    StandardVariables.Add(ThermalVariableConstants.SamplePanTC);
                    StandardVariables.Add(ThermalVariableConstants.DirectHeatCapacityUnc);
                        if (Matrix.ContainsVariable(ThermalVariableConstants.DirectHeatCapacityUnc))
                        {
                        StandardVariables.Add(ThermalVariableConstants.NormalizedDirectHeatCapacityUnc);
                    }
                    }
                 else if (RampType == (short)DSCCalibrationRampType.HeatCapacity12)
                 {
                    // All three raw uncalibrated direct Cp sample ids are added unconditionally.
                    // Each normalized form follows only if its raw column exists; for example, a
                    // matrix holding only the A and B columns adds the three raw ids plus
                    // normalized A and B.
                    StandardVariables.Add(ThermalVariableConstants.T0CFilt);
                    StandardVariables.Add(MultiSampleVariableConstants.IdDirectHeatCapacityAUncal);
                    StandardVariables.Add(MultiSampleVariableConstants.IdDirectHeatCapacityBUncal);
                    StandardVariables.Add(MultiSampleVariableConstants.IdDirectHeatCapacityCUncal);

                    if (Matrix.ContainsVariable(MultiSampleVariableConstants.IdDirectHeatCapacityAUncal))
                    {
                        StandardVariables.Add(MultiSampleVariableConstants.NormalizedDirectHeatCapacityAUncal);
                    }
                    if (Matrix.ContainsVariable(MultiSampleVariableConstants.IdDirectHeatCapacityBUncal))
                    {
                        StandardVariables.Add(MultiSampleVariableConstants.NormalizedDirectHeatCapacityBUncal);
                    }
                    if (Matrix.ContainsVariable(MultiSampleVariableConstants.IdDirectHeatCapacityCUncal))
                    {
                        StandardVariables.Add(MultiSampleVariableConstants.NormalizedDirectHeatCapacityCUncal);
                    }                  
                 }
             else if (RampType == (int)DSCCalibrationRampType.HeatCapacityCalibrationTempMod)
             { 
                 // List order is Temperature, then any visible heat-flow pairs, then sample
                 // uncalibrated temperature.
                 StandardVariables.Add(CommonComponents.Variables.VariableConstants.Temperature);
                 AddStandardVariablesCalHeatFlowType();
                    StandardVariables.Add(ThermalVariableConstants.SampleTCUncalib);
                }
             else if (RampType == (short)DSCCalibrationRampType.HeatCapacity13)
                 {
                // Adds the three sample temperatures. For each sample, the normalized reversing Cp
                // is added only when that sample's RevHeatCapacityUncFinal column exists, while
                // that raw column itself is not listed.
                StandardVariables.Add(MultiSampleVariableConstants.IdTemperatureA);
                StandardVariables.Add(MultiSampleVariableConstants.IdTemperatureB);
                StandardVariables.Add(MultiSampleVariableConstants.IdTemperatureC);

                if (Matrix.ContainsVariable(MercuryMDSCVariableConstants.RevHeatCapacityUncFinalA))
                    {
                    StandardVariables.Add(MercuryMDSCVariableConstants.NormalizedRevHeatCapacityAUncal);
                }
                if (Matrix.ContainsVariable(MercuryMDSCVariableConstants.RevHeatCapacityUncFinalB))
                    {
                    StandardVariables.Add(MercuryMDSCVariableConstants.NormalizedRevHeatCapacityBUncal);
                        }
                if (Matrix.ContainsVariable(MercuryMDSCVariableConstants.RevHeatCapacityUncFinalC))
                    {
                    StandardVariables.Add(MercuryMDSCVariableConstants.NormalizedRevHeatCapacityCUncal);
                }
            }
                    break;

            }
        }

        /// <summary>
        /// Only the ShrinkageCalibration and HeatCapacityShrinkageReference calibration ramps get a
        /// Mercury list: experiment time, pre-filter uncorrected T0 and two delta-T variables. All
        /// other cases fall back to the base list.
        /// </summary>
        protected override List<Guid> GetDefaultSpreadsheetVariables()
        {
            // Called before ProcedureType and RampType are read.
            CheckProcedureAndRampTypeInitialized();
            var useDscDefaults = false;
            List<Guid> otherVarIds = new List<Guid> { CommonComponents.Variables.VariableConstants.ExperimentTimeSeconds };
            if (ProcedureType == CommonComponents.ResultsHandler.InstrumentGeneral.ProcedureType.DSCCalibration)
            {
                // Casting RampType to the enum does not throw; a value with no matching member
                // simply hits no case, and the base list is returned.
                var ramp = (DSCCalibrationRampType)RampType;
                switch (ramp)
                {
                    case DSCCalibrationRampType.ShrinkageCalibration:
                        otherVarIds.Add(ThermalVariableConstants.T0CUncorrectedCPreFilt);
                        otherVarIds.Add(ThermalVariableConstants.DeltaTUncUVFilt);
                        otherVarIds.Add(ThermalVariableConstants.DeltaT0UncUVFilt);
                        useDscDefaults = true;
                        break;
                    case DSCCalibrationRampType.HeatCapacityShrinkageReference:
                        otherVarIds.Add(ThermalVariableConstants.T0CUncorrectedCPreFilt);
                        otherVarIds.Add(ThermalVariableConstants.DeltaTUncUVFilt);
                        otherVarIds.Add(ThermalVariableConstants.DeltaT0UncUVFilt);
                        useDscDefaults = true;
                        break;
                }
            }
           

            if (!useDscDefaults)
                return base.GetDefaultSpreadsheetVariables();

            return otherVarIds;
        
        }

        /// <summary>
        /// Marks Temperature as required by the sapphire and polystyrene Cp standards and by each
        /// user Cp standard variable.
        /// </summary>
        protected override void PopulateInstrumentVariablesRequiredBy()
        {
            PopulateVariablesRequiredBy(ThermalVariableConstants.HeatCapacitySapphire,
                new [] { CommonComponents.Variables.VariableConstants.Temperature });

            PopulateVariablesRequiredBy(ThermalVariableConstants.HeatCapacityPolystyrene,
                new [] { CommonComponents.Variables.VariableConstants.Temperature });

            // Relies on InitializeUserCpStandardsVariables having already filled this list; an
            // empty list leaves only the two fixed entries.
            foreach (var cpVar in _userCpStandardVariableList)
            {
                PopulateVariablesRequiredBy(cpVar, new [] { CommonComponents.Variables.VariableConstants.Temperature });
            }
        }

        /// <summary>
        /// For each filtered heat flow, in the order T4P, T4, T1, adds the raw and normalized pair
        /// when the raw column exists and is not flagged Internal. Only the raw column's flag is
        /// checked. For example, if only a visible T1 column is present, this adds HeatFlowT1Filt
        /// and NormalizedHeatFlowT1Filt.
        /// </summary>
        private void AddStandardVariablesCalHeatFlowType()
        {
            if (Matrix.ContainsVariable(ThermalVariableConstants.HeatFlowT4PFilt) && !Matrix.GetColumnFlag(ThermalVariableConstants.HeatFlowT4PFilt, ResultsColumnStoredFlags.Internal))
            {
                StandardVariables.Add(ThermalVariableConstants.HeatFlowT4PFilt);
                StandardVariables.Add(ThermalVariableConstants.NormalizedHeatFlowT4PFilt);
            }
            if (Matrix.ContainsVariable(ThermalVariableConstants.HeatFlowT4Filt) && !Matrix.GetColumnFlag(ThermalVariableConstants.HeatFlowT4Filt, ResultsColumnStoredFlags.Internal))
            {
                StandardVariables.Add(ThermalVariableConstants.HeatFlowT4Filt);
                StandardVariables.Add(ThermalVariableConstants.NormalizedHeatFlowT4Filt);
            }
            if (Matrix.ContainsVariable(ThermalVariableConstants.HeatFlowT1Filt) && !Matrix.GetColumnFlag(ThermalVariableConstants.HeatFlowT1Filt, ResultsColumnStoredFlags.Internal))
            {
                StandardVariables.Add(ThermalVariableConstants.HeatFlowT1Filt);
                StandardVariables.Add(ThermalVariableConstants.NormalizedHeatFlowT1Filt);
            }
        }

        /// <summary>
        /// Resolves a scalar for graph text, with special handling only for IsExothermDown.
        /// </summary>
        public override Scalar GetGraphTextItem(Guid scalarId)
        {
            Scalar item = null;
            // With no file, the result is a new GenericString scalar, whatever id was asked for.
            if (Matrix.File != null)
            {
                if (scalarId == ScalarIds.IsExothermDown)
                {
                    Sample sample = Matrix.File.Sample;
                    // The file's value is used only when a sample exists and the sample's own pool
                    // lacks this scalar. A null sample, a sample that holds the scalar, or a null
                    // result from the file all lead to the base lookup below.
                    if (sample != null &&  !sample.ScalarPool.ContainsScalar(scalarId))
                        item = Matrix.File.GetGraphTextItem(scalarId);

                    if (item == null)
                        item = base.GetGraphTextItem(scalarId);
                }
                else
                    item = base.GetGraphTextItem(scalarId);
            }
            else
                item = new Scalar(ScalarIds.GenericString);

            return item;
        }
        
   
    }
}

/*
 * Maps each DSCSignalIds signal of the MercuryInstrumentTypes.DscDtaMercury instrument type to a
 * named variable in the application's variables handler, registering each mapping with the signals
 * service. The single method first resolves the signals service from the service locator and the
 * variables handler from MainApp.App, and returns without registering anything if either cannot be
 * obtained. It then makes a long, flat run of Add calls. Each call pairs a signal id with a
 * variable constant, an optional unit string and a DSCVariableAssociations object whose flags,
 * node role, heat-flow types and calibration types describe the entry. The class keeps no state,
 * so every mapping it makes lives only in the signals service.
 */
using System;
using System.Collections.Generic;
using CalroVex.CommonComponents.Variables;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentSupport;

using CalroVex.MercuryCommonApplicationService;
using CalroVex.MercuryCommonSignalsService;
using CalroVex.Utils;
using CalroVex.ThermalCommon;

namespace CalroVex.InstrumentTriosMercuryDSC
{
    /// <summary>
    /// A static class with no fields: the mapping exists only in the signals service once the
    /// method has run. The method reads the service locator and MainApp.App at the moment it is
    /// called. If it runs before either is in place, it silently registers nothing and gives the
    /// caller no indication. Callers therefore need to set both up first.
    /// </summary>
    public static class DscSignalToVariableDictionary
    {
        /// <summary>
        /// A method to Convert Mercury Mdsc Signals To Variables.
        /// </summary>
        public static void PopulateSignalToVariableDictionary()
        {
            // Get trio's data recorder.
            var signalsService = CommonServiceLocator.ServiceLocator.Current.GetInstance<ISignalsService>();
            var applicationService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IApplicationService>();
            // With no signals service there is nowhere to register the mappings, so the method
            // returns before the application cast. It throws nothing and returns no status. A
            // caller cannot tell from the call itself whether any signal was mapped.
            if (signalsService == null)
            {
                return;
            }

            // The as cast yields null both when MainApp.App is null and when it is an object that
            // does not implement IVariablesApp. Either case ends the method here, before any Add
            // call, so registration is all or nothing up to this point. A partial set of mappings
            // cannot come from these two guards.
            var variablesApp = MainApp.App as IVariablesApp;
            if (variablesApp == null)
            {
                return;
            }

            // This one handler instance is passed to every Add call that follows, so all mappings
            // target the same variables store. If a second handler were introduced partway down,
            // the registrations would be split between two stores.
            var variablesHandler = variablesApp.VariablesHandler;

        
            // Every call has the same shape: the fixed instrument type, the DSCSignalIds member
            // cast to int as the key, the shared handler, a variable constant, an optional unit
            // string, and an associations object. The same enum member is passed again to the
            // DSCVariableAssociations constructor, so both occurrences must name the same signal
            // when an entry is added or edited. Entries in this first block set IsRaw and the Qsh
            // node role.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_ADC, variablesHandler,
                ThermalVariableConstants.HeaterADC, "ADC", new DSCVariableAssociations(DSCSignalIds.KEY_ADC) { IsRaw = true, Node = MercuryNodeRole.Qsh }); 
                
            // The heater reading is registered in three forms that share IsRaw and the Qsh node:
            // ADC counts above, millivolts here, and degrees Celsius next. Only the Celsius form
            // also sets IsRequired. The three are independent entries, so changing the flags on
            // one does not affect the others.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_MV, variablesHandler,
                ThermalVariableConstants.HeaterMV, "mV", new DSCVariableAssociations(DSCSignalIds.KEY_MV) { IsRaw = true, Node = MercuryNodeRole.Qsh }); //Sets the raw flag for mV

            // Among the raw °C temperatures in this opening block, the heater, flange and
            // reference entries set IsRequired, but the T0 entries do not. A new temperature entry
            // copied from one of these carries its IsRequired setting along with it.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATERTC, variablesHandler,
                ThermalVariableConstants.HeaterC, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_HEATERTC) { IsRaw = true, Node = MercuryNodeRole.Qsh, IsRequired = true}); //Heater Thermocouple

            
            // The flange entries repeat the heater's ADC, mV and °C pattern with the same raw Qsh
            // flags. Only the flange °C entry below adds IsServiceDiagnostic, so the two otherwise
            // parallel groups are not identical. Keep this in mind when copying one group to make
            // another.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FLANGE_ADC, variablesHandler,
                ThermalVariableConstants.FlangeADC, "ADC", new DSCVariableAssociations(DSCSignalIds.KEY_FLANGE_ADC) { IsRaw = true, Node = MercuryNodeRole.Qsh });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FLANGE_MV, variablesHandler,
                ThermalVariableConstants.FlangeMV, "mV", new DSCVariableAssociations(DSCSignalIds.KEY_FLANGE_MV) { IsRaw = true, Node = MercuryNodeRole.Qsh }); 
            // IsRequired and IsServiceDiagnostic are independent booleans set through the object
            // initializer. Any flag left out keeps whatever default DSCVariableAssociations gives
            // it, so leaving out a flag is not the same as setting it explicitly to something
            // shown here.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FLANGE_C, variablesHandler,
                ThermalVariableConstants.FlangeC, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_FLANGE_C) { IsRaw = true, Node = MercuryNodeRole.Qsh, IsRequired = true, IsServiceDiagnostic = true});

            // The T0 ADC reading uses the unit string "Counts", where the heater and flange ADC
            // entries use "ADC". The unit is a literal at each call, so the two spellings stay as
            // written. Changing one to match the other changes what is registered for that signal
            // only.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_T0ADC, variablesHandler,
                ThermalVariableConstants.T0ADC, "Counts", new DSCVariableAssociations(DSCSignalIds.KEY_T0ADC) { IsRaw = true, Node = MercuryNodeRole.Qsh });

            // Within the T0 group, the mV and °C entries set IsServiceDiagnostic. The Counts entry
            // above sets neither IsServiceDiagnostic nor IsRequired. It carries only the IsRaw
            // flag and the Qsh node.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_T0MV, variablesHandler,
                ThermalVariableConstants.T0MV, "mV", new DSCVariableAssociations(DSCSignalIds.KEY_T0MV) { IsRaw = true, Node = MercuryNodeRole.Qsh, IsServiceDiagnostic = true}); //Sets the raw flag for mV

            // The signal id KEY_EXPERIMENTTC is mapped to the variable T0C. The connection between
            // a signal and a variable is set only by the pairing in each Add call, so signal and
            // variable names do not have to match. A search by variable name will not find the
            // signal id.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_EXPERIMENTTC, variablesHandler,
                ThermalVariableConstants.T0C, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_EXPERIMENTTC) { IsRaw = true, Node = MercuryNodeRole.Qsh, IsServiceDiagnostic = true });//uncalibrated experiment temp


            // This entry and the previous one map to different variables, T0C and T0UncorrectedC,
            // although their trailing remarks are the same. Their flags also differ: only the
            // previous entry sets IsServiceDiagnostic. Both are raw Qsh readings in °C.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_T0UncorrectedC, variablesHandler,
                ThermalVariableConstants.T0UncorrectedC, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_T0UncorrectedC) { IsRaw = true, Node = MercuryNodeRole.Qsh });//uncalibrated experiment temp

            // This maps KEY_REFTC to ReferenceC as a required raw Qsh temperature. A separate
            // entry further down maps KEY_REFTC2 to a different variable, ReferenceTC, with no
            // flags set. The two should not be merged just because their names look alike.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_REFTC, variablesHandler,
                ThermalVariableConstants.ReferenceC, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_REFTC) { IsRaw = true, Node = MercuryNodeRole.Qsh, IsRequired = true});

            // This is the first entry to use HeatFlowType. Each association builds its own new
            // List, so lists are never shared between entries, and editing one entry's list leaves
            // the others alone. This one lists both Cp and Conventional and sets
            // NormalUserPermitted and IsServiceDiagnostic, but sets neither IsRaw nor Node.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLETC, variablesHandler,
                ThermalVariableConstants.SampleTC, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLETC) { HeatFlowType = new List<MercuryHeatFlowType>{MercuryHeatFlowType.Cp, MercuryHeatFlowType.Conventional}, NormalUserPermitted = true, IsServiceDiagnostic = true});//calibrated experiment temp (raw sample tc)

            // The filtered T0 temperature sets only IsRequired. It has no node, no raw flag, no
            // heat-flow type and no calibration types, so every other property keeps the
            // DSCVariableAssociations default.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_T0CFILT, variablesHandler,
                ThermalVariableConstants.T0CFilt, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_T0CFILT) { IsRequired = true });//filtered experiment temp

            // This entry keeps the Cp and Conventional heat-flow types of the sample TC entry and
            // adds a CalibrationTypes list of None and TempTransform. Like HeatFlowType, that list
            // is a fresh instance created for this one association.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_UNC, variablesHandler,
                ThermalVariableConstants.SampleTCUnc, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_UNC) { HeatFlowType = new List<MercuryHeatFlowType>{MercuryHeatFlowType.Cp, MercuryHeatFlowType.Conventional}, CalibrationTypes = new List<CalibrationTypes> { CalibrationTypes.None, CalibrationTypes.TempTransform } });//Sample TC uncorrected

            // The "µV" unit here, and the "°C", "mW/cm²" and "mJ/°C" units elsewhere, contain
            // non-ASCII characters inside string literals. The source must keep an encoding that
            // preserves them, or the registered unit labels will change. This entry is a raw Qsh
            // signal, open to normal users and flagged for service diagnostics.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTATUVUNC, variablesHandler,
                ThermalVariableConstants.DeltaTUVUnc, "µV",
                new DSCVariableAssociations(DSCSignalIds.KEY_DELTATUVUNC) { IsRaw = true, Node = MercuryNodeRole.Qsh, NormalUserPermitted = true, IsServiceDiagnostic = true });//deltaT raw uv

            // The T1 heat flow entries (this one, the filtered one next and the uncorrected one
            // further down) are all tagged Cp. The T4 heat flow, filtered T4 and uncorrected T4
            // entries are tagged Conventional. New members of either family should follow the tag
            // of that family.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOWT1, variablesHandler,
            ThermalVariableConstants.HeatFlowT1, "mW",
            new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOWT1) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Cp }, IsServiceDiagnostic=true });//Heat flow for Cp

            // The filtered T1 heat flow lists both the TotalHeatFlow and ReversingHeatFlow
            // calibration types and is open to normal users. The unfiltered T1 entry above is
            // neither of these; it is only a Cp-tagged diagnostic.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOWT1FILT, variablesHandler,
            ThermalVariableConstants.HeatFlowT1Filt, "mW",
            new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOWT1FILT) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Cp }, CalibrationTypes = new List<CalibrationTypes> { CalibrationTypes.TotalHeatFlow, CalibrationTypes.ReversingHeatFlow }, NormalUserPermitted = true });

            // The filtered T4 heat flow carries only the Conventional heat-flow type. It sets no
            // calibration types, node, raw flag or permission flags.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOWT4FILT, variablesHandler,
            ThermalVariableConstants.HeatFlowT4Filt, "mW",
            new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOWT4FILT) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Conventional} });

            // This entry uses the RawSample heat-flow type with the TotalHeatFlow and
            // ReversingHeatFlow calibrations, and is open to normal users and flagged for
            // diagnostics. The sample-pan entry that follows has the same heat-flow and
            // calibration lists, but adds the Calorimeter node and drops NormalUserPermitted.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_UNC_CALIB, variablesHandler,
            ThermalVariableConstants.SampleTCUncalib, "°C",
            new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_UNC_CALIB) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.RawSample }, CalibrationTypes = new List<CalibrationTypes> { CalibrationTypes.TotalHeatFlow, CalibrationTypes.ReversingHeatFlow }, NormalUserPermitted = true, IsServiceDiagnostic = true });//rawSample TC uncorrected

            // This entry names a node without setting IsRaw. In the initializer, Node and IsRaw
            // are separate properties, so a node can be given on its own, as it also is for some
            // pre-filter, delta T1 and phase entries further down.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_PAN_UNC_CALIB, variablesHandler,
            ThermalVariableConstants.SamplePanTCUncalib, "°C",
            new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_PAN_UNC_CALIB) { Node = MercuryNodeRole.Calorimeter, HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.RawSample }, CalibrationTypes = new List<CalibrationTypes> { CalibrationTypes.TotalHeatFlow, CalibrationTypes.ReversingHeatFlow }, IsServiceDiagnostic = true });//rawSample TC uncorrected

            // This entry is tagged with the DirectHeatCapacity calibration type, together with
            // RawSample. The uncorrected direct heat capacity entry below uses the same
            // calibration type. No other entry in the method lists it.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLEPANTC, variablesHandler,
            ThermalVariableConstants.SamplePanTC, "°C",
            new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLEPANTC) { HeatFlowType = new List<MercuryHeatFlowType> {MercuryHeatFlowType.RawSample}, CalibrationTypes = new List<CalibrationTypes> { CalibrationTypes.DirectHeatCapacity }, IsServiceDiagnostic = true });//Expt TC with no Td

            // This entry maps to the shared VariableConstants.Temperature instead of a
            // thermal-specific constant. VariableConstants also supplies HeatFlow,
            // ExperimentTimeSeconds and TempRateCperMin below. Every other target comes from
            // ThermalVariableConstants or MercuryMDSCVariableConstants.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TC, variablesHandler,
                VariableConstants.Temperature, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_TC) { IsRequired = true });//Calibrated temperature

            // The "mJ/°C" unit matches the other heat-capacity entries in this method. The unit
            // string is the only unit information given at registration, so a related variable
            // added later would use the same literal to stay consistent.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DIRECTHEATCAPACITY_UNC, variablesHandler,
                ThermalVariableConstants.DirectHeatCapacityUnc, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_DIRECTHEATCAPACITY_UNC) { CalibrationTypes = new List<CalibrationTypes> { CalibrationTypes.DirectHeatCapacity }, HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.RawSample }, NormalUserPermitted = true, IsServiceDiagnostic = true });

            // The corrected direct heat capacity is required and tagged RawSample. Unlike the
            // uncorrected entry above, it lists no calibration types, is not open to normal users
            // and is not a diagnostic.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DIRECTHEATCAPACITY, variablesHandler,
                ThermalVariableConstants.DirectHeatCapacity, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_DIRECTHEATCAPACITY) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.RawSample }, IsRequired = true });

            // The filtered T4P heat flow combines the RawSample type, the TotalHeatFlow and
            // ReversingHeatFlow calibrations, and normal-user access. The filtered T1 heat flow
            // has the same combination apart from its Cp tag.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEAT_FLOW_T4P_FILT, variablesHandler,
                ThermalVariableConstants.HeatFlowT4PFilt, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_HEAT_FLOW_T4P_FILT) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.RawSample }, CalibrationTypes = new List<CalibrationTypes> { CalibrationTypes.TotalHeatFlow, CalibrationTypes.ReversingHeatFlow }, NormalUserPermitted = true});

            // Like the temperature entry, the generic heat flow targets VariableConstants. It is
            // marked IsRequired and sets nothing else.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOW, variablesHandler,
            VariableConstants.HeatFlow, "mW",
            new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOW) { IsRequired = true });//Heat flow

            // This call passes no unit string. It uses the Add overload that goes straight from
            // the variable constant to the associations. The same overload serves the other
            // unit-less entries, such as the status flags, the filter constants and most
            // MercuryMDSCVariableConstants targets.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_WPG, variablesHandler,
            ThermalVariableConstants.WattsPerGram,
            new DSCVariableAssociations(DSCSignalIds.KEY_WPG));

            // This is the first IsModulation entry. The modulated filtered heat flow, the
            // modulated temperature and the modulated T0 heat capacity under KEY_MDSCMODAMP each
            // pair IsModulation with IsRequired. Several of the final modulated results near the
            // end do the same.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_MDSC_HF_FILT, variablesHandler,
            ThermalVariableConstants.Modulated_HeatFlowFilt, "mW",
            new DSCVariableAssociations(DSCSignalIds.KEY_MDSC_HF_FILT) { IsRequired = true, IsModulation = true });//Mod filtered heat flow

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_MDSC_TEMP_FILT, variablesHandler,
            ThermalVariableConstants.Modulated_Temperature, "°C",
            new DSCVariableAssociations(DSCSignalIds.KEY_MDSC_TEMP_FILT) { IsRequired = true, IsModulation = true });//mod filtered temp

            // The filtered delta T0 in µV sets only IsServiceDiagnostic. It has no node, heat-flow
            // type or calibration type.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_MDSC_DELTAT0UVFILT, variablesHandler,
            ThermalVariableConstants.DeltaT0UVFilt, "µV",
            new DSCVariableAssociations(DSCSignalIds.KEY_MDSC_DELTAT0UVFILT) { IsServiceDiagnostic = true }); //delta T0 filtered  

            // The uncorrected filtered delta T0 lists CalibrationTypes.None alone. The uncorrected
            // filtered delta T two entries down adds TempTransform to None, so the two differ in
            // which calibrations they list.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_MDSC_DELTAT0UNCUVFILT, variablesHandler,
            ThermalVariableConstants.DeltaT0UncUVFilt, "µV",
            new DSCVariableAssociations(DSCSignalIds.KEY_MDSC_DELTAT0UNCUVFILT) { CalibrationTypes = new List<CalibrationTypes> { CalibrationTypes.None } }); //Uncorrected delta T0 filtered

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_MDSC_DELTATUNCUVFILT, variablesHandler,
            ThermalVariableConstants.DeltaTUncUVFilt, "µV",
            new DSCVariableAssociations(DSCSignalIds.KEY_MDSC_DELTATUNCUVFILT) { CalibrationTypes = new List<CalibrationTypes> { CalibrationTypes.None, CalibrationTypes.TempTransform }, IsServiceDiagnostic = true }); //Uncorrected delta T filtered

            // The corrected filtered delta T in µV is IsRequired. It lists no calibration types
            // and has no diagnostic flag, unlike its uncorrected counterpart above.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_MDSC_DELTAT_UVFILT, variablesHandler,
            ThermalVariableConstants.DeltaTUVFilt, "µV",
            new DSCVariableAssociations(DSCSignalIds.KEY_MDSC_DELTAT_UVFILT) { IsRequired = true }); //delta T filtered

            // The modulated T0 heat capacity, in mJ/°C, is registered under KEY_MDSCMODAMP with
            // IsRequired and IsModulation. It is one of the three early modulated entries that
            // carry both flags.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_MDSCMODAMP, variablesHandler,
            ThermalVariableConstants.Modulated_T0HeatCapacity, "mJ/°C",
            new DSCVariableAssociations(DSCSignalIds.KEY_MDSCMODAMP) { IsRequired = true, IsModulation = true });
            
            // The purge flows are raw values from the BufferCircuitBoard node, in mL/min. The cell
            // purge is required, while the base purge below is instead open to normal users.
            // Neither entry sets both of these flags.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PURGE_CELL, variablesHandler,
                ThermalVariableConstants.CellPurgeFlow, "mL/min",
                new DSCVariableAssociations(DSCSignalIds.KEY_PURGE_CELL) { IsRaw = true, Node = MercuryNodeRole.BufferCircuitBoard, IsRequired = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PURGE_BASE, variablesHandler,
                ThermalVariableConstants.BasePurgeFlow, "mL/min",
                new DSCVariableAssociations(DSCSignalIds.KEY_PURGE_BASE) { IsRaw = true, Node = MercuryNodeRole.BufferCircuitBoard, NormalUserPermitted = true });

            // Experiment time uses the unit-less overload and the shared
            // VariableConstants.ExperimentTimeSeconds. It is required but sets no raw flag or
            // node.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_EXPT_APP_TIME, variablesHandler,
                VariableConstants.ExperimentTimeSeconds, new DSCVariableAssociations(DSCSignalIds.KEY_EXPT_APP_TIME) {IsRequired = true});

            // Power requested and set temperature come from the Qsh node. Power delivered and
            // power supplied further down come from the Heater node. All four are raw, and only
            // the Qsh pair is also open to normal users.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_POWER_REQUESTED, variablesHandler,
                ThermalVariableConstants.PowerRequestedW, "W", new DSCVariableAssociations(DSCSignalIds.KEY_POWER_REQUESTED) { IsRaw = true, NormalUserPermitted = true, Node = MercuryNodeRole.Qsh, IsServiceDiagnostic = true});
            
            // The set temperature lists the same flags as power requested (raw, normal user,
            // diagnostic, Qsh node), only written in a different order within the initializer.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SET_TEMP, variablesHandler,
                ThermalVariableConstants.SetTemperatureC, "°C", new DSCVariableAssociations(DSCSignalIds.KEY_SET_TEMP) { IsRaw = true, NormalUserPermitted = true, IsServiceDiagnostic = true, Node = MercuryNodeRole.Qsh });
            
            // Power delivered is raw from the Heater node and is the only power entry with
            // IsRequired. Power supplied, registered later from the same node, sets neither
            // IsRequired nor any diagnostic flag.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_POWER_DELIVERED, variablesHandler,
                ThermalVariableConstants.PowerDeliveredW, "W", new DSCVariableAssociations(DSCSignalIds.KEY_POWER_DELIVERED) { IsRaw = true, Node = MercuryNodeRole.Heater, IsRequired = true});
            
            // The delta T0 readings come as ADC counts, millivolts and microvolts. The ADC and mV
            // forms are raw Qsh entries, and the µV form is registered differently, as the
            // following call shows.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTAT0ADC, variablesHandler,
                ThermalVariableConstants.DeltaT0ADC, "Counts", new DSCVariableAssociations(DSCSignalIds.KEY_DELTAT0ADC) { IsRaw = true, Node = MercuryNodeRole.Qsh });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTAT0MV, variablesHandler,
                ThermalVariableConstants.DeltaT0MV, "mV", new DSCVariableAssociations(DSCSignalIds.KEY_DELTAT0MV) { IsRaw = true, Node = MercuryNodeRole.Qsh });//Sets the raw flag for mV

            // This is the only call in the method that passes null instead of a
            // DSCVariableAssociations instance. No flags, node or type lists are attached to this
            // signal here. Whatever the signals service does with a null association applies to it
            // alone.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTAT0UV, variablesHandler,
                ThermalVariableConstants.DeltaT0UV, "µV", null); //Hides in UI but stops error in log otherwise generates

            // The uncorrected delta T0 in µV is the raw Qsh form, open to normal users and flagged
            // for diagnostics. The corrected µV entry above is registered with null associations.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_UNCORRECTED_DELTAT0UV, variablesHandler,
                ThermalVariableConstants.DeltaT0UVUnc, "µV",
                new DSCVariableAssociations(DSCSignalIds.KEY_UNCORRECTED_DELTAT0UV) { IsRaw = true, Node = MercuryNodeRole.Qsh, NormalUserPermitted = true, IsServiceDiagnostic = true });//Sets the raw flag for mV

            // The uncorrected and corrected delta T0 in °C are registered with a default
            // DSCVariableAssociations, so every property keeps its default. This is not the same
            // as the null passed for the corrected µV entry.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_UNCORRECTED_DELTAT0C, variablesHandler,
                ThermalVariableConstants.DeltaT0CUnc, "°C", new DSCVariableAssociations(DSCSignalIds.KEY_UNCORRECTED_DELTAT0C)); //Hides in UI but stops error in log otherwise generates

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTAT0C, variablesHandler,
                ThermalVariableConstants.DeltaT0C, "°C", new DSCVariableAssociations(DSCSignalIds.KEY_DELTAT0C)); //Hides in UI but stops error in log otherwise generates

            // The filtered uncorrected delta T0 in °C is flagged for diagnostics. Its corrected
            // counterpart on the next call keeps the default associations.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_MDSC_DELTAT0CUNCFILT, variablesHandler,
                ThermalVariableConstants.DeltaT0CUncorrectedFilt, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_MDSC_DELTAT0CUNCFILT) { IsServiceDiagnostic = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_MDSC_DELTAT0CFILT, variablesHandler,
                ThermalVariableConstants.DeltaT0CFilt, "°C", new DSCVariableAssociations(DSCSignalIds.KEY_MDSC_DELTAT0CFILT)); //delta T0C filtered  

            // The delta T readings follow the delta T0 pattern: raw ADC and mV entries on the Qsh
            // node, then µV, °C and rate forms with their own flags.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTATADC, variablesHandler,
                ThermalVariableConstants.DeltaTADC, "ADC",
                new DSCVariableAssociations(DSCSignalIds.KEY_DELTATADC) { IsRaw = true, Node = MercuryNodeRole.Qsh });//deltaT raw

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTATMV, variablesHandler,
                ThermalVariableConstants.DeltaTMV, "mV",
                new DSCVariableAssociations(DSCSignalIds.KEY_DELTATMV) { IsRaw = true, Node = MercuryNodeRole.Qsh });//deltaT raw

            // The corrected delta T in µV sets only IsServiceDiagnostic. The uncorrected µV form
            // was registered earlier as DeltaTUVUnc, a raw Qsh entry open to normal users.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTATUV, variablesHandler,
                ThermalVariableConstants.DeltaTUV, "µV", new DSCVariableAssociations(DSCSignalIds.KEY_DELTATUV) { IsServiceDiagnostic = true }); //Hides in UI but stops error in log otherwise generates

            // The uncorrected delta T in °C is raw on the Qsh node and flagged for diagnostics.
            // The corrected °C entry on the next call is a diagnostic only, with no node or raw
            // flag.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_UNCORRECTED_DELTATC, variablesHandler,
                ThermalVariableConstants.DeltaTCUnc, "°C", new DSCVariableAssociations(DSCSignalIds.KEY_UNCORRECTED_DELTATC) { IsRaw=true, Node = MercuryNodeRole.Qsh, IsServiceDiagnostic = true }); //Hides in UI but stops error in log otherwise generates

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTATC, variablesHandler,
                ThermalVariableConstants.DeltaTC, "°C", new DSCVariableAssociations(DSCSignalIds.KEY_DELTATC) { IsServiceDiagnostic = true }); //Hides in UI but stops error in log otherwise generates

            // Rate entries such as this one use the literal "°C/s". The temperature-rate entry
            // further down, which maps to VariableConstants.TempRateCperMin, passes no unit
            // string.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DTCRATE, variablesHandler,
                ThermalVariableConstants.DeltaTCRate, "°C/s", new DSCVariableAssociations(DSCSignalIds.KEY_DTCRATE)); //Hides in UI but stops error in log otherwise generates

            // The filtered delta T in °C, uncorrected here and corrected next, both keep the
            // default associations.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTATCUNCFILT, variablesHandler,
                ThermalVariableConstants.DeltaTCUncFilt, "°C", new DSCVariableAssociations(DSCSignalIds.KEY_DELTATCUNCFILT)); //Hides in UI but stops error in log otherwise generates

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTATCFILT, variablesHandler,
                ThermalVariableConstants.DeltaTCFilt, "°C", new DSCVariableAssociations(DSCSignalIds.KEY_DELTATCFILT)); //Hides in UI but stops error in log otherwise generates

            // The reference junction readings in ADC and mV are raw entries from the Qsh node.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_REFJUNCADC, variablesHandler,
                ThermalVariableConstants.ReferenceJunctionTemperatureADC, "ADC",
                new DSCVariableAssociations(DSCSignalIds.KEY_REFJUNCADC) { IsRaw = true, Node = MercuryNodeRole.Qsh }); //Stops error in log otherwise generates

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_REFJUNCADCMV, variablesHandler,
                ThermalVariableConstants.ReferenceJunctionTemperatureADCmV, "mV",
                new DSCVariableAssociations(DSCSignalIds.KEY_REFJUNCADCMV) { IsRaw = true, Node = MercuryNodeRole.Qsh });

            // The status signals named IsCooling, IsRamping, IsModulating and IsHelium use the
            // unit-less overload and are all raw. IsHelium comes from BufferCircuitBoard, and the
            // other three come from Qsh.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_ISCOOLING, variablesHandler,
                ThermalVariableConstants.IsCooling,
                new DSCVariableAssociations(DSCSignalIds.KEY_ISCOOLING) { IsRaw = true, Node = MercuryNodeRole.Qsh }); 

            // KEY_REFTC2 maps to ReferenceTC and keeps default associations. This is separate from
            // the required, raw KEY_REFTC entry that maps to ReferenceC.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_REFTC2, variablesHandler,
                ThermalVariableConstants.ReferenceTC, "°C", new DSCVariableAssociations(DSCSignalIds.KEY_REFTC2)); //Stops error in log otherwise generates

            // The coefficient entries carry units of °C/W and J/°C and are each flagged for
            // diagnostics. The signal ids KEY_CR, KEY_RS, KEY_CC and KEY_CS are linked to their
            // variables only by these calls.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_CR, variablesHandler,
                ThermalVariableConstants.CoefficientRr, "°C/W",
                new DSCVariableAssociations(DSCSignalIds.KEY_CR) { IsServiceDiagnostic = true}); //Hides in UI but stops error in log otherwise generates

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_RS, variablesHandler,
                ThermalVariableConstants.CoefficientRs, "°C/W",
                new DSCVariableAssociations(DSCSignalIds.KEY_RS) { IsServiceDiagnostic = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_CC, variablesHandler,
                ThermalVariableConstants.CoefficientCr, "J/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_CC) { IsServiceDiagnostic = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_CS, variablesHandler,
                ThermalVariableConstants.CoefficientCs, "J/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_CS) { IsServiceDiagnostic = true });

            // The sample TC rate, in °C/s, keeps default associations, as do most of the rate
            // entries in this method.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TCRATE, variablesHandler,
                ThermalVariableConstants.SampleTCRate, "°C/s", new DSCVariableAssociations(DSCSignalIds.KEY_TCRATE)); //Hides in UI but stops error in log otherwise generates

            // This entry maps KEY_EINSTEINS to the EinsteinsConstant variable through the
            // unit-less overload and flags it for diagnostics.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_EINSTEINS, variablesHandler,
                ThermalVariableConstants.EinsteinsConstant,
                new DSCVariableAssociations(DSCSignalIds.KEY_EINSTEINS) { IsServiceDiagnostic = true });

            // The sample pan resistance in °C/W is flagged for diagnostics. The reference pan
            // resistance on the next call keeps the defaults.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_RP, variablesHandler,
                ThermalVariableConstants.SamplePanResistance, "°C/W",
                new DSCVariableAssociations(DSCSignalIds.KEY_RP) { IsServiceDiagnostic = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_REFPAN_RESISTANCE, variablesHandler,
                ThermalVariableConstants.ReferencePanResistance, "°C/W", new DSCVariableAssociations(DSCSignalIds.KEY_REFPAN_RESISTANCE)); //Hides in UI but stops error in log otherwise generates

            // T5C uses the unit-less overload with default associations.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_T5C, variablesHandler,
                ThermalVariableConstants.T5C, new DSCVariableAssociations(DSCSignalIds.KEY_T5C)); //Hides in UI but stops error in log otherwise generates

            // The unit literal "°C/min/°C/min" is a ratio of two rates. It is registered exactly
            // as written, and the entry is flagged for diagnostics.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATINGRATIO, variablesHandler,
                ThermalVariableConstants.HeatingRateRatio, "°C/min/°C/min",
                new DSCVariableAssociations(DSCSignalIds.KEY_HEATINGRATIO) { IsServiceDiagnostic = true}); //Hides in UI but stops error in log otherwise generates

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_ISRAMPING, variablesHandler,
                ThermalVariableConstants.IsRamping,
                new DSCVariableAssociations(DSCSignalIds.KEY_ISRAMPING) { IsRaw = true, Node = MercuryNodeRole.Qsh }); //Hides in UI but stops error in log otherwise generates


            // The reference pan and sample pan TC rates are both in °C/s with default
            // associations.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_REFPAN_TCRATE, variablesHandler,
                ThermalVariableConstants.ReferencePanTCRate, "°C/s", new DSCVariableAssociations(DSCSignalIds.KEY_REFPAN_TCRATE)); //Hides in UI but stops error in log otherwise generates

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLEPANTCRATE, variablesHandler,
                ThermalVariableConstants.SamplePanTCRate, "°C/s", new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLEPANTCRATE)); //Hides in UI but stops error in log otherwise generates

            // The T4 and T4P heat flows are both open to normal users and flagged for diagnostics.
            // T4 is tagged Conventional and T4P is tagged RawSample, so they fall under different
            // heat-flow types despite their similar names.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOW_T4, variablesHandler,
            ThermalVariableConstants.HeatFlowT4, "mW",
            new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOW_T4) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Conventional }, NormalUserPermitted = true, IsServiceDiagnostic = true });//Heat flow for Hc

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOW_T4P, variablesHandler,
            ThermalVariableConstants.HeatFlowT4P, "mW",
            new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOW_T4P) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.RawSample }, NormalUserPermitted = true, IsServiceDiagnostic = true}); //Raw heat flow for Hc

            // The T5 heat flow and the filtered T5 use the unit-less overload with defaults. The
            // uncorrected T5 heat flow further down passes "mW".
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOWT5, variablesHandler,
                ThermalVariableConstants.HeatFlowT5, new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOWT5)); //Cell Hc heat flow, which is current a.k.a. legacy heat flow

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_CONVENTIONALT5_FILT, variablesHandler,
                ThermalVariableConstants.T5Filt, new DSCVariableAssociations(DSCSignalIds.KEY_CONVENTIONALT5_FILT)); //Filtered Conventional T5

            // The uncorrected heat flows for T1, T4 and T4P are all flagged for diagnostics. T1 is
            // tagged Cp, and T4 and T4P are tagged Conventional.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOWT1UNC, variablesHandler,
                ThermalVariableConstants.HeatFlowT1Unc, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOWT1UNC) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Cp }, IsServiceDiagnostic = true});//Uncorrected Heat flow for t1

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOWT4UNC, variablesHandler,
                 ThermalVariableConstants.HeatFlowT4Unc, "mW",
                 new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOWT4UNC) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Conventional }, IsServiceDiagnostic = true });//Uncorrected Heat flow for Conventional

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOWT4P_UNC, variablesHandler,
            ThermalVariableConstants.HeatFlowT4PUnc, "mW",
            new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOWT4P_UNC) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Conventional }, IsServiceDiagnostic = true});//Uncorrected Heat flow for Hc

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_CONVENTIONALT5_UNC, variablesHandler,
                ThermalVariableConstants.HeatFlowT5Unc, "mW", new DSCVariableAssociations(DSCSignalIds.KEY_CONVENTIONALT5_UNC)); //Cell Hc uncorrected heat flow, which is legacy which is current

            // The four term entries, HeatFlowT4Term1 to HeatFlowT4Term4, share the Conventional
            // tag and the mW unit and set nothing else.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOWTERM1, variablesHandler,
                ThermalVariableConstants.HeatFlowT4Term1, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOWTERM1) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Conventional } }); //Heat flow for Hc term1

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOWTERM2, variablesHandler,
                ThermalVariableConstants.HeatFlowT4Term2, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOWTERM2) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Conventional } }); //Heat flow for Hc term2

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOWTERM3, variablesHandler,
                ThermalVariableConstants.HeatFlowT4Term3, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOWTERM3) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Conventional } }); //Heat flow for Hc term3

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOWTERM4, variablesHandler,
                ThermalVariableConstants.HeatFlowT4Term4, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOWTERM4) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Conventional } }); //Heat flow for Hc term4

            // The T0 rate, in °C/s, keeps default associations.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_T0RATE, variablesHandler,
                ThermalVariableConstants.T0CRate, "°C/s", new DSCVariableAssociations(DSCSignalIds.KEY_T0RATE)); //Hides in UI but stops error in log otherwise generates

            // IsModulating is a raw Qsh status entry registered with the unit-less overload.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_ISMODULATING, variablesHandler,
                ThermalVariableConstants.IsModulating,
                new DSCVariableAssociations(DSCSignalIds.KEY_ISMODULATING) { IsRaw = true, Node = MercuryNodeRole.Qsh });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLEPAN_TC, variablesHandler,
                ThermalVariableConstants.ReferencePanTC, "°C", new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLEPAN_TC));//Hides in UI but stops error in log otherwise generates

            // The reference heat flow, in mW, sets only IsServiceDiagnostic.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_REFHEAT_FLOW, variablesHandler,
                ThermalVariableConstants.ReferenceHeatFlow, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_REFHEAT_FLOW) { IsServiceDiagnostic = true});//Hides in UI but stops error in log otherwise generates

            // The uncorrected sample pan TC sets only a RawSample heat-flow type. It has no flags
            // and no node.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLEPAN_TC_UNC, variablesHandler,
                ThermalVariableConstants.SamplePanTCUnc, "°C", new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLEPAN_TC_UNC) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.RawSample } });//Hides in UI but stops error in log otherwise generates

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLEHEATFLOWAVE, variablesHandler,
                ThermalVariableConstants.ReferenceHeatFlowAverage, "mW", new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLEHEATFLOWAVE));//Hides in UI but stops error in log otherwise generates

            // The T5 temperature rate and the KEY_CONINGRATIOT5 entry both use the unit-less
            // overload with defaults.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_T5RATE, variablesHandler,
                ThermalVariableConstants.T5TemperatureRate, new DSCVariableAssociations(DSCSignalIds.KEY_T5RATE)); //Hides in UI but stops error in log otherwise generates

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_REFTCRATE, variablesHandler,
                ThermalVariableConstants.ReferenceTCRate, "°C/s", new DSCVariableAssociations(DSCSignalIds.KEY_REFTCRATE)); //Hides in UI but stops error in log otherwise generates

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLETCRATEAVERAGE, variablesHandler,
                ThermalVariableConstants.SampleTCRateAverage, "°C/s", new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLETCRATEAVERAGE)); //Hides in UI but stops error in log otherwise generates

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_CONINGRATIOT5, variablesHandler,
                ThermalVariableConstants.IdT5HeatingRateRatio, new DSCVariableAssociations(DSCSignalIds.KEY_CONINGRATIOT5)); //Hides in UI but stops error in log otherwise generates

            // The sample heat flow rate, in mW/s, keeps default associations.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLEHEATFLOWRATE, variablesHandler,
                ThermalVariableConstants.SampleHeatFlowRate, "mW/s", new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLEHEATFLOWRATE)); //Hides in UI but stops error in log otherwise generates

            // The temperature rate targets the shared VariableConstants.TempRateCperMin. It is raw
            // on the Qsh node and passes no unit string.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TEMPERATURERATE, variablesHandler,
                VariableConstants.TempRateCperMin, new DSCVariableAssociations(DSCSignalIds.KEY_TEMPERATURERATE) { IsRaw = true, Node = MercuryNodeRole.Qsh });

            // The board temperatures come from three nodes: GDM from BufferCircuitBoard, FCM from
            // Heater and FEP from Qsh. All three are raw, open to normal users and flagged for
            // diagnostics.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_GDM_A2D_BOARD_TEMPERATURE, variablesHandler,
                ThermalVariableConstants.IdGdmObA2dBoardTempC, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_GDM_A2D_BOARD_TEMPERATURE) { IsRaw = true, Node = MercuryNodeRole.BufferCircuitBoard, NormalUserPermitted = true, IsServiceDiagnostic = true }); // Sets the raw flag for PrCTemperature.

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FCM_A2D_BOARD_TEMPERATURE, variablesHandler,
                ThermalVariableConstants.IdFcmObA2dBoardTempC, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_FCM_A2D_BOARD_TEMPERATURE) { IsRaw = true, Node = MercuryNodeRole.Heater, NormalUserPermitted = true, IsServiceDiagnostic = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FEP_A2D_BOARD_TEMPERATURE, variablesHandler,
                ThermalVariableConstants.IdFepObA2dBoardTempC, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_FEP_A2D_BOARD_TEMPERATURE) { IsRaw = true, Node = MercuryNodeRole.Qsh, NormalUserPermitted = true, IsServiceDiagnostic = true }); // Sets the raw flag for PrCTemperature.

            // IsHelium is raw from the BufferCircuitBoard node, the same node as the purge flows
            // and the GDM board temperature.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_ISHELIUM, variablesHandler,
                ThermalVariableConstants.IsHelium,
                new DSCVariableAssociations(DSCSignalIds.KEY_ISHELIUM) { IsRaw = true, Node = MercuryNodeRole.BufferCircuitBoard });

            // The amplifier temperature is raw from Qsh and flagged for diagnostics, but unlike
            // the board temperatures it is not open to normal users.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DTA_AMP_TEMP, variablesHandler,
                ThermalVariableConstants.IdDTAmpTempC, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_DTA_AMP_TEMP) { IsRaw = true, Node = MercuryNodeRole.Qsh, IsServiceDiagnostic = true });

            // Power supplied is raw from the Heater node and sets no other flags.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_POWER_SUPPLIED, variablesHandler,
                ThermalVariableConstants.PowerSuppliedW, "W", new DSCVariableAssociations(DSCSignalIds.KEY_POWER_SUPPLIED) { IsRaw = true, Node = MercuryNodeRole.Heater});

            // The filter-constant entries use the unit-less overload.
            // KEY_FILTERCONST_DELTAT0UVFILT, on the next call, is the only one in this group
            // marked IsRequired. A few others are diagnostics, and the T4 and T4P constants also
            // carry heat-flow types.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERCONST_T0CFILT, variablesHandler,
               ThermalVariableConstants.IdFilterConstT0CFilt, new DSCVariableAssociations(DSCSignalIds.KEY_FILTERCONST_T0CFILT));

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERCONST_DELTAT0UVFILT, variablesHandler,
                    ThermalVariableConstants.IdFilterConstDeltaT0UVFilt, new DSCVariableAssociations(DSCSignalIds.KEY_FILTERCONST_DELTAT0UVFILT) { IsRequired = true });


            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERCONST_DELTAT0UV, variablesHandler,
               ThermalVariableConstants.IdFilterConstDeltaT0UncUVFilt, new DSCVariableAssociations(DSCSignalIds.KEY_FILTERCONST_DELTAT0UV) { IsServiceDiagnostic = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERCONST_DELTAT0CUNCPRE, variablesHandler,
                ThermalVariableConstants.IdFilterConstDeltaT0CUncorrectedFilt, new DSCVariableAssociations(DSCSignalIds.KEY_FILTERCONST_DELTAT0CUNCPRE));

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERCONST_DELTAT0CPRE, variablesHandler,
                ThermalVariableConstants.IdFilterConstDeltaT0CFilt, new DSCVariableAssociations(DSCSignalIds.KEY_FILTERCONST_DELTAT0CPRE));

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERCONST_DELTATUVUNCPRE, variablesHandler,
                ThermalVariableConstants.IdFilterConstDeltaTUncUVFilt, new DSCVariableAssociations(DSCSignalIds.KEY_FILTERCONST_DELTATUVUNCPRE));

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERCONST_DELTATUNCUVFILT, variablesHandler,
                ThermalVariableConstants.IdFilterConstDeltaTUVFilt, new DSCVariableAssociations(DSCSignalIds.KEY_FILTERCONST_DELTATUNCUVFILT));

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERCONST_DELTATCUNCPRE, variablesHandler,
                ThermalVariableConstants.IdFilterConstDeltaTCUncFilt, new DSCVariableAssociations(DSCSignalIds.KEY_FILTERCONST_DELTATCUNCPRE));

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERCONST_DELTATCPRE, variablesHandler,
                ThermalVariableConstants.IdFilterConstDeltaTCFilt, new DSCVariableAssociations(DSCSignalIds.KEY_FILTERCONST_DELTATCPRE));

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERCONST_HEATFLOWT1PRE, variablesHandler,
                ThermalVariableConstants.IdFilterConstHeatFlowT1Filt, new DSCVariableAssociations(DSCSignalIds.KEY_FILTERCONST_HEATFLOWT1PRE) { IsServiceDiagnostic = true});

            // The T4 filter constant is the only filter-constant entry with calibration types,
            // TotalHeatFlow and ReversingHeatFlow. It is tagged Conventional, open to normal users
            // and flagged for diagnostics.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERCONST_HEATFLOWT4PRE, variablesHandler,
              ThermalVariableConstants.IdFilterConstHeatFlowT4Filt, new DSCVariableAssociations(DSCSignalIds.KEY_FILTERCONST_HEATFLOWT4PRE) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Conventional }, CalibrationTypes = new List<CalibrationTypes> { CalibrationTypes.TotalHeatFlow, CalibrationTypes.ReversingHeatFlow }, NormalUserPermitted= true, IsServiceDiagnostic = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERCONST_HEATFLOW_T5PRE, variablesHandler,
              ThermalVariableConstants.IdFilterConstHeatFlowT5Filt, new DSCVariableAssociations(DSCSignalIds.KEY_FILTERCONST_HEATFLOW_T5PRE));

            // The T4P filter constant is tagged RawSample, open to normal users and flagged for
            // diagnostics. It lists no calibration types.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERCONST_HEATFLOWT4P_FILT, variablesHandler,
                ThermalVariableConstants.FilterConstHeatFlowT4PFilt, new DSCVariableAssociations(DSCSignalIds.KEY_FILTERCONST_HEATFLOWT4P_FILT) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.RawSample }, NormalUserPermitted = true, IsServiceDiagnostic = true });

            // The real sample and real reference temperatures use the unit-less overload with
            // default associations.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_REAL_SAMPLE_TEMPERATURE, variablesHandler,
                ThermalVariableConstants.IdRealSampleTemperature, new DSCVariableAssociations(DSCSignalIds.KEY_REAL_SAMPLE_TEMPERATURE));

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_REAL_REFERENCE_TEMPERATURE, variablesHandler,
                ThermalVariableConstants.IdRealReferenceTemperature, new DSCVariableAssociations(DSCSignalIds.KEY_REAL_REFERENCE_TEMPERATURE));

            // The pre-filter experiment TC values come as an uncorrected value, flagged for
            // diagnostics, and a corrected value with defaults. Both use the unit-less overload.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_EXPERIMENT_TC_UNCORRECTED_PRE, variablesHandler,
                ThermalVariableConstants.T0CUncorrectedCPreFilt, new DSCVariableAssociations(DSCSignalIds.KEY_EXPERIMENT_TC_UNCORRECTED_PRE) { IsServiceDiagnostic = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_EXPERIMENT_TC_PRE, variablesHandler,
                ThermalVariableConstants.T0CPreFilt, new DSCVariableAssociations(DSCSignalIds.KEY_EXPERIMENT_TC_PRE));

            // The pre-filter uncorrected delta T and delta T0 are in µV. Only the delta T0 entry
            // names a node, Calorimeter, and it does so without IsRaw.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTA_T_UV_UNC_PRE, variablesHandler,
                ThermalVariableConstants.DeltaTUVUncPreFilt, "µV", new DSCVariableAssociations(DSCSignalIds.KEY_DELTA_T_UV_UNC_PRE));

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTA_T0_UV_UNC_PRE, variablesHandler,
                ThermalVariableConstants.DeltaT0UVUncPreFilt, "µV", new DSCVariableAssociations(DSCSignalIds.KEY_DELTA_T0_UV_UNC_PRE) { Node = MercuryNodeRole.Calorimeter });

            // The T1 delta T in µV is bound to the Calorimeter node, tagged Cp, open to normal
            // users and flagged for diagnostics. The °C form on the next call is tagged Cp and
            // flagged for diagnostics but uses the unit-less overload.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTA_T1_UV, variablesHandler,
                 ThermalVariableConstants.T1DeltaTUV, "µV",
                 new DSCVariableAssociations(DSCSignalIds.KEY_DELTA_T1_UV) { Node = MercuryNodeRole.Calorimeter, HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Cp }, NormalUserPermitted = true, IsServiceDiagnostic = true  }); //Hides in UI but stops error in log otherwise generates

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DELTA_T1_C, variablesHandler,
                ThermalVariableConstants.T1DeltaTC,
                new DSCVariableAssociations(DSCSignalIds.KEY_DELTA_T1_C) { HeatFlowType = new List<MercuryHeatFlowType> { MercuryHeatFlowType.Cp }, IsServiceDiagnostic = true }); //Hides in UI but stops error in log otherwise generates

            // The filtered uncorrected experiment temperature lists CalibrationTypes.None and is
            // open to normal users and flagged for diagnostics.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_EXPERIMENT_TC_UNCORRECTED, variablesHandler,
                ThermalVariableConstants.T0UncorrectedCFilt, "°C", new DSCVariableAssociations(DSCSignalIds.KEY_EXPERIMENT_TC_UNCORRECTED) { CalibrationTypes = new List<CalibrationTypes> { CalibrationTypes.None }, NormalUserPermitted = true, IsServiceDiagnostic = true });


            // The sample heat flow sets IsModulation together with IsServiceDiagnostic. The
            // modulated entries after it, down to the cosine, set IsModulation alone.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_HEAT_FLOW, variablesHandler,
            ThermalVariableConstants.SampleHeatFlow, "mW",
            new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_HEAT_FLOW) { IsModulation = true, IsServiceDiagnostic = true });//heat flow

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_HEAT_RATE, variablesHandler,
                ThermalVariableConstants.ReferenceHeatFlowRate, "mW/s",
                new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_HEAT_RATE) { IsModulation = true}); //indicated heat flow rate

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TEMPERATURE, variablesHandler,
            ThermalVariableConstants.Modulated_TemperatureFilt, "°C",
            new DSCVariableAssociations(DSCSignalIds.KEY_TEMPERATURE) { IsModulation = true});//filtered temp

            // The phase angle, sine and cosine all pass "Rad" as their unit string.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PHASEANGLE, variablesHandler,
                ThermalVariableConstants.Modulated_PhaseAngle, "Rad",
                new DSCVariableAssociations(DSCSignalIds.KEY_PHASEANGLE) { IsModulation = true}); //Phase angle

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SINE, variablesHandler,
                ThermalVariableConstants.Modulated_Sine, "Rad",
                new DSCVariableAssociations(DSCSignalIds.KEY_SINE) { IsModulation = true}); //Sine proportinal to temp

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_COSINE, variablesHandler,
                ThermalVariableConstants.Modulated_Cosine, "Rad",
                new DSCVariableAssociations(DSCSignalIds.KEY_COSINE) { IsModulation = true}); //Cosine proportional to heat flow

            // These are modulated averages of heat flow and temperature. Those targeting
            // MercuryMDSCVariableConstants use the unit-less overload, and so do the two
            // pan-temperature averages taken from ThermalVariableConstants.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AVERAGE_SAMPLE_HEAT_FLOW, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageSampleHeatFlow, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AVERAGE_SAMPLE_HEAT_FLOW) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AVERAGE_REFERENCE_HEAT_FLOW, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageReferenceHeatFlow, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AVERAGE_REFERENCE_HEAT_FLOW) { IsModulation = true });
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AVERAGE_SAMPLE_TEMPERATURE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageSampleTemperature, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AVERAGE_SAMPLE_TEMPERATURE) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AVERAGE_SAMPLEPAN_TEMPERATURE, variablesHandler,
                ThermalVariableConstants.Modulated_Average_SamplePanTemperature, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AVERAGE_SAMPLEPAN_TEMPERATURE) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AVERAGE_REFERENCE_TEMPERATURE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageReferenceTemperature, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AVERAGE_REFERENCE_TEMPERATURE) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AVERAGE_REFPAN_TEMPERATURE, variablesHandler,
                ThermalVariableConstants.Modulated_Average_ReferencePanTemperature, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AVERAGE_REFPAN_TEMPERATURE) { IsModulation = true});
            // The baseline-subtracted sine and cosine components start here. From this call to the
            // amplitude entries, every call targets MercuryMDSCVariableConstants, passes no unit
            // and sets only IsModulation.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_HEAT_FLOW_SINE_MDSC, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedHeatFlowSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_HEAT_FLOW_SINE_MDSC) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_HEAT_FLOW_SINE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedHeatFlowSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_HEAT_FLOW_SINE) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_HEAT_FLOW_COS, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedHeatFlowCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_HEAT_FLOW_COS) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_HEAT_FLOW_COS, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedHeatFlowCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_HEAT_FLOW_COS) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_SINE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedTemperatureSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_SINE) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_TEMP_SINE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedTemperatureSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_TEMP_SINE) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_COS, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedTemperatureCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_COS) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_TEMP_COS, variablesHandler,
              MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedTemperatureCosine,
              new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_TEMP_COS) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_SAMPLE_HEAT_FLOW_SINE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedSampleHeatFlowSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_SAMPLE_HEAT_FLOW_SINE) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_SAMPLE_HEAT_FLOW_SINE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedSampleHeatFlowSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_SAMPLE_HEAT_FLOW_SINE) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_SAMPLE_HEAT_FLOW_COS, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedSampleHeatFlowCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_SAMPLE_HEAT_FLOW_COS) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_SAMPLE_HEAT_FLOW_COS, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedSampleHeatFlowCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_SAMPLE_HEAT_FLOW_COS) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_REFERENCE_HEAT_FLOW_SINE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedReferenceHeatFlowSine, 
              new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_REFERENCE_HEAT_FLOW_SINE) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_REFERENCE_HEAT_FLOW_SINE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedReferenceHeatFlowSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_REFERENCE_HEAT_FLOW_SINE) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_REFERENCE_HEAT_FLOW_COS, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedReferenceHeatFlowCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_REFERENCE_HEAT_FLOW_COS) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_REFERENCE_HEAT_FLOW_COS, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedReferenceHeatFlowCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_REFERENCE_HEAT_FLOW_COS) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_SINE_MDSC, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedSampleTemperatureSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_SINE_MDSC) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_COS_MDSC, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedSampleTemperatureCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_COS_MDSC) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_SAMPLE_TEMP_COS_MDSC, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedSampleTemperatureCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_SAMPLE_TEMP_COS_MDSC) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_REFERENCE_TEMP_SINE_MDSC, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedReferenceTemperatureSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_REFERENCE_TEMP_SINE_MDSC) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_REFERENCE_TEMP_SINE_MDSC, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedReferenceTemperatureSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_REFERENCE_TEMP_SINE_MDSC) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_SAMPLE_TEMP_SINE_MDSC, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedSampleTemperatureSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_SAMPLE_TEMP_SINE_MDSC) { IsModulation = true }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_REFERENCE_TEMP_COS_MDSC, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedReferenceTemperatureCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_REFERENCE_TEMP_COS_MDSC) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_REFERENCE_TEMP_COS_MDSC, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedReferenceTemperatureCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_REFERENCE_TEMP_COS_MDSC) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_SINE_SAMPLEPAN, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedSamplePanTemperatureSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_SINE_SAMPLEPAN) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_TEMP_SINE_SAMPLEPAN, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedSamplePanTemperatureSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_TEMP_SINE_SAMPLEPAN) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_COS_SAMPLEPAN, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedSamplePanTemperatureCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_COS_SAMPLEPAN) { IsModulation = true  });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_TEMP_COS_SAMPLEPAN, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedSamplePanTemperatureCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_TEMP_COS_SAMPLEPAN) { IsModulation = true  });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_SINE_REFPAN, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedReferencePanTemperatureSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_SINE_REFPAN) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_TEMP_SINE_REFPAN, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedReferencePanTemperatureSine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_TEMP_SINE_REFPAN) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_COS_REFPAN, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageBaselineSubtractedReferencePanTemperatureCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_AVERAGE_TEMP_COS_REFPAN) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BLSUB_TEMP_COS_REFPAN, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedReferencePanTemperatureCosine, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BLSUB_TEMP_COS_REFPAN) { IsModulation = true }); 

            // Most amplitude and phase entries come in pairs. A signal whose id ends in _MDSC maps
            // to a filtered ThermalVariableConstants variable with a unit string, and the plain
            // signal maps to a MercuryMDSCVariableConstants variable without one.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_MDSC, variablesHandler,
                ThermalVariableConstants.Modulated_HeatFlowAmplitudeFilt, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_MDSC) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedHeatFlowAmplitude, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PHASE_MDSC, variablesHandler,
                ThermalVariableConstants.Modulated_HeatFlowPhaseFilt, "Rad",
                new DSCVariableAssociations(DSCSignalIds.KEY_PHASE_MDSC) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PHASE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedHeatFlowPhase, 
                new DSCVariableAssociations(DSCSignalIds.KEY_PHASE) { IsModulation = true}); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_MDSC_SAMPLE, variablesHandler,
                ThermalVariableConstants.Modulated_SampleHeatFlowFilt, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_MDSC_SAMPLE) { IsModulation = true }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_SAMPLE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedSampleHeatFlowAmplitude, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_SAMPLE) { IsModulation = true }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PHASE_MDSC_SAMPLE, variablesHandler,
                ThermalVariableConstants.Modulated_SampleHeatFlowPhaseFilt, "Rad",
                new DSCVariableAssociations(DSCSignalIds.KEY_PHASE_MDSC_SAMPLE) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PHASE_SAMPLE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedSampleHeatFlowPhase, 
                new DSCVariableAssociations(DSCSignalIds.KEY_PHASE_SAMPLE) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_MDSC_SAMPLE_SINE, variablesHandler,
                ThermalVariableConstants.Modulated_SampleHeatFlowSineAmplitudeFilt, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_MDSC_SAMPLE_SINE) { IsModulation = true}); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_SAMPLE_SINE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedSampleHeatFlowSineAmplitude, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_SAMPLE_SINE) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_MDSC_SAMPLE_COS, variablesHandler,
                ThermalVariableConstants.Modulated_SampleHeatFlowCosineAmplitudeFilt, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_MDSC_SAMPLE_COS) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_SAMPLE_COS, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedSampleHeatFlowCosineAmplitude, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_SAMPLE_COS) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_MDSC_REFERENCE, variablesHandler,
                ThermalVariableConstants.Modulated_ReferenceHeatFlowFilt, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_MDSC_REFERENCE) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_MDSC_REFERENCE_SINE, variablesHandler,
                ThermalVariableConstants.Modulated_ReferenceHeatFlowAmplitudeFilt, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_MDSC_REFERENCE_SINE) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_REFERENCE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedReferenceHeatFlowAmplitude, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_REFERENCE) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PHASE_MDSC_REFERENCE, variablesHandler,
                ThermalVariableConstants.Modulated_ReferenceHeatFlowPhaseFilt, "Rad",
                new DSCVariableAssociations(DSCSignalIds.KEY_PHASE_MDSC_REFERENCE) { IsModulation = true }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PHASE_REFERENCE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedReferenceHeatFlowPhase, 
                new DSCVariableAssociations(DSCSignalIds.KEY_PHASE_REFERENCE) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_MDSC_REFERENCE_SINE_PER_CYCLE, variablesHandler,
                ThermalVariableConstants.Modulated_ReferenceHeatFlowSineAmplitudeFilt, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_MDSC_REFERENCE_SINE_PER_CYCLE) { IsModulation = true }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_REFERENCE_SINE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedReferenceHeatFlowSineAmplitude, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_REFERENCE_SINE) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_MDSC_REFERENCE_COS_PER_CYCLE, variablesHandler,
                ThermalVariableConstants.Modulated_ReferenceHeatFlowCosineAmplitudeFilt, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_MDSC_REFERENCE_COS_PER_CYCLE) { IsModulation = true }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_REFERENCE_COS, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedReferenceHeatFlowCosineAmplitude, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_REFERENCE_COS) { IsModulation = true});

            // The sample pan modulated temperatures in °C follow the same pairing: filtered
            // variables with a unit, plain variables without one.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_PAN_AMPLITUDE_MDSC, variablesHandler,
                ThermalVariableConstants.Modulated_SamplePanTemperatureFilt, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_PAN_AMPLITUDE_MDSC) { IsModulation = true}); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_PAN_AMPLITUDE_SINE_MDSC, variablesHandler,
                ThermalVariableConstants.Modulated_SamplePanTemperatureAmplitudeFilt, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_PAN_AMPLITUDE_SINE_MDSC) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_PAN_AMPLITUDE_SINE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedSamplePanTemperatureAmplitude, 
                new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_PAN_AMPLITUDE_SINE) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_PAN_AMPLITUDE_COS_MDSC, variablesHandler,
                ThermalVariableConstants.Modulated_ReferencePanTemperatureFilt, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_PAN_AMPLITUDE_COS_MDSC) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_PAN_AMPLITUDE_COS, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedReferencePanTemperatureAmplitude, 
                new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_PAN_AMPLITUDE_COS) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TEMP_AMPLITUDE_MDSC, variablesHandler,
                ThermalVariableConstants.Modulated_TemperatureAmplitudeFilt, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_TEMP_AMPLITUDE_MDSC) { IsModulation = true}); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TEMP_AMPLITUDE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedTemperatureAmplitude, 
                new DSCVariableAssociations(DSCSignalIds.KEY_TEMP_AMPLITUDE) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TEMP_AMPLITUDE_SAMPLE_MDSC, variablesHandler,
                ThermalVariableConstants.Modulated_SampleTemperatureCosineAmplitudeFilt, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_TEMP_AMPLITUDE_SAMPLE_MDSC) { IsModulation = true}); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TEMP_AMPLITUDE_SAMPLE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedSampleTemperatureCosineAmplitude, 
                new DSCVariableAssociations(DSCSignalIds.KEY_TEMP_AMPLITUDE_SAMPLE) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TEMP_AMPLITUDE_SAMPLE_SINE_MDSC, variablesHandler,
                ThermalVariableConstants.Modulated_SampleTemperatureSineAmplitudeFilt, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_TEMP_AMPLITUDE_SAMPLE_SINE_MDSC) { IsModulation = true }); 

            // This plain amplitude entry targets ThermalVariableConstants instead of
            // MercuryMDSCVariableConstants, but still uses the unit-less overload like the other
            // plain entries.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TEMP_AMPLITUDE_SAMPLE_SINE, variablesHandler,
                ThermalVariableConstants.Modulated_SampleTemperatureSineAmplitude,
               new DSCVariableAssociations(DSCSignalIds.KEY_TEMP_AMPLITUDE_SAMPLE_SINE) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TEMP_AMPLITUDE_REFERENCE_MDSC, variablesHandler,
                ThermalVariableConstants.Modulated_ReferenceTemperatureCosineAmplitudeFilt, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_TEMP_AMPLITUDE_REFERENCE_MDSC) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TEMP_AMPLITUDE_REFERENCE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedReferenceTemperatureCosineAmplitude, 
                new DSCVariableAssociations(DSCSignalIds.KEY_TEMP_AMPLITUDE_REFERENCE) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TEMP_AMPLITUDE_REFERENCE_SINE_MDSC, variablesHandler,
                ThermalVariableConstants.Modulated_ReferenceTemperatureSineAmplitudeFilt, "°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_TEMP_AMPLITUDE_REFERENCE_SINE_MDSC) { IsModulation = true}); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TEMP_AMPLITUDE_REFERENCE_SINE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedReferenceTemperatureSineAmplitude, 
                new DSCVariableAssociations(DSCSignalIds.KEY_TEMP_AMPLITUDE_REFERENCE_SINE) { IsModulation = true  }); 

            // The overall modulated average heat flow and average temperature use the unit-less
            // overload and set only IsModulation.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AVERAGE_HEAT_FLOW, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageHeatFlow, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AVERAGE_HEAT_FLOW) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AVERAGE_TEMP, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedAverageTemperature, 
                new DSCVariableAssociations(DSCSignalIds.KEY_AVERAGE_TEMP) { IsModulation = true  }); 

            // The per-cycle filtered amplitudes carry units, mW for heat flow and °C for
            // temperature.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_AMPLITUDE_MDSC_SAMPLE_PER_CYCLE, variablesHandler,
                ThermalVariableConstants.Modulated_SampleHeatFlowAmplitudeFilt, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_AMPLITUDE_MDSC_SAMPLE_PER_CYCLE) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_PAN_AMPLITUDE_PER_CYCLE, variablesHandler,
                ThermalVariableConstants.Modulated_ReferencePanTemperatureAmplitudeFilt, "°C",
               new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_PAN_AMPLITUDE_PER_CYCLE) { IsModulation = true  }); 

            // These are whole-signal baseline-subtracted modulated values for heat flow and
            // temperature: overall, sample, reference and pans. All are unit-less and set only
            // IsModulation.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCHEATFLOW, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedHeatFlow, 
               new DSCVariableAssociations(DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCHEATFLOW) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCTEMP, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedTemperature, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCTEMP) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCSAMPLE_HEATFLOW, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedSampleHeatFlow, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCSAMPLE_HEATFLOW) { IsModulation = true}); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCSAMPLE_TEMP, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedSampleTemperature, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCSAMPLE_TEMP) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCREFERENCE_TEMP, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedReferenceTemperature, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCREFERENCE_TEMP) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCSAMPLE_TEMP_SAMPLEPAN, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedSamplePanTemperature, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCSAMPLE_TEMP_SAMPLEPAN) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCSAMPLE_TEMP_REFPAN, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedReferencePanTemperature, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCSAMPLE_TEMP_REFPAN) { IsModulation = true}); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCREFERENCE_HEATFLOW, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedBaselineSubtractedReferenceHeatFlow, 
                new DSCVariableAssociations(DSCSignalIds.KEY_BASELINESUBTRACTED_MDSCREFERENCE_HEATFLOW) { IsModulation = true  }); 

            // The temperature phase entries, for the overall, sample pan and reference pan
            // signals, are all unit-less.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TEMP_PHASE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedTemperaturePhase,
                new DSCVariableAssociations(DSCSignalIds.KEY_TEMP_PHASE) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_PAN_TEMP_PHASE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedSamplePanTemperaturePhase,
                new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_PAN_TEMP_PHASE) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_REFPAN_TEMP_PHASE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedReferencePanTemperaturePhase,
                new DSCVariableAssociations(DSCSignalIds.KEY_REFPAN_TEMP_PHASE) { IsModulation = true });

            // Among the phase shifts, the filtered one passes "Rad", while the sample and
            // reference ones use the unit-less overload.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PHASE_SHIFT_MDSC, variablesHandler,
                ThermalVariableConstants.Modulated_HeatFlowPhaseShift, "Rad",
                new DSCVariableAssociations(DSCSignalIds.KEY_PHASE_SHIFT_MDSC) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PHASE_SHIFT_SAMPLE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedSampleHeatFlowPhaseShift,
                new DSCVariableAssociations(DSCSignalIds.KEY_PHASE_SHIFT_SAMPLE) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PHASE_SHIFT_REFERENCE, variablesHandler,
                MercuryMDSCVariableConstants.IdModulatedReferenceHeatFlowPhaseShift,
                new DSCVariableAssociations(DSCSignalIds.KEY_PHASE_SHIFT_REFERENCE) { IsModulation = true });

            // The underlying heating rates for the overall, sample and reference signals are all
            // in °C/s with IsModulation only.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_UNDERLYING_HEATING_RATE, variablesHandler,
                ThermalVariableConstants.Modulated_UnderlyingHeatingRate, "°C/s",
                new DSCVariableAssociations(DSCSignalIds.KEY_UNDERLYING_HEATING_RATE) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_UNDERLYING_SAMPLE_RATE, variablesHandler,
                ThermalVariableConstants.Modulated_UnderlyingSampleRate, "°C/s",
                new DSCVariableAssociations(DSCSignalIds.KEY_UNDERLYING_SAMPLE_RATE) { IsModulation = true });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_UNDERLYING_REFERENCE_RATE, variablesHandler,
                ThermalVariableConstants.Modulated_UnderlyingReferenceRate, "°C/s",
                new DSCVariableAssociations(DSCSignalIds.KEY_UNDERLYING_REFERENCE_RATE) { IsModulation = true });

            // These modulated heat capacities in mJ/°C cover the overall value, the apparent
            // sample and reference values, then the T0 sample and reference values.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATCAPMDSC, variablesHandler,
                ThermalVariableConstants.Modulated_HeatCapacity, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_HEATCAPMDSC) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_HEATCAP, variablesHandler,
                ThermalVariableConstants.Modulated_SampleApparentHeatCapacity, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_HEATCAP) { IsModulation = true }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_REF_HEATCAP, variablesHandler,
                ThermalVariableConstants.Modulated_ReferenceApparentHeatCapacity, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_REF_HEATCAP) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_T0_SAMPLE_HEATCAP, variablesHandler,
                ThermalVariableConstants.Modulated_T0SampleHeatCapacity, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_T0_SAMPLE_HEATCAP) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_T0_REF_HEATCAP, variablesHandler,
                ThermalVariableConstants.Modulated_T0ReferenceHeatCapacity, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_T0_REF_HEATCAP) { IsModulation = true  }); 

            // These are the T1 total heat flow and the reversing and non-reversing T1 results. The
            // uncorrected reversing heat capacity is the only one here that adds
            // IsServiceDiagnostic.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TOTAL_HEAT_FLOW, variablesHandler,
                ThermalVariableConstants.Modulated_T1TotalHeatFlow, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_TOTAL_HEAT_FLOW) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_REVERSING_HEATCAP_UNCORR, variablesHandler,
                ThermalVariableConstants.ModulatedT1HeatCapacityReversingUnc, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_REVERSING_HEATCAP_UNCORR) { IsModulation = true , IsServiceDiagnostic = true}); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_REVERSING_HEATCAP, variablesHandler,
                ThermalVariableConstants.Modulated_T1HeatCapacityReversing, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_REVERSING_HEATCAP) { IsModulation = true }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_NONREVERSING_HEATCAP, variablesHandler,
                ThermalVariableConstants.Modulated_T1HeatCapacityNonReversing, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_NONREVERSING_HEATCAP) { IsModulation = true }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_NONREVERSING_HEATCAP_COND, variablesHandler,
                ThermalVariableConstants.Modulated_T1HeatFlowNonReversing, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_NONREVERSING_HEATCAP_COND) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_REVERSING_HEATFLOW_COND, variablesHandler,
                ThermalVariableConstants.Modulated_T1ReversingHeatFlow, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_REVERSING_HEATFLOW_COND) { IsModulation = true}); 

            // These are the T0 counterparts of the T1 results. Again, the uncorrected reversing
            // heat capacity is the only one flagged for diagnostics.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TOTAL_T0_HEAT_FLOW, variablesHandler,
                ThermalVariableConstants.Modulated_T0TotalHeatFlow, "mW",
               new DSCVariableAssociations(DSCSignalIds.KEY_TOTAL_T0_HEAT_FLOW) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_REVERSING_HEATCAP_UNCORR_PRESPECIFIED, variablesHandler,
                ThermalVariableConstants.Modulated_T0HeatCapacityReversingUnc, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_REVERSING_HEATCAP_UNCORR_PRESPECIFIED) { IsModulation = true, IsServiceDiagnostic = true}); //Filtered unc reversing cp

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_REVERSING_HEATCAP_PRESPECIFIED, variablesHandler,
                ThermalVariableConstants.Modulated_T0ReversingHeatCapacity, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_REVERSING_HEATCAP_PRESPECIFIED) { IsModulation = true});

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_NONREVERSING_HEATCAP_PRESPECIFIED, variablesHandler,
                ThermalVariableConstants.Modulated_T0HeatCapacityNonReversing, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_NONREVERSING_HEATCAP_PRESPECIFIED) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_NONREVERSING_HEATCAP_PRESPECIFIED_COND, variablesHandler,
                ThermalVariableConstants.Modulated_T0HeatFlowNonReversing, "mW", 
                new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_NONREVERSING_HEATCAP_PRESPECIFIED_COND) { IsModulation = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_REVERSING_HEATCAP_PRESPECIFIED_COND, variablesHandler,
               ThermalVariableConstants.Modulated_T0ReversingHeatFlow, "mW",
               new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_REVERSING_HEATCAP_PRESPECIFIED_COND) { IsModulation = true});

            // Of the final modulated results, the total heat flow, the reversing heat capacity and
            // the reversing and non-reversing heat flows set IsRequired. The non-reversing heat
            // capacity instead sets NormalUserPermitted.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_TOTALHEATFLOW_PRESPECIFIED, variablesHandler,
                ThermalVariableConstants.Modulated_TotalHeatFlowFinal, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_TOTALHEATFLOW_PRESPECIFIED) { IsModulation = true, IsRequired = true}); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_REVERSING_HEATCAP_PRESPECIFIED_FINAL, variablesHandler,
                ThermalVariableConstants.Modulated_ReversingHeatCapacityFinal, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_REVERSING_HEATCAP_PRESPECIFIED_FINAL) { IsModulation = true, IsRequired = true}); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_NONREVERSING_HEATCAP_PRESPECIFIED_FINAL, variablesHandler,
                ThermalVariableConstants.Modulated_HeatCapacityNonReversingFinal, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_NONREVERSING_HEATCAP_PRESPECIFIED_FINAL) { IsModulation = true , NormalUserPermitted = true});

            // The uncorrected reversing heat capacity final value is the only entry in the method
            // with the DirectCp calibration type, and it is open to normal users.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_UNCORR_REV_HEFT_PRESPECIFIED_FINAL, variablesHandler,
                ThermalVariableConstants.Modulated_HeatCapacityReversingUncFinal, "mJ/°C",
                new DSCVariableAssociations(DSCSignalIds.KEY_UNCORR_REV_HEFT_PRESPECIFIED_FINAL) { IsModulation = true, CalibrationTypes = new List<CalibrationTypes> { CalibrationTypes.DirectCp }, NormalUserPermitted = true }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_REVERSING_HEATFLOW_PRESPECIFIED_FINAL, variablesHandler,
                ThermalVariableConstants.Modulated_ReversingHeatFlowFinal, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_REVERSING_HEATFLOW_PRESPECIFIED_FINAL) { IsModulation = true, IsRequired = true  }); 

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_FILTERED_NONREVERSING_HEATFLOW_PRESPECIFIED_FINAL, variablesHandler,
                ThermalVariableConstants.Modulated_HeatFlowNonReversingFinal, "mW",
                new DSCVariableAssociations(DSCSignalIds.KEY_FILTERED_NONREVERSING_HEATFLOW_PRESPECIFIED_FINAL) { IsModulation = true, IsRequired = true}); 

            // The sample and reference intensities are in mW/cm² and are raw readings from the
            // UVLight node, the only entries to use that node.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_SAMPLE_INTENSITY, variablesHandler,
            ThermalVariableConstants.SampleIntensity, "mW/cm²",
            new DSCVariableAssociations(DSCSignalIds.KEY_SAMPLE_INTENSITY) { IsRaw = true, Node = MercuryNodeRole.UVLight });

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_REFERENCE_INTENSITY, variablesHandler,
            ThermalVariableConstants.ReferenceIntensity, "mW/cm²",
            new DSCVariableAssociations(DSCSignalIds.KEY_REFERENCE_INTENSITY) { IsRaw = true, Node = MercuryNodeRole.UVLight });

            // The tank level is raw from the PressureControl node, the only entry to use that
            // node, and passes no unit.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_LIQUID_NITROGEN_TANK_LEVEL, variablesHandler,
            ThermalVariableConstants.LNP_TankLevel, new DSCVariableAssociations(DSCSignalIds.KEY_LIQUID_NITROGEN_TANK_LEVEL) { IsRaw = true, Node = MercuryNodeRole.PressureControl });//lnp tank

            // The coefficient and PID entries on these six consecutive calls are all raw Qsh
            // values with no unit. They differ only in signal id and target variable.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PCOEFF, variablesHandler, ThermalVariableConstants.PCoefficient, new DSCVariableAssociations(DSCSignalIds.KEY_PCOEFF) { IsRaw = true, Node = MercuryNodeRole.Qsh });//PID in terms of temp
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_ICOEFF, variablesHandler, ThermalVariableConstants.ICoefficient, new DSCVariableAssociations(DSCSignalIds.KEY_ICOEFF) { IsRaw = true, Node = MercuryNodeRole.Qsh });//PID in terms of temp
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_DCOEFF, variablesHandler, ThermalVariableConstants.DCoefficient, new DSCVariableAssociations(DSCSignalIds.KEY_DCOEFF) { IsRaw = true, Node = MercuryNodeRole.Qsh });//PID in terms of temp
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PID_P, variablesHandler, ThermalVariableConstants.PID_P, new DSCVariableAssociations(DSCSignalIds.KEY_PID_P) { IsRaw = true, Node = MercuryNodeRole.Qsh });//PID in terms of temp
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PID_I, variablesHandler, ThermalVariableConstants.PID_I, new DSCVariableAssociations(DSCSignalIds.KEY_PID_I) { IsRaw = true, Node = MercuryNodeRole.Qsh });//PID in terms of temp
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PID_D, variablesHandler, ThermalVariableConstants.PID_D, new DSCVariableAssociations(DSCSignalIds.KEY_PID_D) { IsRaw = true, Node = MercuryNodeRole.Qsh });//PID in terms of temp

            // The pressure readings come as ADC counts and millivolts, both without a unit, and as
            // the value in MPa. All three are raw Qsh entries.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PRESSURE_ADC, variablesHandler, ThermalVariableConstants.PressureADC, new DSCVariableAssociations(DSCSignalIds.KEY_PRESSURE_ADC) { IsRaw = true, Node = MercuryNodeRole.Qsh });
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PRESSURE_MV, variablesHandler, ThermalVariableConstants.PressureMV, new DSCVariableAssociations(DSCSignalIds.KEY_PRESSURE_MV) { IsRaw = true, Node = MercuryNodeRole.Qsh });
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_PRESSURE, variablesHandler, ThermalVariableConstants.Pressure, "MPa", new DSCVariableAssociations(DSCSignalIds.KEY_PRESSURE) { IsRaw = true, Node = MercuryNodeRole.Qsh });
            //inst signals

            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOW_PHASE_DISPLAY, variablesHandler, ThermalVariableConstants.HeatFlowPhase, new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOW_PHASE_DISPLAY) { NormalUserPermitted = true, Node = MercuryNodeRole.Qsh, IsModulation=true});
            // Heat flow phase is registered twice. The display entry on the previous call is bound
            // to Qsh and open to normal users, while this entry and the QS phase are bound to
            // Calorimeter. All three set IsModulation.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_HEATFLOW_PHASE, variablesHandler, ThermalVariableConstants.HfPhase, new DSCVariableAssociations(DSCSignalIds.KEY_HEATFLOW_PHASE) {Node = MercuryNodeRole.Calorimeter, IsModulation = true });
            // This is the last registration. Any entry added after it stays inside the same
            // guarded path, so it is skipped along with all the others when the signals service or
            // the variables handler is missing.
            signalsService.Add(MercuryInstrumentTypes.DscDtaMercury, (int)DSCSignalIds.KEY_QS_PHASE, variablesHandler, ThermalVariableConstants.QsPhase, new DSCVariableAssociations(DSCSignalIds.KEY_QS_PHASE) { Node = MercuryNodeRole.Calorimeter, IsModulation = true });
        }
    }
} 

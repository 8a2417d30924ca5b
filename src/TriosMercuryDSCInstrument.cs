/*
 * Drives a TRIOS-side DSC instrument: it supplies calibration-standard tables, processes
 * instrument records into results files, builds results zones and signal lists, and checks tests
 * as they start. It also routes history-service and ribbon commands, and offers a run proxy for
 * direct hardware actions. `TheMercuryInstrument` lazily creates the `DSCInstrument`, and most
 * members read its cortex heat-flow type and multi-sample flag to choose variables, signals, test
 * lists and ramp types. Heat-capacity standards are read from and written to a binary file under
 * the all-users instrument path, with the built-in tables as fallback. Calibration transformations
 * are registered once, in the static constructor.
 */
using CalroVex.MercuryCommonCalibrationService;
using CalroVex.MercuryCommonHistoryService;
using CalroVex.InstrumentMercuryDSC;
using CalroVex.InstrumentSupport;
using CalroVex.InstrumentSupport.TrayAndPans;
using CalroVex.InstrumentTriosMercuryDSC.AutoCalClasses;
using CalroVex.InstrumentTriosMercuryDSC.CalibrationSummaryDsc;
using CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms;
using CalroVex.MercuryDeviceSupport;
using CalroVex.MercuryDSCTestService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using CalroVex.VideoCapture;
using CalroVex.InstrumentMercuryDsc.Nodes;
using CalroVex.InstrumentMercury.Nodes;
using CalroVex.InstrumentMercuryDsc.ProcedureClasses;
using CalroVex.InstrumentMercuryTypesDsc;
using CalroVex.InstrumentMercuryTypesDsc.Actions.Commands.CORTEX;
using CalroVex.Mercury.General.AutoCalClasses;
using CalroVex.MercuryCommonTestService;
using CalroVex.Mercury.General;
using CalroVex.Mercury.GeneralUI;
using CalroVex.PublicInterfaces.Utils.Enums;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk.Units;
using CalroVex.AppCommonContainer;
using System.ComponentModel;
using CalroVex.MercuryCommonTestService.Model;
using Prism.Regions;
using CalroVex.ThermalCommon;
using CalroVex.CommonComponents.Analysis;
using CalroVex.CommonComponents.Analysis.ThermalTransforms;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using Prism.Unity;
using System.Windows.Forms;

namespace CalroVex.InstrumentTriosMercuryDSC
{
	/// <summary>
	/// Extends the common Mercury instrument with DSC-specific behaviour and also serves tool
	/// windows and thermal data import. Its `_procedure`, `_autoCal`, `_resultsFile`,
	/// `_theMercuryInstrument` and camera fields come from the base class; the run proxy is nested
	/// at the end.
	/// </summary>
	public class TriosMercuryDSCInstrument : TriosMercuryCommonInstrument, IToolWindowProvider, IInstrumentDataImportSupport
	{
		public const int PanNumberMax = 60;

		/// <summary>
		/// Built-in heat-capacity standards, used whenever the standards file is absent or fails to
		/// load. Each entry takes an enum id, a display name, two bounds and a float-to-float
		/// table. Sapphire's keys run from -200 to 394 in steps of 6 with bounds 400 and -200;
		/// Polystyrene's keys run from -200 to 72.25 in steps of 2.75 with bounds 75 and -200. The
		/// list is public and mutable, and `GetHeatCpStandardsList` copies it into a new list, so
		/// the entries themselves are shared.
		/// </summary>
		public List<MercuryHeatCpStandard> DefaultHeatCpStandards = new List<MercuryHeatCpStandard>
		{
			new MercuryHeatCpStandard(
				DefaultStandardsEnum.Sapphire,
				ThermalResources.Properties.Resources.Sapphire,
				400,
				-200,
				new Dictionary<float, float>
				{
					{-200, 0.0358f},
					{-194, 0.0542f},
					{-188, 0.0735f},
					{-182, 0.0938f},
					{-176, 0.1147f},
					{-170, 0.1364f},
					{-164, 0.1585f},
					{-158, 0.1810f},
					{-152, 0.2039f},
					{-146, 0.2270f},
					{-140, 0.2502f},
					{-134, 0.2734f},
					{-128, 0.2967f},
					{-122, 0.3198f},
					{-116, 0.3429f},
					{-110, 0.3657f},
					{-104, 0.3884f},
					{-98, 0.4107f},
					{-92, 0.4328f},
					{-86, 0.4545f},
					{-80, 0.4758f},
					{-74, 0.4968f},
					{-68, 0.5173f},
					{-62, 0.5374f},
					{-56, 0.5571f},
					{-50, 0.5762f},
					{-44, 0.5950f},
					{-38, 0.6132f},
					{-32, 0.6309f},
					{-26, 0.6482f},
					{-20, 0.665f},
					{-14, 0.6813f},
					{-8, 0.6971f},
					{-2, 0.7125f},
					{4, 0.7273f},
					{10, 0.7417f},
					{16, 0.7557f},
					{22, 0.7692f},
					{28, 0.7822f},
					{34, 0.7949f},
					{40, 0.8071f},
					{46, 0.8189f},
					{52, 0.8303f},
					{58, 0.8413f},
					{64, 0.8519f},
					{70, 0.8622f},
					{76, 0.8721f},
					{82, 0.8817f},
					{88, 0.8909f},
					{94, 0.8999f},
					{100, 0.9085f},
					{106, 0.9169f},
					{112, 0.9250f},
					{118, 0.9328f},
					{124, 0.9403f},
					{130, 0.9476f},
					{136, 0.9547f},
					{142, 0.9616f},
					{148, 0.9682f},
					{154, 0.9747f},
					{160, 0.9809f},
					{166, 0.9870f},
					{172, 0.9929f},
					{178, 0.9987f},
					{184, 1.0042f},
					{190, 1.0097f},
					{196, 1.0149f},
					{202, 1.0201f},
					{208, 1.0251f},
					{214, 1.0300f},
					{220, 1.0347f},
					{226, 1.0394f},
					{232, 1.0439f},
					{238, 1.0484f},
					{244, 1.0527f},
					{250, 1.0570f},
					{256, 1.0611f},
					{262, 1.0652f},
					{268, 1.0692f},
					{274, 1.0731f},
					{280, 1.0769f},
					{286, 1.0806f},
					{292, 1.0843f},
					{298, 1.0879f},
					{304, 1.0914f},
					{310, 1.0948f},
					{316, 1.0982f},
					{322, 1.1015f},
					{328, 1.1048f},
					{334, 1.1079f},
					{340, 1.111f},
					{346, 1.1141f},
					{352, 1.1171f},
					{358, 1.12f},
					{364, 1.1229f},
					{370, 1.1257f},
					{376, 1.1284f},
					{382, 1.1311f},
					{388, 1.1337f},
					{394, 1.1363f},
				}),
			new MercuryHeatCpStandard(
				DefaultStandardsEnum.Polystyrene,
				ThermalResources.Properties.Resources.Polystyrene,
				75,
				-200,
				new Dictionary<float, float>
				{
					{-200, 0.3659f},
					{-197.25f, 0.3759f},
					{-194.5f, 0.3857f},
					{-191.75f, 0.3954f},
					{-189, 0.405f},
					{-186.25f , 0.4144f},
					{-183.5f , 0.4238f },
					{-180.75f , 0.433f },
					{-178 , 0.4421f },
					{-175.25f , 0.4512f },
					{-172.5f , 0.4602f },
					{-169.75f , 0.469f },
					{-167 , 0.4779f },
					{-164.25f , 0.4867f },
					{-161.5f , 0.4959f },
					{-158.75f , 0.5052f },
					{-156 , 0.5145f },
					{-153.25f , 0.5238f },
					{-150.5f , 0.5328f },
					{-147.75f , 0.5417f },
					{-145 , 0.5503f },
					{-142.25f , 0.5592f },
					{-139.5f , 0.5684f },
					{-136.75f , 0.5776f },
					{-134 , 0.587f },
					{-131.25f , 0.5964f },
					{-128.5f , 0.6058f },
					{-125.75f , 0.6152f },
					{-123 , 0.6247f },
					{-120.25f , 0.6343f },
					{-117.5f , 0.6439f },
					{-114.75f , 0.6536f },
					{-112 , 0.6633f },
					{-109.25f , 0.6731f },
					{-106.5f , 0.683f },
					{-103.75f , 0.6929f },
					{-101 , 0.7029f },
					{-98.25f , 0.7129f },
					{-95.5f , 0.7231f },
					{-92.75f , 0.7333f },
					{-90 , 0.7436f },
					{-87.25f , 0.7539f },
					{-84.5f , 0.7643f },
					{-81.75f , 0.7748f },
					{-79 , 0.7854f },
					{-76.25f , 0.7961f },
					{-73.5f , 0.8068f },
					{-70.75f , 0.8175f },
					{-68 , 0.8284f },
					{-65.25f , 0.8392f },
					{-62.5f , 0.8502f },
					{-59.75f , 0.8613f },
					{-57 , 0.8724f },
					{-54.25f , 0.8836f },
					{-51.5f , 0.8949f },
					{-48.75f , 0.9061f },
					{-46 , 0.9175f },
					{-43.25f , 0.9289f },
					{-40.5f , 0.9405f },
					{-37.75f , 0.952f },
					{-35 , 0.9638f },
					{-32.25f , 0.9755f },
					{-29.5f , 0.987f },
					{-26.75f , 0.9987f },
					{-24 , 1.0103f },
					{-21.25f , 1.022f },
					{-18.5f , 1.0339f },
					{-15.75f , 1.0458f },
					{-13 , 1.0578f },
					{-10.25f , 1.0697f },
					{-7.5f , 1.0815f },
					{-4.75f , 1.0934f },
					{-2 , 1.1053f },
					{0.75f , 1.1171f },
					{3.5f , 1.129f },
					{6.25f , 1.1409f },
					{9 , 1.1529f },
					{11.75f , 1.1651f },
					{14.5f , 1.1773f },
					{17.25f , 1.1895f },
					{20f , 1.2016f },
					{22.75f, 1.2138f},
					{25.5f, 1.2259f},
					{28.25f, 1.238f},
					{31f, 1.2501f},
					{33.75f, 1.2623f},
					{36.5f, 1.2745f},
					{39.25f, 1.2868f},
					{42f, 1.2991f},
					{44.75f, 1.3117f},
					{47.5f, 1.324f},
					{50.25f, 1.3362f},
					{53f, 1.3484f},
					{55.75f, 1.3604f},
					{58.5f, 1.3727f},
					{61.25f, 1.3851f},
					{64f, 1.3975f},
					{66.75f, 1.41f},
					{69.5f, 1.4224f},
					{72.25f, 1.4348f},
				})
		};

		/// <summary>
		/// Cache for `HeatCpStandardsList`. It stays null until the file loads successfully or a
		/// caller assigns a list.
		/// </summary>
		private List<InstrumentSupport.MercuryHeatCpStandard> _heatCpStandardList;
		/// <summary>
		/// Real-time tool window, created at most once by `CreateToolWindow` and reused afterwards.
		/// </summary>
		private MercuryRealTimePanel _panel;

		/// <summary>
		/// Cache filled on first read of `TemperatureStandardsList` and handed to the test service.
		/// </summary>
		private List<InstrumentSupport.MercuryTemperatureKCellStandard> _temperatureStandardList;

		/// <summary>
		/// Default temperature and cell-constant standards, each taking an enum id, a display name
		/// and two floats. The list is not ordered by its first float: Indium (156.598) comes
		/// before Cyclopentane (-93.5), so any code that needs ascending order has to sort it.
		/// </summary>
		private List<InstrumentSupport.MercuryTemperatureKCellStandard> _defaultTemperatureKCellStandards = new List<InstrumentSupport.MercuryTemperatureKCellStandard>
		{
			new InstrumentSupport.MercuryTemperatureKCellStandard(
				DefaultStandardsEnum.Indium,
				ThermalResources.Properties.Resources.Indium,
				156.598f,
				28.71f),
			new InstrumentSupport.MercuryTemperatureKCellStandard(
				DefaultStandardsEnum.Cyclopentane,
				ThermalResources.Properties.Resources.Cyclopentane,
				-93.5f,
				8.6f),
			new InstrumentSupport.MercuryTemperatureKCellStandard(
				DefaultStandardsEnum.Adamantane,
				ThermalResources.Properties.Resources.Adamantane,
				-65.54f,
				20.57f),
			new InstrumentSupport.MercuryTemperatureKCellStandard(
				DefaultStandardsEnum.Mercury,
				ThermalResources.Properties.Resources.Mercury,
				-38.83f,
				11.44f),
			new InstrumentSupport.MercuryTemperatureKCellStandard(
				DefaultStandardsEnum.Water,
				ThermalResources.Properties.Resources.Water,
				0.01f,
				335.0f),
			new InstrumentSupport.MercuryTemperatureKCellStandard(
				DefaultStandardsEnum.Tin,
				ThermalResources.Properties.Resources.Tin,
				231.93f,
				60.6f),
			new InstrumentSupport.MercuryTemperatureKCellStandard(
				DefaultStandardsEnum.Lead,
				ThermalResources.Properties.Resources.Lead,
				327.5f,
				23.1f),
			new InstrumentSupport.MercuryTemperatureKCellStandard(
				DefaultStandardsEnum.Zinc,
				ThermalResources.Properties.Resources.Zinc,
				419.53f,
				108.0f),
			new InstrumentSupport.MercuryTemperatureKCellStandard(
				DefaultStandardsEnum.Aluminum,
				ThermalResources.Properties.Resources.Aluminum,
				660.33f,
				400.1f),
		};

		/// <summary>
		/// Variable ids the results view should not show. `CreateNewResultsFile` replaces this list
		/// for each new file.
		/// </summary>
		private List<Guid> _variablesToHideFromUser = new List<Guid>();

		/// <summary>
		/// File name joined to `AllUsersInstrumentPath + "\Misc\"` for both loading and saving
		/// heat-capacity standards.
		/// </summary>
		private const string HeatCapacityFileName = "HeatCpStandards.std";
		/// <summary>
		/// Set only by the constructor. `SwapViewsInRegions` uses it, while `InitializeZone` and
		/// `ExtraSignalList` read `DSCInstrument.IsMultiSample` instead.
		/// </summary>
		private bool _isMultiSample;

		/// <summary>
		/// Runs once per application domain, before the first instance or static use. It makes sure
		/// the thermal variables are loaded, then registers the eight calibration and verification
		/// transformations with the shared `AnalysisManager`; `CanBeTransformed` relies on the
		/// TZero one being registered here.
		/// </summary>
		static TriosMercuryDSCInstrument()
		{
			ThermalCommonVariablesLoader.Instance.EnsureLoaded();

			AnalysisManager.Instance.RegisterTransformation(
				new BaselineVerificationManufacturingTransformation());

			AnalysisManager.Instance.RegisterTransformation(
				new BaselineVerificationUserTransformation());

			AnalysisManager.Instance.RegisterTransformation(
				new StabilityVerificationManufacturingTransformation());

			AnalysisManager.Instance.RegisterTransformation(
				new MercuryT1Transformation());

			AnalysisManager.Instance.RegisterTransformation(
				new CalibrationTransforms.Tzero.MercuryTZeroTransformation());

			AnalysisManager.Instance.RegisterTransformation(
			new MercuryTempCalSetTransformationDsc());

			AnalysisManager.Instance.RegisterTransformation(
				new MercuryHeatCapCalTransformation());

			AnalysisManager.Instance.RegisterTransformation(
				new HeatCapacityThreeRunsTransformation());
		}


		/// <summary>
		/// Installs a DSC bootstrapper bound to this instance before anything else. Multi-sample
		/// instances return straight after that, so they never populate the signal-to-variable
		/// dictionary and never get a `MercuryDSCInstrRunProxy`.
		/// </summary>
		public TriosMercuryDSCInstrument(CalroVex.General.IUIHandler uiHandler, INST_ACCESS instAccess, bool isMultiSample = false) :
			base(uiHandler, instAccess)
		{
			_isMultiSample = isMultiSample;
			BootstrapperSingleton.TheBootstrapper = new MercuryDscBootstrapper.Bootstrapper(this);
			if (isMultiSample)
				return;

			try
			{
				// Exceptions from populating the dictionary are swallowed, so construction carries
				// on with whatever entries exist.
				DscSignalToVariableDictionary.PopulateSignalToVariableDictionary();
			}
			catch (Exception)
			{
			}

			// Creating the proxy reads `TheMercuryInstrument`'s autosampler and cortex, so the
			// lazy getter below can run during construction.
			_command_proxy = new MercuryDSCInstrRunProxy(this);
		}

		/// <summary>
		/// Lazily builds the `DSCInstrument` on first access, starts syslog and attaches a
		/// `MercuryLogger`. Later reads return the same object.
		/// </summary>
		public override IMercuryInstrument TheMercuryInstrument
		{
			get
			{
				if (_theMercuryInstrument == null)
				{
					_theMercuryInstrument = new DSCInstrument();
					InitializeSyslog();
					_theMercuryInstrument.Log = new MercuryLogger();
				}
				return _theMercuryInstrument;
			}
		}

		/// <summary>
		/// Loaded on first read through `GetTemperatureStandardsList` and then cached. Both the
		/// first load and any assignment push the same list into `TheTestService`, so the two
		/// always share one instance.
		/// </summary>
		public override List<InstrumentSupport.MercuryTemperatureKCellStandard> TemperatureStandardsList
		{
			get
			{
				if (_temperatureStandardList == null)
				{
					_temperatureStandardList =
						GetTemperatureStandardsList();
					TheTestService.TemperatureStandardList = _temperatureStandardList;
				}
				return _temperatureStandardList;
			}

			set
			{
				_temperatureStandardList = value;
				TheTestService.TemperatureStandardList = value;
			}
		}

		/// <summary>
		/// Returns the field itself, not a copy, so changes a caller makes to the list are seen by
		/// every later caller.
		/// </summary>
		public override List<MercuryTemperatureKCellStandard> DefaultTemperatureKCellStandards =>
			_defaultTemperatureKCellStandards;

		/// <summary>
		/// When nothing is cached, each read calls `GetHeatCpStandardsList`. A successful file load
		/// caches its result through the setter; a fallback to the defaults is not cached, so the
		/// file is checked again on the next read. The setter also pushes the list to
		/// `TheTestService`.
		/// </summary>
		public List<MercuryHeatCpStandard> HeatCpStandardsList
		{
			get => _heatCpStandardList == null ? GetHeatCpStandardsList() : _heatCpStandardList;
			set
			{
				_heatCpStandardList = value;
				TheTestService.HeatCpStandardsList = value;
			}
		}

		/// <summary>
		/// The base class handles every record first. This override only acts on "GET " records,
		/// whose first four data bytes are skipped before the rest is decoded against the results
		/// file's protocol version.
		/// </summary>
		protected override void ProcessRecord(IMercuryRecord r, ResultsFile resultsFile = null, bool backupPoint = true)
		{
			base.ProcessRecord(r, resultsFile, backupPoint);

			switch (r.Tag)
			{
				// These tags need no DSC-specific handling beyond the base call.
				case "STAT":
				case "EVNT":
				case "DATA":
				case "BLOB":
				case "SGMT":
				case "VER ":
					break;

				case "GET ":
					var getRecord = r as MercuryGetRecord;

					switch (getRecord.Substatus)
					{
						// Decodes the procedure stored in the data file and compares it with the
						// procedure already held. A GUID mismatch is logged as an error; a
						// signal-list difference is only logged as debug.
						case (uint)TA_DSC_CMD_EXTID.GET_PROCEDURE:
							var rf = Results as ResultsFileMercury;
							var procedure = new DSCCmdSetProcedureAction(false);
							procedure.FromBinary(getRecord.Data.GetRange(4, getRecord.Data.Count - 4), rf.InstrumentProtocolVersion, out Exception exception);
							TheNotificationService.LogDebugMessage("Results File Procedure GUID: " + _procedure?.ProcedureGuid, false);
							TheNotificationService.LogDebugMessage("Results File Procedure.dat get record GUID: " + procedure.ProcedureGuid, false);
							if (_procedure != null)
							{
								if (procedure.ProcedureGuid != _procedure.ProcedureGuid)
									TheNotificationService.LogErrorMessage(9999, "Assert sent since procedure ID mismatch procedure id in procedure in data file", true);
								if (_procedure.SignalSection.Count != procedure.SignalSection.Count)
									TheNotificationService.LogDebugMessage("MISMATCHED SIGNAL LIST IN TRIOS PROCEDURE DURING TEST IN PROCESSRECORD!!!!!", false);
								if (_procedure.SignalSection[0] != procedure.SignalSection[0])
									TheNotificationService.LogDebugMessage("MISMATCHED SIGNAL LIST IN TRIOS PROCEDURE DURING TEST IN PROCESSRECORD!!!!!", false);

								// The decoded procedure does not carry the held template type, so
								// it is copied over before the held procedure is replaced.
								procedure.TemplateType = _procedure.TemplateType;
							}
							_procedure = procedure;
							break;

						// Writes the cell-constant onset slope that matches the instrument's
						// heat-flow type into the first KCell slope scalar. T4P and T4PX both use
						// the T4P slope. Any other heat-flow type leaves the scalar unchanged.
						case (uint)TA_DSC_CMD_EXTID.GET_KCELL_CALIBRATION:
							
							var resultsFileMerc = Results as ResultsFileMercuryDSC;
							var kcellResponse = new DSCCmdGetCellConstantCalibrationResponse();
							kcellResponse.FromBinary(getRecord.Data.GetRange(4, getRecord.Data.Count - 4), resultsFileMerc.InstrumentProtocolVersion, out var pException);
							switch (((IDSCInstrument)TheMercuryInstrument).DscCortex.HeatFlowType)
							{
								case MercuryHeatFlowType.T4P:
								case MercuryHeatFlowType.T4PX:
									_resultsFile.ScalarPool[ScalarIds.KCellOnsetSlope1].SetValue(
										kcellResponse.KcellEntry.OnsetSlopeT4P);
									break;
								case MercuryHeatFlowType.T4:
									_resultsFile.ScalarPool[ScalarIds.KCellOnsetSlope1].SetValue(
										kcellResponse.KcellEntry.OnsetSlopeT4);
									break;
								case MercuryHeatFlowType.T1:
									_resultsFile.ScalarPool[ScalarIds.KCellOnsetSlope1].SetValue(
										kcellResponse.KcellEntry.OnsetSlopeT1);								
									break;
							}
							break;
					}

					break;
			}
		}

		/// <summary>
		/// Picks the filtered heat-flow variables of the two heat-flow types not in use and hides
		/// them from the user. For example, on a T4P instrument T4Filt and T1Filt are hidden,
		/// leaving T4PFilt visible. T4PX matches no case, so nothing is hidden. The new file
		/// records the instrument's protocol and common IDD versions.
		/// </summary>
		public override ResultsFileMercury CreateNewResultsFile()
		{
			List<Guid> varList = new List<Guid>();

			switch (((DSCCortexNode)TheMercuryInstrument.Cortex).HeatFlowType)
			{
				case MercuryHeatFlowType.T4P:
					varList.Add(ThermalVariableConstants.HeatFlowT4Filt);
					varList.Add(ThermalVariableConstants.HeatFlowT1Filt);
					break;
				case MercuryHeatFlowType.T4:
					varList.Add(ThermalVariableConstants.HeatFlowT4PFilt);
					varList.Add(ThermalVariableConstants.HeatFlowT1Filt);
					break;
				case MercuryHeatFlowType.T1:
					varList.Add(ThermalVariableConstants.HeatFlowT4PFilt);
					varList.Add(ThermalVariableConstants.HeatFlowT4Filt);
					break;
			}

			VariablesToHideFromUser = varList;

			return new ResultsFileMercuryDSC
			{
				InstrumentProtocolVersion = TheMercuryInstrument.InstrumentProtocolVersion,
				InstrumentCommonIDDVersion = TheMercuryInstrument.Cortex.CommonIDDVersion
			};
		}

		/// <summary>
		/// After the base start logic, warns when no TZero or T1 calibration is present on the
		/// instrument for a non-calibration test, then checks pan-mass ratios. A ratio is checked
		/// only when both masses are non-zero; the sample mass divided by the reference mass must
		/// lie within 0.75 to 1.25 inclusive. For example, 5.0 over 4.0 gives 1.25 and passes,
		/// while 3.5 over 5.0 gives 0.7 and warns.
		/// </summary>
		public override void ProcedureStartInstrumentSpecific(
			IMercuryProcedure procedure,
			ITest test,
			bool resume)
		{
			base.ProcedureStartInstrumentSpecific(procedure, test, resume);

			if (TheMercuryInstrument is DSCInstrument dsc)
			{
				// T1 instruments look for a T1 calibration; every other heat-flow type looks for
				// TZero.
				if (dsc.DscCortex.HeatFlowType == MercuryHeatFlowType.T1)
				{
					if (dsc.Cortex.Calibrations.ContainsKey(CalibrationTypes.T1))
					{
						// Counts as a calibration test only if its type appears in
						// `GetTestList(CALIBRATION)`, which on T1 instruments returns the
						// SPECIALTY list instead.
						if (GetTestList(MercuryTestMode.CALIBRATION).All(x => x.Key != test.TestType))
						{
							if (dsc.Cortex.GetCalibration(CalibrationTypes.T1) is DSCCmdGetT1CalibrationResponse)
							{
								var low = test.Procedure.GetLowestTempValue
									();
								var high = test.Procedure.GetHighestTempValue();
							}
						}
					}
					else if (GetTestList(MercuryTestMode.CALIBRATION).All(x => x.Key != test.TestType))
					{
						// The warning appears only when the calibration is missing and the test is
						// not itself a calibration test, so calibration runs themselves do not
						// raise it.
						MainAppNotify.NotifyNoDialog(NotificationLevel.Warning, 2525, ThermalResources.Properties.Resources.NoT1Applied);
					}
				}
				else
				{
					if (dsc.Cortex.Calibrations.ContainsKey(CalibrationTypes.TZero))
					{
						if (GetTestList(MercuryTestMode.CALIBRATION).
							All(x => x.Key != test.TestType))
						{
							if (dsc.Cortex.GetCalibration(CalibrationTypes.TZero)
								is DSCCmdGetTZeroCalibrationResponse)
							{
								var low = test.Procedure.GetLowestTempValue();
								var high = test.Procedure.GetHighestTempValue();
							}
						}
					}
					else if (GetTestList(MercuryTestMode.CALIBRATION).
						All(x => x.Key != test.TestType))
					{
						MainAppNotify.NotifyNoDialog(NotificationLevel.Warning, 2524, ThermalResources.Properties.Resources.NoTZeroApplied);
					}
				}
			}

			// all instruments
			var model = TheMercuryInstrument.Cortex.Model;

			// These four models are treated as single-sample and check one sample pan, and only
			// for heat-flow types ordered at or above T4P. Every other model goes to the
			// multi-sample branch.
			if ((model == MercuryInstrumentModels.DSC25P) || (model == MercuryInstrumentModels.DSC25H) || (model == MercuryInstrumentModels.QSDT) || (model == MercuryInstrumentModels.DMA2980))
			{
				if (((IDSCInstrument)TheMercuryInstrument).DscCortex.HeatFlowType >=
					MercuryHeatFlowType.T4P)
				{
					if (test.SamplePan.PanMass.DoubleValue != 0 &&
						((IDscTest)test).ReferencePan.PanMass.DoubleValue != 0)
					{
						var mass_ratio = test.SamplePan.PanMass.DoubleValue /
										 ((IDscTest)test).ReferencePan.PanMass.DoubleValue;

						if (mass_ratio < .75 || mass_ratio > 1.25)
						{
							MainAppNotify.NotifyNoDialog(NotificationLevel.Warning, 2528, ThermalResources.Properties.Resources.PanMassRatio);
						}
					}
				}
			}
			else //multi-sample instruments
			{
				// Multi-sample check: each sample position the procedure enables (A, B, C) is
				// compared separately against the one reference pan. Each out-of-range position
				// raises its own warning, named through the formatted resource.
				var multi = test as IDscMultiSampleSupport;
				var dscProcedure = test.Procedure as IDscProcedure;

				double referencePanMass = ((IDscTest)test).ReferencePan.PanMass.DoubleValue;

				if (dscProcedure.UseSampleA && test.SamplePan.PanMass.DoubleValue != 0 &&
					referencePanMass != 0)
				{
					var mass_ratio = test.SamplePan.PanMass.DoubleValue /
									 referencePanMass;

					if (mass_ratio < .75 || mass_ratio > 1.25)
					{
						MainAppNotify.NotifyNoDialog(NotificationLevel.Warning, 2528, 
							string.Format(ThermalResources.Properties.Resources.PanMassRatioMulti, ThermalResources.Properties.Resources.SampleA));
					}
				}

				if (dscProcedure.UseSampleB && multi.SampleBPan.PanMass.DoubleValue != 0 &&
					referencePanMass != 0)
				{
					var mass_ratio = multi.SampleBPan.PanMass.DoubleValue /
									 referencePanMass;

					if (mass_ratio < .75 || mass_ratio > 1.25)
					{
						MainAppNotify.NotifyNoDialog(NotificationLevel.Warning, 2528,
							string.Format(ThermalResources.Properties.Resources.PanMassRatioMulti, ThermalResources.Properties.Resources.SampleB));
					}
				}

				if (dscProcedure.UseSampleC && multi.SampleCPan.PanMass.DoubleValue != 0 &&
					referencePanMass != 0)
				{
					var mass_ratio = multi.SampleCPan.PanMass.DoubleValue /
									 referencePanMass;

					if (mass_ratio < .75 || mass_ratio > 1.25)
					{
						MainAppNotify.NotifyNoDialog(NotificationLevel.Warning, 2528,
							string.Format(ThermalResources.Properties.Resources.PanMassRatioMulti, ThermalResources.Properties.Resources.SampleC));
					}
				}
			}
		}

		/// <summary>
		/// Returns before the base call when there is no procedure, so the header is left
		/// untouched. Pan data comes from the execution service's current test, not from the
		/// procedure argument.
		/// </summary>
		protected override void PopulateResultsHeader(ResultsFile resultsFile,
			IInstrumentItem procedure)
		{
			if (procedure == null)
				return;

			base.PopulateResultsHeader(resultsFile, procedure);

			var rf = resultsFile as ResultsFileMercury;

			var thermalSample = ((ResultsFileMercury)resultsFile).Sample as SampleThermal;
			// Masses and sizes are multiplied by 1e-6 before storage; for example, a pan mass of
			// 12.5 is stored as 1.25e-5.
			thermalSample.ReferencePanMass = ((IDscTest)TheExecutionService.CurrentTest).ReferencePan.PanMass.DoubleValue * 1e-6;
			thermalSample.ReferenceSize = ((IDscTest)TheExecutionService.CurrentTest).ReferencePan.SampleMass.DoubleValue * 1e-6;
			thermalSample.ReferencePanNumber = ((IDscTest)TheExecutionService.CurrentTest).ReferencePanNumber;
			thermalSample.SamplePanMass = TheExecutionService.CurrentTest.SamplePan.PanMass.DoubleValue * 1e-6;
			thermalSample.SampleSize = TheExecutionService.CurrentTest.SamplePan.SampleMass.DoubleValue * 1e-6;
			thermalSample.SamplePanNumber = TheExecutionService.CurrentTest.SamplePanNumber;
			// The Standard scalar is always written, as an empty string when the test has no
			// standard, so a reused file never keeps a stale value.
			if (TheExecutionService.CurrentTest.Standard != null)
			{
				rf.ScalarPool.MainBucket[ThermalScalarIds.Standard].SetValue(TheExecutionService.CurrentTest.Standard.Standard.ToString());
			}
			else
			{
				rf.ScalarPool.MainBucket[ThermalScalarIds.Standard].SetValue("");
			}
		}

		/// <summary>
		/// Adds one results zone and sets its ramp type from the procedure's template type.
		/// Calibration procedures and the six listed multi-purpose templates get a Calibration
		/// zone; flow methods get a FlowTest zone; verification and calibration-style types get a
		/// SignalVerification zone. Any other template throws `ArgumentException`.
		/// </summary>
		protected override ResultsZone InitializeZone(IMercuryProcedure procedure, ResultsFile resultsFile)
		{
			var templateType = procedure.TemplateType;

			var multiTypes = new List<MercuryProcedureType>
				{
					MercuryProcedureType.INITT1,
					MercuryProcedureType.INITTZERO,
					MercuryProcedureType.MS_HEATCAP_STABILITY_EDIT,
					MercuryProcedureType.MS_HEATCAP_FAST_EDIT,
					MercuryProcedureType.MS_HEATCAP_MODULATED_EDIT,
					MercuryProcedureType.MS_HEATCAP_MANUAL_EDIT
				};

			ResultsZone zone = null;
			// A procedure flagged as calibration whose template is not in the list reaches the
			// default case below and throws.
			if (procedure.IsCalibration || multiTypes.Contains(procedure.TemplateType))
			{
				zone = resultsFile.AddZone(ProcedureType.Calibration,
					ResultsFile.AddDefaultVariables.Both);

				// Ramp types depend on `DSCInstrument.IsMultiSample`; for example, INITTZERO gives
				// 19 on a multi-sample instrument and 4 otherwise. INITT1 always gives 10.
				switch (templateType)
				{
					case MercuryProcedureType.INITT1: zone.RampType = 10; break;

					case MercuryProcedureType.INITTZERO:
						if (((DSCInstrument)TheMercuryInstrument).IsMultiSample)
							zone.RampType = 19;
						else
							zone.RampType = 4; break;

					case MercuryProcedureType.MS_HEATCAP_STABILITY_EDIT:
						if (((DSCInstrument)TheMercuryInstrument).IsMultiSample)
							zone.RampType = 20;
						else
							zone.RampType = 7; break;

					case MercuryProcedureType.MS_HEATCAP_FAST_EDIT:
						if (((DSCInstrument)TheMercuryInstrument).IsMultiSample)
							zone.RampType = 21;
						else
							zone.RampType = 8; break;

					case MercuryProcedureType.MS_HEATCAP_MODULATED_EDIT:
						if (((DSCInstrument)TheMercuryInstrument).IsMultiSample)
							zone.RampType = 25;
						else
							zone.RampType = 5; break;

					case MercuryProcedureType.MS_HEATCAP_MANUAL_EDIT:
						if (((DSCInstrument)TheMercuryInstrument).IsMultiSample)
							zone.RampType = 27;
						else
							zone.RampType = 6; break;

					default: throw new ArgumentException("UNEXPECTED MERCURYPROCEDURETYPE ENCOUNTERED IN INITIALIZEZONE.");
				}
			}
			else
			{
				// The six multi-purpose templates listed before `default` never reach this switch,
				// because the branch above claims them first.
				switch (templateType)
				{
					case MercuryProcedureType.TempRamp:
					case MercuryProcedureType.ModulatedRamp:
					case MercuryProcedureType.HeatCool:
						zone = resultsFile.AddZone(ProcedureType.FlowTest,
							ResultsFile.AddDefaultVariables.Both);
						zone.RampType = 100;
						break;

					case MercuryProcedureType.MS_METHOD:
						zone = resultsFile.AddZone(ProcedureType.FlowTest,
							ResultsFile.AddDefaultVariables.Both);

						zone.RampType = 2;
						break;

					case MercuryProcedureType.INITT1:
					case MercuryProcedureType.INITTZERO:
					case MercuryProcedureType.MS_HEATCAP_FAST_EDIT:
					case MercuryProcedureType.MS_HEATCAP_STABILITY_EDIT:
					case MercuryProcedureType.MS_HEATCAP_MODULATED_EDIT:
					case MercuryProcedureType.MS_HEATCAP_MANUAL_EDIT:
					default:
						throw new ArgumentException("UNEXPECTED MERCURYPROCEDURETYPE ENCOUNTERED IN INITIALIZEZONE.");

					// Zones for these types use ramp type 100, the same value
					// `SetProcedureAndRampTypeForImport` assigns to imported data.
					case MercuryProcedureType.TgaBaselineFast:
					case MercuryProcedureType.BaselineVerification:
					case MercuryProcedureType.ReactionTemperatureCalibration:
					case MercuryProcedureType.TGA:
					case MercuryProcedureType.TempJump:
					case MercuryProcedureType.ConstRate:
					case MercuryProcedureType.TgaTemperatureCalibration:
					case MercuryProcedureType.DscTemperatureCalibration:
					case MercuryProcedureType.TgaBaselineIsothermal:
					case MercuryProcedureType.DscBaselineFast:
					case MercuryProcedureType.StabilityVerification:
						zone = resultsFile.AddZone(ProcedureType.SignalVerification,
							ResultsFile.AddDefaultVariables.Both);
						zone.RampType = 100;
						break;
				}
			}

			return zone;
		}

		/// <summary>
		/// Backed by `_variablesToHideFromUser`, which `CreateNewResultsFile` sets for each new
		/// file.
		/// </summary>
		protected override List<Guid> VariablesToHideFromUser
		{
			get { return _variablesToHideFromUser; }
			set { _variablesToHideFromUser = value; }
		}

		/// <summary>
		/// Stops if the base class refuses to continue. Otherwise it picks the auto-calibration
		/// handler from the test's GUID: an empty GUID always gets a fresh `EmptyAutoCal`, and a
		/// new non-empty GUID builds one from the test type. A handler whose GUID matches is kept,
		/// so its state carries over between tests of the same calibration set.
		/// </summary>
		public override bool ContinueSequence(ITest test)
		{
			if (!base.ContinueSequence(test))
				return false;

			if (test.AutoCalibrationGuid == Guid.Empty)
				_autoCal = new EmptyAutoCal(TheExecutionService, test.AutoCalibrationGuid);
			else if (test.AutoCalibrationGuid != _autoCal.Guid)
				_autoCal = CreateAutoCalFromProcedureType(test.TestType, test.AutoCalibrationGuid);

			return _autoCal.ContinueSequence(test);
		}

		/// <summary>
		/// Fixed protocol version this layer reports for DSC.
		/// </summary>
		public override int TriosInstrumentProtocolVersion => 10;

		/// <summary>
		/// Builds an empty DSC results file with default procedure, preamble and epilogue objects.
		/// Blank preamble strings and a zero test id, set explicitly, keep those fields from
		/// starting out null.
		/// </summary>
		public override ResultsFile CreateExperiment()
		{
			var resultsFile = new ResultsFileMercuryDSC();

			resultsFile.InstrumentLayerProcedure = new DSCCmdSetProcedureAction(false);
			resultsFile.OriginalInstrumentLayerProcedure = new DSCCmdSetProcedureAction(false);
			resultsFile.ProcedurePreamble = new MercuryProcedurePreamble(false);
			resultsFile.ProcedureEpilogue = new MercuryProcedureEpilogue();

			resultsFile.ProcedurePreamble.AbsoluteFilePath = "";
			resultsFile.ProcedurePreamble.Test_Name = "";
			resultsFile.ProcedurePreamble.Test_SampleName = "";
			resultsFile.ProcedurePreamble.Test_ProcedureName = "";
			resultsFile.ProcedurePreamble.Test_Id = 0;
			return resultsFile;
		}

		/// <summary>
		/// Both properties expose the base-class fields without changing them.
		/// </summary>
		public override IInstrumentItem ProcedurePreamble
		{
			get { return _procedurePreamble; }
		}


		public override IInstrumentItem ProcedureEpilogue
		{
			get { return _procedureEpilogue; }
		}


		/// <summary>
		/// Returns signal ids mapped to their enum names. Any user level other than "Normal" gets
		/// every `DSCSignalIds` value the signals service knows for this instrument type, except
		/// NONE and Invalid. Normal users get the cortex's extended list, adjusted for cell type,
		/// heat-flow type and modulation, then filtered through the signals service.
		/// </summary>
		public override Dictionary<int, string> ExtraSignalList(bool modulated)
		{
			var result = new Dictionary<int, string>();
			if (InstAccess.userLevel != "Normal")
			{
				foreach (DSCSignalIds id in Enum.GetValues(typeof(DSCSignalIds)))
				{
					if (id != DSCSignalIds.NONE &&
						id != DSCSignalIds.Invalid &&
						_theSignalsService.ContainsKey(
							TheMercuryInstrument.GetInstrumentType, (int)id))
						result.Add((int)id, id.ToString());
				}

				return result;
			}

			List<int> extendedList = TheMercuryInstrument.Cortex.GetExtendedSignals();

			// CC25 cells drop the two PMT heat-output signals and the raw sample cryo power
			// signal.
			if (((DSCFEPNode)TheMercuryInstrument.FEP).CellType == InstrumentMercuryTypesDsc.Actions.Commands.FEP.CellTypes.CC25)
			{
				if (extendedList.Contains((int)DSCSignalIds.PMTHeatOutput)) extendedList.Remove((int)DSCSignalIds.PMTHeatOutput);
				if (extendedList.Contains((int)DSCSignalIds.PMTHeatOutput2)) extendedList.Remove((int)DSCSignalIds.PMTHeatOutput2);
				if (extendedList.Contains((int)DSCSignalIds.SampleCryoPowerRaw)) extendedList.Remove((int)DSCSignalIds.SampleCryoPowerRaw);
			}

			if (!((DSCInstrument)TheMercuryInstrument).IsMultiSample)
			{
				// Only single-sample instruments add heat-flow-specific signals. T4PX and any
				// unlisted type fall into the T1 case.
				switch (((DSCCortexNode)TheMercuryInstrument.Cortex).HeatFlowType)
				{
					case MercuryHeatFlowType.T1:
					default:
						extendedList.AddRange(SignalLists.ExtendedT1Signals);
						break;

					case MercuryHeatFlowType.T4:
						extendedList.AddRange(SignalLists.ExtendedT4Signals);
						break;

					case MercuryHeatFlowType.T4P:
						extendedList.AddRange(SignalLists.ExtendedT4PSignals);
						break;
				}
			}

			// Modulated procedures add the modulated signals, and multi-sample instruments also
			// add the multi-sample modulated ones, skipping ids already present.
			if (modulated)
			{
				foreach (var signal in SignalLists.ModulatedExtendedSignals.Where(signal => !extendedList.Contains(signal)))
				{
					extendedList.Add(signal);
				}

				if (((DSCInstrument)TheMercuryInstrument).IsMultiSample)
				{
					foreach (var signal in SignalLists.MsModulatedExtendedSignals
						.Where(signal => !extendedList.Contains(signal)))
					{
						extendedList.Add(signal);
					}
				}
			}

			// Ids unknown to the signals service are dropped, and `ContainsKey` guards against
			// duplicates left in the extended list.
			foreach (var signal in extendedList)
			{
				if (_theSignalsService.
					ContainsKey(TheMercuryInstrument.GetInstrumentType, signal)
					&& !result.ContainsKey(signal))
					result.Add(signal, ((DSCSignalIds)signal).ToString());
			}

			return result;
		}

		/// <summary>
		/// Every signal id the signals service registers for this instrument type.
		/// </summary>
		public override List<int> AllKnownSignals()
		{
			return _theSignalsService.Keys(TheMercuryInstrument.GetInstrumentType).ToList();
		}

		/// <summary>
		/// Both getters return the cached or freshly loaded lists from the properties above.
		/// </summary>
		public override List<MercuryTemperatureKCellStandard> GetTemperatureStandardTable()
		{
			return TemperatureStandardsList;
		}

		public override List<MercuryHeatCpStandard> GetHeatCpStandards()
		{
			return HeatCpStandardsList;
		}

		/// <summary>
		/// On a T1 instrument, calibration mode returns the SPECIALTY list. Every other combination
		/// returns the list filtered by the given mode and user level.
		/// </summary>
		public override List<KeyValuePair<MercuryProcedureType, string>> GetTestList(MercuryTestMode testMode,
			ApplicationUserLevel userLevel = ApplicationUserLevel.Normal)
		{
			return
				testMode == MercuryTestMode.CALIBRATION &&
				((IDSCCortexNode)TheMercuryInstrument.Cortex).HeatFlowType == MercuryHeatFlowType.T1
					?
					DscTestTypes.GetFilteredList(MercuryTestMode.SPECIALTY, userLevel)
					:
					DscTestTypes.GetFilteredList(testMode, userLevel);
		}

		public override List<KeyValuePair<MercuryProcedureType, string>> GetTestList()
		{
			return DscTestTypes.GetAllTypes();
		}

		/// <summary>
		/// The mode list depends on the heat-flow type as well as the user level.
		/// </summary>
		public override List<KeyValuePair<MercuryTestMode, string>> GetModeList(
			ApplicationUserLevel userLevel = ApplicationUserLevel.Normal)
		{
			return DscTestModes.GetModeList(userLevel, ((IDSCInstrument)TheMercuryInstrument).DscCortex.HeatFlowType);
		}

		public override string GetTestTypeName(MercuryProcedureType testType)
		{
			return DscTestTypes.GetName(testType);
		}

		public override void Connected(InstrumentConnectionState state)
		{
			base.Connected(state);
		}

		/// <summary>
		/// Returns the base result at once. Camera setup is queued onto the UI thread, so the
		/// camera control and panel may not exist yet when this method returns.
		/// </summary>
		public override bool Connect()
		{
			var result = base.Connect();

			(MainApp.App).BeginInvokeForUI(new System.Windows.Forms.MethodInvoker(() =>
			{
				// Only DSC-type instruments get a camera control. Exclusive open is always set to
				// "No" first.
				if (TheMercuryInstrument.GetInstrumentType == MercuryInstrumentTypes.DSC)
				{
					var pSet = MainApp.App.Prefs;
					pSet.SetUserSetting("ExclusiveOpen", "No");
					var cameraName = (string)pSet.GetUserSetting("CameraName");

					// With the camera disabled, a control is still created with no camera name and
					// the live view is collapsed, so later handlers always have a control to call.
					if (((IDSCCortexNode)TheMercuryInstrument.Cortex).CameraEnabled)
					{
						_videoCaptureControlEx = new VideoCaptureControlEx(cameraName);
						_cameraForm = new CameraPanel(_videoCaptureControlEx);
					}
					else
					{
						pSet.SetUserSetting("CollapseLiveView", "Yes");
						_videoCaptureControlEx = new VideoCaptureControlEx(null);
						_cameraForm = new CameraPanel(_videoCaptureControlEx);
					}
				}
			}));

			return result;
		}

		/// <summary>
		/// Reacts to CameraEnabled changes after the base handler: enabling selects a camera on the
		/// control made in `Connect`, and disabling stops it if one exists.
		/// </summary>
		protected override void CortexOnPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			base.CortexOnPropertyChanged(sender, args);

			if (args.PropertyName == "CameraEnabled")
			{
				if (((IDSCCortexNode)TheMercuryInstrument.Cortex).CameraEnabled)
				{
					_videoCaptureControlEx.SelectCamera();
				}
				else
				{
					_videoCaptureControlEx?.Stop();
				}
			}
		}

		/// <summary>
		/// Maps cooler types to localized names. None, Unknown, WaterCooler and any unlisted value
		/// all show the Unknown text.
		/// </summary>
		public string CoolerTypeEnumToUserString(MercuryCoolerTypeEnum value)
		{
			switch (value)
			{
				case MercuryCoolerTypeEnum.FinedAirCooler:
					return ThermalResources.Properties.Resources.FinnedAirCooler;
				case MercuryCoolerTypeEnum.RCS90:
					return ThermalResources.Properties.Resources.RCS90;
				case MercuryCoolerTypeEnum.RCS40:
					return ThermalResources.Properties.Resources.RCS40;
				case MercuryCoolerTypeEnum.LNPCooler:
					return ThermalResources.Properties.Resources.LNPCooler;
				case MercuryCoolerTypeEnum.QuenchCooler:
					return ThermalResources.Properties.Resources.QuenchCooler;
				case MercuryCoolerTypeEnum.RCS120:
					return ThermalResources.Properties.Resources.RCS120;
				case MercuryCoolerTypeEnum.None:
				case MercuryCoolerTypeEnum.Unknown:
				case MercuryCoolerTypeEnum.WaterCooler:
				default:
					return ThermalResources.Properties.Resources.Unknown;
			}
		}


		/// <summary>
		/// T4PX reuses the T4P text with "X" appended; unlisted types show Unknown.
		/// </summary>
		public string HeatFlowEnumToUserString(MercuryHeatFlowType value)
		{
			switch (value)
			{
				case MercuryHeatFlowType.T1:
					return ThermalResources.Properties.Resources.HeatFlowT1;
				case MercuryHeatFlowType.T4:
					return ThermalResources.Properties.Resources.HeatFlowT4;
				case MercuryHeatFlowType.T4P:
					return ThermalResources.Properties.Resources.HeatFlowT4P;
				case MercuryHeatFlowType.T4PX:
					return ThermalResources.Properties.Resources.HeatFlowT4P + "X";
				default:
					return ThermalResources.Properties.Resources.Unknown;
			}
		}

		/// <summary>
		/// Builds the default tray of 56 pans. Two pan-0 reference pans come first, one at each
		/// sensor location. Pans 1 to 49 are sample pans at the sample location, and pans 50 to 54
		/// are sample pans at the reference location. All masses start at zero.
		/// </summary>
		public override List<IThermalPan> GetDefaultTray()
		{
			var result = new List<IThermalPan>();

			result.Add(new ThermalPan(0, MercuryPanTypesEnum.Reference,
				MercurySensorLocation.Sample, 0, 0));
			result.Add(new ThermalPan(0, MercuryPanTypesEnum.Reference,
				MercurySensorLocation.Reference, 0, 0));

			for (int i = 1; i <= 49; i++)
			{
				result.Add(new ThermalPan(i, MercuryPanTypesEnum.Sample,
					MercurySensorLocation.Sample, 0, 0));
			}

			for (int j = 50; j <= 54; j++)
			{
				result.Add(new ThermalPan(j, MercuryPanTypesEnum.Sample,
					MercurySensorLocation.Reference, 0, 0));
			}

			return result;
		}

		/// <summary>
		/// Picks the auto-calibration handler that `ContinueSequence` runs for a test type.
		/// Unlisted types get an `EmptyAutoCal` with the same GUID.
		/// </summary>
		protected override IAutoCalInterface CreateAutoCalFromProcedureType(
			MercuryProcedureType procedureType, Guid guid)
		{
			switch (procedureType)
			{
				case MercuryProcedureType.INITT1: return new T1AutoCal(
					_theMercuryInstrument, TheExecutionService, guid, TheNotificationService);
				case MercuryProcedureType.INITTZERO: return new TZeroAutoCal(
					_theMercuryInstrument, TheExecutionService, guid, TheNotificationService);
				// Baseline types share the TZero handler through the virtual factory, so a derived
				// class can replace it.
				case MercuryProcedureType.TgaBaselineFast:
				case MercuryProcedureType.TgaBaselineIsothermal:
				case MercuryProcedureType.DscBaselineFast:
					return GetTzeroAutoCal(guid);

				// Temperature calibrations and the stability and fast heat-capacity templates use
				// the temperature handler; the modulated and manual heat-capacity templates use
				// `HeatCapacityAutoCal`.
				case MercuryProcedureType.TgaTemperatureCalibration:
				case MercuryProcedureType.DscTemperatureCalibration:
				case MercuryProcedureType.MS_HEATCAP_STABILITY_EDIT:
				case MercuryProcedureType.MS_HEATCAP_FAST_EDIT:
					return GetTempAutoCal(guid);

				case MercuryProcedureType.MS_HEATCAP_MODULATED_EDIT:
				case MercuryProcedureType.MS_HEATCAP_MANUAL_EDIT:
					return new HeatCapacityAutoCal(
						_theMercuryInstrument, TheExecutionService, guid, TheNotificationService);

				case MercuryProcedureType.StabilityVerification:
					return new StabilityAutoCal(
						_theMercuryInstrument, TheExecutionService, guid);

				default: return new EmptyAutoCal(TheExecutionService, guid);
			}
		}

		/// <summary>
		/// Protected virtual so a derived instrument can supply its own temperature auto-cal;
		/// `CreateAutoCalFromProcedureType` calls it.
		/// </summary>
		protected virtual IAutoCalInterface GetTempAutoCal(Guid guid)
		{
			return new TempAutoCal(
				_theMercuryInstrument, TheExecutionService, guid, TheNotificationService);
		}


		/// <summary>
		/// Resets only the reference-side pan data of a DSC test: pan numbers, masses, and a pan
		/// type taken from the instrument default.
		/// </summary>
		protected override void ClearTestsSampleInfo(ITest test)
		{
			var ctest = (IDscTest)test;

			ctest.ReferencePanNumber = 0;

			ctest.ReferencePan.PanNumber = 0;
			ctest.ReferencePan.PanMass.DoubleValue = 0;
			ctest.ReferencePan.SampleMass.DoubleValue = 0;
			ctest.ReferencePan.PanType =
				TheMercuryInstrument.GetDefaultPanType().PanType;
		}

		/// <summary>
		/// Protected virtual factory used for both INITTZERO-adjacent baseline types.
		/// </summary>
		protected virtual IAutoCalInterface GetTzeroAutoCal(Guid guid)
		{
			return new TZeroAutoCal(_theMercuryInstrument, TheExecutionService, guid, TheNotificationService);
		}

		protected override IThermalPan CreateThermalPan()
		{
			return new ThermalPan();
		}

		/// <summary>
		/// Reads heat-capacity standards from the binary file: an Int32 count followed by that many
		/// entries, each read with `ReadFromBinary(reader, 0)`. A full load is stored through the
		/// property setter, which also updates the test service.
		/// </summary>
		private List<MercuryHeatCpStandard> GetHeatCpStandardsList()
		{
			var result = new List<MercuryHeatCpStandard>();

			if (File.Exists(TheApplicationService.AllUsersInstrumentPath + @"\Misc\" + HeatCapacityFileName))
			{
				try
				{
					using (var fs = new FileStream(TheApplicationService.AllUsersInstrumentPath + @"\Misc\" + HeatCapacityFileName, FileMode.Open,	FileAccess.Read))
					{
						var reader = new BinaryReader(fs);
						var count = reader.ReadInt32();
						for (var i = 0; i < count; i++)
						{
							var item = new MercuryHeatCpStandard();
							item.ReadFromBinary(reader, 0);
							result.Add(item);
						}

						reader.Close();
						fs.Close();
					}

					// Reached only when every entry has been read. A partial read throws into the
					// catch below, and the partial list is discarded.
					HeatCpStandardsList = result;

					return result;
				}
				catch (Exception)
				{
					// A load failure only posts a notification and falls through to the defaults.
					MainAppNotify.NotifyNoDialog(NotificationLevel.Error, 1174,
						ThermalResources.Properties.Resources
							.FailedToLoadTempStandards);
				}
			}

			// Copies the default list so that adding or removing entries does not change
			// `DefaultHeatCpStandards`, though the entries are shared.
			result = new List<MercuryHeatCpStandard>(DefaultHeatCpStandards);
			return result;
		}


		/// <summary>
		/// Writes the same layout `GetHeatCpStandardsList` reads, an Int32 count then each entry
		/// with format argument 0, so a saved table loads back unchanged. `File.Create` truncates
		/// any existing file. Returns false and notifies on any exception.
		/// </summary>
		public bool SaveHeatCpStandardTableToFile()
		{
			bool result = true;

			try
			{
				Directory.CreateDirectory(TheApplicationService.AllUsersInstrumentPath + @"\Misc");
				// Taken before the file is created, since an unread list is read from that file.
				var standards = HeatCpStandardsList;

				using (var fs = File.Create(TheApplicationService.AllUsersInstrumentPath + @"\Misc\" + HeatCapacityFileName))
				{
					var writer = new BinaryWriter(fs);
					writer.Write(standards.Count);
					foreach (var item in standards)
					{
						item.WriteToBinary(writer, 0);
					}

					writer.Close();
					fs.Close();
				}
			}
			catch (Exception)
			{
				MainAppNotify.NotifyNoDialog(NotificationLevel.Error, 1176,
					string.Format(
						ThermalResources.Properties.Resources.FailedToSaveHeatCpStandards,
						TheApplicationService.AllUsersInstrumentPath + @"\Misc\" + HeatCapacityFileName));

				result = false;
			}

			return result;
		}

		/// <summary>
		/// Only running and test queues are handled. Files are loaded synchronously as experiment
		/// documents, and only those whose results are DSC files are sent to the queue, with
		/// `populateSample` passed through. If any documents loaded, the user is asked whether to
		/// switch to the Experiments context.
		/// </summary>
		private void HandleHistoryEvent(MercuryTestStatus queue, List<string> filenames,
			bool populateSample)
		{
			if (queue != MercuryTestStatus.RunningQueue &&
				queue != MercuryTestStatus.TestQueue)
				return;

			List<IAppDoc> docs = new List<IAppDoc>();

			if (MainApp.App is IDocViewApp)
			{
				docs = (MainApp.App as IDocViewApp).LoadFilesSynchronous(DocumentType.Experiment,
					filenames.ToArray());
			}

			// Existing test selections are cleared before the new tests are sent.
			TheTestService.UnselectAll();

			foreach (var doc in docs)
			{
				var resultsDoc = doc as IResults;
				if (resultsDoc == null)
					continue;

				var resultsFile = resultsDoc.Results as ResultsFileMercuryDSC;
				if (resultsFile == null)
					continue;

				SendTestFromResultsFileToQueue(queue, resultsFile, populateSample);
			}

			TheTestService.NotifyCurrent();

			if (docs.Count > 0)
			{
				string[] sentProcedureText;
				switch (queue)
				{
					case MercuryTestStatus.TestQueue:
							sentProcedureText = ThermalResources.Properties.Resources.SendProcedureToDesignView.Split('|');
						break;
					case MercuryTestStatus.RunningQueue:
							sentProcedureText = ThermalResources.Properties.Resources.SendProcedureToRunningQueue.Split('|');
						break;
					default: return;
				}
					

				// The resource text is split on '|': part 0 is used for a single document and part
				// 1 for several, with the count formatted in.
				if (TAMessageBox.Show(MainApp.App.MainForm,
						ThermalResources.Properties.Resources.SendHistoryTitle,
						string.Format(docs.Count == 1 ? sentProcedureText[0] : sentProcedureText[1], docs.Count), System.Windows.Forms.MessageBoxButtons.YesNo,
						System.Windows.Forms.MessageBoxIcon.Asterisk) == System.Windows.Forms.DialogResult.Yes && MainApp.App is IDocViewApp)
				{
					(MainApp.App as IDocViewApp).CurrentContext = "Experiments";
				}
			}
		}

		/// <summary>
		/// Handles four history actions by queue and sample population, with the "New" actions
		/// populating sample data. Every other action goes to the base handler.
		/// </summary>
		public override void TheHistoryService_HistoryEvent(Actions action,
			List<Record> records)
		{
			var filenames = new List<string>();

			foreach (var record in records)
			{
				filenames.Add(record.ItemPath);
			}

			bool done = false;

			switch (action)
			{
				case Actions.OpenForViewIndependently:
					HandleHistoryEvent(MercuryTestStatus.RunningQueue, filenames, false);
					done = true;
					break;

				case Actions.SendProcToRunningNew:
					HandleHistoryEvent(MercuryTestStatus.RunningQueue, filenames,
						true);
					done = true;
					break;

				case Actions.SendProcToTestIndependently:
					HandleHistoryEvent(MercuryTestStatus.TestQueue, filenames,
						false);
					done = true;
					break;

				case Actions.SendProcToTestNew:
					HandleHistoryEvent(MercuryTestStatus.TestQueue, filenames, true);
					done = true;
					break;
			}

			if (!done)
			{
				base.TheHistoryService_HistoryEvent(action, records);
			}
		}

		/// <summary>
		/// DSC adds no extra signals for any user level.
		/// </summary>
		public override List<int> GetUserLevelSignals(ApplicationUserLevel userLevel)
		{
			return new List<int>();
		}

		/// <summary>
		/// When any summary is a TZero calibration, users at or below Admin in `UserLevel` order
		/// apply everything, with errors always shown. Other users have T1 summaries removed first.
		/// Sets without TZero pass through unchanged.
		/// </summary>
		public override bool ApplyCalibration(List<ICalibrationSummaryBase> summaries, bool displayError = true)
		{
			if (summaries.Any(x => x.InstrumentResponse.CalibrationType == CalibrationTypes.TZero))
			{
				if (TheApplicationService.UserLevel <= UserLevel.Admin)
				{
					return base.ApplyCalibration(summaries, true);
				}

				var filteredSummaries = summaries.Where(x => x.InstrumentResponse.CalibrationType != CalibrationTypes.T1).ToList();
				return base.ApplyCalibration(filteredSummaries, displayError);
			}

			return base.ApplyCalibration(summaries, displayError);
		}

		public override InstrumentType InstrumentType => InstrumentType.DSC;

		/// <summary>
		/// Throws through `CheckParameter` if preferences is null, then sets DSC defaults for time
		/// and pressure units.
		/// </summary>
		public override void SetInstrumentVariablePreferences(IVariablePreferences preferences)
		{
			CheckParameter.ForNull(preferences, null);
			
			preferences["Time"] = "minutes";

			preferences["Pressure"] = "psi";
		}

		/// <summary>
		/// After the base swap, shows the multi-sample or single-sample table views depending on
		/// the flag given at construction.
		/// </summary>
		public override void SwapViewsInRegions() 
		{
			base.SwapViewsInRegions();

			var regionManager = UnityContainerHelper.TryResolve<IRegionManager>(Bootstrapper.Container);

			if (_isMultiSample)
			{
				regionManager.RequestNavigate("DSCTableRegion", "MultiDscTableView");
				regionManager.RequestNavigate("RunningTableViewRegion", "MultiDscRunningTableView");
			}
			else
			{
				regionManager.RequestNavigate("DSCTableRegion", "DscTableView");
				regionManager.RequestNavigate("RunningTableViewRegion", "DscRunningTableView");
			}
		}

		/// <summary>
		/// Adds the real-time panel key to whatever the base class already handles.
		/// </summary>
		public override bool HandlesToolWindow(string key)
		{
			return base.HandlesToolWindow(key) || key == "MercuryRealTimePanel";
		}

		public override IDockCntrl CreateToolWindow(string key)
		{
			IDockCntrl result = null;

			switch (key)
			{
				case "MercuryRealTimePanel":
					// The panel is created once and only when online; offline there is none to show.
					if (_panel == null &&
						!InstAccess.offline)
					{
						// Needs the bootstrapper's control panel to be a WPF `UIElement`. The
						// initial width of 275 is set once, and `ResetWidth` runs on every
						// request.
						_panel = new MercuryRealTimePanel((System.Windows.UIElement)Bootstrapper.ControlPanel);
						_panel.InitialWidth = 275;
					}

					_panel?.ResetWidth();
					result = _panel;

					break;

				default:
					result = base.CreateToolWindow(key);
					break;
			}

			return result;
		}

		/// <summary>
		/// Base commands take priority. The return value tells the caller whether the command was
		/// consumed.
		/// </summary>
		public override bool HandleCmd(MenuItemWrapper mi)
		{
			if (base.HandleCmd(mi))
				return true;

			var result = false;

			switch (mi.MenuCmd)
			{
				case "ViewParameters":
					result = true;
					((IToolWindowHost)MainApp.App).ToggleToolWindowViewState("MercuryRealTimePanel");
					break;

				case "StopAfterRun":
					TheExecutionService.StopAfterCurrent.Execute(null);
					result = true;
					break;

				case "StopAndContinueNext":
					TheExecutionService.StopCurrentContinueNext.Execute(null);
					result = true;
					break;

				// Copies selected DSC experiments into a queue: the running queue when connected,
				// otherwise the test queue. Result stays false if the app is not a document-view
				// app.
				case "FileCopyExperiment":
					if (MainApp.App is IDocViewApp)
					{
						var selectedDocs = (MainApp.App as IDocViewApp).
							GetSelectedDocuments();

						if (selectedDocs != null && selectedDocs.Count > 0)
						{
							// If any selected results document is not a DSC results file, the command
							// is consumed and nothing is queued. Documents without results are skipped.
							if (!selectedDocs.OfType<IResults>().All(x => x.Results is ResultsFileMercuryDSC))
							{
								result = true;
								break;
							}

							TheTestService.UnselectAll();

							foreach (var doc in selectedDocs)
							{
								var resultsDoc = doc as IResults;
								if (resultsDoc == null)
									continue;

								var resultsFile = resultsDoc.Results as ResultsFileMercuryDSC;
								if (resultsFile == null)
								{
									TheNotificationService.LogDebugMessage("Wrong instrument type, could not send test from result file to queue", false);
									result = true;
									return result;
								}

								// Sample data is always populated when copying, as with the "New"
								// history actions.
								SendTestFromResultsFileToQueue(
									TheMercuryInstrument.IsConnected
										? MercuryTestStatus.RunningQueue
										: MercuryTestStatus.TestQueue,
									resultsFile, true);
							}

							TheTestService.NotifyCurrent();
							if (MainApp.App is IDocViewApp)
							{
								(MainApp.App as IDocViewApp).CurrentContext =
									"Experiments";
							}
						}
						result = true;
					}
					break;
				case "LidAction":
					result = true;
					var autosampler = TheMercuryInstrument.AutoSampler as DSCASNode;
					//Open lid below ambient:
					if (autosampler.LidStatus == MercuryMoveLidState.lidDown)
					{
						// Opening a closed lid asks for confirmation below 15 or at 400 and above,
						// logging a warning if the user agrees. Between those values it asks only
						// while a procedure is running. Closing an open lid never asks. Choosing
						// No leaves the lid unchanged.
						if (TheMercuryInstrument.Cortex.CurrentControlTemperature < 15)
						{
							if (TheApplicationService.PostTAMessageBox(
								ThermalResources.Properties.Resources.String_Open_Lid,
								ThermalResources.Properties.Resources
									.LidBelowAmbient,
								MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
							    DialogResult.No)
							{
								break;
							}
							else
							{
								TheNotificationService.LogWarningMessage(2529,
									string.Format(
										ThermalResources.Properties.Resources
											.LidOpenPressedBelowAmbient));
							}
						}

						//open lid above 400:
						else if (TheMercuryInstrument.Cortex.CurrentControlTemperature >= 400)
						{
							if (TheApplicationService.PostTAMessageBox(
								ThermalResources.Properties.Resources.String_Open_Lid,
								ThermalResources.Properties.Resources
									.LidAbove400C,
								MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
							    DialogResult.No)
							{
								break;
							}
							else
							{
								TheNotificationService.LogWarningMessage(2533,
									string.Format(
										ThermalResources.Properties.Resources
											.LidOpenPressedAbove400C));
							}
						}
						else
						{
							if (TheMercuryInstrument.Cortex.ProcedureRunStatus ==
							    MercuryProcedureRunStatus.RUNNING)
							{
								if (
								    TheApplicationService.PostTAMessageBox(
									    ThermalResources.Properties.Resources
										    .String_Open_Lid,
									    ThermalResources.Properties.Resources
										    .LidOpenWhileRunning,
									    MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
								    DialogResult.No)
								{
									break;
								}
							}
						}
					}

					// This toggles the lid: lidUp becomes lidDown, any other status becomes lidUp.
					autosampler.LidStatus = autosampler.LidStatus == MercuryMoveLidState.lidUp ? MercuryMoveLidState.lidDown : MercuryMoveLidState.lidUp;
					// The log reads the status after it is set, so it reports the new state.
					TheNotificationService.LogDebugButtonPressMessage($"Lid {(autosampler.LidStatus == MercuryMoveLidState.lidUp ? ThermalResources.Properties.Resources.Open : ThermalResources.Properties.Resources.Closed)} pressed from the Instrument section of the Ribbon");

					break;
			}

			return result;
		}

		/// <summary>
		/// Sets enabled and visible state for DSC menu items after the base class has had its turn.
		/// Returns true when an item was handled here.
		/// </summary>
		public override bool TweakMenuItem(MenuItemWrapper mi)
		{
			if (base.TweakMenuItem(mi))
				return true;

			var docs = (MainApp.App as IDocViewApp).DocumentManager.GetSelectedDocuments();
			var result = false;

			switch (mi.MenuCmd)
			{
				case "ViewCamera":
					// The camera view is hidden and disabled for these two instrument type names
					// and shown for all others.
					if (InstrumentTypeName == "DSC25P" || InstrumentTypeName == "X3 DSC")
					{
						mi.Enabled = false;
						mi.Visible = false;
						result = true;
					}
					else
					{
						mi.Enabled = true;
						mi.Visible = true;
						result = true;
					}
					break;

				case "StopAfterRun":
					mi.Enabled = IsRunning;
					result = true;
					break;

				case "StopAndContinueNext":
					mi.Enabled = IsRunning;
					result = true;
					break;

				case "FileCopyExperiment":
					// True means every results document is a DSC file with a procedure, which
					// enables the command. With no documents the command is disabled.
					var allFilesValid = true;
					if (MainApp.App is IDocViewApp)
					{
						if (docs.Count == 0)
						{
							mi.Enabled = false;
							result = true;
							break;
						}

						foreach (var doc in docs)
						{
							var item = doc as IResults;
							if (item == null)
								continue;
							var dscFile = item.Results as ResultsFileMercuryDSC;
							if (dscFile == null || dscFile.InstrumentLayerProcedure == null)
							{
								allFilesValid = false;
								break;
							}
						}
					}

					mi.Enabled = allFilesValid;
					result = true;
					break;

				// The three result-manager transformations are enabled and visible only when the
				// selected documents can be transformed.
				case "ResultsManagerTZeroCalibrationTransformation":
				case "ResultsManagerTempCalSetTransformation":
				case "ResultsManagerHeatCapCalTransformation":

					mi.Enabled = mi.Visible =
						CanBeTransformed(mi.MenuCmd, docs);
					result = true;

					break;

				// The lid button is usable only while the autosampler is available and still, and
				// it is shown only when the autosampler is online.
				case "LidAction":
					mi.Enabled = TheMercuryInstrument.AutoSampler.IsAvailable && !TheMercuryInstrument.AutoSampler.IsInMotion;
					mi.Visible = TheMercuryInstrument.AutoSampler.IsOnline;
					result = true;
					break;
			}

			return result;
		}

		/// <summary>
		/// Gathers the results of every selected document, casting each one to `IResults`. TZero
		/// uses the instance registered in the static constructor, while the other two commands
		/// check a new transformation object. Unknown commands return false.
		/// </summary>
		private bool CanBeTransformed(string command, List<IAppDoc> docs)
		{
			var resultsFiles = new List<ResultsFile>();
			for (int i = 0; i < docs.Count; i++)
			{
				resultsFiles.Add(((IResults)docs[i]).Results);
			}

			if (command == "ResultsManagerTZeroCalibrationTransformation")
			{
				var transformation =
					AnalysisManager.Instance.GetTransformation(MercuryDscTransformationTypes.TZero);
				return transformation != null && transformation.CanTransform(resultsFiles);
			}
			else
			{
				return (command == "ResultsManagerTempCalSetTransformation" &&
					new MercuryTempCalSetTransformationDsc().CanTransform(
						resultsFiles)) || (command == "ResultsManagerHeatCapCalTransformation" &&
						new MercuryHeatCapCalTransformation().CanTransform(
							resultsFiles));
			}
		}

		/// <summary>
		/// Shows any execution-service error as a message box instead of passing it on.
		/// </summary>
		public override void ExecutionServiceError(Exception e)
		{
			TAMessageBox.Show(e.Message, "TA Instruments TRIOS", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
		}

		/// <summary>
		/// Builds a new list on every read, so callers may change their copy freely.
		/// </summary>
		public List<Guid> AllowedVariablesForImport => new List<Guid>
		{
			VariableConstants.ExperimentTimeSeconds,
			VariableConstants.Temperature,
			VariableConstants.HeatFlow, 
			ThermalVariableConstants.NormalizedHeatFlow,
			ThermalVariableConstants.DirectHeatCapacity,
			ThermalVariableConstants.NormalizedDirectHeatCapacity
		};

		/// <summary>
		/// The second argument is a fixed code passed to the import results file; its meaning is
		/// defined there.
		/// </summary>
		public virtual ResultsFile CreateResultsFileForImport()
		{
			return new ResultsFileDataImportThermal(InstrumentType.DSC, 0x3503);
		}

		/// <summary>
		/// Every imported step becomes signal verification with ramp type 100; the variables list
		/// does not affect the result.
		/// </summary>
		public void SetProcedureAndRampTypeForImport(ResultsZone step, List<Guid> variables)
		{
			step.ProcedureType = ProcedureType.SignalVerification;
			step.RampType = 100;
		}

		public override bool BeforeCloseDocument(IAppDoc document)
		{
			return base.BeforeCloseDocument(document);
		}

		/// <summary>
		/// Wraps the instrument's stored calibration record in a summary type that matches it.
		/// Returns null when the cortex has no record, for unsupported types, or when building the
		/// summary throws. TempTransform and KCell summaries receive this instrument; the others
		/// receive the `IDSCInstrument`.
		/// </summary>
		public override ICalibrationSummaryBase CreateCalSummaryFromInstrument(CalibrationTypes type)
		{
			var calRecord = TheMercuryInstrument.Cortex.GetCalibration(type);

			if (calRecord == null)
				return null;

			try
			{
				switch (type)
				{
					case CalibrationTypes.TZero:
					case CalibrationTypes.T1:
						return new DscCalData(TheMercuryInstrument as IDSCInstrument, calRecord);

					case CalibrationTypes.TempTransform:
						return new TempCalData(this, calRecord);

					case CalibrationTypes.KCell:
						return new KcellCalData(this, calRecord);

					case CalibrationTypes.RevCp:
					case CalibrationTypes.DirectCp:
						return new CpCalData(TheMercuryInstrument as IDSCInstrument, calRecord);
					default:
						break;
				}
			}
			catch (Exception)
			{
			}

			return null;
		}

		/// <summary>
		/// Shows the DSC form view in the form region.
		/// </summary>
		protected override void LoadInInstrumentSpecificUserViews()
		{
			var regionManager = UnityContainerHelper.TryResolve<IRegionManager>(Bootstrapper.Container);
			regionManager.RequestNavigate("FormRegion", "DscFormView");
		}

		/// <summary>
		/// Builds a calibration summary from an analysis results file instead of from the
		/// instrument. Types without a DSC summary return null.
		/// </summary>
		public override ICalibrationSummaryBase CreateSpecificCalSummary(CalibrationTypes type, ResultsFile analysisFile)
		{
			switch (type)
			{
				case CalibrationTypes.TZero:
				case CalibrationTypes.T1:
					return new DscCalData(TheMercuryInstrument as IDSCInstrument, TheTestService, analysisFile, type);

				case CalibrationTypes.KCell:
					return new KcellCalData(TheMercuryInstrument as IDSCInstrument, TheTestService, analysisFile);

				case CalibrationTypes.TempTransform:
					return new TempCalData(TheMercuryInstrument as IDSCInstrument, TheTestService, analysisFile);

				case CalibrationTypes.DirectCp:
					return new CpCalData(TheMercuryInstrument as IDSCInstrument, TheTestService, analysisFile, CalibrationTypes.DirectCp);

				case CalibrationTypes.RevCp:
					return new CpCalData(TheMercuryInstrument as IDSCInstrument, TheTestService, analysisFile, CalibrationTypes.RevCp);

				default: break;
			}

			return null;
		}

		/// <summary>
		/// Reads a saved summary with `FastRead`, using the given test service or the instrument's
		/// own. TZero, T1 and any unlisted type are read as `DscCalData`. Returns null when the
		/// read reports failure.
		/// </summary>
		public override ICalibrationSummaryBase ReadDerivedCalSummary(CalibrationTypes type, BinaryReader reader, ITestService testService = null)
		{
			var testservice = testService ?? TheTestService;

			ICalibrationSummaryBase result;
			bool success;

			switch (type)
			{
				case CalibrationTypes.TempTransform:
					result = new TempCalData(TheMercuryInstrument as IDSCInstrument, testservice);
					success = result.FastRead(reader, null, null);
					break;

				case CalibrationTypes.KCell:
					result = new KcellCalData(TheMercuryInstrument as IDSCInstrument, testservice);
					success = result.FastRead(reader, null, null);
					break;

				case CalibrationTypes.DirectCp:
				case CalibrationTypes.RevCp:
					result = new CpCalData(TheMercuryInstrument as IDSCInstrument, testservice);
					success = result.FastRead(reader, null, null);
					break;

				default:
					result = new DscCalData(TheMercuryInstrument as IDSCInstrument, testservice);
					success = result.FastRead(reader, null, null);
					break;
			}

			if (!success)
				return null;

			return result;
		}

		/// <summary>
		/// A new helper is created on every access.
		/// </summary>
		public override FileTokenHelper TokenHelper => new MercuryDSCFileTokenHelper();

		/// <summary>
		/// Runs DSC hardware actions directly: autosampler moves, lid, event outputs, air cooling,
		/// cooler and standby temperature.
		/// </summary>
		public class MercuryDSCInstrRunProxy : MercuryInstrRunProxy, IMercuryDSCInstrRunProxy
		{
			/// <summary>
			/// The autosampler and cortex are captured once at construction, cast to their DSC
			/// interfaces.
			/// </summary>
			private IDSCAutoSampler _autosampler;
			private IDSCCortexNode _cortex;

			public MercuryDSCInstrRunProxy(IInstrument iinstrument) : base(iinstrument)
			{
				_autosampler = ((TriosMercuryCommonInstrument)_iinstrument).TheMercuryInstrument.AutoSampler as IDSCAutoSampler;
				_cortex = ((TriosMercuryCommonInstrument)_iinstrument).TheMercuryInstrument.Cortex as IDSCCortexNode;
			}

			/// <summary>
			/// Blocks the calling thread until the autosampler calls the callback. The callback's
			/// boolean argument is ignored, so success and failure both simply release the wait.
			/// </summary>
			public void AutosamplerReset()
			{
				var mRE = new ManualResetEvent(false);
				_autosampler.Reset((b) => { mRE.Set(); });
				mRE.WaitOne();
			}

			/// <summary>
			/// Same blocking pattern as `AutosamplerReset`, passing true as the second argument of
			/// the unload call.
			/// </summary>
			public void UnloadSample()
			{
				var mRE = new ManualResetEvent(false);
				_autosampler.UnloadSample(
					b =>
					{
						mRE.Set();
					}, true);

				mRE.WaitOne();
			}

			public void UnloadReference()
			{
				var mRE = new ManualResetEvent(false);
				_autosampler.UnloadReference(
					b =>
					{
						mRE.Set();
					}, true);

				mRE.WaitOne();
			}

			/// <summary>
			/// Unlike the unload methods, the lid methods look up the autosampler again on each
			/// call instead of using the cached field.
			/// </summary>
			public void OpenLid()
			{
				(((TriosMercuryCommonInstrument)_iinstrument).TheMercuryInstrument.AutoSampler as IDSCAutoSampler).
					LidStatus = MercuryMoveLidState.lidUp;
			}

			public void CloseLid()
			{
				(((TriosMercuryCommonInstrument)_iinstrument).TheMercuryInstrument.AutoSampler as IDSCAutoSampler).
					LidStatus = MercuryMoveLidState.lidDown;
			}
			/// <summary>
			/// The event and cooler methods only set cortex flags; any confirmation comes back
			/// through the cortex.
			/// </summary>
			public void EventOneOn()
			{
				_cortex.Event1On = true;
			}

			public void EventOneOff()
			{
				_cortex.Event1On = false;
			}

			public void EventTwoOn()
			{
				_cortex.Event2On = true;
			}

			public void EventTwoOff()
			{
				_cortex.Event2On = false;
			}

			/// <summary>
			/// Air cooling goes through the instrument's GDM node, not the cortex.
			/// </summary>
			public void AirCoolOn()
			{
				((TriosMercuryCommonInstrument)_iinstrument).TheMercuryInstrument.GDM.AirCool = MercurySolenoidState.On;
			}

			public void AirCoolOff()
			{
				((TriosMercuryCommonInstrument)_iinstrument).TheMercuryInstrument.GDM.AirCool = MercurySolenoidState.Off;
			}

			public void SetCoolerOn()
			{
				_cortex.CoolerOn = true;
			}

			public void SetCoolerOff()
			{
				_cortex.CoolerOn = false;
			}

			/// <summary>
			/// Converts the value from the given units with `UnitsHandlerBase.ToInternal` and
			/// writes it to the FEP node as a float. Any exception, including a failed cast of the
			/// FEP node, is silently ignored.
			/// </summary>
			public void SetStandbyTemperature(float temperature, TemperatureUnits units)
			{
				try
				{
					((MercuryFEPNode)((TriosMercuryCommonInstrument)_iinstrument).TheMercuryInstrument.FEP).StandbyTemperature = (float)UnitsHandlerBase.ToInternal(temperature, units);
				}
				catch (Exception)
				{
				}
			}

			/// <summary>
			/// Exceptions are swallowed, so the caller gets no signal that the standby move failed.
			/// </summary>
			public void GoToStandbyTemperature()
			{
				try
				{
					((MercuryFEPNode)((TriosMercuryCommonInstrument)_iinstrument).TheMercuryInstrument.FEP).GotoStandby();
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// DSC-specific proxy contract, adding standby, cooler, event, air-cool, lid and
		/// autosampler actions to the common Mercury run proxy.
		/// </summary>
		public interface IMercuryDSCInstrRunProxy : IMercuryInstrRunProxy
		{
			void SetStandbyTemperature(float temperature, TemperatureUnits units); 
			void GoToStandbyTemperature();
			void SetCoolerOn();
			void SetCoolerOff();
			void EventOneOn();
			void EventOneOff();
			void EventTwoOn();
			void EventTwoOff();
			void AirCoolOn();
			void AirCoolOff();
			void OpenLid();
			void CloseLid();
			void AutosamplerReset();

			void UnloadSample();

			void UnloadReference();

		}
	}
}

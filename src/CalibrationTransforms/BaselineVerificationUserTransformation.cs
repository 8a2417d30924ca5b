/*
 * Decides whether the user baseline-verification transformation is offered. Every file must be a
 * ResultsFileMercuryDSC with a preamble whose test type is BaselineVerification, and no run may be
 * aborted. There is no user-level condition, and step selections are never accepted.
 */
namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms
	{
	using System.Collections.Generic;
	using CalroVex.CommonComponents.Analysis;
	using CalroVex.CommonComponents.ResultsHandler;
	using CalroVex.InstrumentSupport;

	public class BaselineVerificationUserTransformation : ResultsTransformation
		{
		public override string Type => MercuryDscTransformationTypes.UserBaseline;


		public override string FileNameModifier => "-baseline";

		public override string TransformationName
			{
			get { return ThermalResources.Properties.Resources.TransformationNameBaselineVerificationUser; }
			}


		/// <summary>
		/// An empty list returns false; otherwise any failing file clears the result, and there is
		/// no early exit.
		/// </summary>
		public override bool CanTransform(List<ResultsFile> results)
			{
			bool passed = false;

			if (results.Count > 0)
				{
				passed = true;
				foreach (ResultsFile file in results)
					{
					if (!(file is ResultsFileMercuryDSC) || ((file as ResultsFileMercuryDSC).ProcedurePreamble == null) || ((file as ResultsFileMercuryDSC).ProcedurePreamble.Test_TestType != MercuryProcedureType.BaselineVerification))
						{
						passed = false;
						}

					if (file.Doc.RunningState == RunningState.Aborted)
						{
						passed = false;
						}
					}
				}

			return passed;
			}


		public override bool CanTransform(ResultsFile results, List<int> stepIndices)
			{
			return false;
			}
		}
	}

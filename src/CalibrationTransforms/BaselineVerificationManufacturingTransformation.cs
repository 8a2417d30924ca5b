/*
 * Grades a manufacturing baseline-verification run by averaging the ramps of repeated
 * low-isotherm, ramp and high-isotherm cycles and testing the results against fixed limits.
 * Transform handles each input file in turn. It counts the cycles, builds the averaged ramp and
 * its best fit in _matrix, and does the same in _matrixT1 when every ramp holds T1 data. It then
 * measures the raw heat-flow range and the isotherm means, grades each check, and writes four
 * graph zones plus a summary zone. The fields hold state for the current file and are overwritten
 * for each one, and the overall verdict ends up in the output file name.
 */
namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms
	{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using CalroVex.CommonComponents.Analysis;
	using CalroVex.CommonComponents.BaseDocument;
	using CalroVex.CommonComponents.General;
	using CalroVex.CommonComponents.ResultsHandler;
	using CalroVex.CommonComponents.Variables;
	using CalroVex.InstrumentSupport;
	using CalroVex.Mercury.General;
	using CalroVex.ThermalCommon;
	using CalroVex.Utils.MainApp;
	using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;

	public class BaselineVerificationManufacturingTransformation : ResultsTransformation
		{
		/// <summary>
		/// Results are stored as their int values in the summary's result columns; GetTestResult
		/// only ever gives Pass or Fail.
		/// </summary>
		protected enum TestResult
			{
			Undefined = 0,
			Pass = 1,
			Fail = 2
			}


		/// <summary>
		/// Number of complete three-zone cycles in the current input; zones past the last full
		/// cycle are not read.
		/// </summary>
		protected int _cycleCount;
		/// <summary>
		/// Averaged ramp of the current input, one row per point index, with columns named by the
		/// column constants.
		/// </summary>
		protected TAMatrix _matrix;
		/// <summary>
		/// T1 counterpart of _matrix, rebuilt only when _performT1 is set.
		/// </summary>
		protected TAMatrix _matrixT1;
		/// <summary>
		/// Fit of mean heat flow against mean temperature over the rows from the cutoff onward.
		/// </summary>
		protected Statistics _meanStatistics;
		protected double _firstMeanTemp;
		protected double _firstMeanTempT1;

		/// <summary>
		/// Indexes into the two-element isotherm mean array in Transform.
		/// </summary>
		protected const int LowIsotherm = 0;
		protected const int HighIsotherm = 1;

		/// <summary>
		/// Columns of _matrix and _matrixT1; both matrices are created with six columns to hold all
		/// of them.
		/// </summary>
		protected const int TemperatureMeanColumn = 0;
		protected const int HeatFlowMeanColumn = 1;
		protected const int HeatFlowStandardDeviationColumn = 2;
		protected const int HeatFlowBestFitColumn = 3;
		protected const int HeatFlowDiffColumn = 4;
		protected const int TimeMeanColumn = 5;


		/// <summary>
		/// Zone offsets within a cycle: cycle i has its low isotherm at zone 3i, its ramp at 3i+1
		/// and its high isotherm at 3i+2, so cycle 2 uses zones 6, 7 and 8.
		/// </summary>
		protected const int FirstLowIsoStepIndex = 0;
		protected const int FirstRampStepIndex = 1;
		protected const int FirstHighIsoStepIndex = 2;

		/// <summary>
		/// Output-name suffixes; Transform trims the trailing space before appending them.
		/// </summary>
		protected const string PassText = "-pass ";
		protected const string FailText = "-fail ";

		/// <summary>
		/// True only when every ramp has both the T1 heat flow and the sample temperature;
		/// recomputed for each input file.
		/// </summary>
		protected bool _performT1;

		/// <summary>
		/// Pass values in W, three per check (T1, T4, T4P), in the order of _testNames: the
		/// largest deviation from the best fit, the heat-flow range, the largest cycle-to-cycle
		/// standard deviation, the low- and high-isotherm mean heat flows. A check passes when the
		/// magnitude of its value is at most the pass value.
		/// </summary>
		private readonly List<double> _passCriteria = new List<double>
			{
			0.000050, 0.000020, 0.000010,
			0.002000, 0.001000, 0.000500,
			0.000020, 0.000010, 0.000005,
			0.001000, 0.000500, 0.000250,
			0.001000, 0.000500, 0.000250
			};

		/// <summary>
		/// Check names written to the summary; the name at position n uses pass values 3n to 3n+2
		/// in _passCriteria.
		/// </summary>
		private readonly List<string> _testNames = new List<string>
			{
			"Deviation from best fit",
			"Heat flow range",
			"Cycle standard deviation",
			"Low isotherm heat flow",
			"High isotherm heat flow"
			};

		/// <summary>
		/// Zone names of the averaged ramp's heat-flow columns, indexed by the column constants.
		/// </summary>
		private readonly string[] _columnNames = { null, "Heat flow mean", "Heat flow standard deviation", "Heat flow best fit", "Heat flow difference" };


		public override string Type => MercuryDscTransformationTypes.MfgBaseline;


		/// <summary>
		/// Appended to the input's base name in each output file name, ahead of the pass or fail
		/// suffix.
		/// </summary>
		public override string FileNameModifier => "-mbaseline";

		public override string TransformationName
			{
			get { return ThermalResources.Properties.Resources.TransformationNameBaselineVerificationManufacturing; }
			}


		/// <summary>
		/// Offers the transformation only when MainApp.App.UserLevel is at most Engineer and the
		/// list is not empty. A file that isn't a ResultsFileMercury, or whose first zone lacks
		/// temperature or heat flow, returns false at once. A wrong or missing procedure type, an
		/// aborted run or any fast-step zone clears the result, but the loop goes on, so a later
		/// file can still hit an early false.
		/// </summary>
		public override bool CanTransform(List<ResultsFile> results)
			{
			bool passed = false;

			if (MainApp.App.UserLevel <= UserLevel.Engineer && results.Count > 0)
				{
				passed = true;
				foreach (ResultsFile file in results)
					{
					if (!(file is ResultsFileMercury))
						{
						return false;
						}

					if ((file as ResultsFileMercury).ProcedurePreamble == null || ((file as ResultsFileMercury).ProcedurePreamble.Test_TestType != MercuryProcedureType.TriosBaseline2 && (file as ResultsFileMercury).ProcedurePreamble.Test_TestType != MercuryProcedureType.TriosBaseline))
						{
						passed = false;
						}

					if (file.Doc.RunningState == RunningState.Aborted)
						{
						passed = false;
						}

					foreach (ResultsZone zone in file)
						{
						if (zone.ProcedureType == (ProcedureType) ExtendedProcedureTypes.MercuryFastStep)
							{
							passed = false;
							}
						}

					// Only the first zone of each file is checked for these two variables.
					if (!file[0].Matrix.ContainsVariable(VariableConstants.Temperature) || !file[0].Matrix.ContainsVariable(VariableConstants.HeatFlow))
						{
						return false;
						}
					}
				}

			return passed;
			}


		/// <summary>
		/// Always false, so the transformation is never offered for a selection of steps.
		/// </summary>
		public override bool CanTransform(ResultsFile results, List<int> stepIndices)
			{
			return false;
			}

		/// <summary>
		/// Wrapper for one file; the base index, always 0, is discarded.
		/// </summary>
		public List<ResultsFile> Transform(ResultsFile results)
			{
			int count;
			return Transform(new List<ResultsFile> {results}, out count);
			}

		/// <summary>
		/// One output file per input: the averaged ramp (one zone per heat-flow column against the
		/// mean time and temperature) and a summary zone with one row per check. The overall result
		/// takes the T4P pass values for T4P and T4PX runs, the T4 values otherwise, and the T1
		/// values too when the ramps hold T1 data.
		/// </summary>
		public override List<ResultsFile> Transform(List<ResultsFile> results, out int baseFileIndex)
			{
			baseFileIndex = 0;
			var output = new List<ResultsFile>();

			foreach (ResultsFile input in results)
				{
				// Integer division drops a partial cycle: 10 zones give 3 cycles, and zone 9 is
				// not read.
				_cycleCount = input.Count / 3;
				_performT1 = true;
				for (int i = 0; i < _cycleCount; i++)
					{
					// Because of &=, one ramp lacking either variable turns T1 off for the whole
					// file.
					_performT1 &= input[FirstRampStepIndex + i * 3].Matrix.ContainsVariables(new[] { ThermalVariableConstants.HeatFlowT1, ThermalVariableConstants.SampleTC });
					}

				PrepareMatrix(input);
				PrepareT1Matrix(input);

				double minAttained, maxAttained;
				// Range of the raw, not averaged, ramp heat flow across all cycles; this is check
				// 1.
				DoDataRange(input, out minAttained, out maxAttained);

				// Each isotherm zone's mean is divided by _cycleCount before it is summed, giving
				// the average over cycles. A NaN mean from any one zone makes that check NaN, and
				// a NaN check fails.
				var isothermMeans = new double[2];
				for (int i = 0; i < _cycleCount; i++)
					{
					isothermMeans[LowIsotherm] += GetMeanHeatFlow(input[FirstLowIsoStepIndex + i * 3]) / _cycleCount;
					isothermMeans[HighIsotherm] += GetMeanHeatFlow(input[FirstHighIsoStepIndex + i * 3]) / _cycleCount;
					}

				// The checks in the order of _testNames. T1 data gives the two fit checks only; NaN
				// marks a check without a T1 value.
				var values = new[] { GetLargestMagnitude(_matrix, HeatFlowDiffColumn), maxAttained - minAttained, GetLargestMagnitude(_matrix, HeatFlowStandardDeviationColumn), isothermMeans[LowIsotherm], isothermMeans[HighIsotherm] };
				var valuesT1 = new[] { _performT1 ? GetLargestMagnitude(_matrixT1, HeatFlowDiffColumn) : double.NaN, double.NaN, _performT1 ? GetLargestMagnitude(_matrixT1, HeatFlowStandardDeviationColumn) : double.NaN, double.NaN, double.NaN };

				var file = new ResultsFileMercuryDscCalAnalysis();
				// The four graph zones share the mean time and temperature axes and differ only in
				// the heat-flow column they plot.
				int rows = _matrix.RowCount;
				foreach (int column in new[] { HeatFlowMeanColumn, HeatFlowStandardDeviationColumn, HeatFlowBestFitColumn, HeatFlowDiffColumn })
					{
					ResultsZone zone = file.AddZone(ProcedureType.DSC, true, true);
					zone.Name = _columnNames[column];
					zone.Matrix.AddVariable(VariableConstants.HeatFlow);
					zone.Matrix.AddPoint(rows);
					zone.Matrix.SetValues(VariableConstants.ExperimentTimeSeconds, 0, rows, _matrix.GetColumn(TimeMeanColumn).ToArray());
					zone.Matrix.SetValues(VariableConstants.Temperature, 0, rows, _matrix.GetColumn(TemperatureMeanColumn).ToArray());
					zone.Matrix.SetValues(VariableConstants.HeatFlow, 0, rows, _matrix.GetColumn(column).ToArray());
					}

				// Added after the four graph zones. Its T1 columns exist only when _performT1 is
				// set, which AddSummaryEntry also checks before writing to them.
				ResultsZone summaryZone = file.AddZone();
				summaryZone.Name = TransformationName;
				summaryZone.Matrix.AddVariables(new[]
					{
					ThermalVariableConstants.BaselineVerification_TestName, ThermalVariableConstants.BaselineVerification_T4T4PTestValue,
					ThermalVariableConstants.BaselineVerification_TestPassValueT4, ThermalVariableConstants.BaselineVerification_TestResultT4,
					ThermalVariableConstants.BaselineVerification_TestPassValueT4P, ThermalVariableConstants.BaselineVerification_TestResultT4P
					});
				if (_performT1)
					{
					summaryZone.Matrix.AddVariables(new[] { ThermalVariableConstants.BaselineVerification_T1TestValue, ThermalVariableConstants.BaselineVerification_TestPassValueT1, ThermalVariableConstants.BaselineVerification_TestResultT1 });
					}

				// The type stays Unknown when the scalar is absent; a string Enum.TryParse can't
				// read leaves the enum's zero value.
				var heatFlow = MercuryHeatFlowType.Unknown;
				if (input.ScalarPool.MainBucket.Contains(ThermalScalarIds.SelectHeatFlow))
					{
					Enum.TryParse(input.ScalarPool.MainBucket[ThermalScalarIds.SelectHeatFlow].GetString(), out heatFlow);
					}

				bool passed = true;
				// Pass values for check n sit at 3n (T1), 3n+1 (T4) and 3n+2 (T4P). For the cycle
				// standard deviation, n = 2, so the T4 limit is 0.000010 and the T4P limit is
				// 0.000005.
				for (int check = 0; check < values.Length; check++)
					{
					int resultT4 = (int) GetTestResult(values[check], _passCriteria[check * 3 + 1]);
					int resultT4P = (int) GetTestResult(values[check], _passCriteria[check * 3 + 2]);
					// Checks with no T1 value use the shorter overload, and they add no T1 result
					// to the overall verdict.
					if (double.IsNaN(valuesT1[check]))
						{
						AddSummaryEntry(summaryZone, _testNames[check], values[check], _passCriteria[check * 3 + 1], _passCriteria[check * 3 + 2], resultT4, resultT4P);
						}
					else
						{
						int resultT1 = (int) GetTestResult(valuesT1[check], _passCriteria[check * 3]);
						AddSummaryEntry(summaryZone, _testNames[check], values[check], valuesT1[check], _passCriteria[check * 3], _passCriteria[check * 3 + 1], _passCriteria[check * 3 + 2], resultT1, resultT4, resultT4P);
						passed &= resultT1 == (int) TestResult.Pass;
						}

					// Both the T4 and T4P results are written for every check, but only one
					// counts: the T4P result when the heat-flow type is at or above T4P in the
					// enum, and the T4 result otherwise.
					passed &= (heatFlow >= MercuryHeatFlowType.T4P ? resultT4P : resultT4) == (int) TestResult.Pass;
					}

				// An input named run1.xyz that passes yields "[override]run1-mbaseline-pass";
				// TrimEnd strips the space from PassText or FailText.
				file.FullFileName = "[override]" + Path.GetFileNameWithoutExtension(input.FullFileName) + FileNameModifier + (passed ? PassText : FailText).TrimEnd();
				output.Add(file);
				}

			return output;
			}

		/// <summary>
		/// Pass when the magnitude of the value is at most the pass value; a NaN value fails.
		/// </summary>
		protected TestResult GetTestResult(double value, double passValue)
			{
			// Only the magnitude counts: -0.000008 against a pass value of 0.000010 passes.
			return Math.Abs(value) <= passValue ? TestResult.Pass : TestResult.Fail;
			}

		/// <summary>
		/// The largest magnitude in a column over the rows after the fit cutoff (those with a
		/// difference), NaN values skipped; NaN when no row has a value.
		/// </summary>
		protected double GetLargestMagnitude(TAMatrix matrix, int column)
			{
			// Starting at NaN makes !(value <= largest) true for the first eligible row, because
			// any comparison with NaN is false; after that it is true only for a larger value.
			// Rows before the fit cutoff have a NaN difference and are skipped, even in columns
			// such as the standard deviation that hold values there.
			double largest = double.NaN;
			for (int i = 0; i < matrix.RowCount; i++)
				{
				double value = Math.Abs(matrix[i, column]);
				if (!double.IsNaN(value) && !double.IsNaN(matrix[i, HeatFlowDiffColumn]) && !(value <= largest))
					{
					largest = value;
					}
				}

			return largest;
			}

		/// <summary>
		/// Writes a row for a check with no T1 value. Zero is passed for the T1 value, pass value
		/// and result, and these reach the row only when the summary has T1 columns.
		/// </summary>
		protected void AddSummaryEntry(ResultsZone summaryZone, string testName, double testValueT4T4P, double testPassValueT4, double testPassValueT4P, int testResultT4, int testResultT4P)
			{
			AddSummaryEntry(summaryZone, testName, testValueT4T4P, 0, 0, testPassValueT4, testPassValueT4P, 0, testResultT4, testResultT4P);
			}


		/// <summary>
		/// Adds one row at the end of the summary zone, at the index equal to the point count
		/// before AddPoint. If the T4/T4P test value variable can't be found, nothing is written.
		/// Only the pass values go through that variable's ConvertToDisplay with the current
		/// preferences; test values and results are stored as given.
		/// </summary>
		protected void AddSummaryEntry(ResultsZone summaryZone, string testName, double testValueT4T4P, double testValueT1, double testPassValueT1, double testPassValueT4, double testPassValueT4P, int testResultT1, int testResultT4, int testResultT4P)
			{
			var vT4 = VariablesManager.Instance.FindVariable(ThermalVariableConstants.BaselineVerification_T4T4PTestValue);
			var vPref = (MainApp.App as IVariablesApp).VariablesHandler.VariablePreferences;

			if (vT4 != null)
				{
				int index = summaryZone.Matrix.PointCount;
				summaryZone.Matrix.AddPoint();
				summaryZone.Matrix.SetValue(ThermalVariableConstants.BaselineVerification_TestName, index, testName);
				summaryZone.Matrix.SetValue(ThermalVariableConstants.BaselineVerification_T4T4PTestValue, index, testValueT4T4P);

				if (_performT1)
					{
					summaryZone.Matrix.SetValue(ThermalVariableConstants.BaselineVerification_T1TestValue, index, testValueT1);
					}

				testPassValueT1 = vT4.ConvertToDisplay(testPassValueT1, vPref, null);
				if (_performT1)
					{
					summaryZone.Matrix.SetValue(ThermalVariableConstants.BaselineVerification_TestPassValueT1, index, testPassValueT1);
					}

				if (_performT1)
					{
					summaryZone.Matrix.SetValue(ThermalVariableConstants.BaselineVerification_TestResultT1, index, testResultT1);
					}

				testPassValueT4 = vT4.ConvertToDisplay(testPassValueT4, vPref, null);
				summaryZone.Matrix.SetValue(ThermalVariableConstants.BaselineVerification_TestPassValueT4, index, testPassValueT4);

				summaryZone.Matrix.SetValue(ThermalVariableConstants.BaselineVerification_TestResultT4, index, testResultT4);

				testPassValueT4P = vT4.ConvertToDisplay(testPassValueT4P, vPref, null);
				summaryZone.Matrix.SetValue(ThermalVariableConstants.BaselineVerification_TestPassValueT4P, index, testPassValueT4P);

				summaryZone.Matrix.SetValue(ThermalVariableConstants.BaselineVerification_TestResultT4P, index, testResultT4P);
				}
			}


		/// <summary>
		/// Averages the last 100 points of an isotherm zone, or all of them if there are fewer,
		/// leaving NaN points out of both the sum and the count. A 250-point zone averages points
		/// 150 to 249, and a 40-point zone averages all 40. An empty or all-NaN zone gives NaN.
		/// </summary>
		protected double GetMeanHeatFlow(ResultsZone zone)
			{
			int start = Math.Max(zone.Matrix.PointCount - 100, 0);
			int count = Math.Min(zone.Matrix.PointCount, 100);
			int countNan = 0;

			double mean = double.NaN;
			double sumHeatFlows = 0.0;
			for (int i = 0; i < count; i++)
				{
				var heatFlow = zone.Matrix.GetDouble(VariableConstants.HeatFlow, start + i);
				if (!double.IsNaN(heatFlow))
					{
					sumHeatFlows += heatFlow;
					}
				else
					{
					countNan++;
					}
				}

			if (countNan < count)
				{
				mean = sumHeatFlows / (count - countNan);
				}

			return mean;
			}

		/// <summary>
		/// The shortest ramp sets the row count, so every row has a point from every cycle; cycles
		/// are aligned by point index, not by time. For each row the code stores the mean time,
		/// temperature and heat flow, plus the sample standard deviation of heat flow with an n − 1
		/// divisor. For example, heat flows 1, 2 and 3 give a mean of 2, a variance of 1 and a
		/// deviation of 1.
		/// </summary>
		protected void PrepareMatrix(ResultsFile input)
			{
			int minLen = 0;
			for (int i = 0; i < _cycleCount; i++)
				{
				int len = input[FirstRampStepIndex + i * 3].Matrix.PointCount;
				if (i == 0 || len < minLen)
					{
					minLen = len;
					}
				}

			_matrix = new TAMatrix(minLen, 6);
			var heatFlows = new List<double[]>();
			var temperatures = new List<double[]>();
			var times = new List<double[]>();

			for (int i = 0; i < _cycleCount; i++)
				{
				heatFlows.Add(input[FirstRampStepIndex + i * 3].Matrix.GetDoubles(VariableConstants.HeatFlow, 0, minLen, true));
				temperatures.Add(input[FirstRampStepIndex + i * 3].Matrix.GetDoubles(VariableConstants.Temperature, 0, minLen, true));
				times.Add(input[FirstRampStepIndex + i * 3].Matrix.GetDoubles(VariableConstants.ExperimentTimeSeconds, 0, minLen, true));
				}

			for (int i = 0; i < minLen; i++)
				{
				double sum = 0.0;
				for (int j = 0; j < _cycleCount; j++)
					{
					sum += temperatures[j][i];
					}

				double mean = sum / _cycleCount;
				_matrix[i, TemperatureMeanColumn] = mean;

				sum = 0.0;
				for (int j = 0; j < _cycleCount; j++)
					{
					sum += times[j][i];
					}

				mean = sum / _cycleCount;
				_matrix[i, TimeMeanColumn] = mean;

				sum = 0.0;
				for (int j = 0; j < _cycleCount; j++)
					{
					sum += heatFlows[j][i];
					}

				mean = sum / _cycleCount;
				_matrix[i, HeatFlowMeanColumn] = mean;

				double sum2 = 0.0;
				for (int j = 0; j < _cycleCount; j++)
					{
					double hf = heatFlows[j][i];
					double d = mean - hf;
					sum2 = sum2 + (d * d);
					}

				// With a single cycle the n − 1 divisor would be zero, so the deviation is set to
				// 0.
				double variance = _cycleCount > 1 ? sum2 / (_cycleCount - 1) : 0.0;
				double sd = variance > 0.0 ? Math.Sqrt(variance) : 0.0;
				_matrix[i, HeatFlowStandardDeviationColumn] = sd;
				}

			// Rows in the first 120 s of mean time, counted from the first row, are left out of
			// the fit and get NaN in the best-fit and difference columns; a first mean time of 30
			// s gives a cutoff of 150 s. An empty matrix uses 0 as the cutoff.
			double cutoffValue = minLen > 0 ? _matrix[0, TimeMeanColumn] + 120 : 0.0;
			// Mean temperature interpolated at the cutoff time.
			_firstMeanTemp = _matrix.LinearInterpolate(TimeMeanColumn, TemperatureMeanColumn, cutoffValue, false);

			// Calculate best fit.
			int cutOffIndex = _matrix.FindNearestIndex(TimeMeanColumn, cutoffValue);
			// The fit is built from the rows from cutOffIndex to the end, then evaluated at each
			// row's mean temperature.
			_meanStatistics = new Statistics(_matrix, TemperatureMeanColumn, HeatFlowMeanColumn, minLen - cutOffIndex, cutOffIndex);
			for (int i = 0; i < minLen; i++)
				{
				bool initialiseOnly = _matrix[i, TimeMeanColumn] < cutoffValue;

				double temp = _matrix[i, TemperatureMeanColumn];
				var heatFlow = _matrix[i, HeatFlowMeanColumn];

				var predictedHeatFlow = _meanStatistics.GetYAt(temp);
				var diff = heatFlow - predictedHeatFlow;

				_matrix[i, HeatFlowBestFitColumn] = initialiseOnly ? double.NaN : predictedHeatFlow;
				_matrix[i, HeatFlowDiffColumn] = initialiseOnly ? double.NaN : diff;
				}
			}


		/// <summary>
		/// Same averaging and fit as PrepareMatrix but on the T1 heat flow and sample temperature,
		/// run only when _performT1 is set. It overwrites _meanStatistics, so the main fit must be
		/// used before this is called.
		/// </summary>
		protected void PrepareT1Matrix(ResultsFile file)
			{
			if (_performT1)
				{
				int minLen = 0;
				for (int i = 0; i < _cycleCount; i++)
					{
					int len = file[FirstRampStepIndex + i * 3].Matrix.PointCount;
					if (i == 0 || len < minLen)
						{
						minLen = len;
						}
					}

				_matrixT1 = new TAMatrix(minLen, 6);
				var heatFlows = new List<double[]>();
				var temperatures = new List<double[]>();
				var times = new List<double[]>();

				for (int i = 0; i < _cycleCount; i++)
					{
					// Differs from PrepareMatrix only in reading the T1 heat flow and the sample
					// temperature; the time axis is the same.
					heatFlows.Add(file[FirstRampStepIndex + i * 3].Matrix.GetDoubles(ThermalVariableConstants.HeatFlowT1, 0, minLen, true));
					temperatures.Add(file[FirstRampStepIndex + i * 3].Matrix.GetDoubles(ThermalVariableConstants.SampleTC, 0, minLen, true));
					times.Add(file[FirstRampStepIndex + i * 3].Matrix.GetDoubles(VariableConstants.ExperimentTimeSeconds, 0, minLen, true));
					}

				for (int i = 0; i < minLen; i++)
					{
					double sum = 0.0;
					for (int j = 0; j < _cycleCount; j++)
						{
						sum += temperatures[j][i];
						}

					double mean = sum / _cycleCount;
					_matrixT1[i, TemperatureMeanColumn] = mean;

					sum = 0.0;
					for (int j = 0; j < _cycleCount; j++)
						{
						sum += times[j][i];
						}

					mean = sum / _cycleCount;
					_matrixT1[i, TimeMeanColumn] = mean;

					sum = 0.0;
					for (int j = 0; j < _cycleCount; j++)
						{
						sum += heatFlows[j][i];
						}

					mean = sum / _cycleCount;
					_matrixT1[i, HeatFlowMeanColumn] = mean;

					double sum2 = 0.0;
					for (int j = 0; j < _cycleCount; j++)
						{
						double hf = heatFlows[j][i];
						double d = mean - hf;
						sum2 = sum2 + (d * d);
						}

					double variance = _cycleCount > 1 ? sum2 / (_cycleCount - 1) : 0.0;
					double sd = variance > 0.0 ? Math.Sqrt(variance) : 0.0;
					_matrixT1[i, HeatFlowStandardDeviationColumn] = sd;
					}

				double cutoffValue = minLen > 0 ? _matrixT1[0, TimeMeanColumn] + 120 : 0.0;
				_firstMeanTempT1 = _matrixT1.LinearInterpolate(TimeMeanColumn, TemperatureMeanColumn, cutoffValue, false);

				// Calculate best fit.
				int cutOffIndex = _matrixT1.FindNearestIndex(TimeMeanColumn, cutoffValue);
				_meanStatistics = new Statistics(_matrixT1, TemperatureMeanColumn, HeatFlowMeanColumn, minLen - cutOffIndex, cutOffIndex);
				for (int i = 0; i < minLen; i++)
					{
					bool initialiseOnly = _matrixT1[i, TimeMeanColumn] < cutoffValue;

					double temp = _matrixT1[i, TemperatureMeanColumn];
					var heatFlow = _matrixT1[i, HeatFlowMeanColumn];

					var predictedHeatFlow = _meanStatistics.GetYAt(temp);
					var diff = heatFlow - predictedHeatFlow;

					_matrixT1[i, HeatFlowBestFitColumn] = initialiseOnly ? double.NaN : predictedHeatFlow;
					_matrixT1[i, HeatFlowDiffColumn] = initialiseOnly ? double.NaN : diff;
					}
				}
			}

		/// <summary>
		/// Finds the raw heat-flow minimum and maximum over every cycle's ramp, cut to the shortest
		/// ramp's length. Points count only when they are more than 120 s after that ramp's own
		/// first time. If no point qualifies, the outputs stay at +∞ and −∞, the range is −∞, and
		/// the check fails on magnitude. A NaN point never replaces the minimum or maximum, because
		/// comparisons with NaN are false.
		/// </summary>
		protected void DoDataRange(ResultsFile file, out double minAttained, out double maxAttained)
			{
			int minLen = 0;
			for (int i = 0; i < _cycleCount; i++)
				{
				int len = file[FirstRampStepIndex + i * 3].Matrix.PointCount;
				if (i == 0 || len < minLen)
					{
					minLen = len;
					}
				}

			minAttained = double.PositiveInfinity;
			maxAttained = double.NegativeInfinity;

			for (int i = 0; i < _cycleCount; i++)
				{
				var hf = new TAVector(file[FirstRampStepIndex + i * 3].Matrix.GetDoubles(VariableConstants.HeatFlow, 0, minLen, true));
				var t = new TAVector(file[FirstRampStepIndex + i * 3].Matrix.GetDoubles(VariableConstants.ExperimentTimeSeconds, 0, minLen, true));

				var t0 = double.NaN;
				for (int j = 0; j < minLen; j++)
					{
					var t1 = t[j];
					if (j == 0)
						{
						t0 = t1;
						}

					if (t1 - t0 > 120)
						{
						var hfCurrent = hf[j];
						if (hfCurrent > maxAttained)
							{
							maxAttained = hfCurrent;
							}

						if (hfCurrent < minAttained)
							{
							minAttained = hfCurrent;
							}
						}
					}
				}
			}
		}
}

/*
 * Holds a slope, offset and temperature offset for the pair of signals named by XVariable and
 * YVariable.
 */
using System;

namespace CalroVex.InstrumentTriosMercuryDSC.CalibrationTransforms.Tzero
{
	public class SlopesOffsets
	{
		public double Offset;
		public double TempOffset;
		public Guid XVariable;
		public Guid YVariable;

		/// <summary>
		/// Defaults to 1.0, so the other constructors give unit slope with zero offsets.
		/// </summary>
		public double Slope = 1.0;

		public SlopesOffsets()
		{ }
		public SlopesOffsets(double slope, double offset, double tempOffset, Guid xVariable, Guid yVariable)
		{
			Slope = slope;
			Offset = offset;
			TempOffset = tempOffset;
			XVariable = xVariable;
			YVariable = yVariable;
		}
		public SlopesOffsets(Guid xVariable, Guid yVariable)
		{
			XVariable = xVariable;
			YVariable = yVariable;
		}
	}
}

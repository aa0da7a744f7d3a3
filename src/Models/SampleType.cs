using System;

namespace ObnoTec.Models
{
	/// <summary>
	/// Kind of a sample. EMGContinuous can be combined with the others and marks the span that
	/// starts at the sample as a gap.
	/// </summary>
	[Flags]
	public enum SampleType
	{
		Unknown = 0,
		Work = 1,
		Rest = 2,
		Rega = 4,
		EMGContinuous = 8
	}
}

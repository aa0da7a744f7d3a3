namespace ObnoTec.Models
{
	/// <summary>
	/// One value of a graph series. Time is in seconds.
	/// </summary>
	public class Sample
	{
		public double Time { get; }

		public double Value { get; }

		public SampleType Type { get; }

		public Sample(double time, double value, SampleType type)
		{
			Time = time;
			Value = value;
			Type = type;
		}
	}
}

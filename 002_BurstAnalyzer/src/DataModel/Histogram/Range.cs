/*
 * Optional low and high bounds; the parameterless constructor gives 0 to 100.
 */
namespace Burst_Analyzer.DataModel.Histogram
{
	public class Range
	{
		public double? Low { get; set; }

		public double? High { get; set; }

		public Range(double? min, double? max)
		{
			this.Low = min;
			this.High = max;
		}

		public Range()
		{
			this.Low = 0;
			this.High = 100;
		}
	}
}

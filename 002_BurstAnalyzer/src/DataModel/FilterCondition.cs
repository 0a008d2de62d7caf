/*
 * Tests one named property against optional inclusive bounds, where a null bound is open; starts
 * disabled with an empty name.
 */
namespace Burst_Analyzer.DataModel
{
	public class FilterCondition
	{
		public double? ThresholdMax { get; set; }
		public double? ThresholdMin { get; set; }
		public string PropertyName { get; set; }
		public bool Enabled { get; set; }

		public FilterCondition()
		{
			this.ThresholdMin = null;
			this.ThresholdMax = null;
			this.PropertyName = string.Empty;
			this.Enabled = false;
		}
	}
}

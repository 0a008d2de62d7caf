/*
 * Pairs a named data set type code with its Filter; the typed constructor gives an empty Filter
 * that passes every item, the parameterless one leaves Filter null.
 */
namespace Burst_Analyzer.DataModel
{
	public class FilteredDataSet
	{
		public static class DataSetTypeCode
		{
			public const int Bursts = Const.DataSetType_BurstSet;
			public const int Steps = Const.DataSetType_StepSet;
		}

		public FilteredDataSet(int dataSetType)
		{
			this.DataSetType = dataSetType;
			this.Filter = new Filter();
		}

		public FilteredDataSet()
		{
			this.Filter = null;
			this.DataSetType = 0;
		}
		public string Name { get; set; }
		public int DataSetType { get; set; }
		public Filter Filter { get; set; }
	}
}

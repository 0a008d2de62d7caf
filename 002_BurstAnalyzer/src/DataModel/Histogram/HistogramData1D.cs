namespace Burst_Analyzer.DataModel.Histogram
{

	/// <summary>
	/// Stores all data for a histogram data. It stores:
	/// * the actual data
	/// * the classes related to the data
	/// It should be possible to navigate from a class to a value and back.
	/// In the long run, all histogramms should be handled in this class.
	/// </summary>
	public class HistogramData1D : HistogramData
	{
		public HistogramData1D()
		{
		}

		public long[] YData { get; set; }

		public double[] XData { get; set; }

		/// <summary>
		/// Clone this instance.
		/// </summary>
		public override HistogramData Clone()
		{
			HistogramData1D result = (HistogramData1D)this.MemberwiseClone();
			if (this.YData != null)
			{
				long[] data = new long[YData.Length];
				this.YData.CopyTo(data, 0);
				result.YData = data;
			}
			if (this.XData != null)
			{
				double[] data = new double[XData.Length];
				this.XData.CopyTo(data, 0);
				result.XData = data;
			}
			return result;
		}
	}
}

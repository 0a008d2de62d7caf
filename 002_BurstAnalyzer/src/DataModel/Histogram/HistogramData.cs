/*
 * Holds the axis settings shared by all histograms: ranges default to 0 to 100, the x axis to 40
 * bins and the y label to "counts/bin".
 */
namespace Burst_Analyzer.DataModel.Histogram
{
	public abstract class HistogramData
	{
		public int DataSetIndex { get; set; }

		public Range XAxisRange { get; set; }

		public Range YAxisRange { get; set; }

		public int NoOfBinsX { get; set; }

		public string XPropertyName { get; set; }

		/// <summary>
		/// Name of x-axis.
		/// </summary>
		public string XAxisLabel { get; set; }

		/// <summary>
		/// Name of yAxis.
		/// </summary>
		public string YAxisLabel { get; set; }

		public string Title { get; set; }

		public HistogramData()
		{
			this.XAxisRange = new Range();
			this.YAxisRange = new Range();
			this.NoOfBinsX = 40;
			this.XAxisLabel = string.Empty;
			this.YAxisLabel = "counts/bin";
			this.Title = string.Empty;
		}

		public virtual HistogramData Clone()
		{
			// MemberwiseClone copies references, so the clone shares the same XAxisRange and
			// YAxisRange objects with the original.
			return (HistogramData)this.MemberwiseClone();
		}
	}
}

/*
 * Adds a second binned property on the y axis, 40 bins by default, and keeps the rendered
 * histogram as a bitmap.
 */
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

namespace Burst_Analyzer.DataModel.Histogram
{
	public class HistogramData2D : HistogramData
	{
		/// <summary>
		/// XmlSerializer skips the bitmap, so a deserialized instance has DataImage null.
		/// </summary>
		[XmlIgnore]
		public WriteableBitmap DataImage { get; set; }

		public int NoOfBinsY { get; set; }

		/// <summary>
		/// Name of the property on Y-axis
		/// </summary>
		public string YPropertyName { get; set; }

		/// <summary>
		/// Clone this instance.
		/// </summary>
		public override HistogramData Clone()
		{
			HistogramData2D result = (HistogramData2D)this.MemberwiseClone();
			if (this.DataImage != null)
			{
				// The bitmap is copied so drawing on the clone leaves the original image
				// unchanged; the Range objects stay shared.
				result.DataImage = this.DataImage.Clone();
			}
			return result;
		}

		public HistogramData2D()
		{
			this.YAxisLabel = string.Empty;
			this.NoOfBinsY = 40;
		}

	}
}

using System.Linq;

namespace Burst_Analyzer.DataFileHandling
{
    /// <summary>
    /// Contains data of the index chart which will be shown in the measurement information window
    /// </summary>
    public class IndexChart
    {
        /// <summary>
        /// x-Data of index chart
        /// </summary>
        public double[] IdxFileX;

        /// <summary>
        /// y-Data of index chart
        /// </summary>
        public double[] IdxFileY;

        /// <summary>
        /// Gets the smallest x-value.
        /// </summary>
        public double IdxFileMinX { get { return IdxFileX[0]; } }

        /// <summary>
        /// Gets the largest x-value.
        /// </summary>
        public double IdxFileMaxX { get { return IdxFileX[IdxFileX.Length - 1]; } }

        /// <summary>
        /// Gets the smalest y-value.
        /// </summary>
        public double IdxFileMinY { get { return IdxFileY.Min(); } }

        /// <summary>
        /// Gets the largest y-value.
        /// </summary>
        public double IdxFileMaxY { get { return IdxFileY.Max(); } }
    }
}

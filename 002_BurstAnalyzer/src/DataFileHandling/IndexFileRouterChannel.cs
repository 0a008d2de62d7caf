/*
 * Holds the microtime histogram of one router channel, with the array length fixed and zero-filled
 * when the object is built. Sum adds up the whole array again on every read.
 */
using System.Linq;

namespace Burst_Analyzer.DataFileHandling
{
    /// <summary>
    /// Contains the microtime histogram of one router channel which is stored in an index file.
    /// </summary>
    public class IndexFileRouterChannel
    {
        private int routerChannel;

        /// <summary>
        /// Gets the router channel.
        /// </summary>
        public int RouterChannel { get { return routerChannel; } }

        /// <summary>
        /// Gets the sum of the microtime histogram array.
        /// </summary>
        public int Sum { get { return MicroTimeHist.Sum(); } }

        /// <summary>
        /// The microtime histogram array.
        /// </summary>
        public int[] MicroTimeHist;

        /// <summary>
        /// Initializes a new instance of the <see cref="IndexFileRouterChannel"/> class.
        /// </summary>
        /// <param name="routerChannel">The router channel.</param>
        public IndexFileRouterChannel(int routerChannel, int microtimeHistCount)
        {
            this.routerChannel = routerChannel;
            // The array can be replaced from outside through the public field, and then Sum
            // follows the new array.
            this.MicroTimeHist = new int[microtimeHistCount];
        }
    }
}

/*
 * Holds an array of bin values with a content string; Count gives the array length.
 */
using CalvaTo;

namespace Burst_Analyzer
{
    class TimeTraceBin
    {
        public double[] bins;
        public string Content;

        public int Count
        {
            get { return bins.Length; }
        }
    }
}

/*
 * Plain state holder for one cascade level: three parallel arrays whose length is fixed by the
 * constructor, plus two double accumulators, a count, a bin width and an offset, all public and
 * starting at zero.
 */
namespace Burst_Analyzer
{
    class BinTreeCascade
    {
        public double[] shift;
        public double[] corr;
        public int[] ncorr;

        public double acc1;
        public double acc2;
        public int nacc;
        public long width;
        public int offs;

        public BinTreeCascade(int noOfBinsPerCascade, long binwidth)
        {
            this.shift = new double[noOfBinsPerCascade];
            this.corr = new double[noOfBinsPerCascade];
            this.ncorr = new int[noOfBinsPerCascade];

            this.offs = 0;
            this.acc1 = 0;
            this.acc2 = 0;
            this.nacc = 0;
            this.width = binwidth;
            this.offs = 0;
        }
    }
}

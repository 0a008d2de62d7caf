/*
 * Summarises a histogram of photon arrival times, given as counts per bin with the bin index as
 * the x value. FirstMoment gives the count-weighted mean bin, SecondMoment gives the spread around
 * that mean, and GetMaximum finds the tallest bin. Each method works on its own array and none of
 * them changes it.
 */
namespace Burst_Analyzer.DataFileHandling
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Linq;
    using System.ComponentModel; // DescriptionAttribute
    using System.Text; // StringBuilder
    using System.Data; // DataTable, ...

    public static class LifetimeTools
    {
        /// <summary>
        /// Calculate the first moment of a microtime histogram.
        /// </summary>
        /// <param name="microtimeHist">An array that contains the y values of the histogram. x values are assumed to be sequential.</param>
        /// <returns>Average arrival time ("center of mass") of the histogram.</returns>
        public static double FirstMoment(int[] microtimeHist)
        {
            // An empty array, or one whose counts add to zero, returns 0 instead of dividing by
            // zero.
            int n = microtimeHist.Sum();
            if (n == 0)
                return 0;

            double firstmoment = 0.0;
            for (int i = 0; i < microtimeHist.Length; ++i)
            {
                firstmoment += (double)i * microtimeHist[i];
            }

            // Example: counts {0, 2, 2} give n = 4 and (0·0 + 1·2 + 2·2) / 4 = 1.5.
            return firstmoment / n;
        }

        /// <summary>
        /// Calculate the second moment of a microtime histogram.
        /// </summary>
        /// <param name="microtimeHist">An array that contains the y values of the histogram. x values are assumed to be sequential.</param>
        /// <returns>A measure for the width of the histogram.</returns>
        public static double SecondMoment(int[] microtimeHist)
        {
            int n = microtimeHist.Sum();
            if (n == 0)
                return 0;

            // Recomputes the mean the same way FirstMoment does, so both methods agree on the
            // centre.
            double firstmoment = 0.0;
            for (int i = 0; i < microtimeHist.Length; ++i)
            {
                firstmoment += (double)i * microtimeHist[i];
            }
            firstmoment /= n;

            double secondmoment = 0.0;
            for (int i = 0; i < microtimeHist.Length; ++i)
            {
                secondmoment += (i - firstmoment) * (i - firstmoment) * microtimeHist[i];
            }
            secondmoment /= n;

            // The root of the count-weighted variance is the standard deviation in bins. For {0,
            // 2, 2} with mean 1.5, (0.25·2 + 0.25·2) / 4 = 0.25, and its root is 0.5.
            secondmoment = Math.Sqrt(secondmoment);

            return secondmoment;
        }

        /// <summary>
        /// Calculate the maximum of a microtime histogram.
        /// </summary>
        /// <param name="microtimeHist">An array that contains the y values of the histogram. x values are assumed to be sequential.</param>
        /// <param name="x_bin">x value (bin) of the maximum.</param>
        /// <param name="ymax">Maximum amplitude, i.e. y value at maximum position.</param>
        public static void GetMaximum(int[] microtimeHist, out int x_bin, out double ymax)
        {
            // Starting at 0 means an empty or all-zero histogram yields bin 0 with amplitude 0,
            // and negative counts are never chosen.
            ymax = 0;
            x_bin = 0;
            for (int i = 0; i < microtimeHist.Length; ++i)
            {
                // The strict comparison keeps the first bin on ties, e.g. {1, 3, 3} gives x_bin 1.
                if (microtimeHist[i] > ymax)
                {
                    ymax = microtimeHist[i];
                    x_bin = i;
                }
            }
        }

    }//class
}

using System;
using System.Linq;
using Burst_Analyzer.Configuration;
using Burst_Analyzer.DataFileHandling;
using Xunit;

namespace BurstAnalyzer.Tests
{
    public class PhotonTests
    {
        [Fact]
        public void AWindowPastTheEndIsClampedAndGetsThePhotonsOfTheBlocksCoveringIt()
        {
            var photons = SpcTestFile.Make(bursts: true);
            var file = SpcTestFile.Open(photons);
            // Index blocks hold 1024 photons; a block starts where the previous one ends (0 for the first).
            int n = (photons.Count + 1023) / 1024;
            double[] blockStart = Enumerable.Range(0, n).Select(i => i == 0 ? 0 : photons[1024 * i - 1].Tick * SpcTestFile.TickNs * 1e-6).ToArray();

            double start = 800, stop = 1200;
            file.CheckRange(ref start, ref stop);
            Assert.Equal(blockStart[n - 1], stop, 9);
            Assert.Equal(blockStart[n - 1] - 400, start, 9);

            var lifetimes = new LifetimeCorrectionList();
            lifetimes.InitStandard();
            var ph = new PhotonHandling(file.MacroTimeBase_us, file.MicroTimeResol, file.MicroTimeBinWidth_ns, lifetimes);
            file.UpdatePhotonArr(ph, start, stop);

            int first = blockStart.Count(s => s < start) - 1, last = blockStart.Count(s => s <= stop) - 1;
            var expected = photons.Skip(1024 * first).Take(1024 * (last + 1 - first)).ToList();
            Assert.Equal(n - 1, last);
            Assert.Equal(expected.Count, ph.Count);
            Assert.Equal(expected.Select(p => p.Tick), ph.PhotonArr.Select(p => p.MacroTime_ticks));
            Assert.Equal(expected.Select(p => p.Router), ph.PhotonArr.Select(p => p.RouterChannel));
            Assert.Equal(expected.Select(p => p.MicroBin), ph.PhotonArr.Select(p => p.MicroTime_ticks));
            Assert.Equal(start, ph.CacheStart_ms);
            Assert.Equal(stop, ph.CacheStop_ms);
        }

        [Fact]
        public void TheIndexedMicrotimeHistogramGivesTheMeanArrivalTimeAndPeakOfTheDecay()
        {
            var photons = SpcTestFile.Make(bursts: true);
            var file = SpcTestFile.Open(photons);

            foreach (var router in file.listRouterChannel)
            {
                var bins = photons.Where(p => p.Router == router.RouterChannel).Select(p => p.MicroBin).ToList();
                double lifetime_ns = LifetimeTools.FirstMoment(router.MicroTimeHist) * file.MicroTimeBinWidth_ns;
                Assert.Equal(bins.Average() * SpcTestFile.MicroBinNs, lifetime_ns, 9);
                // 5 ns delay + 2.5 ns decay, truncated to bins: 7.5 ns less half a bin, +-0.06 ns per router.
                Assert.InRange(lifetime_ns, 7.1, 7.7);

                var mode = bins.GroupBy(b => b).OrderByDescending(g => g.Count()).ThenBy(g => g.Key).First();
                int peak;
                double peakCounts;
                LifetimeTools.GetMaximum(router.MicroTimeHist, out peak, out peakCounts);
                Assert.Equal(mode.Key, peak);
                Assert.Equal(mode.Count(), peakCounts);
                // the decay peaks in the first bin wholly after the 5 ns delay
                Assert.Equal(Math.Ceiling(5 / SpcTestFile.MicroBinNs), peak, 0);
            }
        }
    }
}

using System.Linq;
using Burst_Analyzer;
using Burst_Analyzer.Configuration;
using Burst_Analyzer.DataFileHandling;
using Burst_Analyzer.FCS;
using Xunit;

namespace BurstAnalyzer.Tests
{
    public class FcsTests
    {
        const int Points = 16;
        const double TauMin_ms = 0.1, Tick_ms = SpcTestFile.TickNs * 1e-6;

        /// <summary>ACF of router 0 over the whole file, as "FCS of file" streams it (router 0 stands for trace 0).</summary>
        static ClassFCS FileAcf(ClassSpcFile file)
        {
            var lifetimes = new LifetimeCorrectionList();
            lifetimes.InitStandard();
            var ph = new PhotonHandling(file.MacroTimeBase_us, file.MicroTimeResol, file.MicroTimeBinWidth_ns, lifetimes);
            file.UpdatePhotonArr(ph, 0, 400);
            var fcs = new ClassFCS(Points, TauMin_ms, double.PositiveInfinity, file.MacroTimeBase_us, ph.Count / (ph.CacheStop_ms - ph.CacheStart_ms + 1));
            var photon = new Photon();
            file.ResetPhotonStream();
            while (file.GetNextPhoton(ref photon))
                if (photon.RouterChannel == 0)
                    fcs.AddNextPhotonACF(photon.MacroTime_ticks);
            fcs.StopCalcDuration();
            return fcs;
        }

        [Fact]
        public void TheFileAcfIsHighAtShortLagsForBurstsAndFlatForBackground()
        {
            var bursty = SpcTestFile.Make(bursts: true).Where(p => p.Router == 0).ToList();
            var fcs = FileAcf(SpcTestFile.Open(SpcTestFile.Make(bursts: true)));
            Assert.Equal(bursty.Count, fcs.NumberOfPhotons1);

            // Multi-tau lags: j ticks for j < 16, then j * 2^m for 8 <= j < 16; kept from TauMin up to a quarter of the span.
            long span = bursty.Last().Tick - bursty.First().Tick;
            int expected = 0;
            for (long w = 1; w <= span; w *= 2)
                for (long j = w == 1 ? 1 : Points / 2; j < Points; j++)
                    if (j * w <= span / 4 && j * w * Tick_ms >= TauMin_ms)
                        expected++;
            Assert.Equal(expected, fcs.Count);
            Assert.Equal(expected, fcs.CurveY().Length);

            // 2 kHz background, plus 100 kHz for 3 x 5 ms: G(0) = <I^2>/<I>^2 - 1 = 1.6e8 / 3500^2 - 1 = 12.1.
            double g0 = (2000.0 * 2000 + 2 * 2000 * 1500 + 1e5 * 1e5 * 0.015) / (3500.0 * 3500) - 1;
            Assert.InRange(fcs.CurveY().Take(8).Average(), 0.8 * g0, 1.2 * g0);

            var flat = FileAcf(SpcTestFile.Open(SpcTestFile.Make(bursts: false)));
            // Background only: G is 0 within the noise of ~50 photon pairs per lag at 0.1 ms (+-0.14).
            Assert.InRange(flat.CurveY().Take(8).Average(), -0.3, 0.3);
            Assert.All(flat.CurveY(), g => Assert.InRange(g, -0.5, 0.5));
        }
    }
}

using System.IO;
using System.Linq;
using Burst_Analyzer;
using Xunit;

namespace BurstAnalyzer.Tests
{
    public class DataFileTests
    {
        [Fact]
        public void OpeningAFileReadsItsSetupAndIndexesThePhotonsOfEachRouter()
        {
            var photons = SpcTestFile.Make(bursts: true);
            string set = SpcTestFile.Write(SpcTestFile.NewDir(), "bursts", photons);

            var file = new ClassSpcFile(set, 16, Const.TimeTraceCountMax);
            Assert.False(file.HasError, file.ErrorText);
            Assert.Equal(130, file.ModulType);
            Assert.Equal("SPC-130", file.ModulText);
            Assert.Equal(10, file.MeasMode);
            Assert.Equal(0.05, file.MacroTimeBase_us, 9);
            Assert.Equal(256, file.MicroTimeResol);
            Assert.Equal(SpcTestFile.MicroBinNs, file.MicroTimeBinWidth_ns, 6);
            Assert.Contains("SPC-130 FIFO test data", file.SetupInfoText);

            Assert.False(file.AreIndexFilesCreated());
            file.CreateIndexFiles();
            Assert.True(File.Exists(Path.ChangeExtension(set, ".idx")));
            Assert.True(file.AreIndexFilesCreated());

            file.ReadIndexFiles();
            Assert.Equal(new[] { 0, 1 }, file.listRouterChannel.Select(r => r.RouterChannel));
            Assert.Equal(photons.Count(p => p.Router == 0), file.listRouterChannel[0].Sum);
            Assert.Equal(photons.Count(p => p.Router == 1), file.listRouterChannel[1].Sum);
            var index = file.indexFiles.Single();
            Assert.Equal((photons.Count + 1023) / 1024, index.itemsCount);
            Assert.Equal(photons.Count - 1024 * (index.itemsCount - 1), index.photLastBin);
        }

        [Fact]
        public void AMissingSpcFileOrAnUnsupportedModuleEndsInAnError()
        {
            string dir = SpcTestFile.NewDir();
            var photons = SpcTestFile.Make(bursts: false);

            var noSpc = new ClassSpcFile(SpcTestFile.Write(dir, "nospc", photons, writeSpc: false), 16, Const.TimeTraceCountMax);
            Assert.True(noSpc.HasError);
            Assert.Contains("nospc.spc", noSpc.ErrorText);

            var spc600 = new ClassSpcFile(SpcTestFile.Write(dir, "spc600", photons, module: "SPC-600"), 16, Const.TimeTraceCountMax);
            Assert.True(spc600.HasError);
            Assert.Equal("The card type SPC-600 is not supported.", spc600.ErrorText);
        }
    }
}

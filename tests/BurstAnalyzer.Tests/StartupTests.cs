using System.Collections;
using System.Linq;
using System.Resources;
using Xunit;

namespace BurstAnalyzer.Tests
{
    public class StartupTests
    {
        [Fact]
        public void ThePageThatAppStartsIsCompiledWhereItsStartupUriLooks()
        {
            var assembly = typeof(Burst_Analyzer.Const).Assembly;
            using (var stream = assembly.GetManifestResourceStream("BurstAnalyzer.g.resources"))
            using (var reader = new ResourceReader(stream))
            {
                var keys = reader.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
                Assert.Contains("windowmain.baml", keys);
            }
        }
    }
}

using CalvaTo;
using Xunit;

namespace BurstAnalyzer.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void RegisteringAWrongKeyIsRefused()
        {
            Assert.False(BH.RegApp(BhAppTypes.BurstAnalyzer, "0008-1234"));
            Assert.False(BH.RegApp(BhAppTypes.BurstAnalyzer, "000812345678ABCD00000000"));
        }
    }
}

using System.IO;
using Burst_Analyzer.Project;
using Xunit;

namespace BurstAnalyzer.Tests
{
    public class ProjectFileTests
    {
        [Fact]
        public void TheProjectFileVersionIsReadAndAFileThatIsNoProjectGivesMinusOne()
        {
            string dir = SpcTestFile.NewDir();
            string v1 = Path.Combine(dir, "v1.bapx"), v2 = Path.Combine(dir, "v2.bapx"), other = Path.Combine(dir, "other.bapx");
            File.WriteAllText(v1, "<?xml version=\"1.0\"?><Project><FileVersion>1</FileVersion><Files /></Project>");
            File.WriteAllText(v2, "<?xml version=\"1.0\"?><Project><FileVersion>2</FileVersion><AppVersion>x</AppVersion><Items /></Project>");
            File.WriteAllText(other, "*IDENTIFICATION\r\n  Contents : SPC-130\r\n");

            Assert.Equal(1, ProjectTreeUtils.GetProjectFileVersion(v1));
            Assert.Equal(2, ProjectTreeUtils.GetProjectFileVersion(v2));
            Assert.Equal(-1, ProjectTreeUtils.GetProjectFileVersion(other));
            Assert.Equal(-1, ProjectTreeUtils.GetProjectFileVersion(Path.Combine(dir, "missing.bapx")));
        }
    }
}

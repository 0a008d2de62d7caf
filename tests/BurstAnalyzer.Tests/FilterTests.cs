using System.Collections.Generic;
using Burst_Analyzer.DataModel;
using Xunit;

namespace BurstAnalyzer.Tests
{
    public class FilterTests
    {
        static Dictionary<string, object> Burst(double start, double width, int steps, double? mean)
        {
            var row = new Dictionary<string, object> { { "Start", start }, { "Width", width }, { "Steps", steps } };
            if (mean != null)
                row.Add("Intensity.Mean1", mean.Value);
            return row;
        }

        [Fact]
        public void EnabledConditionsPassOrRejectRowsAndADisabledOneIsIgnored()
        {
            var filter = new Filter
            {
                new FilterCondition { PropertyName = "Intensity.Mean1", Enabled = true, ThresholdMin = 20 },
                new FilterCondition { PropertyName = "Width", Enabled = true, ThresholdMin = 1, ThresholdMax = 10 },
                new FilterCondition { PropertyName = "Steps", Enabled = true, ThresholdMax = 2 },
                new FilterCondition { PropertyName = "Start", Enabled = false, ThresholdMin = 1000 },
            };

            Assert.True(filter.Execute(Burst(200, 6, 1, 45)));
            Assert.True(filter.Execute(Burst(500, 10, 2, 20)));
            Assert.False(filter.Execute(Burst(200, 6, 1, 19.9)));
            Assert.False(filter.Execute(Burst(200, 12, 1, 45)));
            Assert.False(filter.Execute(Burst(200, 6, 3, 45)));
            Assert.False(filter.Execute(Burst(200, 6, 1, null)));
        }
    }
}

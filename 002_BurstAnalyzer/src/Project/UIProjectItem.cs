using System.Collections.Generic;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace Burst_Analyzer.Project
{
    /// <summary>
    /// Project for saving and loading UI settings
    /// </summary>
    class UIProjectItem
    {
        public List<VerticalRange> charts;
    }
}

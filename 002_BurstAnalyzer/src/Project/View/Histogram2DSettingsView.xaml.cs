/*
 * Code-behind only loads the XAML layout of the two-dimensional histogram settings.
 */
using System.Windows.Controls;

namespace Burst_Analyzer.Project.View
{
    public partial class Histogram2DSettingsView : UserControl
    {
        public Histogram2DSettingsView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind only loads the XAML with the Bursts and Steps buttons.
 */
using System.Windows.Controls;

namespace Burst_Analyzer.Project.View
{
    public partial class NewDataSetView : UserControl
    {
        public NewDataSetView()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind loads the XAML layout; the Loaded handler wired there does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Burst_Analyzer.Project.View
{
    public partial class NewHistogramView : UserControl
    {
        public NewHistogramView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}

/*
 * Settings panel for a one-dimensional histogram, with a button that clears the y-maximum input.
 */
using System.Windows.Controls;

namespace Burst_Analyzer.Project.View
{
    using System.Windows;

    /// <summary>
	/// Interaction logic for Histogram1DSettingsView.xaml
	/// </summary>
	public partial class Histogram1DSettingsView : UserControl
    {
        public Histogram1DSettingsView()
        {
            InitializeComponent();


        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Setting the nullable Value to null leaves yMaxTextBox empty instead of holding a
            // number.
            this.yMaxTextBox.Value = null;
        }
    }
}

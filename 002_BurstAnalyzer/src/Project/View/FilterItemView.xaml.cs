/*
 * User control whose behaviour all comes from its XAML; the constructor only loads it.
 */
using System.Windows;
using System.Windows.Controls;

namespace Burst_Analyzer.Project.View
{
	/// <summary>
	/// Interaction logic for FilterItemView.xaml
	/// </summary>
	public partial class FilterItemView : UserControl
    {
        public FilterItemView()
        {
            InitializeComponent();
        }
    }
}

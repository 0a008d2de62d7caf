/*
 * Integer spin box that marks a preview mouse-up as handled when the clicked element's visual
 * parent is a ScrollContentPresenter, stopping later handlers for that click.
 */
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;

namespace Burst_Analyzer.Project.Controls
{
    public class IntegerUpDownEx : IntegerUpDown
    {
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            if (VisualTreeHelper.GetParent(e.OriginalSource as FrameworkElement) is ScrollContentPresenter)
            {
                e.Handled = true;
            }
        }        
    }
}

/*
 * Shows a one-dimensional histogram as a bar chart and keeps its visible area in step with three
 * bindable properties: the X range, the Y range and the bar width. All three share one change
 * callback, which refits the plot and then replaces the fitted bounds with whichever range limits
 * are set. A new Histogram1DViewModel set as data context is told to calculate.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Burst_Analyzer.Project.ViewModel;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace Burst_Analyzer.Project.View
{
    public partial class Histogram1DView : UserControl
    {
        public static readonly DependencyProperty XAxisRangeProperty = DependencyProperty.Register(
            "XAxisRange", typeof(DataModel.Histogram.Range), typeof(Histogram1DView),
            new UIPropertyMetadata(new DataModel.Histogram.Range(0d, 1d), OnAxisChanged));

        public static readonly DependencyProperty YAxisRangeProperty = DependencyProperty.Register(
            "YAxisRange", typeof(DataModel.Histogram.Range), typeof(Histogram1DView),
            new UIPropertyMetadata(new DataModel.Histogram.Range(0d, 1d), OnAxisChanged));

        public static readonly DependencyProperty BarWidthProperty = DependencyProperty.Register(
            "BarWidth", typeof(double), typeof(Histogram1DView),
            new UIPropertyMetadata(0.01, OnAxisChanged));

        public Histogram1DView()
        {
            // Ticks use the invariant culture, so decimals always show with a point whatever the
            // user's locale.
            InitializeComponent();
            ((HorizontalAxis)chartPlotterHistogram1D.HorizontalAxis).LabelProvider.SetCustomFormatter(
                info => info.Tick.ToString(CultureInfo.InvariantCulture));
            ((VerticalAxis)chartPlotterHistogram1D.VerticalAxis).LabelProvider.SetCustomFormatter(
                info => info.Tick.ToString(CultureInfo.InvariantCulture));
        }

        public DataModel.Histogram.Range XAxisRange
        {
            get { return (DataModel.Histogram.Range)GetValue(XAxisRangeProperty); }
            set { SetValue(XAxisRangeProperty, value); }
        }

        public DataModel.Histogram.Range YAxisRange
        {
            get { return (DataModel.Histogram.Range)GetValue(YAxisRangeProperty); }
            set { SetValue(YAxisRangeProperty, value); }
        }

        public double BarWidth
        {
            get { return (double)GetValue(BarWidthProperty); }
            set { SetValue(BarWidthProperty, value); }
        }

        private static void OnAxisChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Histogram1DView view = sender as Histogram1DView;
            if (view == null)
                return;
            // While the control is hidden the change is dropped, a new bar width included, so the
            // chart only catches up on the next change made while visible.
            if (view.Visibility != Visibility.Visible)
                return;

            if (e.Property.Name == "BarWidth")
                view.barChart.BarWidth = (double)e.NewValue;

            // Fitting first supplies the bounds for any limit the ranges leave unset.
            view.chartPlotterHistogram1D.FitToView();
            Rect visible = view.chartPlotterHistogram1D.Visible;
            // Bounds widen by half a bar on each side so the outer bars are drawn whole: Low 0,
            // High 10 and width 1 give X -0.5 and Width 11.
            double halfBar = view.barChart.BarWidth / 2d;

            if (view.XAxisRange != null)
            {
                if (view.XAxisRange.Low.HasValue)
                    visible.X = view.XAxisRange.Low.Value - halfBar;
                // Width is measured from the X just set, so this step must follow the Low step.
                if (view.XAxisRange.High.HasValue)
                    visible.Width = view.XAxisRange.High.Value - visible.X + halfBar;
            }

            if (view.YAxisRange != null)
            {
                // The Y axis always starts at zero; a High of 50 gives a height of 52, leaving
                // room above the tallest bar.
                visible.Y = 0d;
                if (view.YAxisRange.High.HasValue)
                    visible.Height = view.YAxisRange.High.Value * 1.04;
            }

            view.chartPlotterHistogram1D.Visible = visible;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other data context, null included, is ignored.
            Histogram1DViewModel viewModel = e.NewValue as Histogram1DViewModel;
            if (viewModel != null)
                viewModel.Calculate();
        }
    }
}

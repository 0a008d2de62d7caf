// Stand-in for DynamicDataDisplay (D3): range highlight, axes, legend, bar chart and points filter.
// It draws nothing; the elements keep the values the code sets on them.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    /// <summary>A band over the data X range from Value1 to Value2.</summary>
    public class VerticalRange : Control, IPlotterElement
    {
        public Plotter Plotter { get; set; }

        public double Value1 { get; set; }

        public double Value2 { get; set; }

        public Brush Fill { get; set; }

        public Brush Stroke { get; set; }
    }

    public abstract class NumericAxis : ContentControl
    {
        public LabelProviderBase<double> LabelProvider { get; } = new LabelProviderBase<double>();
    }

    public class HorizontalAxis : NumericAxis
    {
    }

    public class VerticalAxis : NumericAxis
    {
    }

    public class Legend : Control, IPlotterElement
    {
        public Plotter Plotter { get; set; }
    }

    public class BarChart : FrameworkElement, IPlotterElement
    {
        public Plotter Plotter { get; set; }

        public double BarWidth { get; set; }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Axes
{
    public sealed class LabelTickInfo<T>
    {
        public T Tick { get; internal set; }
    }

    /// <summary>Keeps the formatter that turns an axis tick into its label.</summary>
    public class LabelProviderBase<T>
    {
        internal Func<LabelTickInfo<T>, string> CustomFormatter;

        internal LabelProviderBase()
        {
        }

        public void SetCustomFormatter(Func<LabelTickInfo<T>, string> formatter)
        {
            CustomFormatter = formatter;
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Filters
{
    /// <summary>Turns the points of a line into the points to be drawn.</summary>
    public abstract class PointsFilterBase
    {
        public abstract List<Point> Filter(List<Point> points);
    }
}

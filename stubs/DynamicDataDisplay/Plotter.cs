// Stand-in for DynamicDataDisplay (D3): the plotters, their viewport and the elements they hold.
// It draws nothing. A plotter keeps its elements, its layout grids and its visible data rectangle;
// points convert between data and screen from that rectangle and the viewport's laid-out size.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>An element a plotter holds in its Children.</summary>
    public interface IPlotterElement
    {
        /// <summary>The plotter whose Children hold the element, or null.</summary>
        Plotter Plotter { get; set; }
    }

    /// <summary>A plotter's elements; adding or removing one tells it its plotter.</summary>
    public class PlotterChildrenCollection : Collection<IPlotterElement>
    {
        readonly Plotter plotter;

        internal PlotterChildrenCollection(Plotter plotter)
        {
            this.plotter = plotter;
        }

        protected override void InsertItem(int index, IPlotterElement item)
        {
            item.Plotter = plotter;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Plotter = null;
            base.RemoveItem(index);
        }
    }

    [ContentProperty("Children")]
    public abstract class Plotter : ContentControl
    {
        protected Plotter()
        {
            Children = new PlotterChildrenCollection(this);
            MainGrid = new Grid();
            CentralGrid = new Grid();
            MainGrid.Children.Add(CentralGrid);
            Content = MainGrid;
        }

        public PlotterChildrenCollection Children { get; }

        /// <summary>The plotter's whole area, which takes the mouse events.</summary>
        public Grid MainGrid { get; }

        /// <summary>The plot area inside MainGrid, which holds the viewport.</summary>
        public Grid CentralGrid { get; }
    }

    public class Plotter2D : Plotter
    {
        public Plotter2D()
        {
            Viewport = new Viewport2D(this);
            CentralGrid.Children.Add(Viewport);
        }

        public Viewport2D Viewport { get; }

        public Rect Visible
        {
            get { return Viewport.Visible; }
            set { Viewport.Visible = value; }
        }

        /// <summary>Sets Visible to the bounds of the points of all line graphs; with no point it stays.</summary>
        public void FitToView()
        {
            Rect bounds = Rect.Empty;
            foreach (LineGraph graph in Children.OfType<LineGraph>())
            {
                var points = new List<Point>();
                graph.DataSource.ApplyMappings(points);
                foreach (Point point in points)
                    bounds.Union(point);
            }
            if (!bounds.IsEmpty)
                Visible = bounds;
        }
    }

    public class ChartPlotter : Plotter2D
    {
        public ChartPlotter()
        {
            Legend = new Legend();
            Children.Add(Legend);
        }

        public NumericAxis HorizontalAxis { get; } = new Charts.HorizontalAxis();

        public NumericAxis VerticalAxis { get; } = new Charts.VerticalAxis();

        public Legend Legend { get; }
    }

    /// <summary>The plot area: mouse positions are taken against it, and it keeps the visible data rectangle.</summary>
    public class Viewport2D : FrameworkElement
    {
        internal Viewport2D(Plotter2D plotter)
        {
            Plotter = plotter;
        }

        public Plotter2D Plotter { get; }

        /// <summary>The visible data rectangle; its Y is the lower data edge, since data Y grows upward.</summary>
        public Rect Visible { get; set; } = new Rect(0, 0, 1, 1);

        /// <summary>The screen rectangle of the viewport, from its laid-out size.</summary>
        public Rect Output
        {
            get { return new Rect(RenderSize); }
        }

        public CoordinateTransform Transform
        {
            get { return new CoordinateTransform(Visible, Output); }
        }
    }

    /// <summary>The visible data rectangle and the screen rectangle it is shown in.</summary>
    public sealed class CoordinateTransform
    {
        internal readonly Rect Visible;
        internal readonly Rect Output;

        internal CoordinateTransform(Rect visible, Rect output)
        {
            Visible = visible;
            Output = output;
        }
    }

    public static class CoordinateTransformExtensions
    {
        // The code sets no data transform, so data and viewport coordinates are the same.
        public static Point DataToViewport(this Point point, CoordinateTransform transform)
        {
            return point;
        }

        public static Point ViewportToData(this Point point, CoordinateTransform transform)
        {
            return point;
        }

        /// <summary>Screen Y grows downward: the lower data edge lies on the bottom of the output.</summary>
        public static Point DataToScreen(this Point point, CoordinateTransform transform)
        {
            Rect visible = transform.Visible, output = transform.Output;
            return new Point(output.Left + (point.X - visible.Left) * output.Width / visible.Width,
                output.Bottom - (point.Y - visible.Top) * output.Height / visible.Height);
        }

        public static Point ScreenToData(this Point point, CoordinateTransform transform)
        {
            Rect visible = transform.Visible, output = transform.Output;
            return new Point(visible.Left + (point.X - output.Left) * visible.Width / output.Width,
                visible.Top + (output.Bottom - point.Y) * visible.Height / output.Height);
        }
    }

    public static class PlotterElementExtensions
    {
        public static void AddToPlotter(this IPlotterElement element, Plotter plotter)
        {
            plotter.Children.Add(element);
        }

        /// <summary>Takes the element out of its plotter; one in no plotter is left as it is.</summary>
        public static void Remove(this IPlotterElement element)
        {
            if (element.Plotter != null)
                element.Plotter.Children.Remove(element);
        }
    }

    public static class Plotter2DExtensions
    {
        // Nothing is drawn, so the line colour and thickness are not kept.
        public static LineGraph AddLineGraph(this Plotter2D plotter, IPointDataSource pointSource, Color lineColor, double lineThickness = 1)
        {
            var graph = new LineGraph { DataSource = pointSource };
            plotter.Children.Add(graph);
            return graph;
        }

        public static LineGraphPlus AddLineGraphPlus(this Plotter2D plotter, IPointDataSource pointSource, Color lineColor, double lineThickness = 1)
        {
            var graph = new LineGraphPlus { DataSource = pointSource };
            plotter.Children.Add(graph);
            return graph;
        }
    }

    /// <summary>A line through the points of a data source.</summary>
    public class LineGraph : FrameworkElement, IPlotterElement
    {
        public Plotter Plotter { get; set; }

        internal IPointDataSource DataSource { get; set; }
    }

    /// <summary>The kind of line graph the auxiliary chart uses.</summary>
    public class LineGraphPlus : LineGraph
    {
    }

    public class Header : ContentControl, IPlotterElement
    {
        public Plotter Plotter { get; set; }
    }

    public class HorizontalAxisTitle : ContentControl, IPlotterElement
    {
        public Plotter Plotter { get; set; }
    }

    public class VerticalAxisTitle : ContentControl, IPlotterElement
    {
        public Plotter Plotter { get; set; }
    }
}

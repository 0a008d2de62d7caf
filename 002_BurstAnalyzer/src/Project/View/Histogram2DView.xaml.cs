/*
 * Shows a two-dimensional histogram as a rendered image painted behind the plot, with bindable
 * properties for the image, the X and Y ranges and the visible rectangle. One static callback
 * handles all four: a new image is painted and the view is set to the rectangle spanned by the two
 * ranges, while a change to either range or to VisibleRect sets the view to VisibleRect. Tick
 * labels use the invariant culture.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace Burst_Analyzer.Project.View
{
    public partial class Histogram2DView : UserControl
    {
        /// <summary>
        /// The default is a blank 1x1 grayscale bitmap; a default raises no change, so the callback
        /// never paints it.
        /// </summary>
        public static readonly DependencyProperty BackgroundImageProperty = DependencyProperty.Register(
            "BackgroundImage", typeof(BitmapSource), typeof(Histogram2DView),
            new UIPropertyMetadata(new WriteableBitmap(1, 1, 1d, 1d, PixelFormats.Gray8, null), OnPlotPropertyChanged));

        public static readonly DependencyProperty XAxisRangeProperty = DependencyProperty.Register(
            "XAxisRange", typeof(DataModel.Histogram.Range), typeof(Histogram2DView),
            new UIPropertyMetadata(new DataModel.Histogram.Range(0d, 1d), OnPlotPropertyChanged));

        public static readonly DependencyProperty YAxisRangeProperty = DependencyProperty.Register(
            "YAxisRange", typeof(DataModel.Histogram.Range), typeof(Histogram2DView),
            new UIPropertyMetadata(new DataModel.Histogram.Range(0d, 1d), OnPlotPropertyChanged));

        public static readonly DependencyProperty VisibleRectProperty = DependencyProperty.Register(
            "VisibleRect", typeof(Rect), typeof(Histogram2DView),
            new UIPropertyMetadata(new Rect(0d, 0d, 1d, 1d), OnPlotPropertyChanged));

        public Histogram2DView()
        {
            InitializeComponent();
            ((HorizontalAxis)chartPlotter2D.HorizontalAxis).LabelProvider.SetCustomFormatter(
                info => info.Tick.ToString(CultureInfo.InvariantCulture));
            ((VerticalAxis)chartPlotter2D.VerticalAxis).LabelProvider.SetCustomFormatter(
                info => info.Tick.ToString(CultureInfo.InvariantCulture));
        }

        public BitmapSource BackgroundImage
        {
            get { return (BitmapSource)GetValue(BackgroundImageProperty); }
            set { SetValue(BackgroundImageProperty, value); }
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

        public Rect VisibleRect
        {
            get { return (Rect)GetValue(VisibleRectProperty); }
            set { SetValue(VisibleRectProperty, value); }
        }

        private static void OnPlotPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Histogram2DView view = sender as Histogram2DView;
            if (view == null)
                return;

            switch (e.Property.Name)
            {
                case "BackgroundImage":
                    BitmapSource image = e.NewValue as BitmapSource;
                    // A null or non-bitmap value leaves the current background and view as they
                    // were.
                    if (image == null)
                        return;
                    // The brush stretches the image over the whole plot area, so it lines up with
                    // the axes only while the view matches the ranges it was rendered for.
                    view.chartPlotter2D.CentralGrid.Background = new ImageBrush(image);
                    // Both ranges need Low and High here, since reading Value of an empty nullable
                    // throws; X 0 to 100 and Y 0 to 50 give a rectangle at (0, 0) sized 100 by 50.
                    view.chartPlotter2D.Visible = new Rect(
                        new Point(view.XAxisRange.Low.Value, view.YAxisRange.Low.Value),
                        new Point(view.XAxisRange.High.Value, view.YAxisRange.High.Value));
                    break;
                case "XAxisRange":
                case "YAxisRange":
                case "VisibleRect":
                    // A range change does not apply the range itself; it reapplies VisibleRect, so
                    // after any of these three changes the view shows VisibleRect.
                    view.chartPlotter2D.Visible = view.VisibleRect;
                    break;
            }
        }
    }
}

/*
 * Exports a histogram view model as a BMP or PNG image, or as tab-separated text. For an image,
 * the chosen 1D or 2D view is rebuilt inside a hidden window, sized from the size entered in the
 * ExportBitmap dialog, shown so that it lays out and renders, captured by CaptureScreen at the
 * chosen resolution, and then encoded. The text export writes 1D data itself and hands 2D data to
 * the view model's own SaveAscii. Units holds fixed axis captions keyed by burst parameter names.
 */
using Burst_Analyzer.DataModel.Histogram;
using Burst_Analyzer.Project.View;
using Burst_Analyzer.Project.ViewModel;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Burst_Analyzer.Utilities
{
    /// <summary>
    /// Utility class containing additional methods.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Saves the bitmap.
        /// </summary>
        /// <param name="dataContext">The data context.</param>
        public static void SaveBitmap(object dataContext)
        {
            // The size and resolution dialog comes first, so the file dialog opens only after it
            // has been confirmed; cancelling either dialog ends the method without writing
            // anything.
            var export = new ExportBitmap() { WindowStartupLocation = WindowStartupLocation.CenterScreen };
            // ShowDialog returns a nullable bool, so the test "!= false" lets both true and null
            // continue.
            if (export.ShowDialog() != false)
            {
                var sfd = new Microsoft.Win32.SaveFileDialog()
                {
                    Filter = "BMP Image File(*.bmp)|*.bmp|PNG Image File(*.png)|*.png",
                    InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
                };

                if (sfd.ShowDialog() != false)
                {
                    // The view needs a host window to get a layout and a rendered visual tree. The
                    // window is created hidden and is closed again as soon as the capture is done.
                    var window = new Window() { Visibility = Visibility.Hidden };
                    RenderTargetBitmap bmp = null;

                    if (dataContext is Histogram1DViewModel)
                    {
                        var viewModel = dataContext as Histogram1DViewModel;
                        if (viewModel == null) return;
                        var view = new Histogram1DView();
                        view.chartPlotterHistogram1D.Background = Brushes.White;
                        view.DataContext = viewModel;
                        // BarWidth is copied by hand, because the view's bar chart does not take
                        // it from the DataContext.
                        view.barChart.BarWidth = viewModel.BarWidth;
                        // The entered width is scaled by this fixed factor and rounded. For
                        // example, an ImageWidth of 10 gives round(377.95) = 378
                        // device-independent units.
                        view.chartPlotterHistogram1D.Width = System.Math.Round(37.795275590551178 * export.ImageWidth);
                        view.chartPlotterHistogram1D.Height = System.Math.Round(37.795275590551178 * export.ImageHeight);
                        window.Content = view;
                        window.Show();
                        // Only the plotter control is captured here, while the 2D branch captures
                        // the whole view.
                        bmp = Utils.CaptureScreen(view.chartPlotterHistogram1D, export.Resolution, export.Resolution);
                        window.Close();
                    }
                    else if (dataContext is Histogram2DViewModel)
                    {
                        var view = new Histogram2DView();
                        view.chartPlotter2D.Background = Brushes.White;
                        var viewModel = dataContext as Histogram2DViewModel;
                        // The 2D view gets its image, axis ranges and visible rectangle from the
                        // view model one by one, rather than through DataContext.
                        view.BackgroundImage = viewModel.Data;
                        view.XAxisRange = viewModel.XAxisRange;
                        view.YAxisRange = viewModel.YAxisRange;
                        view.VisibleRect = viewModel.VisibleRect;
                        view.chartPlotter2D.Width = System.Math.Round(37.795275590551178 * export.ImageWidth);
                        view.chartPlotter2D.Height = System.Math.Round(37.795275590551178 * export.ImageHeight);
                        window.Content = view;
                        window.Visibility = Visibility.Visible;
                        window.Show();
                        bmp = Utils.CaptureScreen(view, export.Resolution, export.Resolution);
                        window.Close();
                    }
                    else return;

                    // FilterIndex counts from 1 in the order of the Filter string, so 1 is BMP and
                    // 2 is PNG. Any other value writes no file.
                    switch (sfd.FilterIndex)
                    {
                        case 1: // bmp
                            var encoder1 = new BmpBitmapEncoder();
                            encoder1.Frames.Add(BitmapFrame.Create(bmp));
                            // File.Create overwrites an existing file of the same name, and the
                            // using block closes the stream after encoding.
                            using (var stream = File.Create(sfd.FileName)) encoder1.Save(stream);
                            break;
                        case 2: // png
                            var encoder2 = new PngBitmapEncoder();
                            encoder2.Frames.Add(BitmapFrame.Create(bmp));
                            using (var stream = File.Create(sfd.FileName)) encoder2.Save(stream);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the ASCII.
        /// </summary>
        /// <param name="dataContext">The data context.</param>
        public static void SaveAscii(object dataContext)
        {
            var sfd = new Microsoft.Win32.SaveFileDialog()
            {
                Filter = "Text File(*.txt)|*.txt|All Files(*.*)|*.*",
                InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
            };

            if (sfd.ShowDialog() != false)
            {
                // A data context of any type other than the two histogram view models makes this a
                // no-op, even after the user picked a file.
                if (dataContext is Histogram1DViewModel)
                {
                    var viewModel = dataContext as Histogram1DViewModel;
                    if (viewModel == null) return;
                    var hData = viewModel.Settings.HistogramData as HistogramData1D;
                    if (hData == null) return;

                    using (var str = new StreamWriter(sfd.FileName))
                    {
                        // Only as many lines as the shorter array has are written, so arrays of
                        // unequal length do not overrun. For example, 5 x-values and 4 y-values
                        // give 4 lines.
                        int count = System.Math.Min(hData.XData.Count(), hData.YData.Count());

                        for (int i = 0; i < count; i++)
                            str.WriteLine(string.Format(CultureInfo.InvariantCulture.NumberFormat, "{0}\t{1}", hData.XData[i], hData.YData[i]));
                    }
                }
                else if (dataContext is Histogram2DViewModel)
                {
                    var viewModel = dataContext as Histogram2DViewModel;
                    if (viewModel == null) return;
                    // The 2D text layout comes entirely from the view model's SaveAscii lines, and
                    // File.WriteAllLines overwrites the target file.
                    File.WriteAllLines(sfd.FileName, viewModel.SaveAscii());
                }
            }
        }

        /// <summary>
        /// Captures the screen.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="dpiX">The horizontal dpi.</param>
        /// <param name="dpiY">The vertical dpi.</param>
        public static RenderTargetBitmap CaptureScreen(Visual target, double dpiX, double dpiY)
        {
            // A null target gives a null bitmap, which callers would then pass to
            // BitmapFrame.Create.
            if (target == null)
            {
                return null;
            }

            // The descendant bounds cover everything the target draws, including content outside
            // its own layout box.
            Rect bounds = VisualTreeHelper.GetDescendantBounds(target);

            // The pixel size scales the device-independent size by dpi/96. For example, a width of
            // 378 at 300 dpi gives (int)(378 × 300 / 96) = (int)1181.25 = 1181 pixels, truncated
            // and not rounded.
            var rtb = new RenderTargetBitmap((int)(bounds.Width * dpiX / 96.0), (int)(bounds.Height * dpiY / 96.0), dpiX, dpiY, PixelFormats.Pbgra32);

            var dv = new DrawingVisual();
            using (var dc = dv.RenderOpen())
            {
                // Painting a VisualBrush of the target into a rectangle at the origin draws the
                // content at (0,0), whatever the target's offset inside its parent. Rendering the
                // target straight into the bitmap would keep that offset.
                var vb = new VisualBrush(target);
                dc.DrawRectangle(vb, null, new Rect(new Point(), bounds.Size));
            }

            rtb.Render(dv);

            return rtb;
        }

        /// <summary>
        /// Axis captions with units for the burst parameters.
        /// </summary>
        public static Dictionary<string, string> Units = new Dictionary<string, string>()
        {
            { "Intensity.Peak1", "Peak Intensity (cnts/ms)" },
            { "Intensity.Peak2", "Peak Intensity (cnts/ms)" },
            { "Intensity.Peak3", "Peak Intensity (cnts/ms)" },
            { "Intensity.Peak4", "Peak Intensity (cnts/ms)" },
            { "Start", "Start time (ms)" },
            { "Width", "Width (ms)" },
            { "LifeTime.tau1", "Lifetime (ns)" },
            { "LifeTime.tau2", "Lifetime (ns)" },
            { "LifeTime.tau3", "Lifetime (ns)" },
            { "LifeTime.tau4", "Lifetime (ns)" },
            { "Intensity.Mean1", "Avg. Intensity (cnts/ms)" },
            { "Intensity.Mean2", "Avg. Intensity (cnts/ms)" },
            { "Intensity.Mean3", "Avg. Intensity (cnts/ms)" },
            { "Intensity.Mean4", "Avg. Intensity (cnts/ms)" },
            { "AuxFunc.StDev1", "Std. Deviation (cnts/ms)" },
            { "AuxFunc.StDev2", "Std. Deviation (cnts/ms)" },
            { "AuxFunc.StDev3", "Std. Deviation (cnts/ms)" },
            { "AuxFunc.StDev4", "Std. Deviation (cnts/ms)" },
            { "AuxFunc.Mean1", "Mean (cnts/ms)" },
            { "AuxFunc.Mean2", "Mean (cnts/ms)" },
            { "AuxFunc.Mean3", "Mean (cnts/ms)" },
            { "AuxFunc.Mean4", "Mean (cnts/ms)" }
        };
    }
}

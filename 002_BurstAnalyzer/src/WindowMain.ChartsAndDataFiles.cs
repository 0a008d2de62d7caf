/*
 * Sets up the four DynamicDataDisplay plotters (overview, main, auxiliary and histogram) and
 * reacts to the user's file and mouse actions. CreateChart builds zoomRange, the band on the
 * overview chart that mirrors the main chart's time window in startTime_ms and stopTime_ms, so it
 * must run before LoadAndShowSpcData or a zoom touches that band. Selected data files are added to
 * the project, and LoadAndShowSpcData builds and reads their index files, creates photonHandling
 * and redraws the main chart. ChartReturn_Executed is a state machine on cursorHandling.CursorMode
 * that shares the bin fields newMarkerStartBin, newMarkerStopBin and chartXPosBin. It turns them
 * into milliseconds through project.Config.TimeBin_ms to zoom, resize ranges or add bursts and
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using Burst_Analyzer;
using Burst_Analyzer.Project;
using Burst_Analyzer.Configuration;
using Burst_Analyzer.DataFileHandling;
using Microsoft.Win32;
using System.ComponentModel;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay;
using System.Xml.Serialization;
using System.Windows.Controls.Ribbon;
using CalvaTo;
using System.Windows.Markup;
using System.Windows.Threading;



namespace Burst_Analyzer
{
    /// <summary>
    /// Interaction logic for WindowMain.xaml
    /// </summary>
    public partial class WindowMain : RibbonWindow
    {

        /// <summary>
        /// Creates all three charts (Overview, Main and Histogram), sets the colors for mouse handlers and bins.
        /// </summary>
        public void CreateChart()
        {

            // The handlers are attached to MainGrid, the plot area, so clicks on the axes or
            // titles do not reach them.
            chartPlotterOverview.MainGrid.MouseLeftButtonDown += new MouseButtonEventHandler(chartPlotterOverview_MouseLeftButtonDown);
            chartPlotterOverview.MainGrid.MouseLeftButtonUp += new MouseButtonEventHandler(chartPlotterOverview_MouseLeftButtonUp);
            chartPlotterOverview.MainGrid.MouseMove += chartPlotterOverview_MouseMove;

            chartPlotterOverview.Children.Add(new HorizontalAxisTitle { Content = "time (s)", FontSize = 11 });
            chartPlotterOverview.Children.Add(new VerticalAxisTitle { Content = "#/ms", FontSize = 11 });
            chartPlotterOverview.Legend.Remove();
            chartPlotterOverview.CentralGrid.Background = Brushes.White;

            // The "as" cast yields null if the plotter uses another axis type, and the custom
            // formatter is then skipped.
            var xAxis = chartPlotterOverview.HorizontalAxis as HorizontalAxis;
            if (xAxis != null)
            {
                // Overview ticks are in milliseconds but the title says seconds, so each label is
                // divided by 1000: a tick at 2500 shows as "2.5". InvariantCulture keeps the dot
                // as decimal separator on any system locale.
                xAxis.LabelProvider.SetCustomFormatter((x) => {
                    return (x.Tick / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture);
                });
            }

            var yAxis = chartPlotterOverview.VerticalAxis as VerticalAxis;
            if (yAxis != null)
            {
                yAxis.LabelProvider.SetCustomFormatter((x) =>
                {
                    return (x.Tick).ToString(System.Globalization.CultureInfo.InvariantCulture);
                });
            }

            // The band's two edges are in milliseconds, the overview's x unit.
            // ChartReturn_Executed and LoadAndShowSpcData rewrite them whenever the main chart's
            // time window changes.
            zoomRange = new VerticalRange();
            zoomRange.Value1 = startTime_ms;
            zoomRange.Value2 = stopTime_ms;
            zoomRange.AddToPlotter(chartPlotterOverview);

            chartPlotterMain.MainGrid.MouseLeftButtonDown += new MouseButtonEventHandler(chartPlotterMain_MouseLeftButtonDown);
            chartPlotterMain.MainGrid.MouseLeftButtonUp += new MouseButtonEventHandler(chartPlotterMain_MouseLeftButtonUp);
            chartPlotterMain.MainGrid.MouseRightButtonDown += new MouseButtonEventHandler(chartPlotterMain_MouseRightButtonDown);
            chartPlotterMain.MainGrid.MouseMove += chartPlotterMain_MouseMove;
            chartPlotterMain.MainGrid.MouseLeave += charts_MouseLeave;

            chartPlotterMain.Children.Add(new HorizontalAxisTitle { Content = "time (ms)", FontSize = 11 });
            chartPlotterMain.Children.Add(new VerticalAxisTitle { Content = "counts/bin", FontSize = 11 });
            chartPlotterMain.Legend.Remove();
            chartPlotterMain.CentralGrid.Background = Brushes.White;

            // Bindings resolved on this plotter and its children use cursorHandling as their
            // source.
            chartPlotterMain.DataContext = cursorHandling;

            var xAxisMain = chartPlotterMain.HorizontalAxis as HorizontalAxis;
            if (xAxisMain != null)
            {
                // Main-chart ticks are already in milliseconds, so they are printed unscaled.
                xAxisMain.LabelProvider.SetCustomFormatter((x) => {
                    return (x.Tick).ToString(System.Globalization.CultureInfo.InvariantCulture);
                });
            }

            var yAxisMain = chartPlotterMain.VerticalAxis as VerticalAxis;
            if (yAxisMain != null)
            {
                yAxisMain.LabelProvider.SetCustomFormatter((x) =>
                {
                    return (x.Tick).ToString(System.Globalization.CultureInfo.InvariantCulture);
                });
            }

            // The list holds a single entry, and its Content becomes the auxiliary chart's y-axis
            // title a few lines below.
            timeTracesAuxY = new List<TimeTraceBin>();
            timeTracesAuxY.Add(new TimeTraceBin { Content = "Auxiliary Function" });

            chartPlotterAuxiliary.MainGrid.MouseLeftButtonDown += new MouseButtonEventHandler(chartPlotterAuxiliary_MouseLeftButtonDown);
            chartPlotterAuxiliary.MainGrid.MouseLeftButtonUp += new MouseButtonEventHandler(chartPlotterAuxiliary_MouseLeftButtonUp);
            chartPlotterAuxiliary.MainGrid.MouseRightButtonDown += new MouseButtonEventHandler(chartPlotterAuxiliary_MouseRightButtonDown);
            chartPlotterAuxiliary.MainGrid.MouseMove += chartPlotterAuxiliary_MouseMove;
            chartPlotterAuxiliary.MainGrid.MouseLeave += charts_MouseLeave;

            // Header and axis titles are held in fields, not added as anonymous objects, so the
            // same instances can be reached after the chart is built.
            chartPlotterAuxiliary_Header = new Header { Content = "Title", FontSize = 11 };
            chartPlotterAuxiliary_TitleX = new HorizontalAxisTitle { Content = "time (ms)", FontSize = 11 };
            chartPlotterAuxiliary_TitleY = new VerticalAxisTitle { Content = timeTracesAuxY[0].Content, FontSize = 11 };
            chartPlotterAuxiliary.Children.Add(chartPlotterAuxiliary_Header);
            chartPlotterAuxiliary.Children.Add(chartPlotterAuxiliary_TitleX);
            chartPlotterAuxiliary.Children.Add(chartPlotterAuxiliary_TitleY);
            chartPlotterAuxiliary.Legend.Remove();
            chartPlotterAuxiliary.CentralGrid.Background = Brushes.White;

            chartPlotterAuxiliary.DataContext = cursorHandling;

            var xAxisAux = chartPlotterAuxiliary.HorizontalAxis as HorizontalAxis;
            if (xAxisAux != null)
            {
                xAxisAux.LabelProvider.SetCustomFormatter((x) => {
                    return (x.Tick).ToString(System.Globalization.CultureInfo.InvariantCulture);
                });
            }

            var yAxisAux = chartPlotterAuxiliary.VerticalAxis as VerticalAxis;
            if (yAxisAux != null)
            {
                yAxisAux.LabelProvider.SetCustomFormatter((x) =>
                {
                    return (x.Tick).ToString(System.Globalization.CultureInfo.InvariantCulture);
                });
            }


            // The histogram gets titles and formatters but no mouse handlers; its x axis is the
            // microtime tau in nanoseconds.
            chartPlotterHistogram.Children.Add(new HorizontalAxisTitle { Content = "tau (ns)", FontSize = 11 });
            chartPlotterHistogram.Children.Add(new VerticalAxisTitle { Content = "counts/bin", FontSize = 11 });
            chartPlotterHistogram.Legend.Remove();
            chartPlotterHistogram.CentralGrid.Background = Brushes.White;


            var xAxisHist = chartPlotterHistogram.HorizontalAxis as HorizontalAxis;
            if (xAxisHist != null)
            {
                xAxisHist.LabelProvider.SetCustomFormatter((x) => {
                    return (x.Tick).ToString(System.Globalization.CultureInfo.InvariantCulture);
                });
            }
            var yAxisHist = chartPlotterHistogram.VerticalAxis as VerticalAxis;
            if (yAxisHist != null)
            {
                yAxisHist.LabelProvider.SetCustomFormatter((x) =>
                {
                    return (x.Tick).ToString(System.Globalization.CultureInfo.InvariantCulture);
                });
            }



        }

        /// <summary>
        /// Any property change redraws the main chart, whatever the property name in e.
        /// </summary>
        private void UpdateCharts_EventHandler(object sender, PropertyChangedEventArgs e)
        {
            UpdateChartMain();
        }



        /// <summary>
        /// Sets the "Standard" or "StdZoom" mode on a right mouse click
        /// </summary>
        private void chartPlotterMain_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-click toggles between Standard and StdZoom, and drops the auto-burst and
            // resize hover modes back to Standard. Modes with an action in progress (Zooming,
            // Resizing, Burst, Step) have no case and stay unchanged.
            switch (cursorHandling.CursorMode)
            {
                case CursorHandling.CursorModes.Standard:
                    cursorHandling.CursorMode = CursorHandling.CursorModes.StdZoom;
                    break;
                case CursorHandling.CursorModes.StdZoom:
                    cursorHandling.CursorMode = CursorHandling.CursorModes.Standard;
                    break;
                case CursorHandling.CursorModes.StdAutoBurst:
                    cursorHandling.CursorMode = CursorHandling.CursorModes.Standard;
                    break;
                case CursorHandling.CursorModes.StdResizeRight:
                case CursorHandling.CursorModes.StdResizeLeft:
                    cursorHandling.CursorMode = CursorHandling.CursorModes.Standard;
                    break;
            }
        }

        private void chartPlotterAuxiliary_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Right-clicks on the auxiliary chart act only while it is synchronised with the main
            // chart; they then behave exactly like a right-click there.
            if (ChartAuxiliary.SynchedWithMainChart)
            {
                chartPlotterMain_MouseRightButtonDown(sender, e);
            }
        }

        /// <summary>
        /// Closes the Program
        /// </summary>
        private void AppClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }




        /// <summary>
        /// Adds a photon SPC file to the Burst Analyzer.
        /// </summary>
        private void AddSpcFile_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Title = "Open Data-File";
            // Falls back to the user's Documents folder when the remembered data folder no longer
            // exists.
            if (Directory.Exists(config.PathDataFiles))
            {
                dlg.InitialDirectory = config.PathDataFiles;
            }
            else
            {
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            dlg.Filter = "SET-Files (*.set)|*.set|All Files (*.*)|*.*";
            dlg.Multiselect = true;

            // ShowDialog returns a nullable bool; null is treated like Cancel.
            if (dlg.ShowDialog() ?? false)
            {
                // Remembers the folder of the first selected file as the next starting folder.
                config.PathDataFiles = System.IO.Path.GetDirectoryName(dlg.FileName);

                foreach (string fn in dlg.FileNames)
                {
                    // Every selected file is added to the project, in the order the dialog returns
                    // them.
                    project.AddFile(fn);
                }
                // Afterwards, only the first selected file becomes the project selection.
                UpdateSelectedSpcFile(dlg.FileNames.First());
            }

        }



        /// <summary>
        /// Matches project file items by display name against the bare file name, with the
        /// directory stripped. If several files share a name in different folders, the first in
        /// project.Items wins. With no match, the current selection stays as it is.
        /// </summary>
        void UpdateSelectedSpcFile(string filename)
        {
            var newSelection = project.Items
                .Where(item => item is ProjectFileViewModel)
                .Where(item => item.DisplayName == System.IO.Path.GetFileName(filename))
                .ToList();

            if (newSelection.Count > 0)
            {
                project.SelectedItem = (ProjectFileViewModel)newSelection[0];
            }
        }




        /// <summary>
        /// Resets the path of all open data files.
        /// </summary>
        private void RedefineDataPath(ref string filename)
        {
            // Without project items, nothing is asked and filename is left as given.
            if (project.Items == null) return;

            var oldPrefix = System.IO.Path.GetDirectoryName(filename);
            var newPrefix = oldPrefix;

            // The folder dialog opens in the project file's directory.
            var folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowser.Description = "Select Path to replace \"" + filename + "\":";
            folderBrowser.SelectedPath = System.IO.Path.GetDirectoryName(project.Filename);
            if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                newPrefix = folderBrowser.SelectedPath;
                // filename is a ref parameter, so the caller receives the file name moved into the
                // chosen folder. If the dialog is cancelled, it stays unchanged.
                filename = folderBrowser.SelectedPath + System.IO.Path.DirectorySeparatorChar + System.IO.Path.GetFileName(filename);
                // The offer to move other files appears only when the project has more than one
                // item.
                if (project.Items.Count > 1)
                {
                    // Walks both directories backwards from their last character and stops at the
                    // first difference, so the shared trailing part is cut off and only the
                    // differing roots remain. Example: old "C:\data\run1" and new
                    // "D:\archive\data\run1" match back to the backslash after the drive, giving
                    // the prefixes "C:" and "D:\archive".
                    int oldIdx = oldPrefix.Length - 1; int newIdx = newPrefix.Length - 1;
                    // Index 0 is never compared, because the loop ends as soon as either index
                    // reaches 0.
                    while (oldIdx > 0 & newIdx > 0)
                    {
                        if (oldPrefix[oldIdx] == newPrefix[newIdx]) { oldIdx--; newIdx--; } else { break; }
                    }
                    // The loop stops on the first mismatching pair, so each index is moved back
                    // one step onto the first character of the common tail.
                    oldIdx++; newIdx++;
                    // If the last characters already differ, both indices equal the lengths, and
                    // the full directories are kept as prefixes.
                    if (oldIdx < oldPrefix.Length) { oldPrefix = oldPrefix.Remove(oldIdx); }
                    if (newIdx < newPrefix.Length) { newPrefix = newPrefix.Remove(newIdx); }

                    if (MessageBox.Show("Apply new root path \"" + newPrefix + "\" to all other files in this project?", "Burst Analyzer", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        foreach (var item in project.Items)
                        {
                            if (item is ProjectFileViewModel)
                            {
                                // oldPrefix is empty only when the original file name had no
                                // directory part. The loop is then skipped, newPrefix stays the
                                // whole chosen folder, and it is prepended rather than
                                // substituted, because String.Replace does not accept an empty
                                // search string.
                                if (oldPrefix != "")
                                {
                                    ((ProjectFileViewModel)item).FileName = ((ProjectFileViewModel)item).FileName.Replace(oldPrefix, newPrefix);
                                }
                                else
                                {
                                    ((ProjectFileViewModel)item).FileName = newPrefix + System.IO.Path.DirectorySeparatorChar + ((ProjectFileViewModel)item).FileName;
                                }
                            }
                        }
                    }
                }
            }
        }


        private void ChartReturn_Executed(object sender, bool startNewAction)
        {

            // Without a loaded file, no mouse action is handled.
            if (_currentFile == null) return;
            switch (cursorHandling.CursorMode)
            {
                // A zoom finishes only if the cursor moved to another bin. A zero-width selection
                // is ignored and the mode stays Zooming.
                case CursorHandling.CursorModes.Zooming:
                    if (chartXPosBin != newMarkerStartBin)
                    {
                        newMarkerStopBin = chartXPosBin;
                        cam.RemoveSelection();
                        cursorHandling.CursorMode = CursorHandling.CursorModes.StdZoom;
                        // Bins become milliseconds and are ordered, so dragging either way works.
                        // Start bin 150, stop bin 50 and a 1 ms bin give a window of 50 to 150 ms.
                        startTime_ms = Math.Min(newMarkerStartBin, newMarkerStopBin) * project.Config.TimeBin_ms;
                        stopTime_ms = Math.Max(newMarkerStartBin, newMarkerStopBin) * project.Config.TimeBin_ms;
                        zoomRange.Value1 = startTime_ms;
                        zoomRange.Value2 = stopTime_ms;
                        // Locks the special charts so the zoom does not change what they show;
                        // resizing, burst and step completion unlock them again.
                        specialChartsLocked = true;
                        UpdateChartMain();
                    }
                    break;
                // Completes a resize of the range under the mouse from the anchored start bin to
                // the current bin.
                case CursorHandling.CursorModes.Resizing:
                    newMarkerStopBin = chartXPosBin;
                    if (project.MouseHoverItem is ProjectRangeViewModel)
                    {
                        var projectRange = (ProjectRangeViewModel)project.MouseHoverItem;


                        specialChartsLocked = false;
                        projectRange.Start = Math.Min(newMarkerStartBin, newMarkerStopBin) * project.Config.TimeBin_ms;
                        // Width is the absolute bin difference times the bin size, so a range
                        // dragged past its anchor keeps a positive width.
                        projectRange.Width = Math.Abs(newMarkerStopBin - newMarkerStartBin) * project.Config.TimeBin_ms;

                        UpdateProjectRangeProperties(projectRange, false);

                        UpdateSpecialCharts(projectRange);


                    }
                    // The new hover mode follows the drag direction: start bin 200 and stop bin
                    // 120 give StdResizeLeft.
                    if (newMarkerStartBin > newMarkerStopBin)
                    {
                        cursorHandling.CursorMode = CursorHandling.CursorModes.StdResizeLeft;
                    }
                    else
                    {
                        cursorHandling.CursorMode = CursorHandling.CursorModes.StdResizeRight;
                    }

                    break;
                // Burst and Step are finished only by the call with startNewAction false; the call
                // that begins an action is ignored in these modes.
                case CursorHandling.CursorModes.Burst:
                    if (!startNewAction)
                    {
                        newMarkerStopBin = chartXPosBin;
                        cam.RemoveSelection();
                        specialChartsLocked = false;
                        double xPos = Math.Min(newMarkerStartBin, newMarkerStopBin) * project.Config.TimeBin_ms;
                        double width = Math.Abs(newMarkerStopBin - newMarkerStartBin) * project.Config.TimeBin_ms;
                        // The burst is added to the current file; a click without dragging gives a
                        // burst of width 0.
                        project.AddBurst(xPos, width, _currentFile);
                        cursorHandling.CursorMode = CursorHandling.CursorModes.Standard;
                    }

                    break;
                case CursorHandling.CursorModes.Step:
                    if (!startNewAction)
                    {
                        newMarkerStopBin = chartXPosBin;
                        cam.RemoveSelection();
                        specialChartsLocked = false;
                        double xPos = (Math.Min(newMarkerStartBin, newMarkerStopBin) * project.Config.TimeBin_ms);
                        double width = Math.Abs(newMarkerStopBin - newMarkerStartBin) * project.Config.TimeBin_ms;

                        ProjectTreeItemViewModel parentBurst = null;
                        // Takes as parent the last burst starting at or before the step. The scan
                        // stops at the first burst starting later, which gives the nearest
                        // preceding burst as long as the items are ordered by start.
                        foreach (var item in _currentFile.Items)
                        {
                            if (item is ProjectBurstViewModel)
                            {
                                if (((ProjectBurstViewModel)item).Start > xPos) { break; }
                                parentBurst = item;
                            }
                        }

                        // If no burst starts at or before the step, the selection is discarded and
                        // no step is created.
                        if (parentBurst == null) { cursorHandling.CursorMode = CursorHandling.CursorModes.Standard; return; }


                        project.AddStep(xPos, width, parentBurst);
                        cursorHandling.CursorMode = CursorHandling.CursorModes.Standard;
                    }

                    break;
                case CursorHandling.CursorModes.Standard:
                    // A new selection is anchored at the current bin with zero width. It becomes a
                    // step if it starts over a burst, otherwise a new burst.
                    if (startNewAction)
                    {
                        //New Selection.
                        newMarkerStartBin = chartXPosBin;
                        newMarkerStopBin = chartXPosBin;
                        cam.AddSelection((newMarkerStartBin * project.Config.TimeBin_ms), (newMarkerStopBin * project.Config.TimeBin_ms));

                        if (project.MouseHoverItem is ProjectBurstViewModel)
                        {
                            cursorHandling.CursorMode = CursorHandling.CursorModes.Step;
                        }
                        else
                        {
                            cursorHandling.CursorMode = CursorHandling.CursorModes.Burst;
                        }
                    }



                    break;


            }
        }



        /// <summary>
        /// Loads photon times from data file.
        /// </summary>
        private void LoadAndShowSpcData(ClassSpcFile aSpcFile)
        {
            // hasError records an error the file already had, so the same text is not reported
            // twice.
            bool hasError = false;
            if (aSpcFile.HasError)
            {
                MessageBox.Show(aSpcFile.ErrorText, "Burst Analyzer", MessageBoxButton.OK, MessageBoxImage.Error);
                hasError = true;
            }

            if (!aSpcFile.AreIndexFilesCreated())
            {

                // A white label covering grid row 2 tells the user that index files are being
                // built.
                Label lbl = null;
                try
                {
                    lbl = new System.Windows.Controls.Label { Content = "Creating Index-File..." };
                    Grid.SetRow(lbl, 2);
                    lbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                    lbl.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                    lbl.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    lbl.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    lbl.Background = Brushes.White;
                    gridCharts.Children.Add(lbl);

                    this.Cursor = System.Windows.Input.Cursors.Wait;
                    // Pumps pending window messages so the label and wait cursor can appear before
                    // the blocking index creation.
                    System.Windows.Forms.Application.DoEvents();

                    aSpcFile.CreateIndexFiles();

                    // Only a new error from CreateIndexFiles is thrown. The catch below then
                    // reports it together with any other exception.
                    if (aSpcFile.HasError & !hasError) { throw new System.IO.FileFormatException(aSpcFile.ErrorText); }
                }
                catch (Exception err)
                {
                    MessageBox.Show("Error while reading data file!\n" + err.Message, "Burst Analyzer", MessageBoxButton.OK, MessageBoxImage.Error);
                    hasError = true;

                }

                finally
                {
                    // Runs on success and on failure: removes the label and clears the local
                    // Cursor value so the window's normal cursor returns.
                    if (lbl != null) { gridCharts.Children.Remove(lbl); }
                    this.ClearValue(System.Windows.Controls.ContentControl.CursorProperty);
                }
            }


            // Index files are read and a new photonHandling is built from the file's timing
            // parameters only without errors. On error the index display is still refreshed, and
            // photonHandling keeps its earlier value.
            if (!hasError)
            {
                cam.Rebuild(_currentFile);
                aSpcFile.ReadIndexFiles();
                ShowIdxArr();
                photonHandling = new PhotonHandling(aSpcFile.MacroTimeBase_us, aSpcFile.MicroTimeResol, aSpcFile.MicroTimeBinWidth_ns, project.Config.ParamLifetimeCorrections);
            }
            else
            {
                ShowIdxArr();
            }

            System.Windows.Forms.Application.DoEvents();
            // Every load resets the view to the first 400 bins; with a 0.5 ms bin that is 0 to 200
            // ms, mirrored on the overview band.
            startTime_ms = 0; stopTime_ms = 400 * project.Config.TimeBin_ms;
            zoomRange.Value1 = startTime_ms;
            zoomRange.Value2 = stopTime_ms;

            UpdateChartMain();

        }

        /// <summary>
        /// Sets the visible range of x1 to x2 for the given chart-plotter, using full view-size.
        /// </summary>
        private void SetChartX1X2(Microsoft.Research.DynamicDataDisplay.ChartPlotter chartPlotter, double x1, double x2)
        {
            // Only the x part of the visible rectangle is changed; its y position and height are
            // kept.
            var visibleRange = chartPlotter.Visible;
            // The y values 0 and 1 are placeholders, since only the converted x coordinates are
            // used.
            var point1 = new Point(x1, 0);
            var point2 = new Point(x2, 1);
            point1 = point1.DataToViewport(chartPlotter.Viewport.Transform);
            point2 = point2.DataToViewport(chartPlotter.Viewport.Transform);

            // Min and Abs accept x1 and x2 in either order.
            visibleRange.X = Math.Min(point1.X, point2.X);
            visibleRange.Width = Math.Abs(point2.X - point1.X);
            chartPlotter.Visible = visibleRange;
        }

        /// <summary>
        /// Gets the current visible x1 and x2 order.
        /// </summary>
        private void GetChartX1X2(Microsoft.Research.DynamicDataDisplay.ChartPlotter chartPlotter, out double x1, out double x2)
        {
            // Converts the visible rectangle's corners back to data coordinates, so x1 is the left
            // edge and x2 the right edge in data units.
            var visibleRange = chartPlotter.Visible;
            Point bottomLeft = visibleRange.BottomLeft.ViewportToData(chartPlotter.Viewport.Transform);
            Point topRight = visibleRange.TopRight.ViewportToData(chartPlotter.Viewport.Transform);
            x1 = bottomLeft.X;
            x2 = topRight.X;

        }

        /// <summary>
        /// Sets the valid visible range for the y-axis.
        /// </summary>
        private void ChartMain_AutoScaleY()
        {
            var range = new Rect();
            // The y window runs from -5 % to 105 % of the time trace maximum, leaving a margin
            // above and below. A maximum of 80 gives -4 to 84; without photonHandling the window
            // is -0.05 to 1.05.
            var start = new Point(0, -0.05);
            var end = new Point(0, 1.05);

            if (photonHandling != null)
            {
                start.Y *= photonHandling.TimeTraceYMax;
                end.Y *= photonHandling.TimeTraceYMax;
            }

            // Starts from the current visible rectangle so the x range stays as it is and only y
            // and height are replaced.
            range = chartPlotterMain.Viewport.Visible;
            start = start.DataToViewport(chartPlotterMain.Viewport.Transform);
            end = end.DataToViewport(chartPlotterMain.Viewport.Transform);

            range.Y = start.Y;
            range.Height = (end.Y - start.Y);

            chartPlotterMain.Viewport.Visible = range;
        }


    }



}

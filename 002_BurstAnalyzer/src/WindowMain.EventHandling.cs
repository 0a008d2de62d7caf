/*
 * Drives the main window's reaction to chart mouse input, project-tree notifications, ribbon
 * navigation commands and auxiliary-chart settings, and computes per-range properties (intensity,
 * auxiliary function statistics, lifetime, FCS fits) from the loaded data file. The handlers share
 * the visible window startTime_ms/stopTime_ms, zoomRange, the open spcDataFile with its
 * _currentFile tree item, the photonHandling cache and the specialChartsLocked flag. Every
 * navigation command follows the same order: set the lock, compute a new window, clamp it with
 * spcDataFile.CheckRange, copy it into zoomRange, then redraw with UpdateChartMain. Selecting a
 * file or burst in the tree goes through UpdateCurrentFile, which replaces spcDataFile before any
 * chart or property code reads from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using System.Windows.Controls.Ribbon;
using Microsoft.Research.DynamicDataDisplay.Charts;
using CalvaTo;

using Burst_Analyzer.CurveFit;
using Burst_Analyzer.DataFileHandling;
using Burst_Analyzer.FCS;
using Burst_Analyzer.Project;


namespace Burst_Analyzer
{
    public partial class WindowMain : RibbonWindow
    {
        /// <summary>
        /// Base of the window title and the caption of the missing-file message box.
        /// </summary>
        private const string AppTitle = "Burst Analyzer";

        #region Event handling routines
        
        #region Event handling IChartPlotterMain

        #region Chart mouse events

        /// <summary>
        /// Starts a drag whose kind depends on the cursor mode set while hovering; resize modes
        /// keep the edge opposite the grabbed one fixed and let chartXPosBin drive the moving edge.
        /// </summary>
        private void chartPlotterMain_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Range items store times in ms, while markers are tracked in whole bins, so every
            // conversion below divides or multiplies by this bin width.
            var timeBin_ms = project.Config.TimeBin_ms;

            // Calculate coordinates of already selected object (burst or step)
            var oldStartTimeOfSelCursor_bins = chartXPosBin;
            // Without a hovered range item, both old edges fall back to the cursor bin, so a
            // resize would start at zero width.
            var oldStopTimeOfSelCursor_bins = chartXPosBin;
            if (project.MouseHoverItem is ProjectRangeViewModel)
            {
                // Example: Start 12.0 ms, Width 3.0 ms and a 0.5 ms bin give a start bin of 24 and
                // a stop bin of 30.
                oldStartTimeOfSelCursor_bins =
                    (int)Math.Round(((ProjectRangeViewModel)project.MouseHoverItem).Start / timeBin_ms);
                oldStopTimeOfSelCursor_bins =
                    (int)Math.Round((((ProjectRangeViewModel)project.MouseHoverItem).Start
                    + ((ProjectRangeViewModel)project.MouseHoverItem).Width) / timeBin_ms);
            }

            switch (cursorHandling.CursorMode)
            {
                // Zooming begins as a zero-width selection at the cursor; its ms position is the
                // bin number times the bin width.
                case CursorHandling.CursorModes.StdZoom:
                    cursorHandling.CursorMode = CursorHandling.CursorModes.Zooming;
                    newMarkerStartBin = chartXPosBin;
                    newMarkerStopBin = chartXPosBin;
                    cam.AddSelection(newMarkerStartBin * timeBin_ms, newMarkerStopBin * timeBin_ms);
                    break;
                // Grabbing the left edge anchors the marker at the old right edge, so only the
                // left side follows the mouse.
                case CursorHandling.CursorModes.StdResizeLeft:
                    cursorHandling.CursorMode = CursorHandling.CursorModes.Resizing;
                    newMarkerStartBin = oldStopTimeOfSelCursor_bins;
                    newMarkerStopBin = chartXPosBin;
                    break;
                // Grabbing the right edge anchors the marker at the old left edge.
                case CursorHandling.CursorModes.StdResizeRight:
                    cursorHandling.CursorMode = CursorHandling.CursorModes.Resizing;
                    newMarkerStartBin = oldStartTimeOfSelCursor_bins;
                    newMarkerStopBin = chartXPosBin;
                    break;
                // Any other mode is handed to ChartReturn_Executed with true at once, instead of
                // beginning a drag.
                default:
                    ChartReturn_Executed(sender, true);
                    break;
            }
        }

        // Event: Left mouse button is released
        private void chartPlotterMain_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Set burst selection or standard mode
            ChartReturn_Executed(sender, false);
        }

        #endregion
        #endregion

        #region Event handling IChartPlotterAuxillary

        /// <summary>
        /// Clicks on the auxiliary chart count only while it shares the main chart's time axis;
        /// otherwise they are ignored.
        /// </summary>
        private void chartPlotterAuxiliary_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ChartAuxiliary.SynchedWithMainChart)
            {
                // As synchronisation is set, process the input of main chart.
                chartPlotterMain_MouseLeftButtonDown(sender, e);
            }
        }

        /// <summary>
        /// Mirrors the main chart's button-up path, but only while synchronised.
        /// </summary>
        private void chartPlotterAuxiliary_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ChartAuxiliary.SynchedWithMainChart)
            {
                ChartReturn_Executed(sender, false);
                // setburstselection or just standard        
            }
        }

        #endregion

        #region Event handling project data

        /// <summary>
        ///  Handles ProjectViewModel Property changed events to update UI
        /// </summary>
        private void OnProjectViewModelPropertyChanged(object sender,
                                                       System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Notifications from any other sender type are ignored.
            if ((sender is ProjectTreeViewModel))
            {
                // Tree selection changes reload and redraw the charts for the newly selected file,
                // burst or step.
                if (e.PropertyName == "SelectedItem")
                {
                    treeViewProject_SelectedItemChanged();
                }

                if (e.PropertyName == "Filename")
                {
                    // The title is rebuilt from the constant each time, so file names never pile
                    // up; an empty project file name leaves only the application title.
                    Title = AppTitle + " 2.0.134";
                    if (project.Filename!=String.Empty) {
                        // Only the bare name is shown, e.g. a project saved as run1.bap yields
                        // "run1 - " before the title.
                        Title = System.IO.Path.GetFileNameWithoutExtension(project.Filename) + " - " + Title;
                    }
                }
            }
        }

        /// <summary>
        /// Handles ProjectTreeItemViewModel items added events to update charts using detected or user selected data.
        /// </summary>
        private void OnProjectTreeItemsAdded(object sender, ProjectTreeItemsAddedEventArgs e)
        {
            // Each added item is drawn on the main chart at once; its properties are recalculated
            // from raw data only when the event asks for it.
            foreach (ProjectTreeItemViewModel item in e.NewItems)
            {
                // A burst is registered with the chart marker manager first and then updated, so
                // the update finds the marker it just added.
                if (item is ProjectBurstViewModel)
                {
                    // Add a burst area to main chart
                    cam.AddBurst((item as ProjectBurstViewModel));
                    cam.UpdateBurst((item as ProjectBurstViewModel));
                    // Update the item's properties from raw data
                    if (e.CalcProps)
                    {
                        UpdateProjectRangeProperties(item, false);
                    }
                }

                // Steps follow the same add-then-update order as bursts, using the step-specific
                // marker calls.
                if (item is ProjectStepViewModel)
                {
                    // Add a step area to chart
                    cam.AddStep((item as ProjectStepViewModel));
                    cam.UpdateStep((item as ProjectStepViewModel));
                    // Update the item's properties from raw data
                    if (e.CalcProps)
                    {
                        UpdateProjectRangeProperties(item, false);
                    }
                }
            }
        }

        /// <summary>
        /// Handles ProjectTreeItemViewModel items removed events to update charts.
        /// </summary>
        private void OnProjectTreeItemsRemoved(object sender, ProjectTreeItemsRemovedEventArgs e)
        {
            // Remove Adorned bursts from the the marker list
            foreach (ProjectTreeItemViewModel item in e.OldItems)
            {
                // Removing a burst or step removes its marker; items of other types leave the
                // charts untouched.
                if (item is ProjectBurstViewModel)
                {
                    cam.RemoveBurst((item as ProjectBurstViewModel));
                }

                if (item is ProjectStepViewModel)
                {
                    cam.RemoveStep((item as ProjectStepViewModel));
                }
            }

            // Once the project holds no items, nothing is left to display, so all charts are
            // cleared.
            if (project.Items.Count == 0)
            {
                ClearAllCharts();
            }
        }

        #endregion

        #region Event handling treeViewProject

        /// <summary>
        /// Reacts to a new tree selection: a file shows its complete data set, while a burst or
        /// step zooms the charts onto that burst and refreshes the burst-specific charts.
        /// </summary>
        private void treeViewProject_SelectedItemChanged()
        {
            ProjectTreeItemViewModel item = project.SelectedItem;

            // if selected item is a file item update all charts to show complete data set
            if (item is ProjectFileViewModel)
            {
                // Locking stops the special charts from being refreshed for a burst while a whole
                // file is displayed.
                specialChartsLocked = true;
                UpdateCurrentFile((ProjectFileViewModel)item);
            }

            // if selected item is a burst or a step, update all charts with data around burst to show local properties and
            // update selection if coming from main cart
            if (item is ProjectStepViewModel)
            {
                // A step is handled through its parent, so selecting a step shows the burst that
                // contains it; if the parent is not a burst, nothing more happens.
                item = item.Parent;
            }

            if (item is ProjectBurstViewModel)
            {
                specialChartsLocked = false;
                // The parent file is loaded when no file is open yet or when a different file is
                // open; otherwise the already loaded data is reused.
                if ((_currentFile == null) | (spcDataFile == null))
                {
                    UpdateCurrentFile(item.Parent as ProjectFileViewModel);
                }
                else if (!_currentFile.Equals(item.Parent as ProjectFileViewModel))
                {
                    UpdateCurrentFile(item.Parent as ProjectFileViewModel);
                }

                // HasError reflects the error text copied from the data file in UpdateCurrentFile,
                // so a file that failed to open is never zoomed.
                if (!_currentFile.HasError)
                {
                    var burstLength = ((ProjectBurstViewModel)item).Width;
                    startTime_ms = ((ProjectBurstViewModel)item).Start;
                    stopTime_ms = startTime_ms + burstLength;

                    // The view is padded by one burst width on each side; example: Start 100 ms
                    // and Width 10 ms give a window of 90 to 120 ms with the burst in the middle
                    // third.
                    startTime_ms -= burstLength * 1.0;
                    stopTime_ms += burstLength * 1.0;
                    // CheckRange may move either end so the padded window stays within the file.
                    spcDataFile.CheckRange(ref startTime_ms, ref stopTime_ms);

                    zoomRange.Value1 = startTime_ms;
                    zoomRange.Value2 = stopTime_ms;

                    UpdateChartMain();
                    UpdateSpecialCharts(item);
                }
            }
        }

        /// <summary>
        /// Updates the current file and updates all charts.
        /// </summary>
        /// <param name="item">The ProjectFileViewModel selected in the project tree.</param>
        private void UpdateCurrentFile(ProjectFileViewModel item)
        {
            // _currentFile is set before the path check, so it points at the new item even if
            // opening then fails.
            _currentFile = item;
            string fileName = item.FileName;

            // A missing file leads to a prompt; when the user redefines the path, the new name is
            // written back into the tree item.
            if (CheckDatafilePath(ref fileName))
            {
                // The item's name is assigned only when the path actually changed.
                if (!String.Equals(_currentFile.FileName, fileName))
                {
                    _currentFile.FileName = fileName;
                }
            }

            // Every call opens a new data file object, capped by the router channel and time trace
            // maxima; after a cancelled prompt the original path is kept and the resulting open
            // error reaches ErrorText below.
            spcDataFile = new ClassSpcFile(_currentFile.FileName, Const.RouterChannelMax, Const.TimeTraceCountMax);

            // General proceedings
            _currentFile.ErrorText = spcDataFile.ErrorText;
            // Data is loaded and drawn only for a file that opened without error; otherwise the
            // charts are cleared so they show nothing stale.
            if (!spcDataFile.HasError)
            {
                LoadAndShowSpcData(spcDataFile);
            }
            else
            {
                ClearAllCharts();
            }
        }

        /// <summary>
        /// Returns true when the file exists or the user chose OK and RedefineDataPath ran, which
        /// may rewrite filename through the ref parameter; returns false only when the user
        /// cancels.
        /// </summary>
        private bool CheckDatafilePath(ref string filename)
        {
            if (!System.IO.File.Exists(filename))
            {
                var result = MessageBox.Show("The data file \"" + System.IO.Path.GetFileName(filename) +
                                             "\" can not be found at the indicated path \"" +
                                             System.IO.Path.GetDirectoryName(filename) + "\"." +
                                             "\nDo you want to redefine its path information?", AppTitle,
                                             MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (result == MessageBoxResult.OK)
                {
                    RedefineDataPath(ref filename);
                }
                else
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region Event handling buttonOverview

        /// <summary>
        /// Pages back by one full window width, e.g. 200 to 300 ms becomes 100 to 200 ms before
        /// CheckRange clamps it to the file.
        /// </summary>
        private void buttonOverviewLeft_Click(object sender, RoutedEventArgs e)
        {
            if (spcDataFile != null)
            {
                specialChartsLocked = true;

                var selRange = (stopTime_ms - startTime_ms);
                startTime_ms -= selRange;
                stopTime_ms -= selRange;
                spcDataFile.CheckRange(ref startTime_ms, ref stopTime_ms);

                zoomRange.Value1 = startTime_ms;
                zoomRange.Value2 = stopTime_ms;

                UpdateChartMain();
            }
        }

        /// <summary>
        /// Pages forward by one full window width, clamped the same way.
        /// </summary>
        private void buttonOverviewRight_Click(object sender, RoutedEventArgs e)
        {
            if (spcDataFile != null)
            {
                specialChartsLocked = true;

                var selRange = (stopTime_ms - startTime_ms);
                startTime_ms += selRange;
                stopTime_ms += selRange;
                spcDataFile.CheckRange(ref startTime_ms, ref stopTime_ms);

                zoomRange.Value1 = startTime_ms;
                zoomRange.Value2 = stopTime_ms;

                UpdateChartMain();
            }
        }

        #endregion

        #region Event handling Ribbon controls

        /// <summary>
        /// Indicates whether the System.Windows.Controls.Ribbon.RibbonTextBox is in editing mode.
        /// </summary>
        /// <returns>True or false depending on whether the System.Windows.Controls.Ribbon.RibbonTextBox is in editing mode.</returns>
        private bool RibbonTextBoxIsEditing()
        {
            // True whenever keyboard focus is on any TextBox, which includes RibbonTextBox, so the
            // keyboard-bound commands below do nothing while the user types.
            return !(System.Windows.Input.Keyboard.FocusedElement as TextBox == null);
        }

        /// <summary>
        /// Zooms in by 10% around the window centre; example: 0 to 100 ms gives range 90 and centre
        /// 50, so the new window is 5 to 95 ms.
        /// </summary>
        private void IncreaseZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((spcDataFile == null) || RibbonTextBoxIsEditing() ) return;

            specialChartsLocked = true;

            var scale = 0.9;

            // The new width is never smaller than one time bin, so repeated zooming stops at a
            // single bin.
            var range = (stopTime_ms - startTime_ms) * scale;
            var center = (startTime_ms + stopTime_ms) / 2;

            // Check for boundaries
            range = Math.Max(range, project.Config.TimeBin_ms);

            startTime_ms = center - range / 2;
            stopTime_ms = startTime_ms + range;

            spcDataFile.CheckRange(ref startTime_ms, ref stopTime_ms);

            zoomRange.Value1 = startTime_ms;
            zoomRange.Value2 = stopTime_ms;

            UpdateChartMain();
        }

        /// <summary>
        /// Zooms out by 10% around the centre; 0 to 100 ms becomes -5 to 105 ms, which CheckRange
        /// then pulls back inside the file.
        /// </summary>
        private void DecreaseZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((spcDataFile == null) || RibbonTextBoxIsEditing() ) return;

            specialChartsLocked = true;

            var scale = 1.1;

            var range = (stopTime_ms - startTime_ms) * scale;
            var center = (startTime_ms + stopTime_ms) / 2;

            // Check for boundaries
            range = Math.Max(range, project.Config.TimeBin_ms);

            startTime_ms = center - range / 2;
            stopTime_ms = startTime_ms + range;

            spcDataFile.CheckRange(ref startTime_ms, ref stopTime_ms);

            zoomRange.Value1 = startTime_ms;
            zoomRange.Value2 = stopTime_ms;

            UpdateChartMain();
        }

        /// <summary>
        /// Moves the window left by a tenth of its width but at least one bin; a 1000 ms window
        /// moves by 100 ms.
        /// </summary>
        private void ScrollLeftSlow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((spcDataFile == null) || RibbonTextBoxIsEditing() ) return;

            specialChartsLocked = true;

            var range = stopTime_ms - startTime_ms;
            var moveStep = Math.Max(project.Config.TimeBin_ms, range * 0.1);
            startTime_ms -= moveStep;
            stopTime_ms -= moveStep;

            spcDataFile.CheckRange(ref startTime_ms, ref stopTime_ms);

            zoomRange.Value1 = startTime_ms;
            zoomRange.Value2 = stopTime_ms;

            UpdateChartMain();
        }

        /// <summary>
        /// Same step rule as the slow left scroll, moving right.
        /// </summary>
        private void ScrollRightSlow_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((spcDataFile == null) || RibbonTextBoxIsEditing() ) return;

            specialChartsLocked = true;

            var range = stopTime_ms - startTime_ms;
            var moveStep = Math.Max(project.Config.TimeBin_ms, range * 0.1);
            startTime_ms += moveStep;
            stopTime_ms += moveStep;

            spcDataFile.CheckRange(ref startTime_ms, ref stopTime_ms);

            zoomRange.Value1 = startTime_ms;
            zoomRange.Value2 = stopTime_ms;

            UpdateChartMain();
        }

        /// <summary>
        /// Moves left by a whole window width, at least one bin, so no overlap remains with the
        /// previous view.
        /// </summary>
        private void ScrollLeftFast_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((spcDataFile == null) || RibbonTextBoxIsEditing() ) return;

            specialChartsLocked = true;

            var range = stopTime_ms - startTime_ms;
            var moveStep = Math.Max(project.Config.TimeBin_ms, range);
            startTime_ms -= moveStep;
            stopTime_ms -= moveStep;

            spcDataFile.CheckRange(ref startTime_ms, ref stopTime_ms);

            zoomRange.Value1 = startTime_ms;
            zoomRange.Value2 = stopTime_ms;

            UpdateChartMain();
        }

        /// <summary>
        /// Whole-window step to the right, again at least one bin.
        /// </summary>
        private void ScrollRightFast_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((spcDataFile == null) || RibbonTextBoxIsEditing() ) return;

            specialChartsLocked = true;

            var range = stopTime_ms - startTime_ms;
            var moveStep = Math.Max(project.Config.TimeBin_ms, range);
            startTime_ms += moveStep;
            stopTime_ms += moveStep;

            spcDataFile.CheckRange(ref startTime_ms, ref stopTime_ms);

            zoomRange.Value1 = startTime_ms;
            zoomRange.Value2 = stopTime_ms;

            UpdateChartMain();
        }

        /// <summary>
        /// Keeps the current width and aligns the window start with the first time in the file.
        /// </summary>
        private void ScrollToBegin_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((spcDataFile == null) || RibbonTextBoxIsEditing() ) return;

            specialChartsLocked = true;

            var range = stopTime_ms - startTime_ms;
            startTime_ms = spcDataFile.IdxFileMinX_ms;
            stopTime_ms = startTime_ms + range;

            spcDataFile.CheckRange(ref startTime_ms, ref stopTime_ms);

            zoomRange.Value1 = startTime_ms;
            zoomRange.Value2 = stopTime_ms;

            UpdateChartMain();
        }

        /// <summary>
        /// Keeps the current width and aligns the window end with the last time in the file.
        /// </summary>
        private void ScrollToEnd_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((spcDataFile == null) || RibbonTextBoxIsEditing() ) return;

            specialChartsLocked = true;

            var range = stopTime_ms - startTime_ms;
            stopTime_ms = spcDataFile.IdxFileMaxX_ms;
            startTime_ms = stopTime_ms - range;

            spcDataFile.CheckRange(ref startTime_ms, ref stopTime_ms);

            zoomRange.Value1 = startTime_ms;
            zoomRange.Value2 = stopTime_ms;

            UpdateChartMain();
        }

        /// <summary>
        /// Sizes the window so one time bin maps to one output pixel of the main chart; an
        /// 800-pixel-wide plot with 0.1 ms bins gives an 80 ms window around the current centre.
        /// </summary>
        private void Zoom1to1_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if ((spcDataFile == null) || RibbonTextBoxIsEditing() ) return;

            specialChartsLocked = true;

            double range, center;
            var size = this.chartPlotterMain.Viewport.Output;
            range = size.Width * project.Config.TimeBin_ms;
            center = (startTime_ms + stopTime_ms) / 2;

            startTime_ms = center - range / 2;
            stopTime_ms = startTime_ms + range;

            spcDataFile.CheckRange(ref startTime_ms, ref stopTime_ms);

            zoomRange.Value1 = startTime_ms;
            zoomRange.Value2 = stopTime_ms;

            UpdateChartMain();
        }

        private void buttonTimeTraceVisible_Click(object sender, RoutedEventArgs e)
        {
            RibbonToggleButton clickSender = (RibbonToggleButton)sender;
            // The toggle button's label holds the 1-based trace number, so label "3" controls
            // lineGraphMain[2]; labels outside the list's range are ignored.
            var traceIdx = Convert.ToInt16(clickSender.Label) - 1;

            if (traceIdx >= 0 & traceIdx < lineGraphMain.Count)
            {
                if (lineGraphMain[traceIdx] != null)
                {
                    // Hidden rather than Collapsed is used, so the graph leaves the chart's layout
                    // unchanged.
                    lineGraphMain[traceIdx].Visibility =
                        (clickSender.IsChecked == true) ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        #endregion

        #region Event handling for auxiliary charts

        /// <summary>
        /// Combo index 0 selects ACF and 1 selects CCF; index 2 and above select an auxiliary
        /// function from the config list offset by two, and the tab control follows the same index.
        /// </summary>
        private void cbAuxChart_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early while the tab control reference is still unset.
            if (tcAuxChartMode == null) return;

            var combo = sender as ComboBox;
            switch (combo.SelectedIndex)
            {
                case 0:
                    ChartAuxiliary.Mode = ChartAuxModes.ACF;
                    tcAuxChartMode.SelectedIndex = 0;
                    break;
                case 1:
                    ChartAuxiliary.Mode = ChartAuxModes.CCF;
                    tcAuxChartMode.SelectedIndex = 1;
                    break;
                default:
                    ChartAuxiliary.Mode = ChartAuxModes.AuxiliaryFunction;
                    tcAuxChartMode.SelectedIndex = 2;
                    // A SelectedIndex of -1 also lands in the default branch, switching the mode
                    // without loading any function text.
                    if (combo.SelectedIndex >= 2)
                    {
                        auxFuncString.Text = project.Config.AuxFuncList.Items[combo.SelectedIndex - 2].FunctionString;
                    }
                    break;
            }

            // In synchronised mode the two side columns are collapsed to zero width; otherwise
            // they are restored to 5 and 180 pixels.
            if (ChartAuxiliary.SynchedWithMainChart)
            {
                gridAuxChart.ColumnDefinitions[1].Width = new GridLength(0);
                gridAuxChart.ColumnDefinitions[2].Width = new GridLength(0);
            }
            else
            {
                gridAuxChart.ColumnDefinitions[1].Width = new GridLength(5);
                gridAuxChart.ColumnDefinitions[2].Width = new GridLength(180);
            }

            UpdateChartAuxiliary(sender);
            
            // The special charts follow the new mode only when they are unlocked and a burst is
            // selected.
            if (!specialChartsLocked & project.SelectedItem as ProjectBurstViewModel!=null)
            {
                UpdateSpecialCharts(project.SelectedItem);
            }
        }

        /// <summary>
        /// Extracts intensity parameters from function string.
        /// </summary>
        /// <param name="functionString">The function string.</param>
        /// <param name="paramArr">Output-paramter containing the extracted intensity parameters as string array.</param>
        private void ExtractIntensityParams(string functionString, ref string[] paramArr)
        {
            // Collects every name I1 up to the trace maximum that occurs in the text, ordered by
            // trace number rather than by position; "I2/(I1+I2)" yields I1 and I2.
            var paramList = new List<string>();

            for (int i = 0; i < Const.TimeTraceCountMax; i++)
            {
                var param = "I" + (i + 1);
                if (functionString.Contains(param))
                {
                    paramList.Add(param);
                }
            }

            paramArr = paramList.ToArray();
        }

        /// <summary>
        /// Rebinds the auxiliary function to the edited text on every keystroke and tints the box
        /// red or green depending on whether AuxFunc1 accepted it.
        /// </summary>
        private void auxFuncString_TextChanged(object sender, TextChangedEventArgs e)
        {
            var userFunctionString = (RibbonTextBox)sender;
            var functionName = string.Empty;
            Burst_Analyzer.Configuration.AuxiliaryFunctionDef funcDef = null;
            // For the ACF or CCF entries no definition is looked up, so the function name stays
            // empty and nothing is stored.
            if (cbAuxChartType != null && cbAuxChartType.SelectedIndex >= 2)
            {
                funcDef = project.Config.AuxFuncList.Items[cbAuxChartType.SelectedIndex - 2];
                functionName = funcDef.Name;
            }
            string[] intensityParams = null;
            ExtractIntensityParams(userFunctionString.Text, ref intensityParams);
            AuxFunc1.SetFunction(functionName, userFunctionString.Text, intensityParams);
            if (AuxFunc1.HasError)
            {
                userFunctionString.Background = new SolidColorBrush(Color.FromRgb(255, 240, 240));
            }
            else
            {
                userFunctionString.Background = new SolidColorBrush(Color.FromRgb(240, 255, 240));
            }
            
            // The text is written back into the configuration entry, so the edit persists with the
            // selected function definition.
            if (funcDef!=null) {
                funcDef.FunctionString = userFunctionString.Text;
            }
        }

        #endregion

        #region Event handling time trace detection methods
        /// <summary>
        /// Computes mean and peak count rates of all time traces within the given range.
        /// </summary>
        private void GetProjectProperty_Intensity(double start_ms, double width_ms,
                                                  ref double[] meanY, ref double[] peakY)
        {
            const int IntensityOnly = 1;

            // Converts the range to cache bins; example: start 10 ms, width 2 ms and a 0.5 ms bin
            // give startBin 20 and cacheSize 4. Callers must pass meanY and peakY with at least
            // TimeTracesCount entries.
            var cacheBin_ms = photonHandling.TimeBin_ms;
            var startBin = (int)Math.Round(start_ms / cacheBin_ms);
            var cacheSize = (int)Math.Round(width_ms / cacheBin_ms);

            for (int t = 0; t < photonHandling.TimeTracesCount; t++)
            {
                // Peaks start at negative infinity, so the first bin always sets them; a range
                // shorter than half a bin gives cacheSize 0, leaving peaks at negative infinity
                // and means at 0/0.
                meanY[t] = 0;
                peakY[t] = double.NegativeInfinity;
            }

            for (int i = 0; i < cacheSize; i++)
            {
                // startTime_ms and stopTime_ms are the shared view fields passed by reference, so
                // this call can modify the visible window.
                double[] bin = spcDataFile.GetTimetraceBin(photonHandling, startBin + i,
                                                           IntensityOnly, ref startTime_ms, ref stopTime_ms,
                                                           project.Config.ParamTimeTraces,
                                                           project.Config.ParamNoiseCorrection);
                for (int t = 0; t < bin.Length; t++)
                {
                    // Dividing counts by the bin width turns them into rates per millisecond; the
                    // means are summed here and averaged after the loop.
                    meanY[t] += bin[t] / cacheBin_ms;
                    peakY[t] = Math.Max(bin[t] / cacheBin_ms, peakY[t]);
                }
            }

            for (int t = 0; t < photonHandling.TimeTracesCount; t++)
            {
                meanY[t] /= cacheSize;
            }
        }

        /// <summary>
        /// Evaluates the user function for every bin in the range and returns its weighted mean and
        /// weighted sample standard deviation in element 0 of meanY and stdY.
        /// </summary>
        private void GetProjectProperty_AuxFuncs(double start_ms, double width_ms,
                                                 UserFunc auxFunc, bool weighted, ref double[] meanY, ref double[] stdY)
        {
            const int IntensityOnly = 1;

            var cacheBin_ms = photonHandling.TimeBin_ms;
            var startBin = (int)Math.Round(start_ms / cacheBin_ms);
            var cacheSize = (int)Math.Round(width_ms / cacheBin_ms);
            var arrayYval = new double[cacheSize];
            var arrayWeight = new double[cacheSize];
            double sumWeight = 0;

            // Used user parameter indexes 0..3
            var paramTraceIdx = new int[auxFunc.GetParamNames.Length];
            for (int i = 0; i < auxFunc.GetParamNames.Length; i++)
            {
                // The trace index comes from the single character after the leading letter, so
                // "I3" maps to trace index 2.
                paramTraceIdx[i] = Convert.ToInt16(auxFunc.GetParamNames[i].Substring(1, 1)) - 1;
            }
            var paramValues = new object[paramTraceIdx.Length];

            for (int cacheIdx = 0; cacheIdx < cacheSize; cacheIdx++)
            {
                var bin = spcDataFile.GetTimetraceBin(photonHandling, startBin + cacheIdx,
                                                      IntensityOnly, ref startTime_ms, ref stopTime_ms,
                                                      project.Config.ParamTimeTraces,
                                                      project.Config.ParamNoiseCorrection);

                for (int i = 0; i < paramTraceIdx.Length; i++)
                {
                    // The same parameter array is refilled for every bin before the function is
                    // evaluated.
                    paramValues[i] = bin[paramTraceIdx[i]];
                }

                // Weighted mode weights each bin by the summed counts of the traces the function
                // uses; otherwise every bin weighs 1.
                if (weighted)
                {
                    for (int i = 0; i < paramTraceIdx.Length; i++)
                    {
                        arrayWeight[cacheIdx] += (bin[paramTraceIdx[i]]);
                    }
                }
                else
                {
                    arrayWeight[cacheIdx] = 1;
                }
                arrayYval[cacheIdx] = auxFunc.CalcUserFunc(paramValues);
                // NaN results, such as those from a zero denominator, get weight 0, so they affect
                // neither mean nor spread.
                if (double.IsNaN(arrayYval[cacheIdx]))
                {
                    arrayWeight[cacheIdx] = 0;
                    arrayYval[cacheIdx] = 0;
                }
                sumWeight += arrayWeight[cacheIdx];
            }
            // calc total mean
            meanY[0] = 0;
            stdY[0] = 0;
            // With no total weight both results stay 0.
            if (sumWeight > 0)
            {
                for (int cacheIdx = 0; cacheIdx < cacheSize; cacheIdx++)
                {
                    meanY[0] += arrayWeight[cacheIdx] * arrayYval[cacheIdx];
                }
                meanY[0] /= sumWeight;
                // calc total sigma
                for (int cacheIdx = 0; cacheIdx < cacheSize; cacheIdx++)
                {
                    stdY[0] += arrayWeight[cacheIdx] * (arrayYval[cacheIdx] - meanY[0]) * (arrayYval[cacheIdx] - meanY[0]);
                }
                // Uses sumWeight - 1 as denominator; example: values 2 and 4 with weight 1 each
                // give mean 3 and standard deviation sqrt(2) ≈ 1.41. A total weight of 1 or less
                // yields 0.
                stdY[0] = sumWeight > 1 ? Math.Sqrt(stdY[0] / (sumWeight - 1)) : 0;
            }
        }

        /// <summary>
        /// Builds one microtime histogram per time trace from the photons inside the range and
        /// converts each histogram's first moment into a lifetime in ns; the ref array is replaced
        /// with a new one.
        /// </summary>
        private void GetProjectProperty_Lifetime(double start_ms, double width_ms, ref double[] lifetimes_ns)
        {
            lifetimes_ns = new double[photonHandling.TimeTracesCount];

            long startTime_ticks, stopTime_ticks;
            var histogram = new List<int[]>();
            for (int t = 0; t < photonHandling.TimeTracesCount; t++)
            {
                histogram.Add(new int[photonHandling.MicrotimeHistCount]);
            }

            // Check if all data is within photonHandlingCache range or needs update
            if (start_ms < photonHandling.CacheStart_ms | start_ms + width_ms > photonHandling.CacheStop_ms)
            {
                spcDataFile.UpdatePhotonArr(photonHandling, start_ms, start_ms + width_ms);
            }

            // Converts ms to macro-time ticks via µs; example: 5 ms with a 0.05 µs time base gives
            // 100000 ticks. Both bounds are inclusive.
            startTime_ticks = (long)Math.Truncate(start_ms * 1000 / spcDataFile.MacroTimeBase_us);
            stopTime_ticks = (long)Math.Truncate((start_ms + width_ms) * 1000 / spcDataFile.MacroTimeBase_us);
            for (int i = 0; i < photonHandling.Count; i++)
            {
                if ((photonHandling.PhotonArr[i].MacroTime_ticks >= startTime_ticks) &
                    (photonHandling.PhotonArr[i].MacroTime_ticks <= stopTime_ticks))
                {
                    // A photon that matches several traces is counted in each of their histograms.
                    for (int t = 0; t < photonHandling.TimeTracesCount; t++)
                    {
                        // Add photon to the microtime histogram of its time trace
                        if (photonHandling.IsCurrentPhotonInTimeTrace(photonHandling.PhotonArr[i], t))
                        {
                            // The microtime value indexes the histogram directly, so it must lie
                            // below MicrotimeHistCount.
                            histogram[t][photonHandling.PhotonArr[i].MicroTime_ticks]++;
                        }
                    }
                }
            }

            // Calc lifetime
            for (int t = 0; t < photonHandling.TimeTracesCount; t++)
            {
                // The first moment is in histogram bins, so multiplying by the bin size gives
                // nanoseconds.
                lifetimes_ns[t] = LifetimeTools.FirstMoment(histogram[t]) * photonHandling.MicrotimeBinSize_ns;
            }
        }

        /// <summary>
        /// Computes the fcs auto or cross-correlation function curve from given photon data.
        /// </summary>
        /// <param name="start_ms">Start time in milliseconds, relative to file begin.</param>
        /// <param name="width_ms">Calculation range width in ms</param>
        /// <param name="traceNo1">Time trace number (0...n) of first measurement.</param>
        /// <param name="traceNo2">Time trace number (0...n) of second measurement.</param>
        /// <returns>A ClassFCS object containing the computed correlation curve.</returns>
        private ClassFCS CalcFcsCurve(double start_ms, double width_ms, int traceNo1, int traceNo2)
        {
            // Feeds every cached photon inside the range into a new correlator: same trace numbers
            // produce an autocorrelation, different ones a cross-correlation.
            long startTime_ticks, stopTime_ticks;

            // Check if all data is within photonHandlingCache range or needs updating
            if (start_ms < photonHandling.CacheStart_ms | start_ms + width_ms > photonHandling.CacheStop_ms)
            {
                spcDataFile.UpdatePhotonArr(photonHandling, start_ms, start_ms + width_ms);
            }

            // Calculate mean photon count per millisecond within the cached range
            var mean_pcs = photonHandling.Count /
                           ((photonHandling.CacheStop_ms - photonHandling.CacheStart_ms + 1)
                           );

            // Init structure to fill with new FCS-curve data
            var fcsCurve = new ClassFCS(project.Config.ParamFcs.PointsPerCascade,
                                        project.Config.ParamFcs.TauMinData_ms, project.Config.ParamFcs.TauMaxData_ms,
                                        spcDataFile.MacroTimeBase_us, mean_pcs);

            fcsCurve.CurveType = traceNo1 == traceNo2 ? "Auto Correlation Function" : "Cross Correlation Function";
            fcsCurve.ProjectName = System.IO.Path.GetFileName(project.Filename);
            fcsCurve.DataFileName = System.IO.Path.GetFileName(_currentFile.FileName);
            // Trace numbers are stored 1-based on the curve, and the names are looked up with the
            // index converted back to 0-based.
            fcsCurve.TimeTrace1_No = traceNo1 + 1;
            fcsCurve.TimeTrace2_No = traceNo2 + 1;
            fcsCurve.TimeTrace1_Name = project.Config.ParamTimeTraces.TimeTraceList[fcsCurve.TimeTrace1_No - 1].Name;
            fcsCurve.TimeTrace2_Name = project.Config.ParamTimeTraces.TimeTraceList[fcsCurve.TimeTrace2_No - 1].Name;
            startTime_ticks = (long)Math.Truncate(start_ms * 1000 / spcDataFile.MacroTimeBase_us);
            stopTime_ticks = (long)Math.Truncate((start_ms + width_ms) * 1000 / spcDataFile.MacroTimeBase_us);

            // Data of this band only
            if (traceNo1 == traceNo2)
            {
                // ACF calculation
                for (int i = 0; i < photonHandling.Count; i++)
                {
                    // Photons reach the correlator in array order; only those in the time range
                    // and in the chosen trace are added.
                    if ((photonHandling.PhotonArr[i].MacroTime_ticks >= startTime_ticks) &
                        (photonHandling.PhotonArr[i].MacroTime_ticks <= stopTime_ticks) &&
                        photonHandling.IsCurrentPhotonInTimeTrace(photonHandling.PhotonArr[i], traceNo1))
                    {
                        fcsCurve.AddNextPhotonACF(photonHandling.PhotonArr[i].MacroTime_ticks);
                    }
                }
            }
            else
            {
                // CCF calculation
                for (int i = 0; i < photonHandling.Count; i++)
                {
                    if ((photonHandling.PhotonArr[i].MacroTime_ticks >= startTime_ticks) &
                        (photonHandling.PhotonArr[i].MacroTime_ticks <= stopTime_ticks))
                    {
                        // A photon belonging to both traces is added to both channels.
                        if (photonHandling.IsCurrentPhotonInTimeTrace(photonHandling.PhotonArr[i], traceNo1))
                        {
                            fcsCurve.AddNextPhotonCh1(photonHandling.PhotonArr[i].MacroTime_ticks);
                        }

                        if (photonHandling.IsCurrentPhotonInTimeTrace(photonHandling.PhotonArr[i], traceNo2))
                        {
                            fcsCurve.AddNextPhotonCh2(photonHandling.PhotonArr[i].MacroTime_ticks);
                        }
                    }
                }
            }
            // Called once all photons have been added, after the last AddNextPhoton call.
            fcsCurve.StopCalcDuration();
            return fcsCurve;
        }

        /// <summary>
        /// Handles auto correlation function curve calculation and updates the respective project data.
        /// </summary>
        private void GetProjectProperty_ACF(double start_ms, double width_ms,
                                            ref string[] fitParamNames, ref double[] fitParamValues, out string funcName)
        {
            // CALCULATION starts
            this.FCS = CalcFcsCurve(start_ms, width_ms, project.Config.ParamFcs.AcfTimeTrace,
                                    project.Config.ParamFcs.AcfTimeTrace);
            
            ICollectionView myCollectionView = CollectionViewSource.GetDefaultView(rcbFitFuncList.ItemsSource);
            FitFunc fitFunc = (FitFunc) myCollectionView.CurrentItem;

            // The fit model actually used comes from SelectedFitFunc.
            fitFunc = SelectedFitFunc;

            // When no fitter can be set up, funcName stays empty and the ref arrays keep whatever
            // the caller passed in.
            fitFuncWithData = InitFitFcs(this.FCS, fitFunc);

            funcName = string.Empty;

            if (fitFuncWithData != null)
            {
                // After fitting, parameter names and values are copied into new arrays in the
                // fitter's list order.
                FitFcs(fitFuncWithData);

                funcName = fitFuncWithData.FitModel.Name;
                fitParamNames = new string[fitFuncWithData.FitParamList.Count];
                fitParamValues = new double[fitFuncWithData.FitParamList.Count];
                for (int i = 0; i < fitFuncWithData.FitParamList.Count; i++)
                {
                    fitParamNames[i] = fitFuncWithData.FitParamList[i].Name;
                    fitParamValues[i] = fitFuncWithData.FitParamList[i].Value;
                }
            }
        }

        /// <summary>
        /// Handles cross correlation function curve calculation and updates the respective project data.
        /// </summary>
        private void GetProjectProperty_CCF(double start_ms, double width_ms,
                                            ref string[] fitParamNames, ref double[] fitParamValues, out string funcName)
        {
            {
                // CALCULATION starts
                this.FCS = CalcFcsCurve(start_ms, width_ms, project.Config.ParamFcs.CcfTimeTrace1,
                                        project.Config.ParamFcs.CcfTimeTrace2);
                // FIT RUN
                ICollectionView myCollectionView = CollectionViewSource.GetDefaultView(rcbFitFuncList.ItemsSource);
                // The CCF fit uses the current item of the fit-function list's default collection
                // view.
                FitFunc fitFunc = (FitFunc) myCollectionView.CurrentItem;

                // As for ACF, a null fitter leaves funcName empty and the ref arrays unchanged.
                fitFuncWithData = InitFitFcs(this.FCS, fitFunc);

                funcName = string.Empty;
                if (fitFuncWithData != null)
                {
                    // The fit runs before the names and values are copied, so the returned values
                    // are the fitted ones.
                    FitFcs(fitFuncWithData);
                    funcName = fitFuncWithData.FitModel.Name;
                    fitParamNames = new string[fitFuncWithData.FitParamList.Count];
                    fitParamValues = new double[fitFuncWithData.FitParamList.Count];
                    for (int i = 0; i < fitFuncWithData.FitParamList.Count; i++)
                    {
                        fitParamNames[i] = fitFuncWithData.FitParamList[i].Name;
                        fitParamValues[i] = fitFuncWithData.FitParamList[i].Value;
                    }
                }
            }
        }

        #endregion

        #endregion

    }
}

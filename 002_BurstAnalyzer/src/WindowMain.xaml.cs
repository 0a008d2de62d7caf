/*
 * Draws the window's charts from photon data. UpdateChartMain reloads the photon array for the
 * current time window and bins it into time traces for the main chart. It then refreshes the
 * auxiliary and microtime-histogram charts, which read the same photonHandling state, so the
 * reload has to come first. The auxiliary chart shows one of two things: a correlation curve (ACF
 * or CCF), built by feeding photons into a ClassFCS object and fitting it, or a user-defined
 * function evaluated bin by bin over the time traces. For correlations, the control that triggered
 * the update decides which photons count. Graphs are tracked in per-chart lists, so each redraw
 * removes the old graphs from the plotter before adding new ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using System.Windows.Media;
using System.Windows.Controls.Ribbon;
using System.Windows.Media.Effects;
using Burst_Analyzer.Configuration;
using CalvaTo;
using Burst_Analyzer.DataFileHandling;
using Burst_Analyzer.Project;
using Burst_Analyzer.FCS;
using Burst_Analyzer.CurveFit;

namespace Burst_Analyzer
{
	public partial class WindowMain : RibbonWindow
    {
        #region ChartAuxMethods
        //Eigene Methode zum Skalieren der Y-Achse.
        private void ChartAuxiliary_ScaleY(double? ymin, double? ymax)
        {
            // Keeps the current visible X range and width and replaces only the vertical extent,
            // adding a 5% margin below ymin and above ymax.
            Rect rect = new Rect();
            // A null ymin falls back to 0 and a null ymax falls back to 1, so an auxiliary
            // function with neither limit fixed is shown over 0..1.
            Point lowerPoint = new Point(0, ymin ?? 0),
                      upperPoint = new Point(0, ymax ?? 1);

            rect = chartPlotterAuxiliary.Viewport.Visible;

            // The data values are converted through the viewport transform, so the rectangle is
            // set in the same coordinates the viewport uses.
            lowerPoint = lowerPoint.DataToViewport(chartPlotterAuxiliary.Viewport.Transform); upperPoint = upperPoint.DataToViewport(chartPlotterAuxiliary.Viewport.Transform);
            // Starts 5% of the span below ymin and spans 110% of it; with an identity transform
            // and limits 0 and 1 this gives Y = -0.05 and Height = 1.1, ending at 1.05.
            rect.Y = lowerPoint.Y - (upperPoint.Y - lowerPoint.Y)*0.05;
            rect.Height = (upperPoint.Y - lowerPoint.Y)*1.1;

            chartPlotterAuxiliary.Viewport.Visible = rect;
            return;
        }
        #endregion

        #region InitChartMethods
        /// <summary>
        /// Full refresh after the time window changes: reload photons, redraw traces, rescale Y,
        /// then rebuild the auxiliary and histogram charts.
        /// </summary>
        private void UpdateChartMain()
        {
            // The main chart's X range is given the window bounds before any data is loaded.
            SetChartX1X2(chartPlotterMain, startTime_ms, stopTime_ms);

            // The wait cursor is set here and the previous cursor is restored at the end, even
            // though UpdateChartAuxiliary clears the cursor part way through.
            Cursor previousCursor = Cursor;
            Cursor = System.Windows.Input.Cursors.Wait;

            // With no file or a file in error, photonHandling is set to null, so ShowPhotonArr
            // clears the main chart and the histogram is only cleared.
            if (spcDataFile == null)
            { photonHandling = null; }
            else if (spcDataFile.HasError)
            { photonHandling = null; }
            else { spcDataFile.UpdatePhotonArr(photonHandling, startTime_ms, stopTime_ms); }
        
            // Must follow the photon reload, because binning and plotting read the freshly filled
            // photonHandling.
            ShowPhotonArr();

            ChartMain_AutoScaleY();
            UpdateChartAuxiliary(null);
            UpdateChartHistogram();
            Cursor = previousCursor;
        }

        /// <summary>
        /// Tick values are exponents of ten. Ticks from -3 to 3 are written out in full, so 2 gives
        /// "100" and -2 gives "0.01". Ticks outside that range use strformat; for example, 5 with
        /// "1E{0}" gives "1E5".
        /// </summary>
        private string ChartLabelLog10(Microsoft.Research.DynamicDataDisplay.Charts.Axes.LabelTickInfo<double> tickInfo, string strformat)
        {
            if (tickInfo.Tick > 3 | tickInfo.Tick < -3)
            { return string.Format(CultureInfo.InvariantCulture, strformat, tickInfo.Tick); }
            return Math.Pow(10, tickInfo.Tick).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The sender chooses which photons feed a correlation: the whole file, only photons
        /// outside the bursts, only photons inside them, or the cached window when called from the
        /// chart-type combo or with auto-update enabled.
        /// </summary>
        private void UpdateChartAuxiliary(Object sender)
        {
            bool fitNeeded = false;
            Cursor = System.Windows.Input.Cursors.Wait;
            // When the auxiliary chart is synchronized with the main chart but not yet registered
            // with cam, it is added and cam is rebuilt for the current file; the axis then shows
            // plain numbers.
            if (ChartAuxiliary.SynchedWithMainChart & !cam.ContainsChart(chartPlotterAuxiliary.Viewport.Plotter))
            {
                cam.AddChart(chartPlotterAuxiliary.Viewport.Plotter);
                cam.Rebuild(_currentFile);

                Microsoft.Research.DynamicDataDisplay.Charts.HorizontalAxis hz = chartPlotterAuxiliary.HorizontalAxis as Microsoft.Research.DynamicDataDisplay.Charts.HorizontalAxis;
                hz.LabelProvider.SetCustomFormatter(x => x.Tick.ToString(CultureInfo.InvariantCulture));
            }

            // The reverse case unregisters the chart and switches the horizontal labels to powers
            // of ten through ChartLabelLog10.
            if (!ChartAuxiliary.SynchedWithMainChart & cam.ContainsChart(chartPlotterAuxiliary.Viewport.Plotter))
            {
                cam.RemoveChart(chartPlotterAuxiliary.Viewport.Plotter);
                cam.Rebuild(_currentFile);

                Microsoft.Research.DynamicDataDisplay.Charts.HorizontalAxis hz = chartPlotterAuxiliary.HorizontalAxis as Microsoft.Research.DynamicDataDisplay.Charts.HorizontalAxis;
                hz.LabelProvider.SetCustomFormatter(x => ChartLabelLog10(x, "1E{0}"));
            }

            // Stays true only when there is no usable data file, in which case the auxiliary chart
            // is cleared at the end.
            bool needClear = true;
            if (spcDataFile != null && !spcDataFile.HasError)
            {
                // The fit function used is whichever item is current in the default collection
                // view of the fit-function list.
                System.ComponentModel.ICollectionView cv = System.Windows.Data.CollectionViewSource.GetDefaultView(rcbFitFuncList.ItemsSource);
                FitFunc currentFitFunc = (FitFunc)cv.CurrentItem;

                // Photons per millisecond of the cached span. For example, 5000 photons cached
                // from 0 to 999 ms gives 5000 / 1000 = 5. The +1 keeps the divisor at least 1 when
                // start equals stop.
                Double currPhotCount = photonHandling.Count / (photonHandling.CacheStop_ms - photonHandling.CacheStart_ms + 1);
                
                // Once the file is valid the chart is not cleared, even if the selected mode then
                // draws nothing.
                needClear = false;
                switch (ChartAuxiliary.Mode)
                {
                    case ChartAuxModes.ACF:
                    case ChartAuxModes.CCF:
                        #region ACF_and_CCF

                        // Correlations are computed only while specialChartsLocked is set;
                        // otherwise the chart is left as it was.
                        if (!specialChartsLocked) break;
                        
                        Photon Ph = new Photon();
                        // The file stream is rewound so the GetNextPhoton loops below read from
                        // the first photon.
                        spcDataFile.ResetPhotonStream();

                        List<ProjectRangeViewModel> Ranges = new List<ProjectRangeViewModel>();
                        // Burst ranges are collected only for the two burst-based buttons. Both
                        // loops walk the ranges in list order while photon times rise, so the
                        // bursts are expected in ascending order of start.
                        if (sender == rbFcsFileExcludeBursts | sender == rbFcsFileIncludeBursts)
                        {
                            if (_currentFile.Items != null)
                            { Ranges.AddRange(_currentFile.Items.Where(
                                t => t is ProjectBurstViewModel).Cast<ProjectRangeViewModel>()); }
                        }

                        if (sender == rbFcsFileExcludeBursts)
                        {
                            fitNeeded = true;
                            // RangeCt starts at -1 and the bounds start at 0, so the first photon
                            // after tick 0 moves the loop onto the first burst.
                            int RangeCt = -1;
                            long RangeStartMt = 0, RangeStopMt = 0, NonRangeTimeTotal = 0;
                            chartPlotterAuxiliary_Header.Content = "FCS outside Bursts";

                            FCS = new ClassFCS(project.Config.ParamFcs.PointsPerCascade,
                                                project.Config.ParamFcs.TauMinData_ms,
                                                project.Config.ParamFcs.TauMaxData_ms,
                                                spcDataFile.MacroTimeBase_us,
                                                currPhotCount);

                            while (spcDataFile.GetNextPhoton(ref Ph))
                            {
                                // When a photon passes the current burst's stop, the loop moves to
                                // the next burst and adds the finished burst's length to
                                // NonRangeTimeTotal, which despite its name accumulates removed
                                // burst time.
                                if (RangeCt < Ranges.Count && Ph.MacroTime_ticks > RangeStopMt)
                                {
                                    //vorheriges Intervall (und NonRange…) abgeschlossen
                                    RangeCt++;
                                    NonRangeTimeTotal += RangeStopMt - RangeStartMt;
                                    if (RangeCt < Ranges.Count)
                                    {
                                        // Start and Width go through the same ms-to-tick
                                        // conversion used for startTime_ms below, truncated toward
                                        // zero.
                                        RangeStartMt = (long)Math.Truncate(Ranges[RangeCt].Start * 1e3 / spcDataFile.MacroTimeBase_us);
                                        RangeStopMt = RangeStartMt + (long)Math.Truncate(Ranges[RangeCt].Width * 1e3 / spcDataFile.MacroTimeBase_us);
                                    }
                                }
                                
                                // Keeps photons before the next burst or after the last one and
                                // shifts them left by the burst time removed so far. With bursts
                                // at ticks 100–150 and 300–320, a photon at 200 is recorded at 150
                                // and one at 400 at 330.
                                if (RangeCt >= Ranges.Count || Ph.MacroTime_ticks < RangeStartMt)
                                {
                                    switch (ChartAuxiliary.Mode)
                                    {
                                        case ChartAuxModes.ACF:
                                            if (photonHandling.IsCurrentPhotonInTimeTrace(Ph, project.Config.ParamFcs.AcfTimeTrace))
                                            {
                                                FCS.AddNextPhotonACF(Ph.MacroTime_ticks - NonRangeTimeTotal);
                                            }
                                            break;
                                        default:
                                            if (photonHandling.IsCurrentPhotonInTimeTrace(Ph, project.Config.ParamFcs.CcfTimeTrace1))
                                            { FCS.AddNextPhotonCh1(Ph.MacroTime_ticks - NonRangeTimeTotal); }
                                            if (photonHandling.IsCurrentPhotonInTimeTrace(Ph, project.Config.ParamFcs.CcfTimeTrace2))
                                            { FCS.AddNextPhotonCh2(Ph.MacroTime_ticks - NonRangeTimeTotal); }
                                            break;
                                    }
                                }
                            }

                        }

                        else if (sender == rbFcsFileIncludeBursts)
                        {
                            fitNeeded = true;
                            int RangeCt = -1;
                            // OldRangeTime is the gap before the next burst, and TotalRangeTime
                            // sums those gaps so the bursts are joined end to end.
                            long RangeStartMt = 0, LastRangeStopMt = 0, OldRangeTime = 0;
                            long TotalRangeTime = 0;
                            chartPlotterAuxiliary_Header.Content = "FCS within Bursts";

                            FCS = new ClassFCS(project.Config.ParamFcs.PointsPerCascade,
                                                project.Config.ParamFcs.TauMinData_ms,
                                                project.Config.ParamFcs.TauMaxData_ms,
                                                spcDataFile.MacroTimeBase_us,
                                                currPhotCount);
                            while (spcDataFile.GetNextPhoton(ref Ph))
                            {
                                if (RangeCt < Ranges.Count && Ph.MacroTime_ticks > LastRangeStopMt)
                                {   //vorheriges Intervall (und Range…) abgeschlossen
                                    RangeCt++;
                                    if (RangeCt < Ranges.Count)
                                    {
                                        RangeStartMt = (long) Math.Truncate(Ranges[RangeCt].Start * 1e3 / spcDataFile.MacroTimeBase_us);
                                        // Clamped at zero so overlapping bursts do not add
                                        // negative gap time.
                                        OldRangeTime = Math.Max(0, RangeStartMt - LastRangeStopMt);
                                        LastRangeStopMt = RangeStartMt + (long)Math.Truncate(Ranges[RangeCt].Width * 1e3 / spcDataFile.MacroTimeBase_us);
                                        TotalRangeTime += OldRangeTime;
                                    }
                                }

                                // After the last burst nothing more can be kept, so reading stops
                                // early.
                                if (RangeCt >= Ranges.Count) break;

                                // Photons from the burst start onward are kept and shifted by the
                                // summed gaps. With bursts at 100–150 and 300–320, a photon at 120
                                // maps to 20 and one at 310 maps to 60.
                                if (Ph.MacroTime_ticks >= RangeStartMt)
                                {
                                    switch (ChartAuxiliary.Mode)
                                    {
                                        case ChartAuxModes.ACF:
                                            if (photonHandling.IsCurrentPhotonInTimeTrace(Ph, project.Config.ParamFcs.AcfTimeTrace))
                                            { FCS.AddNextPhotonACF(Ph.MacroTime_ticks - TotalRangeTime); }
                                            break;
                                        default:
                                            if (photonHandling.IsCurrentPhotonInTimeTrace(Ph, project.Config.ParamFcs.CcfTimeTrace1))
                                            { FCS.AddNextPhotonCh1(Ph.MacroTime_ticks - TotalRangeTime); }
                                            if (photonHandling.IsCurrentPhotonInTimeTrace(Ph, project.Config.ParamFcs.CcfTimeTrace2))
                                            { FCS.AddNextPhotonCh2(Ph.MacroTime_ticks - TotalRangeTime); }
                                            break;
                                    }
                                }
                            }
                        }

                        else if (sender == rbFcsFile)
                        {
                            // The whole file is correlated with no time shift; only the time-trace
                            // filter decides which photons are added.
                            fitNeeded = true;
                            chartPlotterAuxiliary_Header.Content = "FCS over current File";

                            FCS = new ClassFCS(project.Config.ParamFcs.PointsPerCascade,
                                                project.Config.ParamFcs.TauMinData_ms,
                                                project.Config.ParamFcs.TauMaxData_ms,
                                                spcDataFile.MacroTimeBase_us,
                                                currPhotCount);

                            switch (ChartAuxiliary.Mode)
                            {
                                case ChartAuxModes.ACF:
                                    while (spcDataFile.GetNextPhoton(ref Ph))
                                    {
                                        if (photonHandling.IsCurrentPhotonInTimeTrace(Ph, project.Config.ParamFcs.AcfTimeTrace))
                                        { FCS.AddNextPhotonACF(Ph.MacroTime_ticks); }
                                    }
                                    break;
                                default:
                                    while (spcDataFile.GetNextPhoton(ref Ph))
                                    {
                                        if (photonHandling.IsCurrentPhotonInTimeTrace(Ph, project.Config.ParamFcs.CcfTimeTrace1))
                                        { FCS.AddNextPhotonCh1(Ph.MacroTime_ticks); }
                                        if (photonHandling.IsCurrentPhotonInTimeTrace(Ph, project.Config.ParamFcs.CcfTimeTrace2))
                                        { FCS.AddNextPhotonCh2(Ph.MacroTime_ticks); }
                                    }
                                    break;
                            }
                        }
                        else if (project.Config.ParamFcs.AutoUpdateChart |
                            sender == cbAuxChartType)
                        {
                            // This branch uses the photons already cached in photonHandling rather
                            // than re-reading the file.
                            fitNeeded = true;
                            FCS = new ClassFCS(project.Config.ParamFcs.PointsPerCascade,
                                                project.Config.ParamFcs.TauMinData_ms,
                                                project.Config.ParamFcs.TauMaxData_ms,
                                                spcDataFile.MacroTimeBase_us,
                                                currPhotCount);

                            chartPlotterAuxiliary_Header.Content = string.Format("{0} of Range {1:F1} ms to {2:F1} ms", ChartAuxiliary.TitleY, startTime_ms, stopTime_ms);
                            // The window bounds in ms become macro-time ticks. For example, 10 ms
                            // with a 0.1 µs tick is 100000 ticks; both bounds are inclusive in the
                            // checks below.
                            long StartMt = (long) Math.Truncate(startTime_ms * 1e3 / spcDataFile.MacroTimeBase_us);
                            long StopMt = (long) Math.Truncate(stopTime_ms * 1e3 / spcDataFile.MacroTimeBase_us);

                            for (int PhCt = 0; PhCt < photonHandling.Count; PhCt++)
                            {
                                switch (ChartAuxiliary.Mode)
                                {
                                    case ChartAuxModes.ACF:
                                        if (photonHandling.PhotonArr[PhCt].MacroTime_ticks >= StartMt
                                            & photonHandling.PhotonArr[PhCt].MacroTime_ticks <= StopMt)
                                        {
                                            if (photonHandling.IsCurrentPhotonInTimeTrace(photonHandling.PhotonArr[PhCt], project.Config.ParamFcs.AcfTimeTrace))
                                            { FCS.AddNextPhotonACF(photonHandling.PhotonArr[PhCt].MacroTime_ticks); }
                                        }
                                        break;
                                    default:
                                        if (photonHandling.PhotonArr[PhCt].MacroTime_ticks >= StartMt
                                            & photonHandling.PhotonArr[PhCt].MacroTime_ticks <= StopMt)
                                        {
                                            if (photonHandling.IsCurrentPhotonInTimeTrace(photonHandling.PhotonArr[PhCt], project.Config.ParamFcs.CcfTimeTrace1))
                                            { FCS.AddNextPhotonCh1(photonHandling.PhotonArr[PhCt].MacroTime_ticks); }
                                            if (photonHandling.IsCurrentPhotonInTimeTrace(photonHandling.PhotonArr[PhCt], project.Config.ParamFcs.CcfTimeTrace2))
                                            { FCS.AddNextPhotonCh2(photonHandling.PhotonArr[PhCt].MacroTime_ticks); }
                                        }
                                        break;
                                }
                            }
                        }
                        #endregion
                        // If no branch built a correlation, labels and plots are left untouched.
                        if (!fitNeeded) break;
                        #region ACF_and_CCF_FCS_INIT
                        chartPlotterAuxiliary_TitleX.Content = ChartAuxiliary.TitleX;
                        chartPlotterAuxiliary_TitleY.Content = ChartAuxiliary.TitleY;

                        switch (ChartAuxiliary.Mode)
                        {
                            case ChartAuxModes.ACF:
                                FCS.CurveType = "Auto Correlation Function";
                                // Trace numbers are stored 1-based while the configuration indices
                                // are 0-based, hence the +1 here and the -1 when the names are
                                // looked up. For ACF both numbers are the same trace.
                                FCS.TimeTrace1_No = project.Config.ParamFcs.AcfTimeTrace+1;
                                FCS.TimeTrace2_No = FCS.TimeTrace1_No;
                                break;
                            default:
                                FCS.CurveType = "Cross Correlation Function";
                                FCS.TimeTrace1_No = project.Config.ParamFcs.CcfTimeTrace1+1;
                                FCS.TimeTrace2_No = project.Config.ParamFcs.CcfTimeTrace2+1;
                                break;
                        }
                        FCS.TimeTrace1_Name = project.Config.ParamTimeTraces.TimeTraceList[FCS.TimeTrace1_No-1].Name;
                        FCS.TimeTrace2_Name = project.Config.ParamTimeTraces.TimeTraceList[FCS.TimeTrace2_No-1].Name;
                        FCS.ProjectName = Path.GetFileName(project.Filename);
                        FCS.DataFileName = Path.GetFileName(_currentFile.FileName);
                        
                        ShowFcs(FCS);
                        // InitFitFcs may return null, in which case only the measured curve is
                        // shown, without a fit.
                        fitFuncWithData = InitFitFcs(FCS, currentFitFunc);
                        if (fitFuncWithData != null)
                        {
                            FitFcs(fitFuncWithData);
                            ShowFcsFit(fitFuncWithData);
                        }
                        // Rescales the view to the new correlation curves.
                        chartPlotterAuxiliary.FitToView();
                        #endregion
                        break;
                        
                    case ChartAuxModes.AuxiliaryFunction:
                        #region AuxFUnc
                        // Auxiliary functions share the main chart's time window.
                        SetChartX1X2(chartPlotterAuxiliary, startTime_ms, stopTime_ms);
                        ShowAuxiliaryFunction();

                        // Combo entries from index 2 onward map to AuxFuncList.Items[index - 2];
                        // for example, index 3 is the second defined function.
                        if (cbAuxChartType.SelectedIndex >= 2) //erst ab 2 geht es los mit den custom auxiliary functions
                        {
                            AuxiliaryFunctionDef auxdef = project.Config.AuxFuncList.Items[cbAuxChartType.SelectedIndex - 2];

                            double? ymin = null;
                            double? ymax = null;
                            // Only fixed limits are passed on; an unfixed limit stays null and
                            // becomes 0 or 1 in ChartAuxiliary_ScaleY.
                            if (auxdef.YminFixed) { ymin = auxdef.YminValue; }
                            if (auxdef.YmaxFixed) { ymax = auxdef.YmaxValue; }

                            ChartAuxiliary_ScaleY(ymin, ymax);
                            chartPlotterAuxiliary_TitleX.Content = ChartAuxiliary.TitleX;
                            chartPlotterAuxiliary_TitleY.Content = auxdef.Name;
                            chartPlotterAuxiliary_Header.Content = auxdef.Name + " [" +
                                auxdef.FunctionString + "]";
                        }
                        else
                        {
                            // The built-in entries always use the 0..1 range.
                            ChartAuxiliary_ScaleY(0, 1.0);
                            chartPlotterAuxiliary_TitleX.Content = ChartAuxiliary.TitleX;
                            chartPlotterAuxiliary_TitleY.Content = ChartAuxiliary.TitleY;
                            chartPlotterAuxiliary_Header.Content = "Auxiliary Function";
                        }
                        #endregion
                        break;
                }
            }
            // Removes any stale auxiliary graphs when there was no valid file.
            if (needClear) ClearChartAuxiliary();

            // Removes the locally set wait cursor, so the window falls back to its inherited or
            // styled cursor instead of the one saved in UpdateChartMain.
            ClearValue(FrameworkElement.CursorProperty);
        }

        private void ClearChartAuxiliary()
        {
            //für LineGraphPlus kein simples .Clear() verfügbar ist (warum auch immer), so dass das Entfernen
            // der Plots jetzt mit einem foreach erfolgt….
            foreach (LineGraphPlus liG in lineGraphAuxiliary)
            { chartPlotterAuxiliary.Viewport.Plotter.Children.Remove(liG); }
            // Emptying the list keeps it in step with the plotter, so later removals do not target
            // graphs already taken off.
            lineGraphAuxiliary.Clear();
        }

        private void UpdateChartHistogram()
        {
            ShowMicrotimeHistogram();
        }
        #endregion

        #region HistogramPlot

        #region Plot PhotonArr
        /// <summary>
        /// PrepaireBinStream has to run before ProcessBinStream, since it receives the bin width,
        /// trace definitions and noise correction the processing uses.
        /// </summary>
        private void ShowPhotonArr()
        {
            if (photonHandling != null)
            {
                photonHandling.PrepaireBinStream(
                    project.Config.TimeBin_us, project.Config.ParamTimeTraces, project.Config.ParamNoiseCorrection);

                photonHandling.ProcessBinStream();

                // One X source is shared by all traces and maps bin index to milliseconds; for
                // example, bin 4 with 0.5 ms bins is plotted at 2 ms.
                EnumerableDataSource<int> hds = new EnumerableDataSource<int>(photonHandling.TimeTraceX);
                hds.SetXMapping(x => photonHandling.TimeBin_ms * x);

                // Old graphs are removed first so repeated updates do not stack duplicate lines.
                foreach (LineGraph lg in lineGraphMain)
                {
                    chartPlotterMain.Viewport.Plotter.Children.Remove(lg); //clear before update!
                }
                lineGraphMain.Clear();

                // TimeTraceList is indexed by traceN, so the configuration needs at least
                // TimeTracesCount entries for the colors and bindings.
                for (int traceN = 0; traceN < photonHandling.TimeTracesCount; traceN++)
                {
                    EnumerableDataSource<double> yds = new EnumerableDataSource<double>(photonHandling.TimeTracesY[traceN]);
                    yds.SetYMapping(y => y);
                    CompositeDataSource cds = new CompositeDataSource(hds, yds);

                    LineGraph liG = chartPlotterMain.AddLineGraph(cds, 
                        project.Config.ParamTimeTraces.TimeTraceList[traceN].TraceColor);
                    lineGraphMain.Add(liG);

                    // Binds the line's visibility to the trace's Visible flag; false maps to
                    // Collapsed through BooleanToVisibilityConverter.
                    Binding newBinding = new Binding("Visible");
                    newBinding.Source = project.Config.ParamTimeTraces.TimeTraceList[traceN];
                    newBinding.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();
                    liG.SetBinding(LineGraphPlus.VisibilityProperty, newBinding);
                }

                sbiPhotons.Content = photonHandling.Count.ToString() + " Photons";
            }
            else
            { 
                ClearChartMain();
            }
        }

        /// <summary>
        /// Removes all main-chart lines and sets the status text to show that no data is loaded.
        /// </summary>
        private void ClearChartMain()
        {
            foreach (LineGraph liG in lineGraphMain)
            { chartPlotterMain.Viewport.Plotter.Children.Remove(liG); }
            lineGraphMain.Clear();

            sbiPhotons.Content = "No data available";
        }

        private void ShowAuxiliaryFunction()
        {
            // Only the first auxiliary bin set is sized here, to one value per time bin; its
            // values are filled in by the loop below.
            TimeTraceBin bin = timeTracesAuxY[0];
            bin.bins = new double[photonHandling.TimeTraceX.Length]; //dummy creation, will be filled with correct inf. later
            // Each parameter name's second character is read as a digit and shifted to a 0-based
            // trace index, so a name like "x2" reads trace 1. Only single-digit trace numbers can
            // be expressed this way.
            int[] ParamArrayOrder = new int[AuxFunc1.GetParamNames.Length];

            for (int i = 0; i < AuxFunc1.GetParamNames.Length; i++)
            {   ParamArrayOrder[i] = Convert.ToInt16(AuxFunc1.GetParamNames[i].Substring(1, 1)) - 1;    }
            object[] paramValues = new object[ParamArrayOrder.Length];

            AuxiliaryFunctionDef auxdef = project.Config.AuxFuncList.Items[cbAuxChartType.SelectedIndex-2];

            for (int i = 0; i < timeTracesAuxY.Count; i++)  //eine Schleife, weil zur Zeit maximal ein Datensatz
            {
                TimeTraceBin b = timeTracesAuxY[i];
                for (int j = 0; j < b.Count; j++)
                {
                    // For bin j, each parameter takes its trace's value in that same bin, and the
                    // user function is evaluated on that set.
                    for (int p = 0; p < ParamArrayOrder.Length; p++)
                    { paramValues[p] = photonHandling.TimeTracesY[ParamArrayOrder[p]][j]; }

                    b.bins[j] = AuxFunc1.CalcUserFunc(paramValues);
                }
            }

            // Previous auxiliary lines are removed before the recomputed ones are plotted.
            foreach (LineGraphPlus liG in lineGraphAuxiliary)
            { chartPlotterAuxiliary.Viewport.Plotter.Children.Remove(liG); }
            lineGraphAuxiliary.Clear();

            // X
            EnumerableDataSource<int> xds = new EnumerableDataSource<int>(photonHandling.TimeTraceX);
            // Same bin-to-millisecond mapping as the main chart, so both charts line up in time.
            xds.SetXMapping(x => photonHandling.TimeBin_ms * x);

            // And plot…

            for (int i = 0; i < timeTracesAuxY.Count; i++)
            {
                EnumerableDataSource<double> yds = new EnumerableDataSource<double>(timeTracesAuxY[i].bins);
                yds.SetYMapping(y => y);
                CompositeDataSource cds = new CompositeDataSource(xds, yds);

                // Every auxiliary-function line is drawn in the fixed color RGB 0,127,255.
                lineGraphAuxiliary.Add(chartPlotterAuxiliary.AddLineGraphPlus(cds, System.Windows.Media.Color.FromRgb(0, 127, 255)));
            }
        }
        #endregion


        #region MicrotimeHistogram
        private void ClearMicrotimeHistogram()
        {
            foreach (LineGraph liG in lineGraphHistogram)
            { chartPlotterHistogram.Viewport.Plotter.Children.Remove(liG); }
            lineGraphHistogram.Clear();
        }

        private void ShowMicrotimeHistogram()
        {
            // Clearing first means a null photonHandling leaves an empty histogram, while repeated
            // calls never stack lines.
            ClearMicrotimeHistogram(); 
            if (photonHandling != null)
            {
                //x-axis bins
                double[] xaxis = new double[photonHandling.MicrotimeHistCount];
                // Bin i is placed at i × MicrotimeBinSize_ns; for example, bin 20 with 0.05 ns
                // bins sits at 1 ns.
                for (int i = 0; i < xaxis.Length; i++) xaxis[i] = i * photonHandling.MicrotimeBinSize_ns;
                EnumerableDataSource<double> bds = new EnumerableDataSource<double>(xaxis);
                bds.SetXMapping(x => x);
                // Y axis
                for (int traceN = 0; traceN < photonHandling.TimeTracesCount; traceN++)
                {
                    // Y values 
                    EnumerableDataSource<int> hds = new EnumerableDataSource<int>(photonHandling.MicrotimeHist(traceN));
                    hds.SetYMapping(y => y);
                    CompositeDataSource cds = new CompositeDataSource(bds, hds);

                    // Ok, Here we are the link time trace color ↔ channel histogram
                    Binding b = new Binding("Visible");
                    // The same Visible flag that controls a trace on the main chart also shows or
                    // hides its histogram.
                    b.Source = project.Config.ParamTimeTraces.TimeTraceList[traceN]; //das ist der traceN-te Kanal
                    b.Converter = new System.Windows.Controls.BooleanToVisibilityConverter();
                    LineGraph hist = chartPlotterHistogram.AddLineGraph(cds, project.Config.ParamTimeTraces.TimeTraceList[traceN].TraceColor);
                    hist.SetBinding(LineGraphPlus.VisibilityProperty, b);

                    lineGraphHistogram.Add(hist);
                }

                // The lifetime list is pointed at the current photonHandling's lifetimes; without
                // data this source is left as it was.
                CollectionViewSource cvs = (CollectionViewSource)spHistogram.FindResource("cvsLifetime");
                cvs.Source = photonHandling.Lifetimes.Items;
            }
        }
        #endregion

        #region overviewPlot
        /// <summary>
        /// Removes the overview chart's lines and empties their tracking list.
        /// </summary>
        private void ClearChartIdx()
        {
            foreach (LineGraph liG in lineGraphIdx)
            { chartPlotterOverview.Viewport.Plotter.Children.Remove(liG); }
            lineGraphIdx.Clear();
        }
        #endregion


		#endregion
    }
}

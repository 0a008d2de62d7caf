/*
 * Shows photon-data index curves and an FCS correlation curve with its fitted model on the charts,
 * fits that curve, and handles mouse gestures on the charts. ShowFcs draws the measured curve,
 * InitFitFcs copies its arrays into a FitFuncWithData, and FitFcs (alglib lsfit) or FitFcsLM
 * (alglib minlm) moves the free parameters into the model and fills FitY, which ShowFcsFit draws
 * as a second auxiliary graph. The fits drive the model through the static callbacks function_fvec
 * and function_fvec_lm. Model parameter 0 is the x value, and parameters 1..n follow FitParamList
 * order. The mouse handlers share startTime_ms, stopTime_ms, mouseTime_ms, _mouseDown and
 * overviewResizeMode for the overview window, and chartXPosBin and the marker bins for the main
 * charts.
 */
using CalvaTo;
using Burst_Analyzer.Configuration;
using Burst_Analyzer.FCS;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Burst_Analyzer.Project;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.DataSources;
namespace Burst_Analyzer
{
    public partial class WindowMain : System.Windows.Controls.Ribbon.RibbonWindow
    {
        #region FcsChart

        #region Idx-Charts
        /// <summary>
        /// Redraws every index chart of the loaded file on the overview plotter and keeps the
        /// graphs in lineGraphIdx so ClearChartIdx can remove them. The old graphs are cleared
        /// first, so a missing file or one with an error leaves the overview empty.
        /// </summary>
        private void ShowIdxArr()
        {
          ClearChartIdx();
          if (spcDataFile == null) return;
          if (spcDataFile.HasError) return;
          for (int i = 0; i < spcDataFile.indexCharts.Count; i++)
          {
            EnumerableDataSource<double> ds1 = new EnumerableDataSource<double>(spcDataFile.indexCharts[i].IdxFileX);
            EnumerableDataSource<double> ds2 = new EnumerableDataSource<double>(spcDataFile.indexCharts[i].IdxFileY);
            ds1.SetXMapping(x => x);
            ds2.SetYMapping(y => y);
            CompositeDataSource compositeDataSource = new CompositeDataSource(ds1, ds2);
            // Each index chart becomes its own line, pairing IdxFileX with IdxFileY point by
            // point.
            lineGraphIdx.Add(chartPlotterOverview.AddLineGraph(compositeDataSource, Color.FromRgb(0, 127, 255), 1));
          }  
        }

        /// <summary>
        /// Removes every graph from the auxiliary plotter and empties the list, so the next graph
        /// added to the list is at index 0 again.
        /// </summary>
        private void ClearChartFcs()
        {
            foreach (var item in lineGraphAuxiliary)
            {
                chartPlotterAuxiliary.Children.Remove(item);
            }
            lineGraphAuxiliary.Clear();
        }

        #endregion
        /// <summary>
        /// Draws the measured FCS curve against log x on the auxiliary plotter and replaces
        /// everything shown there. Afterwards the list holds only this graph at index 0, which is
        /// where ShowFcsFit expects it.
        /// </summary>
        private void ShowFcs(ClassFCS fcs)
        {
            if (fcs == null) return;
            // The calculation timer is stopped before the curve arrays are read.
            fcs.StopCalcDuration();
            EnumerableDataSource<double> ds1 = new EnumerableDataSource<double>(fcs.CurveLogX());
            EnumerableDataSource<double> ds2 = new EnumerableDataSource<double>(fcs.CurveY());
            ds1.SetXMapping(x => x);
            ds2.SetYMapping(y => y);
            CompositeDataSource compositeDataSource = new CompositeDataSource(ds1, ds2);
            foreach (var item in lineGraphAuxiliary)
            {
                chartPlotterAuxiliary.Children.Remove(item);
            }
            lineGraphAuxiliary.Clear();
            lineGraphAuxiliary.Add(chartPlotterAuxiliary.AddLineGraphPlus(compositeDataSource, Color.FromRgb(0, 127, 255), 1));
        }

        /// <summary>
        /// Residual callback for the alglib Levenberg-Marquardt optimizer. It writes the free
        /// values from param into the model, then fills fi with model minus data for every point.
        /// fi must have one entry per DataX point, the same count FitFcsLM passes to minlmcreatev.
        /// No weights are applied here.
        /// </summary>
        public static void function_fvec_lm(double[] param, double[] fi, object objFCS)
        {
            CurveFit.FitFuncWithData fcs = (CurveFit.FitFuncWithData)objFCS;

            // param holds only the free parameters, packed together, while model numbers skip
            // fixed ones. With three entries and the second fixed, param[0] goes to model
            // parameter 1 and param[1] to model parameter 3. Fixed parameters keep whatever value
            // the model already holds.
            int modelParamNo = 1;
            int freeParamIdx = 0;
            foreach (CurveFit.FitParam item in fcs.FitParamList)
            {
                if (!item.Fixed)
                {
                    fcs.FitModel.SetParamValue(modelParamNo, param[freeParamIdx]);
                    freeParamIdx++;
                }
                modelParamNo++;

            }

            // Model parameter 0 is the independent variable, so it is set before each Calc.
            for (int i = 0; i < fcs.DataX.Length; i++)
            {
                fcs.FitModel.SetParamValue(0, fcs.DataX[i]);
                fi[i] = fcs.FitModel.Calc() - fcs.DataY[i];
            }
        }
        /// <summary>
        /// Single-point callback for alglib lsfit. It copies the free values into the model like
        /// function_fvec_lm, then evaluates the model at x[0], the one column of the data matrix
        /// built in FitFcs.
        /// </summary>
        public static void function_fvec(double[] param, double[] x, ref double yfit, object objFCS)
        {
            CurveFit.FitFuncWithData fcs = (CurveFit.FitFuncWithData)objFCS;

            int modelParamNo = 1;
            int freeParamIdx = 0;
            foreach (CurveFit.FitParam item in fcs.FitParamList)
            {
                if (!item.Fixed)
                {
                    fcs.FitModel.SetParamValue(modelParamNo, param[freeParamIdx]);
                    freeParamIdx++;
                }
                modelParamNo++;

            }
            fcs.FitModel.SetParamValue(0, x[0]);
            yfit = fcs.FitModel.Calc();
        }

        /// <summary>
        /// Builds the fit input from an FCS curve. It returns null when either argument is null or
        /// an exception occurs; in that last case it also shows a message box. The curve arrays are
        /// read while TauMin_ms and TauMax_ms hold the fit function's X range. Afterwards the
        /// limits are set to the project's data range again.
        /// </summary>
        private CurveFit.FitFuncWithData InitFitFcs(ClassFCS fcs, CurveFit.FitFunc ff)
        {
            if (fcs == null)
            {
                return null;
            }

            if (ff == null)
            {
                return null;
            }
            try
            {
                CurveFit.FitFuncWithData fcsWithData = new CurveFit.FitFuncWithData(ff);
                // The fit range must be in place before CurveX, CurveLogX, CurveY and CurveW are
                // called below.
                fcs.TauMin_ms = ff.Xmin;
                fcs.TauMax_ms = ff.Xmax;
                fcsWithData.DataX = fcs.CurveX();
                fcsWithData.DataLogX = fcs.CurveLogX();
                fcsWithData.DataY = fcs.CurveY();
                fcsWithData.DataW = fcs.CurveW();
                // These values come from the project configuration, not from whatever the limits
                // held before this call.
                fcs.TauMin_ms = project.Config.ParamFcs.TauMinData_ms;
                fcs.TauMax_ms = project.Config.ParamFcs.TauMaxData_ms;

                return fcsWithData;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during initializing new fit function.\n" + ex.Message, "Burst Analyzer", MessageBoxButton.OK, MessageBoxImage.Hand);
                return null;
            }
        }

        /// <summary>
        /// Levenberg-Marquardt fit of the free parameters, using numerical differentiation with
        /// step 0.0001 inside the LBound/UBound box. It stops on a gradient norm below 1e-10 or
        /// after 200 iterations. With no data points it returns at once. With no free parameters
        /// the optimizer is skipped, and FitY is computed from the initial values.
        /// </summary>
        private void FitFcsLM(CurveFit.FitFuncWithData fcs)
        {
            if (fcs.DataX.Length == 0) return;

            //Count the number of paramter. Needed to set up the FitParamater Array
            int num_param = 0;
            foreach (CurveFit.FitParam item in fcs.FitParamList)
            {
                if (!item.Fixed)
                {
                    num_param++;
                }
            }

            //Init Param, LBound, and UBound. All with the same size. -- If a parameter is not fixed, it will be ommited.
            double[] param = new double[num_param];
            double[] lbound = new double[num_param];
            double[] ubound = new double[num_param];
            int index = 0;
            foreach (CurveFit.FitParam item in fcs.FitParamList)
            {
                if (!item.Fixed)
                {
                    param[index] = item.InitValue;
                    lbound[index] = item.LBound;
                    ubound[index] = item.UBound;
                    index++;
                }
            }
            // Every parameter, fixed or free, starts from InitValue in both the model and the
            // list. This is how fixed parameters get their values.
            for (int i = 0; i < fcs.FitParamList.Count; i++)
            {
                fcs.FitModel.SetParamValue((i + 1), fcs.FitParamList[i].InitValue);
                fcs.FitParamList[i].Value = fcs.FitParamList[i].InitValue;

            }
            double[] fitY = new double[fcs.DataY.Length];

            //Doing the fit!
            double epsx = 0;
            double epsf = 0;
            double epsg = 0.0000000001;
            // epsx and epsf of 0 disable those stopping tests, so only epsg and maxits end the
            // run.
            int maxits = 200;
            {
                alglib.minlmstate state;
                alglib.minlmreport rep;
                try
                {
                    if (param.Length > 0)
                    {
                        alglib.minlmcreatev(fcs.DataX.Length, param, 0.0001, out state);
                        alglib.minlmsetbc(state, lbound, ubound);
                        alglib.minlmsetcond(state, epsg, epsf, epsx, maxits);
                        alglib.minlmoptimize(state, function_fvec_lm, null, fcs);
                        // minlmresults replaces param with the optimized values. If an exception
                        // was thrown before this line, param still holds the initial values and
                        // those are written back below.
                        alglib.minlmresults(state, out param, out rep);
                    }
                }
                catch (Exception ex)
                {
                    ShowException("Error during fit", ex);
                }
            }

            //Save recent results
            index = 0;
            // index walks every list entry and freeParamIdx only the free ones, so each optimized
            // value lands on the same parameter it came from.
            int freeParamIdx = 0;
            foreach (CurveFit.FitParam item in fcs.FitParamList)
            {
                if (!item.Fixed)
                {
                    fcs.FitModel.SetParamValue((index + 1), param[freeParamIdx]);
                    fcs.FitParamList[index].Value = param[freeParamIdx];
                    freeParamIdx++;

                }
                index++;

            }

            {
                double y;
                for (int i = 0; i < fcs.DataX.Length; i++)
                {
                    fcs.FitModel.SetParamValue(0, fcs.DataX[i]);
                    y = fcs.FitModel.Calc();
                    // NaN model values are plotted as 0 so the fit curve stays drawable.
                    fitY[i] = (double.IsNaN(y)) ? 0 : y;
                }
                fcs.FitY = fitY;
            }
        }

        /// <summary>
        /// Nonlinear least-squares fit with alglib lsfit, weighted by DataW when
        /// config.CurveFitting.Weighted is set. It uses numerical differentiation with step 0.0001,
        /// bound constraints, a step tolerance of 1e-6 and config.CurveFitting.MaxIter iterations.
        /// The parameter packing, early returns and result handling match FitFcsLM. It also stores
        /// the iteration count and weighted RMS error in the configuration.
        /// </summary>
        private void FitFcs(CurveFit.FitFuncWithData fcs)
        {
            if (fcs.DataX.Length == 0) return;

            //Count the number of paramter. Needed to set up the FitParamater Array
            int num_param = 0;
            foreach (CurveFit.FitParam item in fcs.FitParamList)
            {
                if (!item.Fixed)
                {
                    num_param++;
                }
            }

            //Init Param, LBound, and UBound. All with the same size. -- If a parameter is not fixed, it will be ommited.
            double[] param = new double[num_param];
            double[] lbound = new double[num_param];
            double[] ubound = new double[num_param];
            int index = 0;
            foreach (CurveFit.FitParam item in fcs.FitParamList)
            {
                if (!item.Fixed)
                {
                    param[index] = item.InitValue;
                    lbound[index] = item.LBound;
                    ubound[index] = item.UBound;
                    index++;
                }
            }

            #region init for AlgLib
            // lsfit takes the x points as a matrix with one row per point and one column per
            // dimension; this curve has a single dimension.
            double[,] dataArr = new double[fcs.DataX.Length, 1];

            for (int i = 0; i < fcs.DataX.Length; i++)
            {
                dataArr[i, 0] = fcs.DataX[i];
            }
            #endregion

            for (int i = 0; i < fcs.FitParamList.Count; i++)
            {
                fcs.FitModel.SetParamValue((i + 1), fcs.FitParamList[i].InitValue);
                fcs.FitParamList[i].Value = fcs.FitParamList[i].InitValue;

            }
            double[] fitY = new double[fcs.DataY.Length];

            //Doing the fit!
            double epsx = 0.000001;
            int maxits = config.CurveFitting.MaxIter;
            {
                alglib.lsfitstate state;
                alglib.lsfitreport rep;
                int info;
                try
                {
                    if (param.Length > 0)
                    {
                        // The weighted variant weights each residual by the matching DataW entry.
                        if (config.CurveFitting.Weighted)
                            alglib.lsfitcreatewf(dataArr, fcs.DataY, fcs.DataW, param, 0.0001, out state);
                        else
                            alglib.lsfitcreatef(dataArr, fcs.DataY, param, 0.0001, out state);

                        alglib.lsfitsetbc(state, lbound, ubound);
                        // The 0 passed for epsf turns off the function-change stopping test.
                        alglib.lsfitsetcond(state, 0, epsx, maxits);
                        alglib.lsfitfit(state, function_fvec, null, fcs);
                        alglib.lsfitresults(state, out info, out param, out rep);

                        //Read results.
                        config.CurveFitting.Result_Iter = rep.iterationscount;
                        // These result values are updated only when a fit actually ran. With no
                        // free parameters or after an exception they keep their old values.
                        config.CurveFitting.Result_wrms =  rep.wrmserror;
                    }
                }
                catch (Exception ex)
                {
                    ShowException("Error during fit", ex);
                }
            }

            //Save recent results
            index = 0;
            // Same unpacking as in FitFcsLM: list position maps to model parameter index + 1.
            int freeParamIdx = 0;
            foreach (CurveFit.FitParam item in fcs.FitParamList)
            {
                if (!item.Fixed)
                {
                    fcs.FitModel.SetParamValue((index + 1), param[freeParamIdx]);
                    fcs.FitParamList[index].Value = param[freeParamIdx];
                    freeParamIdx++;

                }
                index++;

            }

            {
                double y;
                for (int i = 0; i < fcs.DataX.Length; i++)
                {
                    fcs.FitModel.SetParamValue(0, fcs.DataX[i]);
                    y = fcs.FitModel.Calc();
                    fitY[i] = (double.IsNaN(y)) ? 0 : y;
                }
                fcs.FitY = fitY;
            }
        }

        /// <summary>
        /// Draws the fitted curve in red over the measured curve and updates the status bar. Any
        /// graph at index 1 is removed first, so repeated fits replace the old curve instead of
        /// stacking. The red curve is added at the end of the list, which is index 1 when only the
        /// measured curve is present.
        /// </summary>
        private void ShowFcsFit(CurveFit.FitFuncWithData fcs)
        {
            if (lineGraphAuxiliary.Count > 1)
            {
                chartPlotterAuxiliary.Children.Remove(lineGraphAuxiliary[1]);
                lineGraphAuxiliary.RemoveAt(1);
            }
            // When no fit has been computed, the old fit curve is still removed and nothing else
            // changes.
            if (fcs.FitY == null) return;
            //Show the fit curve -- LogX
            EnumerableDataSource<double> ds1 = new EnumerableDataSource<double>(fcs.DataLogX);
            EnumerableDataSource<double> ds2 = new EnumerableDataSource<double>(fcs.FitY);
            ds1.SetXMapping(x => x);
            ds2.SetYMapping(y => y);
            CompositeDataSource compositeDataSource = new CompositeDataSource(ds1, ds2);
            lineGraphAuxiliary.Add(chartPlotterAuxiliary.AddLineGraphPlus(compositeDataSource, Color.FromRgb(255, 0, 0), 1));

            // Write Rate in Status Bar
            double rate = double.NaN;
            // rate is photons per second; it stays NaN when the measurement time is zero or
            // negative.
            if (FCS.TimeLength_s > 0) { 
              rate = (FCS.NumberOfPhotons1 + FCS.NumberOfPhotons2) / FCS.TimeLength_s;
            }
            // rate * 0.001 converts to counts per ms. For example, 50000 photons in 10 s give 5000
            // cts/s, shown as 5.0 cts/ms.
            sbiFcsProps.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, "FCS: <I>={0:F1} cts/ms (CPU: {1:F1} s #photons: {2} [#{3}/{4}])", rate * 0.001, FCS.CpuTime.TotalSeconds, FCS.NumberOfPhotons1 + FCS.NumberOfPhotons2, FCS.DebugMaxPhotonsPerBin, FCS.DebugCascadeWeld);
        }

        #region MouseMove+Resize for FCS-Series
        /// <summary>
        /// Starts a drag on the overview. The data-space x of the press becomes mouseTime_ms, the
        /// reference for the deltas in chartPlotterOverview_MouseMove.
        /// </summary>
        private void chartPlotterOverview_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = true;
            Point p = e.GetPosition(chartPlotterOverview.Viewport);
            Point p2 = p.ScreenToData(chartPlotterOverview.Viewport.Transform);
            mouseTime_ms = p2.X;

            // The handlers are attached to the window through Mouse, so moves and the release are
            // still seen when the pointer leaves the plotter. Removing them first keeps a repeated
            // press from registering them twice.
            Mouse.RemoveMouseUpHandler(this, chartPlotterOverview_MouseLeftButtonUp);
            Mouse.RemoveMouseMoveHandler(this, chartPlotterOverview_MouseMove);
            Mouse.AddMouseUpHandler(this, chartPlotterOverview_MouseLeftButtonUp);
            Mouse.AddMouseMoveHandler(this, chartPlotterOverview_MouseMove);
        }

        /// <summary>
        /// Ends a drag. With no grip under the pointer (mode None), a click recenters the zoom
        /// window on the click position. Every release that follows a press then sets
        /// specialChartsLocked and redraws the main chart.
        /// </summary>
        private void chartPlotterOverview_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Mouse.RemoveMouseUpHandler(this, chartPlotterOverview_MouseLeftButtonUp);
            Mouse.RemoveMouseMoveHandler(this, chartPlotterOverview_MouseMove);
            if (_mouseDown)
            {
                Point p = e.GetPosition(chartPlotterOverview.Viewport);
                Point p2 = p.ScreenToData(chartPlotterOverview.Viewport.Transform);
                double newMouseTime_ms = p2.X;
                if (overviewResizeMode == AdornerResizeMode.None)
                {
                    // The window keeps its width and its center moves to the click. For example,
                    // start 100 and stop 200 give center 150; a click at 400 shifts both by 250,
                    // to 350 and 450.
                    mouseTime_ms = (stopTime_ms + startTime_ms) / 2;
                    startTime_ms += newMouseTime_ms - mouseTime_ms;
                    stopTime_ms += newMouseTime_ms - mouseTime_ms;
                    zoomRange.Value1 = startTime_ms;
                    zoomRange.Value2 = stopTime_ms;
                }
                specialChartsLocked = true;
                UpdateChartMain();
            }
            _mouseDown = false;

        }

        /// <summary>
        /// Shows the pointer's x snapped to a time bin. While the button is down it moves or
        /// resizes the zoom window by the data-space distance since the last event. Otherwise it
        /// hit-tests the window edges to choose a resize mode and cursor.
        /// </summary>
        private void chartPlotterOverview_MouseMove(object sender, MouseEventArgs e)
        {
            Point p = e.GetPosition(chartPlotterOverview.Viewport);
            Point p2 = p.ScreenToData(chartPlotterOverview.Viewport.Transform);
            double newMouseTime_ms = p2.X;

            // Snapping example: x = 12.34 ms with a 0.5 ms bin gives round(24.68) = 25, shown as
            // 12.5 ms.
            int BinOfChart = (int)Math.Round(p2.X / project.Config.TimeBin_ms);
            sbiXpos.Content = "x: " + (BinOfChart * project.Config.TimeBin_ms).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " ms";

            if (_mouseDown)
            {

                // Left and right resizes clamp against the opposite edge, so a resize never makes
                // the window width negative.
                if (newMouseTime_ms != mouseTime_ms)
                {
                    switch (overviewResizeMode)
                    {
                        case AdornerResizeMode.Move:
                            startTime_ms += newMouseTime_ms - mouseTime_ms;
                            stopTime_ms += newMouseTime_ms - mouseTime_ms;
                            break;
                        case AdornerResizeMode.ResizeLeft:
                            startTime_ms += newMouseTime_ms - mouseTime_ms;
                            if (startTime_ms > stopTime_ms) startTime_ms = stopTime_ms;
                            break;
                        case AdornerResizeMode.ResizeRight:
                            stopTime_ms += newMouseTime_ms - mouseTime_ms;
                            if (stopTime_ms < startTime_ms) stopTime_ms = startTime_ms;
                            break;
                    }
                    // If start lies beyond stop, the two are swapped, using mouseTime_ms as the
                    // temporary; it is reset to the new pointer position right after.
                    if (startTime_ms > stopTime_ms)
                    {
                        //Mouse has been over startTime_ms
                        mouseTime_ms = stopTime_ms;
                        stopTime_ms = startTime_ms;
                        startTime_ms = mouseTime_ms;
                    }
                    zoomRange.Value1 = startTime_ms;
                    zoomRange.Value2 = stopTime_ms;
                    mouseTime_ms = newMouseTime_ms;
                }


            }
            else
            {
                // The window edges are converted to screen pixels, so the grab zones are a fixed
                // number of pixels wide whatever the zoom.
                Point p_time1 = new Point();
                Point p_time2 = new Point();

                p2.Y = 0;
            
                p2.X = startTime_ms;
                p_time1 = p2.DataToScreen(chartPlotterOverview.Viewport.Transform);
                p2.X = stopTime_ms;
                p_time2 = p2.DataToScreen(chartPlotterOverview.Viewport.Transform);

                // The later tests win. Inside the window, edges included, gives Move; up to
                // MouseCatchHalfWidth pixels left of start gives ResizeLeft; up to that many
                // pixels right of stop gives ResizeRight. The two edge zones sit outside the
                // window and do not overlap while start is not after stop.
                overviewResizeMode = AdornerResizeMode.None;
                if (p.X >= p_time1.X & p.X <= p_time2.X)
                {
                    overviewResizeMode = AdornerResizeMode.Move;
                }

                if (p.X >= p_time1.X - Const.MouseCatchHalfWidth & p.X < p_time1.X)
                {
                    overviewResizeMode = AdornerResizeMode.ResizeLeft;
                }

                if (p.X > p_time2.X & p.X <= p_time2.X + Const.MouseCatchHalfWidth)
                {
                    overviewResizeMode = AdornerResizeMode.ResizeRight;
                }

                switch (overviewResizeMode)
                {
                    case AdornerResizeMode.None: this.ClearValue(Window.CursorProperty);break;
                    case AdornerResizeMode.Move: this.Cursor = System.Windows.Input.Cursors.Hand; break;
                    case AdornerResizeMode.ResizeLeft: this.Cursor = System.Windows.Input.Cursors.ScrollW; break;
                    case AdornerResizeMode.ResizeRight: this.Cursor = System.Windows.Input.Cursors.ScrollE; break;
                }
            }
        }

        /// <summary>
        /// Leaving a chart cancels any drag and restores the default cursor. A release after
        /// leaving still runs the window-level up handler, but it changes nothing because
        /// _mouseDown is false.
        /// </summary>
        private void charts_MouseLeave(object sender, MouseEventArgs e)
        {
            _mouseDown = false;
            this.ClearValue(Window.CursorProperty);
        }
        #endregion
        #endregion

        #region ChartMain
        /// <summary>
        /// Updates the snapped x readout and chartXPosBin. It then passes a catch interval of
        /// ±MouseCatchHalfWidth pixels around the pointer, converted to data x, to the shared hover
        /// and resize logic.
        /// </summary>
        private void chartPlotterMain_MouseMove(object sender, MouseEventArgs e)
        {
            Point p = e.GetPosition(chartPlotterMain.Viewport);
            Point p2 = p.ScreenToData(chartPlotterMain.Viewport.Transform);

            chartXPosBin = (int)Math.Round(p2.X / project.Config.TimeBin_ms);
            sbiXpos.Content = "x: " + (chartXPosBin * project.Config.TimeBin_ms).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " ms";


            // The catch width is fixed in pixels, so in data units it shrinks as the user zooms
            // in.
            Point pStart = new Point(p.X-Const.MouseCatchHalfWidth, p.Y);
            Point pStop = new Point(p.X+Const.MouseCatchHalfWidth, p.Y);
            Point p2Start = pStart.ScreenToData(chartPlotterMain.Viewport.Transform);
            Point p2Stop = pStop.ScreenToData(chartPlotterMain.Viewport.Transform);

            chartPlotter_MouseMove(p2Start.X, p2Stop.X);            
        }

        /// <summary>
        /// Same readout and catch interval as the main chart. The hover and resize logic runs only
        /// when the auxiliary chart is synchronized with the main chart.
        /// </summary>
        private void chartPlotterAuxiliary_MouseMove(object sender, MouseEventArgs e)
        {
            Point p = e.GetPosition(chartPlotterAuxiliary.Viewport);
            Point p2 = p.ScreenToData(chartPlotterAuxiliary.Viewport.Transform);

            chartXPosBin = (int)Math.Round(p2.X / project.Config.TimeBin_ms);
            sbiXpos.Content = "x: " + (chartXPosBin * project.Config.TimeBin_ms).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture) + " ms";


            Point pStart = new Point(p.X - Const.MouseCatchHalfWidth, p.Y);
            Point pStop = new Point(p.X + Const.MouseCatchHalfWidth, p.Y);
            Point p2Start = pStart.ScreenToData(chartPlotterAuxiliary.Viewport.Transform);
            Point p2Stop = pStop.ScreenToData(chartPlotterAuxiliary.Viewport.Transform);


            if (ChartAuxiliary.SynchedWithMainChart)
            {
                chartPlotter_MouseMove(p2Start.X, p2Stop.X);
            }
        }
        
        /// <summary>
        /// Shared reaction to pointer movement on the main charts. The current bin becomes the
        /// moving marker end. In selection modes the selection is redrawn. In standard modes the
        /// item under the catch interval is highlighted and the cursor mode is switched for edge
        /// resizing. In Resizing mode the hovered burst or step is reshaped.
        /// </summary>
        private void chartPlotter_MouseMove(double catchStart, double catchStop)
        {

            // newMarkerStartBin is not set here, so the selection and resize span from that stored
            // bin to the pointer's current bin.
            newMarkerStopBin = chartXPosBin;

            //enables the drawing of Bursts-Lines in the overview-chart during mouse movees over the chart, if the user would like to create a burst or step
            if (cursorHandling.CursorMode == CursorHandling.CursorModes.Burst
                | cursorHandling.CursorMode == CursorHandling.CursorModes.Step
                | cursorHandling.CursorMode == CursorHandling.CursorModes.Zooming)
            {
                cam.UpdateSelection(
                    newMarkerStartBin * project.Config.TimeBin_ms,
                    newMarkerStopBin * project.Config.TimeBin_ms);
            }


            // MouseHoverItem is cleared before each search, so the hover state holds only while
            // the pointer stays over an item.
            if (cursorHandling.CursorMode == CursorHandling.CursorModes.Standard
                    | cursorHandling.CursorMode == CursorHandling.CursorModes.StdResizeLeft
                    | cursorHandling.CursorMode == CursorHandling.CursorModes.StdResizeRight)
            {
                project.MouseHoverItem = null;
                bool mouseHoverStartMarker, mouseHoverStopMarker;
                // The return value is not used; the result is read from project.MouseHoverItem and
                // the two flags. An item that only overlaps the catch interval without an edge
                // inside it still ends up in MouseHoverItem, but it gets no highlight and the mode
                // goes back to Standard.
                UpdateMouseHoverProjectItem(_currentFile, catchStart, catchStop,  out mouseHoverStartMarker, out mouseHoverStopMarker);
                if (mouseHoverStartMarker | mouseHoverStopMarker)
                {
                    cam.UpdateHighlightPi(project.MouseHoverItem);
                }
                else
                {
                    cam.UpdateHighlightPi(null);
                }

                // The flags exclude each other, because the search returns as soon as it sets one
                // of them.
                if (mouseHoverStartMarker)
                {
                    cursorHandling.CursorMode = CursorHandling.CursorModes.StdResizeLeft;
                }
                if (mouseHoverStopMarker)
                {
                    cursorHandling.CursorMode = CursorHandling.CursorModes.StdResizeRight;
                }
                if (!mouseHoverStartMarker & !mouseHoverStopMarker)
                {
                    cursorHandling.CursorMode = CursorHandling.CursorModes.Standard;
                }
            }

            // The hovered item is resized, not the selected one. Min and Abs let the drag cross
            // the fixed end. For example, start bin 40 and stop bin 30 with a 0.1 ms bin give
            // Start 3.0 ms and Width 1.0 ms.
            if (cursorHandling.CursorMode == CursorHandling.CursorModes.Resizing)
            {
                if (project.MouseHoverItem is ProjectBurstViewModel)
                {
                    var burst = (ProjectBurstViewModel)project.MouseHoverItem; //instead of using selected item&curosr catch, we take the recent highlighted item. these can differ, if retunr the item immediately after cursurresize mode (first outer if-block)

                    burst.Start = Math.Min(newMarkerStartBin, newMarkerStopBin) * project.Config.TimeBin_ms;
                    burst.Width = Math.Abs(newMarkerStopBin - newMarkerStartBin) * project.Config.TimeBin_ms;
                    cam.UpdateBurst(burst);
                    
                }

                if (project.MouseHoverItem is ProjectStepViewModel)
                {
                    var step = (ProjectStepViewModel)project.MouseHoverItem;
                    
                    step.Start = Math.Min(newMarkerStartBin, newMarkerStopBin)*project.Config.TimeBin_ms;
                    step.Width = Math.Abs(newMarkerStopBin - newMarkerStartBin)*project.Config.TimeBin_ms;
                    cam.UpdateStep(step);
                }
            }
        }

        /// <summary>
        /// Depth-first search of the project tree for a range whose start or end edge lies inside
        /// [catchStart, catchStop]. It returns that range and sets the matching flag, or returns
        /// null. Child items are searched before their parent's own range, so nested items win.
        /// </summary>
        private ProjectTreeItemViewModel UpdateMouseHoverProjectItem(ProjectTreeItemViewModel item, double catchStart, double catchStop, out bool mouseHoverStartMarker, out bool mouseHoverStopMarker)
        {
          ProjectTreeItemViewModel hoverItem = null;
          mouseHoverStartMarker = false;
          mouseHoverStopMarker = false;

          if (item == null) return hoverItem;
          if (item.Items == null) return hoverItem;

          double catchStart_CurItem, catchStop_CurItem, width_CurItem;

          // Items without children and items that are not ranges are skipped.
          foreach (ProjectTreeItemViewModel curItem in item.Items)
          {

            // The recursive call resets both flags. When it finds nothing they stay false, so a
            // failed subtree leaves no stale flag behind.
            if (curItem.Items != null)
            {
              hoverItem = UpdateMouseHoverProjectItem(curItem, catchStart, catchStop, out mouseHoverStartMarker, out mouseHoverStopMarker);
              if (hoverItem != null) return hoverItem;

            }


            if (curItem is ProjectRangeViewModel)
            {
              width_CurItem = ((curItem as ProjectRangeViewModel).Width);
              catchStart_CurItem = (curItem as ProjectRangeViewModel).Start;
              catchStop_CurItem = (curItem as ProjectRangeViewModel).Start + width_CurItem;
              // This is an interval-overlap test between [Start, Start+Width] and the catch
              // interval. On any overlap the item becomes MouseHoverItem, even when neither edge
              // is caught, and a later overlapping item can replace it.
              if (catchStart_CurItem <= catchStop & catchStop_CurItem >= catchStart)
              {
                project.MouseHoverItem = curItem;
                // The start edge is checked first. A range narrow enough to have both edges in the
                // catch interval therefore reports the start marker.
                if (catchStart_CurItem >= catchStart & catchStart_CurItem <= catchStop)
                {
                  mouseHoverStartMarker = true;
                  return curItem;
                }
                if (catchStop_CurItem >= catchStart & catchStop_CurItem <= catchStop)
                {
                  mouseHoverStopMarker = true;
                  return curItem;
                }
              }
            }


          }
          return null;
        }
        #endregion
    }
}

using CalvaTo;
using Burst_Analyzer.Configuration;
using Burst_Analyzer.CurveFit;
using Burst_Analyzer.Dialogs;
using Burst_Analyzer.FCS;
using Burst_Analyzer.Project;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.Windows.Controls.Ribbon;

namespace Burst_Analyzer
{
    /// <summary>
    /// Interaction logic for WindowMain.xaml
    /// </summary>
    public partial class WindowMain
    {
        private void UpdateCorrFit_Click(object sender, RoutedEventArgs e)
        {
            if (FCS == null)
                return;

            bool calcCorrAgain = false;

            int timetrace1_idx = 0;
            int timetrace2_idx = 0;

            rtbTauFitMin.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            rtbTauFitMax.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            rbWeightedFit.GetBindingExpression(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty).UpdateSource();


            if (ChartAuxiliary.Mode == ChartAuxModes.ACF)
            {
                timetrace1_idx = project.Config.ParamFcs.AcfTimeTrace;
                timetrace2_idx = project.Config.ParamFcs.AcfTimeTrace;
            }
            if (ChartAuxiliary.Mode == ChartAuxModes.CCF)
            {
                timetrace1_idx = project.Config.ParamFcs.CcfTimeTrace1;
                timetrace2_idx = project.Config.ParamFcs.CcfTimeTrace2;
            }

            if (FCS.PointsPerCascade != project.Config.ParamFcs.PointsPerCascade)
                calcCorrAgain = true;

            if (FCS.TauMin_ms != project.Config.ParamFcs.TauMinData_ms)
                calcCorrAgain = true;
            if (FCS.TauMax_ms != project.Config.ParamFcs.TauMaxData_ms)
                calcCorrAgain = true;

            if (FCS.TimeTrace1_No - 1 != timetrace1_idx)
                calcCorrAgain = true;
            if (FCS.TimeTrace2_No - 1 != timetrace2_idx)
                calcCorrAgain = true;

            if (calcCorrAgain)
            {
                FCS = CalcFcsCurve(FCS.TimeBegin_s * 1000, FCS.TimeLength_s * 1000, timetrace1_idx, timetrace2_idx);
                ShowFcs(FCS);
            }
            var cvs = System.Windows.Data.CollectionViewSource.GetDefaultView(rcbFitFuncList.ItemsSource);
            FitFunc fitFunc = (FitFunc)cvs.CurrentItem;

            fitFuncWithData = InitFitFcs(FCS, fitFunc);
            if (fitFuncWithData != null)
            {
                FitFcs(fitFuncWithData);
                ShowFcsFit(fitFuncWithData);
            }
        }

        private void ribbonButtonEdit_Click(object sender, RoutedEventArgs e)
        {
            WindowFitFuncLib w = new WindowFitFuncLib(config.CurveFitting)
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            w.ShowDialog();


        }

        private void rbCalcFcs_Click(object sender, RoutedEventArgs e)
        {
            specialChartsLocked = true;
            UpdateChartAuxiliary(sender);
        }

        private void FcsExport_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = "Export FCS-Curve";
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dialog.Filter = "TXT-Files (*.txt)|*.txt|All Files (*.*)|*.*";
            dialog.DefaultExt = "txt";

            var res = dialog.ShowDialog();
            if (res == true && res != null)
            {
                FcsUtil.ExportAsTxt(FCS, dialog.FileName, fitFuncWithData);
            }
        }

        private void FcsExport_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = (FCS != null);
        }

        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (config.Filename != null)
                ConfigApi.Save(config);

            if (WindowState == WindowState.Maximized)
            {
                SetRegistryValue("Maximized", true);
            }
            else
            {
                SetRegistryValue("Maximized", false);
                SetRegistryValue("Top", Top);
                SetRegistryValue("Left", Left);
                SetRegistryValue("Width", Width);
                SetRegistryValue("Height", Height);
            }
        }

        private void License_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            
            if (_license.EnterNewLicense())
            {
                _license.CheckLicense();
            }
        }

        private void rcbFcsChannel_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            UpdateChartAuxiliary(sender);
            if (!specialChartsLocked & (project.SelectedItem as ProjectBurstViewModel) != null)
                UpdateSpecialCharts(project.SelectedItem);
        }

        private void UpdateSpecialCharts(ProjectTreeItemViewModel pi)
        {
            bool updateAcf=false, updateCcf=false;
            string fcsModelName = string.Empty;

            if (pi is ProjectRangeViewModel)
            {
                if (ChartAuxiliary.Mode == ChartAuxModes.ACF & project.Config.ParamFcs.AutoUpdateChart)
                    updateAcf = true;
                if (ChartAuxiliary.Mode == ChartAuxModes.CCF & project.Config.ParamFcs.AutoUpdateChart)
                    updateCcf = true;

                if (ChartAuxiliary.Mode == ChartAuxModes.ACF | ChartAuxiliary.Mode == ChartAuxModes.CCF)
                {
                    foreach (var propItem in ((ProjectRangeViewModel)pi).PropItems.Values)
                    {
                        if (propItem.Group == (EnumPropSet.ACF).ToString() | propItem.Group == (EnumPropSet.CCF).ToString())
                        {
                            fcsModelName = propItem.Name;
                            break;
                        }

                    }

                }
            }
            if (fcsModelName == string.Empty)
            {
                var cvs = System.Windows.Data.CollectionViewSource.GetDefaultView(rcbFitFuncList.ItemsSource);
                fcsModelName = ((FitFunc)cvs.CurrentItem).Name;
            }
            if (!specialChartsLocked && project.SelectedItem is ProjectRangeViewModel)
                sbiAuxChartLocked.Text = string.Format("{0} {1} ms ({2} ms)", project.SelectedItem.Name, ((ProjectRangeViewModel)project.SelectedItem).Start, ((ProjectRangeViewModel)project.SelectedItem).Width);
            else
                sbiAuxChartLocked.Text = "";

            if (ChartAuxiliary.Mode == ChartAuxModes.AuxiliaryFunction | updateAcf | updateCcf)
                chartPlotterAuxiliary_Header.Content = sbiAuxChartLocked.Text;

            if (ChartAuxiliary.SynchedWithMainChart | specialChartsLocked | (project.SelectedItem as ProjectBurstViewModel == null))
                chartPlotterAuxiliary.CentralGrid.Background = Brushes.White;
            else
            {
                if (updateAcf | updateCcf)
                    chartPlotterAuxiliary.CentralGrid.Background = new SolidColorBrush(Color.FromArgb(255, 254, 254, 239));
            }
            FitFunc selectedFitFunc;
            if (updateAcf | updateCcf)
            {
                if (updateAcf)
                    FCS = CalcFcsCurve(((ProjectRangeViewModel)pi).Start, 
                        ((ProjectRangeViewModel)pi).Width, 
                        project.Config.ParamFcs.AcfTimeTrace, 
                        project.Config.ParamFcs.AcfTimeTrace);
                if (updateCcf)
                    FCS = CalcFcsCurve(((ProjectRangeViewModel)pi).Start, 
                        ((ProjectRangeViewModel)pi).Width, 
                        project.Config.ParamFcs.CcfTimeTrace1, 
                        project.Config.ParamFcs.CcfTimeTrace2);

                selectedFitFunc = null;

                foreach (FitFunc fitFunc in config.CurveFitting.FitFuncList)
                {
                    if (fitFunc.Name == fcsModelName)
                    {
                        selectedFitFunc = fitFunc;
                        break;
                    }
                }
                if (selectedFitFunc == null)
                {
                    MessageBox.Show("The FCS model " + fcsModelName + " is not in the Library.\nPlease add the model manually.", "Burst Analyzer", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                var cvs = System.Windows.Data.CollectionViewSource.GetDefaultView(rcbFitFuncList.ItemsSource);

                cvs.MoveCurrentTo(selectedFitFunc);
                fitFuncWithData = InitFitFcs(FCS, selectedFitFunc);
                if (fitFuncWithData != null)
                {
                    ShowFcs(FCS);
                    FitFcs(fitFuncWithData);
                    ShowFcsFit(fitFuncWithData);
                }

                chartPlotterAuxiliary.FitToView();
            }
        }

        private void eAuxFunc_Expanded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (project != null)
                {
                    popupAuxFunc.DataContext = project.Config.AuxFuncList.Items[0];
                }
                popupAuxFunc.IsOpen = ((Expander)sender).IsExpanded;
                UpdateChartAuxiliary(sender);
            }
            catch
            {
                popupAuxFunc.IsOpen = false;
            }
        }


        private void ClearAllCharts()
        {
            ClearChartIdx();
            ClearChartMain();
            ClearChartAuxiliary();
            ClearMicrotimeHistogram();
            ClearChartFcs();
        }

        private void SaveCurrentRange()
        {
            startTime_backup = startTime_ms;
            stopTime_backup = stopTime_ms;
        }

        private void RestoreCurrentRange()
        {
            startTime_ms = startTime_backup;
            stopTime_ms = stopTime_backup;
            spcDataFile.CheckRange(ref startTime_ms, ref stopTime_ms);
            zoomRange.Value1 = startTime_ms;
            zoomRange.Value2 = stopTime_ms;
            UpdateChartMain();
        }

        // Error handling
        private void ShowException(string header, Exception e)
        {
            string errorMessage = header + "\n";
            errorMessage += e.Message;

            for (; e.InnerException != null; e = e.InnerException)
            {
                errorMessage += "\n" + e.InnerException.Message;
            }

            MessageBox.Show(errorMessage, "Burst Analyzer", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #region toggle histograms
        private void showHistograms_Expanded(object sender, RoutedEventArgs e)
        {
            gridProjectAndMore.RowDefinitions[2].Height = previousExpandLength;
        }

        private void showHistograms_Collapsed(object sender, RoutedEventArgs e)
        {
            previousExpandLength = gridProjectAndMore.RowDefinitions[2].Height;
            gridProjectAndMore.RowDefinitions[2].Height = GridLength.Auto;
        }

        private void ShowHistograms_Click(object sender, RoutedEventArgs e)
        {
            var control = toggleHistogram.Content as ContentControl;
            if (control == null)
            {
                return;
            }

            var enumerable = control.Content as IEnumerable<ViewModelBase>;
            if (enumerable == null)
            {
                return;
            }

            var cv = CollectionViewSource.GetDefaultView(enumerable);
            if (cv != null)
            {
                cv.MoveCurrentTo(enumerable.Last());
            }

            toggleHistogram.IsExpanded = true;
        }
        #endregion

        private void rbHelp_Click(object sender, RoutedEventArgs e)
        {
            WindowAbout w = new WindowAbout("Burst Analyzer 2.0.134", _license)
            {
                Owner = this,
            };
            w.ShowDialog();
        }

        private void rtbTimeBin_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var tb = sender as RibbonTextBox;
            if (tb != null)
            {
                var bexp = tb.GetBindingExpression(RibbonTextBox.TextProperty);
                if (bexp != null)
                {
                    bexp.UpdateSource();
                }
            }
        }

        private void auxFuncString_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            UpdateChartAuxiliary(sender);
        }


        private void Ribbon_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var ribbon = sender as Ribbon;
            if (ribbon != null)
            {
                RibbonTab selectedTab = (RibbonTab)ribbon.SelectedItem;


                if (selectedTab != null)
                {
                    if ((string)selectedTab.Header == "Start")
                    {
                        previousAuxMode = ChartAuxiliary.Mode;
                        ChartAuxiliary.Mode = ChartAuxModes.AuxiliaryFunction;
                    }
                    else if ((string)selectedTab.Header == "FCS")
                    {
                        if (previousAuxMode == ChartAuxModes.AuxiliaryFunction)
                            ChartAuxiliary.Mode = ChartAuxModes.ACF;
                        else
                            ChartAuxiliary.Mode = previousAuxMode;
                    }
                    specialChartsLocked = true;
                    UpdateChartAuxiliary(sender);
                }
            }
        }

        private void histogramTabControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Console.WriteLine("Not Implemented");
        }

        private void rcbFitFuncList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems == null || e.AddedItems.Count < 1)
                return;

            var fitFunc = e.AddedItems[0] as FitFunc;
            if (fitFunc == null)
                return;

            SelectedFitFunc = fitFunc;
        }

        private void RibbonWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var top = GetRegistryValue("Top");
            var left = GetRegistryValue("Left");
            var width = GetRegistryValue("Width");
            var height = GetRegistryValue("Height");
            var max = GetRegistryValue("Maximized");
            if (top != null && left != null && width != null && height != null)
            {
                this.Top = Convert.ToDouble(top);
                this.Left = Convert.ToDouble(left);
                this.Width = Convert.ToDouble(width);
                this.Height = Convert.ToDouble(height);
            }
            if (Convert.ToBoolean(max) || (Top + Height > SystemParameters.PrimaryScreenHeight) || (Left + Width > SystemParameters.PrimaryScreenWidth))
            {
                WindowState = WindowState.Maximized;
            }
        }

        private void SetRegistryValue(string key, object regValue)
        {
            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(@"Software\BH\Burst Analyzer", true);
            if (subKey == null) subKey = Registry.CurrentUser.CreateSubKey(@"Software\BH\Burst Analyzer");
            if (subKey == null) throw new Exception("Registry access failed");

            subKey.SetValue(key, regValue);
            subKey.Close();
        }

        private object GetRegistryValue(string key)
        {
            object val;
            RegistryKey subKey = Registry.CurrentUser.OpenSubKey(@"Software\BH\Burst Analyzer");
            if (subKey == null)
                return null;
            val = subKey.GetValue(key);
            subKey.Close();
            return val;
        }
    }
}

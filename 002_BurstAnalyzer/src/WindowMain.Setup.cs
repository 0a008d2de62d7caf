/*
 * Builds the main window's startup state: the constructor loads the XML configuration from a
 * folder under the common application data directory, creating that folder if needed. It then
 * binds the ribbon's curve-fitting controls to the configuration and creates the chart graph
 * lists. Next it registers the three plotters with the adorner manager and creates the project
 * view model, hooking its events. SetProjectBindings then wires the burst, FCS, noise, time-trace
 * and histogram controls to the project's configuration. Finally the license is checked in a loop,
 * and a .bapx project or .set data files named on the command line are opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.ComponentModel;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Axes;

using CalvaTo;

using Burst_Analyzer.Configuration;
using Burst_Analyzer.CurveFit;
using Burst_Analyzer.DataFileHandling;
using Burst_Analyzer.FCS;
using Burst_Analyzer.Project;
using Burst_Analyzer.Project.ViewModel;
using System.Windows.Shell;

namespace Burst_Analyzer
{
    /// <summary>
    /// Interaction logic for WindowMain.xaml
    /// </summary>
    [AppType("BurstAnalyzer", version = 1.2), LicenseProvider(typeof(BhLicenseProvider))]
    public partial class WindowMain : System.Windows.Controls.Ribbon.RibbonWindow
    {
        #region Public properties and fields
        public string StdToolTipText { get; set; }

        public Burst_Analyzer.Project.ProjectTreeViewModel project { get; set; }

        public CursorHandling cursorHandling { get; set; }

        private LicenseUI _license;

        Burst_Analyzer.CurveFit.UserFunc AuxFunc1 = new Burst_Analyzer.CurveFit.UserFunc();

        Burst_Analyzer.CurveFit.FitFuncWithData fitFuncWithData;
        private bool _specialChartsLocked;
        /// <summary>
        /// Any assignment, true or false, clears the lock text in the status bar and paints the
        /// auxiliary chart's central grid white; reading just returns the backing field.
        /// </summary>
        private bool specialChartsLocked
        {
            get
            {
                return this._specialChartsLocked;
            }
            set
            {
                _specialChartsLocked = value;
                sbiAuxChartLocked.Text = "";
                this.chartPlotterAuxiliary.CentralGrid.Background = System.Windows.Media.Brushes.White;
            }
        }

        /// <summary>
        /// Exposes the shared HistogramManager.Instance so bindings can reach it;
        /// SetProjectBindings hands it the current project.
        /// </summary>
        public Burst_Analyzer.Project.ViewModel.HistogramManager HistogramCollectionManager
        {
            get { return Burst_Analyzer.Project.ViewModel.HistogramManager.Instance; }
        }

        #endregion
        #region private fields and properties

        private Burst_Analyzer.CurveFit.FitFunc _selectedFitFunc;
        /// <summary>
        /// Plain wrapper over _selectedFitFunc; its setter raises no change notification, so
        /// bindings are not told when code assigns it.
        /// </summary>
        public Burst_Analyzer.CurveFit.FitFunc SelectedFitFunc
        {
            get { return this._selectedFitFunc; }
            set { this._selectedFitFunc = value; }
        }

        private Burst_Analyzer.Configuration.Config config;

        Burst_Analyzer.FCS.ClassFCS FCS;

        ChartAdornerManager cam = new ChartAdornerManager();

        private ClassSpcFile spcDataFile;

        /// <summary>
        /// Graph lists for the main, index, auxiliary and histogram charts; the constructor creates
        /// them empty before CreateChart runs.
        /// </summary>
        List<LineGraph> lineGraphMain;
        List<LineGraph> lineGraphIdx;
        List<LineGraphPlus> lineGraphAuxiliary;
        List<LineGraph> lineGraphHistogram;

        Header chartPlotterAuxiliary_Header;
        HorizontalAxisTitle chartPlotterAuxiliary_TitleX;
        VerticalAxisTitle chartPlotterAuxiliary_TitleY;

        private Burst_Analyzer.Project.ProjectFileViewModel _currentFile;
        VerticalRange zoomRange;

        List<TimeTraceBin> timeTracesAuxY = null;

        /// <summary>
        /// Visible time window in milliseconds; it starts at 0 to 400 ms because startTime_ms
        /// defaults to zero.
        /// </summary>
        private double stopTime_ms = 400;
        private double startTime_ms;
        private double mouseTime_ms;

        private GridLength previousExpandLength = new GridLength(300);

        private AdornerResizeMode overviewResizeMode;

        private bool _mouseDown;

        /// <summary>
        /// Bin indices of a marker being drawn, paired with _mouseDown and chartXPosBin for mouse
        /// tracking.
        /// </summary>
        int newMarkerStartBin, newMarkerStopBin;

        int chartXPosBin;
        /// <summary>
        /// Starts as AuxiliaryFunction, giving a defined auxiliary mode to fall back to.
        /// </summary>
        private ChartAuxModes previousAuxMode = ChartAuxModes.AuxiliaryFunction;

        /// <summary>
        /// Saved copies of the time window, so a previous start/stop range can be restored.
        /// </summary>
        private double startTime_backup;
        private double stopTime_backup;

        #endregion


        public WindowMain()
        {
            // Must run first: every named XAML control used below exists only after this call.
            InitializeComponent();

            // Configuration file:
            this.config = new Burst_Analyzer.Configuration.Config();
            // Init fills defaults before the filename is set and the file is loaded, so settings
            // missing from the file keep their defaults.
            this.config.Init();
            this.config.Filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "bh", "BurstAnalyzer", "config.xml");
            try
            {
                // The folder is created up front so that a later save of config.xml has a
                // directory to write into.
                if (!Directory.Exists(Path.GetDirectoryName(this.config.Filename)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(this.config.Filename));
                }
            }
            catch (Exception e)
            {
                // The main window is not shown yet during construction, so a minimized,
                // taskbar-less window serves as the message box owner and is closed afterwards;
                // startup goes on after the error.
                Window invisibleOwner = new Window() { WindowState = WindowState.Minimized, ShowInTaskbar = false };
                invisibleOwner.Show();
                MessageBox.Show(invisibleOwner, "Error while creating Path for the config-File:\n" + e.Message, "Burst Analyzer", MessageBoxButton.OK, MessageBoxImage.Error);
                invisibleOwner.Close();
            }
            // Load takes config by ref and may replace the instance, which is why every
            // DataContext below is assigned only after this call.
            ConfigApi.Load(ref config);


            // Connect the ComboBox to the list of available fit functions:
            this.corrFit.DataContext = this.config.CurveFitting.FitFuncList;
            // The fit function ComboBox, the fit property group and the fit charts share the one
            // FitFuncList, so a selection in one is seen by the others.
            this.gFitProps.DataContext = this.config.CurveFitting;
            this.rcbFitFuncList.ItemsSource = this.config.CurveFitting.FitFuncList;

            this.gridFcsCurveFitting.DataContext = this.config.CurveFitting.FitFuncList;
            this.rbWeightedFit.DataContext = this.config.CurveFitting;

            this.rgExportBursts.DataContext = this.config;

            this.cursorHandling = new CursorHandling();

            // The status bar items bind to the window itself, e.g. to StdToolTipText and
            // cursorHandling.
            this.statusBarMain.DataContext = this;
            this.sbiAuxChartLocked.DataContext = this;

            this.lineGraphMain = new List<LineGraph>();
            this.lineGraphAuxiliary = new List<LineGraphPlus>();
            this.lineGraphIdx = new List<LineGraph>();

            this.lineGraphHistogram = new List<LineGraph>();

            CreateChart();

            // All three plotters are registered with the same ChartAdornerManager so adorners can
            // be coordinated across the main, overview and auxiliary charts.
            cam.AddChart(this.chartPlotterMain.Viewport.Plotter);
            cam.AddChart(this.chartPlotterOverview.Viewport.Plotter);
            cam.AddChart(this.chartPlotterAuxiliary.Viewport.Plotter);

            // Init Project.
            this.project = new ProjectTreeViewModel();
            // The whole window and the project dock panel take the project view model as their
            // binding source.
            this.DataContext = this.project;
            this.dpProject.DataContext = this.project;

            // Handlers are attached before the manual call below, so later changes to the project
            // reach the window too.
            this.project.PropertyChanged += this.OnProjectViewModelPropertyChanged;
            this.project.ProjectTreeItemsAdded += this.OnProjectTreeItemsAdded;
            this.project.ProjectTreeItemsRemoved += this.OnProjectTreeItemsRemoved;

            // Raises a synthetic "Filename" change so the UI reflects the initial project state
            // without waiting for a real change.
            this.OnProjectViewModelPropertyChanged(this.project, new PropertyChangedEventArgs("Filename"));
            // Needs project.Config, so it can only run after the project is created.
            this.SetProjectBindings();

            // Selects the third auxiliary chart type; SetProjectBindings sets the same index again
            // at its end.
            this.cbAuxChartType.SelectedIndex = 2;

            this._license = new LicenseUI(this);

            // Repeats until CheckLicense passes; if the user declines to enter a new license, the
            // window is closed and the loop ends, but the constructor still goes on to the
            // command-line handling.
            while (!this._license.CheckLicense())
            {
                if (!this._license.EnterNewLicense())
                {
                    this.Close();
                    break;
                }
            }


            // GetCommandLineArgs puts the executable path in element 0, so the array is never
            // empty; only entries ending in .bapx or .set and existing on disk are acted on.
            string[] args = Environment.GetCommandLineArgs();
            if (args.Count() > 0)
            {
                bool projectLoaded = false;
                // The first existing .bapx file wins, and the loop stops there.
                foreach (string filename in args)
                {
                    if (filename.EndsWith(".bapx") && File.Exists(filename))
                    {
                        this.project.Load(filename);
                        projectLoaded = true;
                        break;
                    }
                }

                // .set files are considered only when no project was loaded; each existing one is
                // added and selected in turn, so the last one stays selected.
                if (!projectLoaded)
                {
                    foreach (string filename in args)
                    {

                        if (filename.EndsWith(".set") && File.Exists(filename))
                        {
                            this.project.AddFile(filename);
                            this.UpdateSelectedSpcFile(filename);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wires ribbon controls to sub-objects of project.Config. Each Binding.Source captures the
        /// instance current at call time, so a Config object swapped in later is not followed until
        /// this runs again.
        /// </summary>
        private void SetProjectBindings()
        {
            Binding bindingMinWidth = new Binding("MinWidth");
            bindingMinWidth.Source = this.project.Config.ParamBurst;
            // PropertyChanged pushes every keystroke through DoubleToStringConverter into the
            // burst parameters, not only when the text box loses focus.
            bindingMinWidth.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            bindingMinWidth.Converter = new Burst_Analyzer.Converter.DoubleToStringConverter();
            this.rtbParamBurstMinWidth.SetBinding(TextBox.TextProperty, bindingMinWidth);

            Binding bindingMaxWidth = new Binding("MaxWidth");
            bindingMaxWidth.Source = this.project.Config.ParamBurst;
            bindingMaxWidth.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            bindingMaxWidth.Converter = new Burst_Analyzer.Converter.DoubleToStringConverter();
            this.rtbParamBurstMaxWidth.SetBinding(TextBox.TextProperty, bindingMaxWidth);

            Binding bindingDarkWidth = new Binding("DarkWidth");
            bindingDarkWidth.Source = this.project.Config.ParamBurst;
            bindingDarkWidth.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            bindingDarkWidth.Converter = new Burst_Analyzer.Converter.DoubleToStringConverter();
            this.rtbParamBurstDarkWidth.SetBinding(TextBox.TextProperty, bindingDarkWidth);

            Binding bindingEqualizeWidth = new Binding("EqualizeWidth");
            bindingEqualizeWidth.Source = this.project.Config.ParamBurst;
            bindingEqualizeWidth.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            bindingEqualizeWidth.Converter = new Burst_Analyzer.Converter.DoubleToStringConverter();
            this.rtbParamBurstEqualizeWidth.SetBinding(TextBox.TextProperty, bindingEqualizeWidth);

            // No converter here, so WPF's default conversion parses the text into MaxCount.
            Binding bindingMaxBursSize = new Binding("MaxCount");
            bindingMaxBursSize.Source = this.project.Config.ParamBurst;
            bindingMaxBursSize.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            this.rtbParamBurstMaxCount.SetBinding(TextBox.TextProperty, bindingMaxBursSize);

            this.rgAuxiliaryTraceDef.DataContext = this.project.Config;
            this.rgNoiseCorrection.DataContext = this.project.Config.ParamNoiseCorrection;

            this.rgBurstProperties.DataContext = this.project.Config.BurstProperties;
            this.rgStepProperties.DataContext = this.project.Config.StepProperties;

            // The selected index, not the item, is stored in AcfTimeTrace; it is a position in
            // TimeTraceList, e.g. 0 for the first trace.
            this.rcbAcfCh1.ItemsSource = this.project.Config.ParamTimeTraces.TimeTraceList;
            Binding bindingAcfTimeTrace = new Binding("AcfTimeTrace");
            bindingAcfTimeTrace.Source = this.project.Config.ParamFcs;
            this.rcbAcfCh1.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, bindingAcfTimeTrace);

            this.rcbCcfCh1.ItemsSource = this.project.Config.ParamTimeTraces.TimeTraceList;
            Binding bindingCcfTimeTrace1 = new Binding("CcfTimeTrace1");
            bindingCcfTimeTrace1.Source = this.project.Config.ParamFcs;
            this.rcbCcfCh1.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, bindingCcfTimeTrace1);

            this.rcbCcfCh2.ItemsSource = this.project.Config.ParamTimeTraces.TimeTraceList;
            Binding bindingCcfTimeTrace2 = new Binding("CcfTimeTrace2");
            bindingCcfTimeTrace2.Source = this.project.Config.ParamFcs;
            this.rcbCcfCh2.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, bindingCcfTimeTrace2);

            // Clearing first prevents duplicate toggle buttons if the bindings are set up again.
            this.spTracesVisibility.Children.Clear();

            // One toggle per time trace, labelled from 1; with three traces the labels read "1",
            // "2", "3", and each button's DataContext is its trace.
            for (int i = 0; i < this.project.Config.ParamTimeTraces.TimeTraceList.Count; i++)
            {
                var ttb = new System.Windows.Controls.Ribbon.RibbonToggleButton();
                ttb.Label = (i + 1).ToString();
                ttb.DataContext = this.project.Config.ParamTimeTraces.TimeTraceList[i];
                this.spTracesVisibility.Children.Add(ttb);
            }

            // LostFocus, unlike the other fields, commits the bin width only when the text box
            // loses focus, so partial input does not reach the config while typing.
            Binding bindingTimeBin_ms = new Binding("TimeBin_ms");
            bindingTimeBin_ms.Source = this.project.Config;
            bindingTimeBin_ms.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
            bindingTimeBin_ms.Converter = new Burst_Analyzer.Converter.DoubleToStringConverter();
            this.rtbTimeBin.SetBinding(TextBox.TextProperty, bindingTimeBin_ms);

            // Uses the first auxiliary function definition, so AuxFuncList must hold at least one
            // entry.
            Burst_Analyzer.Configuration.AuxiliaryFunctionDef auxFunc = this.project.Config.AuxFuncList.Items[0];
            this.spFcsAuxFunc.DataContext = auxFunc;

            Binding bindingFcsRange = new Binding("AutoUpdateChart");
            bindingFcsRange.Source = this.project.Config.ParamFcs;
            bindingFcsRange.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            this.rtbFcsRange.SetBinding(System.Windows.Controls.Ribbon.RibbonToggleButton.IsCheckedProperty, bindingFcsRange);

            Binding bindingPointsPerCascade = new Binding("PointsPerCascade");
            bindingPointsPerCascade.Source = this.project.Config.ParamFcs;
            bindingPointsPerCascade.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            this.rtbPointsPerCascade.SetBinding(TextBox.TextProperty, bindingPointsPerCascade);

            Binding bindingTauMin_ms = new Binding("TauMinData_ms");
            bindingTauMin_ms.Source = this.project.Config.ParamFcs;
            bindingTauMin_ms.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            bindingTauMin_ms.Converter = new Burst_Analyzer.Converter.DoubleToStringConverter();
            this.rtbTauMin_ms.SetBinding(TextBox.TextProperty, bindingTauMin_ms);

            Binding bindingTauMax_ms = new Binding("TauMaxData_ms");
            bindingTauMax_ms.Source = this.project.Config.ParamFcs;
            bindingTauMax_ms.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            bindingTauMax_ms.Converter = new Burst_Analyzer.Converter.DoubleToStringConverter();
            this.rtbTauMax_ms.SetBinding(TextBox.TextProperty, bindingTauMax_ms);

            // Any property change in the noise correction settings or the main configuration
            // triggers the chart update handler.
            this.project.Config.ParamNoiseCorrection.PropertyChanged += UpdateCharts_EventHandler;
            this.project.Config.PropertyChanged += UpdateCharts_EventHandler;

            // The manager gets the project before the histogram tabs bind to it, so the bound
            // views see the current project.
            this.HistogramCollectionManager.SetProject(this.project);
            this.histogramTabControl.DataContext = this.HistogramCollectionManager;
            this.dataSetTab.DataContext = this.HistogramCollectionManager;
            this.cbAuxChartType.SelectedIndex = 2;
        }
    }
}

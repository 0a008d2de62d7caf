/*
 * Builds a one-dimensional histogram from the enabled items of a filtered data set and exposes it
 * for binding to a chart. ApplySettingsCommand copies the values from the settings view model into
 * the histogram data and resets the axis ranges. It then calls Calculate, which bins the values of
 * the chosen x property, sets the bar width and raises change notifications for the chart
 * properties. The constructor runs ApplySettingsCommand once, so a histogram exists as soon as the
 * object is built. The indexer checks that the x range is ordered, and GetXMin, GetXMax and
 * GetYMax return limits derived from the data.
 */
namespace Burst_Analyzer.Project.ViewModel
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows.Input;

  using Burst_Analyzer.DataModel.Histogram;
  using Burst_Analyzer.Utilities;
  using Microsoft.Research.DynamicDataDisplay.DataSources;
  using System.Linq;

  /// <summary>
  /// ViewModel for 1D Histograms.
  /// </summary>
  public class Histogram1DViewModel : HistogramViewModelBase, IDataErrorInfo
  {
    #region Fields

    /// <summary>
    /// Histogram Data
    /// </summary>
    Burst_Analyzer.DataModel.Histogram.HistogramData1D _histogramData1D;

    /// <summary>
    /// Setting ViewModel
    /// </summary>
    HistogramSettings1DViewModel _settingsVM;

    /// <summary>
    /// Histogram bar width.
    /// </summary>
    private double _barWidth;
   
    #endregion

    #region Properties

    /// <summary>
    /// Gives base class members access to the 1D data through the general HistogramData type.
    /// </summary>
    protected override DataModel.Histogram.HistogramData _histogramData
    {
      get
      {
        return _histogramData1D;
      }
    }

    /// <summary>
    /// ViewModel for the settings UI control.
    /// </summary>
    public HistogramSettings1DViewModel Settings
    {
      get
      {
        return _settingsVM;
      }
    }


    public override string DisplayName
    {
      get
      {
        // The name is always rebuilt from the current data set name and x property, for example
        // "1D:Set1:Duration", so a value assigned through the setter does not show up in this
        // getter.
        return "1D:" + FilteredList.DisplayName + ":" + _histogramData1D.XPropertyName;
      }
      set
      {
        base.DisplayName = value;
      }
    }

    /// <summary>
    /// Gets the x-axis label with the units.
    /// </summary>
    public string XAxisLabel
    {
      get
      {
        if (_histogramData.XPropertyName != null)
        {
          string unit = string.Empty;
          // When the property has no unit entry, unit ends up null, and the check below turns that
          // into an empty label.
          Utils.Units.TryGetValue(_histogramData1D.XPropertyName, out unit);
          if (unit == null)
            return string.Empty;
          else
            return unit;
        }
        else
          return string.Empty;
      }
    }

    /// <summary>
    /// Gets the label to be shown for the y-axis.
    /// </summary>
    public string YAxisLabel
    {
        get
        {
          return "counts/bin";
        }
    }

    /// <summary>
    /// Gets or sets the bar width of the histogram.
    /// </summary>
    public double BarWidth
    {
      get
      {
        return _barWidth;
      }
      set
      {
        if(_barWidth != value)
        {
          _barWidth = value;
          OnPropertyChanged("BarWidth");
        }
      }
    }

    /// <summary>
    /// Gets or sets the data range of the x-axis.
    /// </summary>
    public DataModel.Histogram.Range XAxisRange
    {
      get
      {
        return _histogramData.XAxisRange;
      }
      set
      {
        if(_histogramData.XAxisRange != value)
        {
          // Writes straight into the histogram data, so the next Calculate bins over this range.
          _histogramData.XAxisRange = value;
          OnPropertyChanged("XAxisRange");
        }
      }
    }

    /// <summary>
    /// Gets or sets the data range of the y-axis.
    /// </summary>
    public DataModel.Histogram.Range YAxisRange
    {
      get
      {
        return _histogramData.YAxisRange;
      }
      set
      {
        if (_histogramData.YAxisRange != value)
        {
          _histogramData.YAxisRange = value;
          OnPropertyChanged("YAxisRange");
        }
      }
    }

    /// <summary>
    /// Gets a composite data source which is suited for binding to a chart.
    /// </summary>
    public CompositeDataSource HistogramData
    {
      get
      {
        // A new pair of data sources is built from the current arrays on each read, so raising
        // "HistogramData" makes the chart pick up arrays that Calculate has replaced.
        EnumerableDataSource<double> xDataSource = new EnumerableDataSource<double>(_histogramData1D.XData);
        xDataSource.SetXMapping(x => x);
        EnumerableDataSource<long> yDataSource = new EnumerableDataSource<long>(_histogramData1D.YData);
        yDataSource.SetYMapping(y => y);
        return new CompositeDataSource(xDataSource, yDataSource);
      }
    }

    #endregion
    #region Methods

    /// <summary>
    /// Performs the calculation of the histogram display data.
    /// Called after settings were changed.
    /// This method is also called when the underlying data of the bursts changes.
    /// </summary>
    public override void Calculate()
    {
      // With no data, a single point at 0 with count 0 is shown, and the method returns before the
      // bar width and y range are touched.
      if (_filteredDataSet == null || _filteredDataSet.Items.Count == 0)
      {
        _histogramData1D.XData = new double[1];
        _histogramData1D.YData = new long[1];
        OnPropertyChanged("HistogramData");
        return;
      }

      // New arrays clear the counts left by the previous run.
      _histogramData1D.YData = new long[_histogramData1D.NoOfBinsX];
      _histogramData1D.XData = new double[_histogramData1D.NoOfBinsX];

      // Use the number of bins and data range to determine the bin width
      double min = (double)_histogramData1D.XAxisRange.Low;
      double max = (double)_histogramData1D.XAxisRange.High;
      // The query is lazy and collects the values whose key matches XPropertyName; it runs again
      // on each enumeration, once in the loop or once in Count().
      var data = FilteredList.Items.Where(dataItem => dataItem.IsEnabled)
          .SelectMany(dataItem => dataItem.Data, (dataItem, prop) => new { dataItem, prop })
          .Where(e => e.prop.Key == _histogramData1D.XPropertyName)
          .Select(e => e.prop.Value);

      // A zero-width range would make the bin width zero, so it is handled separately below.
      if (Math.Abs(max - min) > 0)
      {
        // Bins are centred so that the first centre is at min and the last at max; for example,
        // min 0, max 10 and 11 bins give a bin width of 1.
        double binwidth = (max - min) / (_histogramData1D.NoOfBinsX - 1);
        foreach (var point in data)
        {
          if (point is IConvertible)
          {
            double value = ((IConvertible)point).ToDouble(null);
            // Shifting by half a bin and dividing the span max-min+binwidth into NoOfBinsX parts
            // gives each bin its centre ± binwidth/2; with min 0, max 10 and 11 bins, 3.4 gives
            // 3.9 (bin 3), 10.4 gives 10.9 (bin 10) and -0.6 gives -0.1 (dropped).
            double index = ((value - min + binwidth / 2) * _histogramData1D.NoOfBinsX) / (max - min + binwidth);

            // Values outside the outer bin edges are dropped rather than clamped into the end
            // bins.
            if (index >= 0 && index < _histogramData1D.NoOfBinsX)
              _histogramData1D.YData[(int)Math.Truncate(index)]++;
          }
        }

        for (int i = 0; i < _histogramData1D.NoOfBinsX; i++)
        {
          // XData holds the bin centres, so XData[last] equals max.
          _histogramData1D.XData[i] = min + i * binwidth;
        }
      }
      else
      {
        // A degenerate range is drawn as one bar at min between two empty points 0.001 away, and
        // that bar counts every matching value, whatever its value.
        _histogramData1D.XData = new double[3];
        _histogramData1D.YData = new long[3];
        _histogramData1D.XData[0] = min - 0.001;
        _histogramData1D.XData[1] = min;
        _histogramData1D.XData[2] = max + 0.001;

        _histogramData1D.YData[1] = data.Count();
      }

      if (_histogramData1D.XData.Length > 1)
      {
        // The bar width equals the spacing between the first two x points: the bin width, or 0.001
        // in the degenerate case.
        this.BarWidth = Math.Max(_histogramData1D.XData[1] - _histogramData1D.XData[0], 0);
      }
      else
      {
        // Fallback for fewer than two x points, for example when NoOfBinsX is 1.
        this.BarWidth = 1;
      }

      // Only an unset upper y limit is filled with the tallest bin; a user-set limit is kept.
      if (!_histogramData1D.YAxisRange.High.HasValue)
      {
        _histogramData1D.YAxisRange.High = (double)_histogramData1D.YData.Max();
      }

      // Notifications are raised only after both arrays and the bar width are final, so bindings
      // never read a half-filled histogram.
      OnPropertyChanged("BarWidth");
      OnPropertyChanged("HistogramData");
      OnPropertyChanged("YAxisRange");
      OnPropertyChanged("XAxisRange");
    }
    #endregion

    #region Commands

    /// <summary>
    /// Apply new settings to the histogram.
    /// This modifies the visualisation of the data.
    /// </summary>
    public ICommand ApplySettingsCommand
    {
      get
      {
        if(_applySettingsCommand == null)
        {
          _applySettingsCommand = new RelayCommand(
              param =>
              {
                // Copies each setting field by field into this instance's own histogram data.
                _histogramData1D.NoOfBinsX = this.Settings.HistogramData.NoOfBinsX;
                _histogramData1D.DataSetIndex = this.Settings.HistogramData.DataSetIndex;
                _histogramData1D.Title = this.Settings.HistogramData.Title;
                _histogramData1D.XAxisRange = this.Settings.HistogramData.XAxisRange;
                _histogramData1D.XPropertyName = this.Settings.HistogramData.XPropertyName;
                _histogramData1D.YAxisRange = this.Settings.HistogramData.YAxisRange;

                //reinitialize the uidata
                this.XAxisRange = new Burst_Analyzer.DataModel.Histogram.Range
                {
                  Low = _histogramData1D.XAxisRange.Low,
                  High = _histogramData1D.XAxisRange.High
                };
                // Assigning new Range objects through the properties gives the histogram data its
                // own ranges, separate from the ones just taken from the settings, and raises the
                // axis notifications.
                this.YAxisRange = new Burst_Analyzer.DataModel.Histogram.Range
                {
                  Low = _histogramData1D.YAxisRange.Low,
                  High = _histogramData1D.YAxisRange.High
                };
                // Runs after the copies, because binning needs the new bin count, property and x
                // range.
                Calculate();

                // Raising "Settings" also reaches Histogram1DViewModel_PropertyChanged, which
                // calls Calculate a second time.
                OnPropertyChanged("Settings");
                OnPropertyChanged("DisplayName");
                OnPropertyChanged("XAxisLabel");
                OnPropertyChanged("YAxisLabel");
              },
                 param =>
                 {
                   // Applying stays disabled while the settings view model reports an error.
                   if (!string.IsNullOrEmpty(Settings.Error)) return false;
                   return true;
                 });
        }
        return _applySettingsCommand;
      }
    }
    // Member for ApplySettingsCommand
    RelayCommand _applySettingsCommand;
    

    /// <summary>
    /// Updates the histogram using the current settings.
    /// This recalculates the histogram.
    /// </summary>
    public ICommand UpdateCommand
    {
      get
      {
        if (_updateCommand == null)
        {
          _updateCommand = new RelayCommand(
                 param =>
                 {
                   Calculate();
                 },
                 param =>
                 {
                   if (!string.IsNullOrEmpty(_settingsVM.Error)) return false;
                   return true;
                 }
             );
        }
        return _updateCommand;
      }
    }
    // Member for UpdateCommand
    RelayCommand _updateCommand;

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new data for the 1D histogram.
    /// </summary>
    /// <param name="histogramData">The data of the 1D histogram.</param>
    /// <param name="filteredDataSets">The filtered data sets the histogram can be based on.</param>
    /// <param name="repository">The list of histograms.</param>
    public Histogram1DViewModel(Burst_Analyzer.DataModel.Histogram.HistogramData1D histogramData, IEnumerable<FilteredDataSetViewModel> filteredDataSets, IList<Burst_Analyzer.DataModel.Histogram.HistogramData> repository)
    {
      if (repository == null)
        throw new ArgumentNullException("Histogram repository does not exist");
      else
        _histogramRepository = repository;

      if (histogramData == null)
        throw new ArgumentNullException("HistogramData");
      if (filteredDataSets == null)
        throw new ArgumentNullException("FilteredDataSetViewModel");

      _histogramData1D = histogramData;

      // ElementAt throws when DataSetIndex is outside the given data sets.
      this._filteredDataSet  = filteredDataSets.ElementAt(_histogramData1D.DataSetIndex);

      this._settingsVM = new HistogramSettings1DViewModel(_histogramData1D, filteredDataSets);
      this.RequestClose += HistogramViewModel_RequestClose;
      // The handler is attached before the first apply, so the initial "Settings" notification
      // already triggers it.
      this.PropertyChanged += Histogram1DViewModel_PropertyChanged;

      // create the initial histogram
      this.ApplySettingsCommand.Execute(null);
    }

    void Histogram1DViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "Settings":
          Calculate();
          break;
      }
    }

    void _histogramData_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      Calculate();
    }

    #endregion

    #region IDataErrorInfo
    public string Error
    {
      get
      {
        // A null column name falls through to the default case, so this whole-object error is
        // always empty; only the indexer reports errors for XMin and XMax.
        return this[null];
      }
    }

    public string this[string columnName]
    {
      get
      {
        switch (columnName)
        {
          case "XMax":
            // If either bound is null, the lifted comparison is false, so no error is reported.
            if (_histogramData1D.XAxisRange.High <= _histogramData1D.XAxisRange.Low)
              return "XMax must be greater than _histogramData.XMin";
            break;
          case "XMin":
            if (_histogramData1D.XAxisRange.Low >= _histogramData1D.XAxisRange.High)
              return "_histogramData.XMin must be smaller than XMax";
            break;
          default:
            break;
        }
        return string.Empty;
      }
    }
    #endregion


    internal double? GetXMin()
    {
      var minValue = (from item in _filteredDataSet.Items
              where item.IsEnabled
              from prop in item.Data
              where prop.Key == _histogramData1D.XPropertyName
              select prop.Value)
                .Min();

      // A minimum that is not IConvertible falls back to the current Low bound.
      if (minValue is IConvertible)
        return ((IConvertible)minValue).ToDouble(null);
      else
        return _histogramData1D.XAxisRange.Low;
    }

    internal double? GetXMax()
    {
      var maxValue = (from item in _filteredDataSet.Items
              where item.IsEnabled
              from prop in item.Data
              where prop.Key == _histogramData1D.XPropertyName
              select prop.Value)
                .Max();

      // A maximum that is not IConvertible falls back to the current High bound.
      if (maxValue is IConvertible)
        return ((IConvertible)maxValue).ToDouble(null);
      else
        return _histogramData1D.XAxisRange.High;
    }

    internal double GetYMax()
    {
      // Returns 0 when no counts exist yet, instead of calling Max on a null or empty array.
      if (_histogramData1D.YData != null && _histogramData1D.YData.Length > 0)
        return _histogramData1D.YData.Max();
      else
        return 0;
    }
  }
}

namespace Burst_Analyzer.Project.ViewModel
{
  using System;
  using System.Collections.Generic;
  using System.Windows.Input;

  /// <summary>
  /// ViewModel for the dialog that is used to create new histograms.
  /// </summary>
  public class NewHistogramDialogViewModel : WorkspaceViewModel
  {
    #region Fields

    // Backing store for the utility property.
    private HistogramType _histogramType;

    // Backing store for the utility property.
    private int _dataSetIndex;

    // Backing store for the ViewModel instance that handles the settings display.
    private HistogramSettingsViewModel _settingsVM;
    #endregion

    #region Properties

    public IEnumerable<string> HistogramTypes
    {
      get
      {
        return Enum.GetNames(typeof(HistogramType));
      }
    }

    public HistogramType HistogramType
    {
      get
      {
        return _histogramType;
      }
      set
      {
        if (_histogramType != value)
        {
          _histogramType = value;
          OnPropertyChanged("HistogramType");
          OnPropertyChanged("Settings");
        }
      }
    }

    /// <summary>
    /// Gets/sets the data sets the histogram can be based on.
    /// </summary>
    public IEnumerable<FilteredDataSetViewModel> DataSets { get; set; }
    public int DataSetIndex
    {
      get
      {
        return _dataSetIndex;
      }
      set
      {
        if (_dataSetIndex != value)
        {
          _dataSetIndex = value;
          OnPropertyChanged("DataSetIndex");
          OnPropertyChanged("Settings");
        }
      }
    }

    /// <summary>
    /// Gets the setting view model. Provides the initial value before a new histogram will be created.
    /// </summary>
    public HistogramSettingsViewModel Settings
    {
      get
      {
        switch (_histogramType)
        {
          case HistogramType.Hist1D:
            if (_settingsVM == null || !(_settingsVM is HistogramSettings1DViewModel))
            {
              int index = _settingsVM == null ? _dataSetIndex : _settingsVM.DataSetIndex;
              _settingsVM = new HistogramSettings1DViewModel(DataSets);
              _settingsVM.DataSetIndex = index;
            }
            break;
          case HistogramType.Hist2D:
            if (_settingsVM == null || !(_settingsVM is HistogramSettings2DViewModel))
            {
              int index = _settingsVM == null ? _dataSetIndex : _settingsVM.DataSetIndex;
              _settingsVM = new HistogramSettings2DViewModel(DataSets);
              _settingsVM.DataSetIndex = index;
            }
            break;
        }
        return _settingsVM;
      }
    }
    #endregion

    #region Events

    public event EventHandler RequestCreateHistogram;
    public void OnRequestCreateHistogram()
    {
      EventHandler handler = this.RequestCreateHistogram;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }
    #endregion

    #region Commands
    /// <summary>
    /// Triggers the creation of a new histogram.
    /// </summary>
    public ICommand CreateNewHistogramCommand
    {
      get
      {
        if (_createNewHistogramCommand == null)
        {
          _createNewHistogramCommand = new RelayCommand(
              param =>
              {
                OnRequestCreateHistogram();
              },
              param =>
              {
                if (!string.IsNullOrEmpty(this._settingsVM.Error)) return false;
                return true;
              });
        }
        return _createNewHistogramCommand;
      }
    }
    // Member for CreateNewHistogramCommand
    RelayCommand _createNewHistogramCommand;

    /// <summary>
    /// Dummy close command. It will not actually close the view.
    /// </summary>
    public new ICommand CloseCommand
    {
      get
      {
        if (CanClose)
          return base.CloseCommand;
        else
        {
          if (_closeCommand == null)
          {
            _closeCommand = new RelayCommand(
              p => { return; },
              x => { return false; });
          };
          return _closeCommand;
        }
      }
    }
    // Member for CloseCommand
    RelayCommand _closeCommand;

    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance.
    /// The constructor for the base class is called and the property change handler is attached.
    /// </summary>
    public NewHistogramDialogViewModel()
      : base()
    {
      PropertyChanged += NewHistogramDialogViewModel_PropertyChanged;
    }

    public NewHistogramDialogViewModel(IEnumerable<FilteredDataSetViewModel> dataSets)
      : this()
    {
      DataSets = dataSets;
      DisplayName = "";
    }

    void NewHistogramDialogViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "DataSetIndex":
          this.Settings.DataSetIndex = _dataSetIndex;
          OnPropertyChanged("Settings");
          break;
        case "HistogramType":
          OnPropertyChanged("Settings");
          break;
        default:
          break;
      }
    }
    #endregion
  }
}

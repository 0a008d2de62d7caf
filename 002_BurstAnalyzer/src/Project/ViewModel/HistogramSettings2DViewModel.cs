using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Text;
using Burst_Analyzer.DataModel.Histogram;

namespace Burst_Analyzer.Project.ViewModel
{
	public class HistogramSettings2DViewModel : HistogramSettingsViewModel, IDataErrorInfo
	{
		private HistogramData2D _settings2d;

		protected override HistogramData _settings
		{
			get { return _settings2d; }
			set { _settings2d = value as HistogramData2D; }
		}

		#region Properties
		/// <summary>Gets a list of data set names</summary>
		public IEnumerable<string> DataSetNames
		{
			get
			{
				var dataSetList = from dataSet in _dataSets select dataSet.DisplayName;
				return dataSetList.ToList();
			}
		}

		/// <summary>Gets the settings the histogram uses</summary>
		public override HistogramData HistogramData
		{
			get { return _settings2d; }
		}

		/// <summary>Gets or sets the X-axis minimum</summary>
		public double? XMin
		{
			get { return _settings2d.XAxisRange.Low; }
			set
			{
				if (_settings2d.XAxisRange.Low != value)
				{
					_settings2d.XAxisRange.Low = value;
					OnPropertyChanged("XMin");
				}
			}
		}

		/// <summary>Gets or sets the X-axis maximum</summary>
		public double? XMax
		{
			get { return _settings2d.XAxisRange.High; }
			set
			{
				if (_settings2d.XAxisRange.High != value)
				{
					_settings2d.XAxisRange.High = value;
					OnPropertyChanged("XMax");
				}
			}
		}

		/// <summary>Gets or sets the Y-axis minimum</summary>
		public double? YMin
		{
			get { return _settings2d.YAxisRange.Low; }
			set
			{
				if (_settings2d.YAxisRange.Low != value)
				{
					_settings2d.YAxisRange.Low = value;
					OnPropertyChanged("YMin");
				}
			}
		}

		/// <summary>Gets or sets the Y-axis maximum</summary>
		public double? YMax
		{
			get { return _settings2d.YAxisRange.High; }
			set
			{
				if (_settings2d.YAxisRange.High != value)
				{
					_settings2d.YAxisRange.High = value;
					OnPropertyChanged("YMax");
				}
			}
		}

		/// <summary>Gets or sets the number of bins in the x-axis</summary>
		public int NoOfBinsX
		{
			get { return _settings2d.NoOfBinsX; }
			set
			{
				if (_settings2d.NoOfBinsX != value)
				{
					_settings2d.NoOfBinsX = value;
					OnPropertyChanged("NoOfBinsX");
				}
			}
		}

		/// <summary>Gets or sets the number of bins in the y-axis</summary>
		public int NoOfBinsY
		{
			get { return _settings2d.NoOfBinsY; }
			set
			{
				if (_settings2d.NoOfBinsY != value)
				{
					_settings2d.NoOfBinsY = value;
					OnPropertyChanged("NoOfBinsY");
				}
			}
		}

		/// <summary>Gets or sets the Y-data name</summary>
		public string YPropertyName
		{
			get
			{
				if (_settings2d.YPropertyName == null)
					return string.Empty;
				return _settings2d.YPropertyName;
			}
			set
			{
				if (_settings2d.YPropertyName != value)
				{
					_settings2d.YPropertyName = value;
					OnPropertyChanged("YPropertyName");
				}
			}
		}

		/// <summary>Gets a list of column names</summary>
		public IEnumerable<string> ColumnNames
		{
			get
			{
				var colNames =
					_dataSets.ElementAt<FilteredDataSetViewModel>(_settings2d.DataSetIndex).PropColumns.Where<string>(
						_item => _item != "File");

				return colNames;
			}
		}

		/// <summary>Gets a command to auto-fill y-min and y-max with the range of the data</summary>
		public ICommand SetYRange
		{
			get
			{
				return new RelayCommand(p =>
				                        {
					                        Range range = _dataList.GetColumnDataRange(YPropertyName);
					                        if (range.Low < YMax)
					                        {
						                        // Set min first to avoid setting YMin > YMax
						                        YMin = range.Low;
						                        YMax = range.High;
					                        }
					                        else
					                        {
						                        // Set max first to avoid setting YMax < YMin
						                        YMax = range.High;
						                        YMin = range.Low;
					                        }
				                        },
				                        q =>
				                        {
				                        	if (!string.IsNullOrEmpty(YPropertyName))
				                        		return true;
				                        	return false;
				                        }
					);
			}
		}

		/// <summary>Gets a command to auto-fill X-min and X-max with the range of the data</summary>
		public ICommand SetXRange
		{
			get
			{
				return new RelayCommand(p =>
				                        {
					                        Range range = _dataList.GetColumnDataRange(XPropertyName);
					                        if (range.Low < XMax)
					                        {
						                        // Set min first to avoid setting XMin > XMax
						                        XMin = range.Low;
						                        XMax = range.High;
					                        }
					                        else
					                        {
						                        // Set max first to avoid setting XMax < XMin
						                        XMax = range.High;
						                        XMin = range.Low;
					                        }
				                        },
				                        q =>
				                        {
				                        	if (!string.IsNullOrEmpty(XPropertyName))
				                        		return true;
				                        	return false;
				                        });
			}
		}

        /// <summary>Gets a command to close the window. By default this closes the window and returns the settings data.</summary>
        private RelayCommand _closeCommand;
        public new ICommand CloseCommand
        {
            get
            {
                //if closing should be disabled, return the disabled close command
                if (!CanClose)
                {
                    if (_closeCommand == null)
                        _closeCommand = new RelayCommand(p => { }, x => false);
                    return _closeCommand;
                }

                //else return RelayCommand
                return base.CloseCommand;
            }
        }

		/// <summary>Gets a command to create a new histogram</summary>
		private RelayCommand _createNewHistogramCommand;

		public ICommand CreateNewHistogramCommand
		{
			get
			{
				if (_createNewHistogramCommand == null)
					_createNewHistogramCommand = new RelayCommand(param => OnRequestCreateHistogram(),
					                                              param =>
					                                              {
					                                              	if (string.IsNullOrEmpty(this[null]))
					                                              		return true;
					                                              	return false;
					                                              });

				return _createNewHistogramCommand;
			}
		}

		#endregion

		#region Events

		/// <summary>Occurs when create histogram command is invoked</summary>
		public event EventHandler RequestCreateHistogram;

		/// <summary>Called when the create histogram command is invoked</summary>
		public void OnRequestCreateHistogram()
		{
			EventHandler handler = RequestCreateHistogram;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		#endregion

		#region Constructor

		/// <summary>Initializes a new instance of the HistogramSettings2DViewModel class.</summary>
		public HistogramSettings2DViewModel(IEnumerable<FilteredDataSetViewModel> dataSets)
		{
			_settings2d = new HistogramData2D();
			_dataSets = dataSets;

			_dataList = _dataSets.ElementAt<FilteredDataSetViewModel>(_settings2d.DataSetIndex);
			PropertyChanged += HistogramSettings2DViewModel_PropertyChanged;
			_dataList.PropColumns.CollectionChanged += PropColumns_CollectionChanged;
			_canClose = false;
		}

		private void HistogramSettings2DViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DataSetIndex")
			{
				_dataList.PropColumns.CollectionChanged -= PropColumns_CollectionChanged;
				_dataList = _dataSets.ElementAt<FilteredDataSetViewModel>(_settings2d.DataSetIndex);
				_dataList.PropColumns.CollectionChanged += PropColumns_CollectionChanged;
				OnPropertyChanged("ColumnNames");
			}

			if (e.PropertyName != "Error")
			{
				OnPropertyChanged("Error");
				CommandManager.InvalidateRequerySuggested();
			}
		}

		/// <summary>Initializes a new instance of the HistogramSettings2DViewModel class.</summary>
		public HistogramSettings2DViewModel(HistogramData2D settings, IEnumerable<FilteredDataSetViewModel> dataSets)
		{
			_settings2d = settings;

			_dataSets = dataSets;
			_dataList = _dataSets.ElementAt<FilteredDataSetViewModel>(_settings2d.DataSetIndex);
			_dataList.PropColumns.CollectionChanged += PropColumns_CollectionChanged;
			PropertyChanged += HistogramSettings2DViewModel_PropertyChanged;
			_canClose = true;
		}

		#endregion

		#region Methods

		private void PropColumns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			OnPropertyChanged("ColumnNames");
		}

		#endregion

		#region Error checking

		/// <summary>Gets an error message indicating what is wrong with this object.</summary>
		public override string Error
		{
			get
			{
				return this[null];
			}
		}

		/// <summary>Error checking of inputs </summary>
		/// <param name="columnName">the name of the property to check</param>
		/// <returns>string for error message</returns>
		public override string this[string columnName]
		{
			get
			{
				var newLine = Environment.NewLine;
				var result = new StringBuilder();

				// Check that the Xmin value is < XMax and NOT null
				if (string.IsNullOrEmpty(columnName) || columnName == "XMin")
				{
					if (XMin != null)
						if (XMin > XMax && XMin != null && XMax != null)
							result.Append("Please enter a value <= " + XMax.ToString() + newLine);
				}

				// Check that the Xmax value is > XMin and NOT null
				if (string.IsNullOrEmpty(columnName) || columnName == "XMax")
				{
					if (XMax != null)
						if (XMax < XMin && XMax != null && XMin != null)
							result.Append("Please enter a value >" + XMin.ToString() + newLine);
				}

				// Check that the Ymin value is < YMax and NOT null
				if (string.IsNullOrEmpty(columnName) || columnName == "YMin")
				{
					if (YMin != null)
						if (YMin > YMax && YMin != null && YMax != null)
							result.Append("Please enter a value <= " + YMax.ToString() + newLine);
				}

				// Check that the Ymax value is > YMin
				if (string.IsNullOrEmpty(columnName) || columnName == "YMax")
				{
					if (YMax < YMin && YMax != null && YMin != null)
						result.Append("please select a positive integer > Y_min" + newLine);
				}

				// Check that the Y property is not null
				if (string.IsNullOrEmpty(columnName) || columnName == "YPropertyName")
				{
					if (string.IsNullOrEmpty(YPropertyName))
						result.Append("please select y data" + newLine);
				}

				// Check that the bin number in X is within range
				if (string.IsNullOrEmpty(columnName) || columnName == "NoOfBinsX")
				{
					if (NoOfBinsX < 1 || NoOfBinsX > 10000) //check value -> limit 10000
						result.Append("Please enter a value between 2 and 10000" + newLine);
				}

				// Check that the bin number in Y is within range
				if (string.IsNullOrEmpty(columnName) || columnName == "NoOfBinsY")
				{
					if (NoOfBinsY < 1 || NoOfBinsY > 10000) //check value -> limit 10000
						result.Append("Please enter a value between 2 and 10000" + newLine);
				}

				result.Append(base[columnName]);

				// Remove the last newline
				if (result.Length != 0)
				{
					return result.ToString().TrimEnd();
				}
				else
					return null;
			}
		}

		#endregion
	}
}

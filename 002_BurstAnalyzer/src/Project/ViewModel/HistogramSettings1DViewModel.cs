/*
 * Edits a one-dimensional histogram's settings (axis ranges, X bin count, source data set and
 * column), writing each value into a HistogramData1D and notifying only on real change. _dataList
 * follows the selected data set: when DataSetIndex changes, the column-collection subscription
 * moves to the new set so ColumnNames refreshes. Validation adds range and bin checks on top of
 * the base class checks. CreateNewHistogramCommand only raises RequestCreateHistogram for a
 * listener to build the histogram.
 */
using Burst_Analyzer.DataModel.Histogram;
using Burst_Analyzer.Project.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;

namespace Burst_Analyzer.Project.ViewModel
{
    public class HistogramSettings1DViewModel : HistogramSettingsViewModel, IDataErrorInfo
    {
        private HistogramData1D _settings1D;
        private RelayCommand _closeCommand;
        private RelayCommand _createNewHistogramCommand;

        /// <summary>
        /// Names are listed in data set order, so a position in this list equals the matching
        /// DataSetIndex.
        /// </summary>
        public IEnumerable<string> DataSetNames
        {
            get
            {
                var list = from dataSet in _dataSets
                           select dataSet.DisplayName;

                return list.ToList();

            }
        }

        /// <summary>
        /// This exposes _settings1D to the base class as read-only; assigning throws
        /// NotSupportedException.
        /// </summary>
        protected override HistogramData _settings
        {
            get { return _settings1D; }
            set { throw new System.NotSupportedException(); }
        }

        public override HistogramData HistogramData
        {
            get{ return _settings1D;}
        }
       
        /// <summary>
        /// Null means no bound. The lifted != treats null versus any number as a change, so
        /// switching between null and a value notifies.
        /// </summary>
        public double? XMin
        {
            get { return _settings1D.XAxisRange.Low; }
            set
            {
                if (_settings1D.XAxisRange.Low != value)
                {
                    _settings1D.XAxisRange.Low = value;
                    OnPropertyChanged("XMin");
                }
            }
        }

        public double? XMax
        {
            get { return _settings1D.XAxisRange.High ; }
            set
            {
                if (_settings1D.XAxisRange.High != value)
                {
                    _settings1D.XAxisRange.High = value;
                    OnPropertyChanged("XMax");
                }
            }
        }

        public double? YMin
        {
            get { return _settings1D.YAxisRange.Low; }
            set
            {
                if (_settings1D.YAxisRange.Low != value)
                {
                    _settings1D.YAxisRange.Low = value;
                    OnPropertyChanged("YMin");
                }
            }
        }
        public double? YMax
        {
            get { return _settings1D.YAxisRange.High; }
            set
            {
                if (_settings1D.YAxisRange.High != value)
                {
                    _settings1D.YAxisRange.High = value;
                    OnPropertyChanged("YMax");
                }
            }
        }

        public int NoOfBinsX
        {
            get
            {
                return _settings1D.NoOfBinsX;
            }
            set
            {
                if (_settings1D.NoOfBinsX != value)
                {
                    _settings1D.NoOfBinsX= value;
                    OnPropertyChanged("NoOfBinsX");
                }
            }
        }


        public IEnumerable<string> ColumnNames
        {
            get
            {
                // The result is an empty list when there are no data sets or the index is out of
                // range. Otherwise it is the selected set's columns without "File", filtered
                // lazily when enumerated.
                if(_dataSets.Count()>0 && _settings1D.DataSetIndex >= 0 && _settings1D.DataSetIndex < _dataSets.Count())
                {
                    IEnumerable<string> columns = _dataSets.ElementAt(_settings1D.DataSetIndex).PropColumns.Where(_item => _item != "File");
                    return columns;
                }

                return new List<string>();
            
            }
        }

        public ICommand SetXRange
        {
            get
            {
               // A new command is built on every read. The assignment order keeps XMin <= XMax at
               // the intermediate step. Example: XMin 0, XMax 10, new range 20..30. Since 20 is
               // not below 10, XMax becomes 30 first, then XMin becomes 20. If range.Low is null,
               // the lifted < is false and the else branch runs.
               return new RelayCommand(p =>
                {
                    Range range = _dataList.GetColumnDataRange(XPropertyName);
                    if(range.Low < XMax && range.Low != null && XMax != null)
                    {
                        XMin = range.Low;
                        XMax = range.High;
                    }
                    else {
                       XMax = range.High;
                       XMin = range.Low;
                    }
                }, q =>
                {
                    // The range can be taken only once a data column is chosen.
                    if(!string.IsNullOrEmpty(XPropertyName))
                        return true;
                    return false;
                });
                
         }
        }

        /// <summary>
        /// This hides the base property with new, so it applies only where the object is seen as
        /// this type. When CanClose is false, it returns a cached command whose can-execute is
        /// always false.
        /// </summary>
        public new ICommand CloseCommand
        {
            get
            {
                if(CanClose)
                    return base.CloseCommand;

                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand(p=> { return;}, x => { return false; });
                }

                return _closeCommand;
            }

        }

        public ICommand CreateNewHistogramCommand
        {
            get
            {
                if (_createNewHistogramCommand == null)
                {
                    _createNewHistogramCommand = new RelayCommand(param => 
                    {
                        OnRequestCreateHistogram();
                    });
                }
                return _createNewHistogramCommand;
            }
        }

        public event EventHandler RequestCreateHistogram;
        public void OnRequestCreateHistogram()
        {

            EventHandler handler = RequestCreateHistogram;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The chained private constructor runs first, so the PropertyChanged handler is already
        /// attached. This starts from a new HistogramData1D on data set 0, so dataSets must contain
        /// at least one element, or ElementAt throws.
        /// </summary>
        public HistogramSettings1DViewModel(IEnumerable<FilteredDataSetViewModel> dataSets)
            :this()
        {
            _settings1D = new HistogramData1D();

            _dataSets = dataSets;
            DataSetIndex = 0;
            _dataList = dataSets.ElementAt(_settings1D.DataSetIndex);
            _dataList.PropColumns.CollectionChanged += PropColumns_CollectionChanged;
        }

        void PropColumns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
           OnPropertyChanged("ColumnNames");
        }

        /// <summary>
        /// Both public constructors chain here for the shared non-closable state and the
        /// DataSetIndex handler.
        /// </summary>
        private HistogramSettings1DViewModel():base()
        {
            _canClose = false;
            PropertyChanged += this.HistogramSettings1DViewModel_PropertyChanged;
        }

        /// <summary>
        /// The given HistogramData1D is used as is, so edits here change it directly. Its
        /// DataSetIndex must be a valid index into dataSets.
        /// </summary>
        public HistogramSettings1DViewModel(HistogramData1D settings, IEnumerable<FilteredDataSetViewModel> dataSets)
            : this()
        {
            _settings1D = settings;
            _dataSets = dataSets;
            _dataList = dataSets.ElementAt(_settings1D.DataSetIndex);
            _dataList.PropColumns.CollectionChanged += PropColumns_CollectionChanged;
            _canClose = false;
        }


        /// <summary>
        /// When DataSetIndex changes to a non-negative value, the column subscription moves from
        /// the old set to the new one. Only the selected set's column changes then refresh
        /// ColumnNames. A negative index keeps the old set, and an index past the end makes
        /// ElementAt throw.
        /// </summary>
        private void HistogramSettings1DViewModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {

            switch (e.PropertyName)
            {
                case "DataSetIndex":
                    if (DataSetIndex >= 0)
                    {
                        _dataList.PropColumns.CollectionChanged -= PropColumns_CollectionChanged;
                        _dataList = _dataSets.ElementAt(DataSetIndex);
                        _dataList.PropColumns.CollectionChanged += PropColumns_CollectionChanged;
                        OnPropertyChanged("ColumnNames");
                    }
                    break;
            }
        }

        public override string Error
        {
            get { return this[null]; }
        }

        /// <summary>
        /// A null or empty name runs every check. Example: XMin 5 and XMax 3 give both "&lt;= 3"
        /// and "&gt;5" messages. A null bound skips the range checks. YMax below 1 fails. NoOfBinsX
        /// fails only outside 1 to 10000. Trailing newlines are trimmed, and null means no error.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                string newLine = System.Environment.NewLine;

                StringBuilder errorMessages = new StringBuilder();
                if (string.IsNullOrEmpty(columnName) || columnName == "XMin")
                {
                    if (XMin != null)
                    {
                        if (XMin > XMax && XMin != null && XMax != null)
                            errorMessages.Append("Please enter a value <= " + XMax.ToString() + newLine);
                    }
                }
                if (string.IsNullOrEmpty(columnName) || columnName == "XMax")
                {
                    if (XMax != null)
                    {
                        if (XMax < XMin && XMin != null && XMax != null)
                            errorMessages.Append("Please enter a value >" + XMin.ToString() + newLine);
                    }
                }
                if (string.IsNullOrEmpty(columnName) || columnName == "YMax")
                {
                    if (YMax < 1 && YMax != null)
                    {
                        errorMessages.Append("please select a positive integer" + newLine);
                    }
                }
                
                if (string.IsNullOrEmpty(columnName) || columnName == "NoOfBinsX")
                {
                    if (NoOfBinsX < 1 || NoOfBinsX > 10000)
                        errorMessages.Append("Please enter a value between 2 and 10000" + newLine);
                }

                errorMessages.Append(base[columnName]);
                if (errorMessages.Length != 0)
                {
                    return errorMessages.ToString().TrimEnd();
                }
                return null;
            }
        }
    }
}

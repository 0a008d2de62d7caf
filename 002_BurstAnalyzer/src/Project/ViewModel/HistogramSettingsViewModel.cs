/*
 * Base class for histogram settings editors. It exposes the shared fields of a HistogramData (X
 * column, axis labels, data set index) through properties that notify only on change, and supplies
 * default labels and the common IDataErrorInfo checks. Derived classes provide the data object
 * through _settings and fill _dataSets and _dataList, which every property and check here reads.
 */
using Burst_Analyzer.DataModel;
using Burst_Analyzer.DataModel.Histogram;
using Burst_Analyzer.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

namespace Burst_Analyzer.Project.ViewModel
{
    public abstract class HistogramSettingsViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Derived classes keep this as the data set at DataSetIndex.
        /// </summary>
        protected FilteredDataSetViewModel _dataList;
        protected IEnumerable<FilteredDataSetViewModel> _dataSets;
        /// <summary>
        /// Every property here reads and writes through this, so a derived class must return a
        /// non-null object before any binding reads it.
        /// </summary>
        protected abstract HistogramData _settings { get; set; }
        public abstract HistogramData HistogramData { get; }

        /// <summary>
        /// Derived classes assign this field directly in constructors, which bypasses the CanClose
        /// notification.
        /// </summary>
        protected bool _canClose;
        public bool CanClose
        {
            get { return _canClose; }
            set { 
                    if(_canClose!=value)
                    {
                        _canClose = value;
                        OnPropertyChanged("CanClose");
                    }
                }
        }
        public string XPropertyName
        {
            get
            {
                // A null column reads as empty, so both validation and SetXRange's can-execute
                // treat an unset column as not chosen.
                if (_settings.XPropertyName == null)
                    return string.Empty;
                return _settings.XPropertyName;
            }
            set
            {
                if (_settings.XPropertyName != value)
                {
                    _settings.XPropertyName = value;
                    OnPropertyChanged("XPropertyName");
                }
            }
        }

        public string XAxisLabel
        {
            get
            {
                // With no stored label, the label comes from Utils.Units keyed by column name, and
                // an unknown column gives empty. A stored non-empty label always wins, and storing
                // an empty string brings back the derived label.
                if (_settings.XAxisLabel == null || _settings.XAxisLabel == string.Empty)
                {
                    if (_settings.XPropertyName == null)
                        return string.Empty;
                    string label;
                    if (!Utils.Units.TryGetValue(_settings.XPropertyName, out label))
                        return string.Empty;

                    return label;
                }
                return _settings.XAxisLabel;
            }
            set
            {
                if (_settings.XAxisLabel == value)
                    return;
                _settings.XAxisLabel = value;
                OnPropertyChanged("XAxisLabel");
            }
        }

        public string YAxisLabel
        {
            get
            {
                // An empty or null Y label reads as "counts/bin".
                if (_settings.YAxisLabel == null || _settings.YAxisLabel == string.Empty)
                    return "counts/bin";
                return _settings.YAxisLabel;
            }
            set
            {
                if (_settings.YAxisLabel == value)
                    return;
                _settings.YAxisLabel = value;
                OnPropertyChanged("YAxisLabel");
            }
        }

        public int DataSetIndex {
            get {
                    return _settings.DataSetIndex;
                }
            set
            {
                if (_settings.DataSetIndex != value)
                {
                    _settings.DataSetIndex = value;
                    // Derived classes listen for this notification to switch _dataList to the
                    // newly selected data set.
                    OnPropertyChanged("DataSetIndex");
                }
            }
        
        
        }

        public virtual string Error
        {
            get { return this[null]; }
        }

        /// <summary>
        /// Checks for errors in properties
        /// </summary>
        /// <param name="columnName">column name. Pass in null if want to check for all errors</param>
        /// <returns>validation error message</returns>
        public virtual string this[string columnName]
        {
            get
            {
                string newLine = System.Environment.NewLine;

                StringBuilder errorMessages = new StringBuilder();
                if (string.IsNullOrEmpty(columnName) || columnName == "XPropertyName")
                {
                    if (string.IsNullOrEmpty(XPropertyName))
                        errorMessages.Append("Please select data column" + newLine);
                }
                if (string.IsNullOrEmpty(columnName) || columnName == "DataSetIndex")
                {
                    // With three data sets the valid indices are 0 to 2, so index 3 (3 + 1 > 3)
                    // and index -1 both add the message. Count() enumerates _dataSets on each
                    // check.
                    if (DataSetIndex + 1 > _dataSets.Count() || DataSetIndex < 0)
                        errorMessages.Append("Please select a data set" + newLine);
                }

                if (errorMessages.Length != 0)
                {
                    return errorMessages.ToString().TrimEnd();
                }
                return null;
            }
        }

        protected HistogramSettingsViewModel()
        {

        }

    }
}

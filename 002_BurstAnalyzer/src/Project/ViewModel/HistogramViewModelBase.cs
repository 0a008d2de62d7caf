/*
 * Shared base for histogram workspaces. It holds the data set to chart and the repository the
 * histogram belongs to, leaves Calculate and _histogramData to derived classes, and offers save
 * commands that pass this whole view model to Utils.
 */
using System;
using System.Collections.Generic;
using Burst_Analyzer.DataModel;
using Burst_Analyzer.DataModel.Histogram;
using System.Windows.Input;
using Burst_Analyzer.Utilities;

namespace Burst_Analyzer.Project.ViewModel
{
    public abstract class HistogramViewModelBase : WorkspaceViewModel
    {
        protected IList<HistogramData> _histogramRepository;
        protected FilteredDataSetViewModel _filteredDataSet;

        RelayCommand _saveBitmapCommand;
        RelayCommand _saveAsciiCommand;

        /// <summary>
        /// Read when the workspace closes to decide which entry to drop from the repository.
        /// </summary>
        protected abstract HistogramData _histogramData { get; }

        public abstract void Calculate();

        /// <summary>
        /// The setter raises FilteredList every time, even when the same value is assigned again.
        /// </summary>
        public FilteredDataSetViewModel FilteredList 
        { 
            get
            {
                return _filteredDataSet;
            } 
            set 
            {
                _filteredDataSet = value;
                base.OnPropertyChanged("FilteredList");
            } 
        }

        /// <summary>
        /// Removes whatever _histogramData returns at close time. This class attaches it to no
        /// event.
        /// </summary>
        protected void HistogramViewModel_RequestClose(object sender, EventArgs e)
        {
            _histogramRepository.Remove(_histogramData);
        }
        #region Commands
        /// <summary>
        /// The command is created on first access and reused after that, like SaveAsciiCommand.
        /// </summary>
        public ICommand SaveBitmapCommand
        {
            get 
            {
                if (_saveBitmapCommand == null)
                    _saveBitmapCommand = new RelayCommand(param => Utils.SaveBitmap(this));
                return _saveBitmapCommand;
            }
        }

        public ICommand SaveAsciiCommand
        {
            get
            {
                if (_saveAsciiCommand == null)
                    _saveAsciiCommand = new RelayCommand(param => Utils.SaveAscii(this));
                return _saveAsciiCommand;
            }
        }
        #endregion
    }
}

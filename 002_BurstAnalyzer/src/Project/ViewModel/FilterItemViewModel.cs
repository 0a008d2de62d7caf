using System;
using System.Windows.Input;
using Burst_Analyzer.DataModel;
using Burst_Analyzer.Project;

namespace Burst_Analyzer.Project.ViewModel
{
	public class FilterItemViewModel : ViewModelBase
	{
	    RelayCommand _requestDeleteCommand;
	    public FilterCondition _filterCondition { get; private set; }
	    public FilterItemViewModel(FilterCondition filterCondition)
		{
			if (filterCondition == null)
				throw new ArgumentNullException("FilterCondition");
			_filterCondition = filterCondition;
		}
	    public FilterItemViewModel()
		{
			_filterCondition = new FilterCondition();
		}

        #region Properties

	    public Double? ThresholdMin
	    {
	        get
	        {
	            return _filterCondition.ThresholdMin;
	        }
	        set
	        {
	            if (_filterCondition.ThresholdMin != value)
	            {
	                _filterCondition.ThresholdMin = value;
	                OnPropertyChanged("ThresholdMin");
	            }
	        }
	    }
        public Double? ThresholdMax
        {
            get
            {
                return _filterCondition.ThresholdMax;
            }
            set
            {
                if (_filterCondition.ThresholdMax != value)
                {
                    _filterCondition.ThresholdMax = value;
                    OnPropertyChanged("ThresholdMax");
                }
            }
        }
        public String ParamId
        {
            get
            {
                return _filterCondition.PropertyName;
            }
            set
            {
                if (_filterCondition.PropertyName != value)
                {
                    _filterCondition.PropertyName = value;
                    OnPropertyChanged("ParamId");
                }
            }
        }
        public Boolean IsEnabled
		{
			get
			{
				return _filterCondition.Enabled;
			}
			set
			{
				if (_filterCondition.Enabled != value)
				{
					_filterCondition.Enabled = value;
					OnPropertyChanged("IsEnabled");
				}
			}
		}
        #endregion

        #region Commands

        public ICommand RequestDeleteCommand
		{
			get
			{
				if (_requestDeleteCommand == null)
					_requestDeleteCommand = new RelayCommand(param => this.OnRequestDelete());
				return _requestDeleteCommand;
			}
		}
		public event EventHandler RequestDelete;
		void OnRequestDelete()
		{
			if (RequestDelete != null)
				RequestDelete(this, EventArgs.Empty);
		}
        #endregion
	}
}

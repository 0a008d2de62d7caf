/*
 * Wraps one FilterCondition for editing in the UI. Every property reads and writes straight
 * through to the condition and raises its own notification only when the value differs. Deleting
 * is left to the owner: RequestDeleteCommand only raises RequestDelete.
 */
using System;
using System.Windows.Input;
using Burst_Analyzer.DataModel;
using Burst_Analyzer.Project;

namespace Burst_Analyzer.Project.ViewModel
{
	public class FilterItemViewModel : ViewModelBase
	{
	    RelayCommand _requestDeleteCommand;
	    /// <summary>
	    /// Holds the condition by reference, so edits here change the object the owning Filter
	    /// holds.
	    /// </summary>
	    public FilterCondition FilterCondition { get; private set; }
	    public FilterItemViewModel(FilterCondition filterCondition)
		{
			if (filterCondition == null)
				throw new ArgumentNullException("FilterCondition");
			FilterCondition = filterCondition;
		}
	    /// <summary>
	    /// Creates a fresh condition that is not attached to any Filter.
	    /// </summary>
	    public FilterItemViewModel()
		{
			FilterCondition = new FilterCondition();
		}

        #region Properties

	    /// <summary>
	    /// The nullable comparison treats null against a number as a change and two nulls as equal,
	    /// so clearing an already empty bound raises nothing.
	    /// </summary>
	    public Double? ThresholdMin
	    {
	        get
	        {
	            return FilterCondition.ThresholdMin;
	        }
	        set
	        {
	            if (FilterCondition.ThresholdMin != value)
	            {
	                FilterCondition.ThresholdMin = value;
	                OnPropertyChanged("ThresholdMin");
	            }
	        }
	    }
        public Double? ThresholdMax
        {
            get
            {
                return FilterCondition.ThresholdMax;
            }
            set
            {
                if (FilterCondition.ThresholdMax != value)
                {
                    FilterCondition.ThresholdMax = value;
                    OnPropertyChanged("ThresholdMax");
                }
            }
        }
        /// <summary>
        /// Exposes the condition's PropertyName under the name ParamId, so bindings must use
        /// ParamId.
        /// </summary>
        public String ParamId
        {
            get
            {
                return FilterCondition.PropertyName;
            }
            set
            {
                if (FilterCondition.PropertyName != value)
                {
                    FilterCondition.PropertyName = value;
                    OnPropertyChanged("ParamId");
                }
            }
        }
        public Boolean IsEnabled
		{
			get
			{
				return FilterCondition.Enabled;
			}
			set
			{
				if (FilterCondition.Enabled != value)
				{
					FilterCondition.Enabled = value;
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
		/// <summary>
		/// Raised only when a handler is attached; otherwise the command does nothing.
		/// </summary>
		void OnRequestDelete()
		{
			if (RequestDelete != null)
				RequestDelete(this, EventArgs.Empty);
		}
        #endregion
	}
}

/*
 * Edits the condition list of one Filter and keeps one FilterItemViewModel per condition in Items.
 * Adding and deleting change the Filter and Items together, so both stay the same size. The column
 * names offered to conditions come live from the parent data set's PropColumns without "File", and
 * ColumnNames is re-announced after every change to that collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Burst_Analyzer.DataModel;
using System;
using System.Collections.Specialized;
namespace Burst_Analyzer.Project.ViewModel
{
	public class FilterViewModel : ViewModelBase
	{
        Filter _filter;
        FilteredDataSetViewModel _parent;
        RelayCommand _addFilterCommand;

        public ObservableCollection<FilterItemViewModel> Items { get; set; }
        /// <summary>
        /// The query is deferred, so every enumeration reflects the current columns.
        /// </summary>
        public IEnumerable<String> ColumnNames
        {
            get
            {
                var _items = from _item in _parent.PropColumns
                               where _item != "File"
                               select _item;
                return _items;
            }
        }
		public FilterViewModel(Filter filter, FilteredDataSetViewModel parent)
		{
			if (parent == null)
				throw new ArgumentNullException("class:FilteredDataSetViewModel");
            if (filter == null)
                throw new ArgumentNullException("class:Filter");
			_filter = filter;
			_parent = parent;
            // Requires the parent's PropColumns to exist already, since the subscription
            // dereferences it.
            _parent.PropColumns.CollectionChanged += OnListChanged;
            Items = new ObservableCollection<FilterItemViewModel>();
            FilterItemViewModel fi;
            foreach (FilterCondition fc in filter)
            {
                fi = new FilterItemViewModel(fc);
                fi.RequestDelete += OnDeleteFilterItem;
                Items.Add(fi);
            }

		}

        #region Commands

        /// <summary>
        /// The new condition is added to the model first and then wrapped, so Items and the Filter
        /// gain an entry together.
        /// </summary>
        public ICommand AddFilterCommand
		{
			get
			{
				if (_addFilterCommand == null)
					_addFilterCommand = new RelayCommand(param => 
					{
						FilterCondition fc = new FilterCondition();
						_filter.Add(fc);
						FilterItemViewModel fi = new FilterItemViewModel(fc);
						fi.RequestDelete += OnDeleteFilterItem;
						Items.Add(fi);
                    });
				return _addFilterCommand;
			}
        }
        #endregion


		/// <summary>
		/// The sender must be a FilterItemViewModel. Unsubscribing first means the removed wrapper
		/// no longer calls back here.
		/// </summary>
		void OnDeleteFilterItem(object sender, EventArgs e)
		{
			FilterItemViewModel filterItem = sender as FilterItemViewModel;
            filterItem.RequestDelete -= OnDeleteFilterItem;
			_filter.Remove(filterItem.FilterCondition);
			Items.Remove(filterItem);
		}

        void OnListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("ColumnNames");
        }
	}
}

/*
 * Builds a flat, filterable and grouped list of burst or step rows from a project tree and exposes
 * it to a data grid. The constructor walks the first tree branch through AddBranchHelper and
 * AddItemHelper. Each node that matches DataSetType is wrapped in a FilteredProjectItemViewModel,
 * run through the filter, counted, checked for new column names and indexed by its ID. Items feeds
 * a DataGridCollectionView grouped by GroupKey, whose item properties are rebuilt from
 * PropColumns. Tree-node and row PropertyChanged events then keep rows, counters and enabled flags
 * current, so _index, Items and the counters must always change together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Burst_Analyzer.DataModel;
using Burst_Analyzer.DataModel.Histogram;
using Xceed.Wpf.DataGrid;

namespace Burst_Analyzer.Project
{
	public class FilteredDataSetViewModel : WorkspaceViewModel
	{
		readonly FilteredDataSet _filteredDataSet;
		/// <summary>
		/// The list that AddToWorkspace and RemoveFromWorkspace add this data set to and remove it
		/// from.
		/// </summary>
		readonly List<FilteredDataSet> _parent;

		RelayCommand _addToWorkspace;
		RelayCommand _removeFromWorkspace;
		RelayCommand _filterExecuteCommand;
		RelayCommand _refreshViewModelCommand;

        /// <summary>
        /// Maps a tree node ID to its row. AddItemHelper fills it before Items, so a duplicate ID
        /// makes Dictionary.Add throw while Items is still unchanged.
        /// </summary>
        Dictionary<int, FilteredProjectItemViewModel> _index;
	    /// <summary>
	    /// Both counters are kept by hand rather than counted from Items. AddItemHelper,
	    /// RemoveItem, UpdateFilterAll and UpdateFilterItem are the only places that change them.
	    /// </summary>
	    int _totalItemsCount;
        int _enabledItemsCount;

        /// <summary>
        /// Mirror of PropColumns used for quick duplicate checks in CheckPropColumns. The Reset
        /// branch of OnCollectionChanged removes entries from both so they stay in step.
        /// </summary>
        Dictionary<string, bool> _columnNames;

		public FilteredDataSetViewModel(FilteredDataSet filteredDataSet, List<FilteredDataSet> parent, IList<ProjectTreeItemViewModel> firstTreeBranch)
		{
			if (filteredDataSet == null)
				throw new ArgumentNullException("filteredDataSet");
			_filteredDataSet = filteredDataSet;

            if (parent == null)
                throw new ArgumentNullException("parent");
            _parent = parent;

            // Must exist before FilterViewModel is built, because that constructor subscribes to
            // PropColumns.CollectionChanged.
            PropColumns = new System.Collections.ObjectModel.ObservableCollection<string>();
            _columnNames = new Dictionary<string, bool>();

            if (_filteredDataSet.Filter == null)
                throw new ArgumentNullException("class:Filter");
            FilterSet = new ViewModel.FilterViewModel(_filteredDataSet.Filter, this);                                                        

            // The index and counters must be ready before CreateDataSet starts adding rows.
            _index =new Dictionary<int, FilteredProjectItemViewModel>();
		    _totalItemsCount = 0;
            _enabledItemsCount = 0;

            CreateDataSet(firstTreeBranch);

		    // View wraps Items, so it can only be created after CreateDataSet has assigned the
		    // collection.
		    View = new DataGridCollectionView(Items);
            View.GroupDescriptions.Add(new DataGridGroupDescription("GroupKey"));

		    if (PropColumns != null)
		        RefreshViewColumns();
            // The handlers are attached only after View exists, because both reach View. Columns
            // found while the tree was loaded are covered by the explicit RefreshViewColumns call
            // above.
            PropColumns.CollectionChanged += PropColumns_CollectionChanged;
		    this.PropertyChanged += FilteredDataSetViewModel_PropertyChanged;
		}

        /// <summary>
        /// Reacts to this object's own notifications: "PropColumns" rebuilds the grid's item
        /// properties and "Items" refreshes View.
        /// </summary>
        void FilteredDataSetViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case "PropColumns":
                    if(PropColumns != null)
                        RefreshViewColumns();
                    break;
                case "Items":
                    View.Refresh();
                    break;
            }
        }
        

        void PropColumns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Dispatcher.Invoke runs the rebuild synchronously on the application's dispatcher
            // thread, so View is touched there whichever thread changed PropColumns.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => RefreshViewColumns()));
        }
		#region Properties

		/// <summary>
		/// Writes straight through to the model's name and notifies only on an actual change.
		/// </summary>
		public string DisplayName
		{
			get
			{
				return _filteredDataSet.Name;
			}
			set
			{
				if (_filteredDataSet.Name != value)
				{
					_filteredDataSet.Name = value;
					OnPropertyChanged("DisplayName");
				}
			}
		}
		public ViewModel.FilterViewModel FilterSet { get; private set; }
		/// <summary>
		/// Running count of filter evaluations done by UpdateFilterAll and UpdateFilterItem. It is
		/// never reset.
		/// </summary>
		public int RaisedEventsFilterExecute { get; private set; }
		public int DataSetType { get { return _filteredDataSet.DataSetType; } }

        public System.Collections.ObjectModel.ObservableCollection<string> PropColumns { get; private set; }
        public ObservableCollectionEx<FilteredProjectItemViewModel> Items { get; set; }
        /// <summary>
        /// Returns null for an unknown ID instead of throwing, and RemoveItem relies on that.
        /// </summary>
        public FilteredProjectItemViewModel this[int key]
        {
            get
            {
                if (!_index.ContainsKey(key))
                    return null;
                return _index[key];
            }
        }
        #endregion


        #region Commands

        public ICommand AddToWorkspaceCommand
		{
			get
			{
				if (_addToWorkspace == null)
					_addToWorkspace = new RelayCommand(param => this.AddToWorkspace());
				return _addToWorkspace;
			}
		}
		public ICommand RemoveFromWorkspaceCommand
		{
			get
			{
				if (_removeFromWorkspace == null)
					_removeFromWorkspace = new RelayCommand(param => this.RemoveFromWorkspace());
				return _removeFromWorkspace;
			}
		}
		public ICommand FilterExecuteCommand
		{
			get
			{
				if (_filterExecuteCommand == null)
					_filterExecuteCommand = new RelayCommand(param => UpdateFilterAll());
				return _filterExecuteCommand;
			}
		}
        /// <summary>
        /// Calls Items.Update and then replays a Reset through OnCollectionChanged, which trims the
        /// extra columns and rebuilds every row's Data and filter state.
        /// </summary>
        public ICommand RefreshViewModelCommand
        {
            get
            {
                if (_refreshViewModelCommand == null)
                    _refreshViewModelCommand = new RelayCommand(param =>
                    {
                        this.Items.Update();
                        this.OnCollectionChanged(this, new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
                    });
                return _refreshViewModelCommand;
            }
        }
		#endregion
        
		public int TotalItemsCount{ get { return _totalItemsCount; } }
        public int EnabledItemsCount{ get { return _enabledItemsCount; } }

        /// <summary>
        /// Items is created and subscribed before filling, so every row added while the tree is
        /// walked is hooked up by OnCollectionChanged. Nodes met before the first file node get a
        /// null group key.
        /// </summary>
        void CreateDataSet(IList<ProjectTreeItemViewModel> firstTreeBranch)
        {
            Items = new ObservableCollectionEx<FilteredProjectItemViewModel>();
            Items.CollectionChanged += this.OnCollectionChanged;

            this.AddBranchHelper(firstTreeBranch, null);
        }

        /// <summary>
        /// Adds only this node, not its children. Its group key is the file name of the nearest
        /// ProjectFileViewModel ancestor, so such an ancestor must exist because GetGroupInfo
        /// dereferences it.
        /// </summary>
        public void AddItem(ProjectTreeItemViewModel treeItem)
        {
            var parentFile = GetParentProjectFile(treeItem);
            AddItemHelper(treeItem, GetGroupInfo(parentFile));
            treeItem.PropertyChanged += treeItem_PropertyChanged;
        }

        /// <summary>
        /// Does nothing for an unknown ID. The counters are decremented from the row's current
        /// IsEnabled before removal, and Items.Remove lets OnCollectionChanged unhook the row and
        /// raise the count notifications.
        /// </summary>
        public void RemoveItem(ProjectTreeItemViewModel treeItem)
        {   
            var filteredItem = this[treeItem.ID];
            if (filteredItem != null)
            {
                _totalItemsCount--;
                if(filteredItem.IsEnabled)
                    _enabledItemsCount--;
                Items.Remove(filteredItem);
                _index.Remove(treeItem.ID);

                treeItem.PropertyChanged -= treeItem_PropertyChanged;
            }
        }

        /// <summary>
        /// ItemChanged("") rebuilds the row's Data from its node and raises "Data". Through
        /// OnFilteredProjectItemViewModelPropertyChanged, that re-runs the filter for this row.
        /// </summary>
        public void UpdateItem(ProjectTreeItemViewModel treeItem)
        {
            if (_index.ContainsKey(treeItem.ID))
            {
                FilteredProjectItemViewModel item = _index[treeItem.ID];
                item.ItemChanged("");
            }
        }

	    /// <summary>
	    /// Takes the minimum and maximum over every row that has the column, enabled or not, with
	    /// values compared as objects. For example, values 3, 7 and 5 give Range(3, 7). When no row
	    /// has the column, it falls back to 0 to 100.
	    /// </summary>
	    public Range GetColumnDataRange(string columnName)
	    {
            var q = from item in Items
                    where item.Data.Keys.Contains(columnName)
                    select item.Data[columnName];
            if (q.Count() == 0)
                return new Range(0, 100);

            var max = q.Max();
            var min = q.Min();
            return new Range(Convert.ToDouble(min), Convert.ToDouble(max)); 
	    }

        public DataGridCollectionView View { get; set; }

        protected override void OnDispose()
        {
            // Rows are cleared while OnCollectionChanged is still attached, and only then is the
            // handler detached.
            Items.Clear();
            Items.CollectionChanged -= this.OnCollectionChanged;
            Dispose();
        }

        /// <summary>
        /// When a burst or step node's PropItems changes, its row is rebuilt by removing and
        /// re-adding it, which recomputes columns, counters and filter state. RemoveItem's
        /// unsubscribe keeps AddItem's subscribe from doubling the handler.
        /// </summary>
        void treeItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var item = sender as ProjectTreeItemViewModel;
            if(item is ProjectBurstViewModel || item is ProjectStepViewModel)
            {
                switch (e.PropertyName)
                {
                    case "PropItems":
                        if (item != null)
                        {
                            RemoveItem(item);
                            AddItem(item);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Hooks rows as they arrive and unhooks them as they leave. On Reset it drops every column
        /// after the first two and rediscovers the rest from each rebuilt row. For example, [Start,
        /// Width, Steps, X] becomes [Start, Width], and then the rows add Steps and X back.
        /// </summary>
        void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count != 0)
                foreach (FilteredProjectItemViewModel item in e.NewItems)
                    item.PropertyChanged += this.OnFilteredProjectItemViewModelPropertyChanged;

            if (e.OldItems != null && e.OldItems.Count != 0)
                foreach (FilteredProjectItemViewModel item in e.OldItems)
                    item.PropertyChanged -= this.OnFilteredProjectItemViewModelPropertyChanged;

            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                while (PropColumns.Count > 2)
                {
                    _columnNames.Remove(PropColumns[2]);
                    PropColumns.RemoveAt(2);
                }

                foreach (FilteredProjectItemViewModel item in Items)
                {
                    item.ItemChanged("Data");
                    CheckPropColumns(item);
                }
            }

            OnPropertyChanged("TotalItemsCount");
            OnPropertyChanged("EnabledItemsCount");
        }

        /// <summary>
        /// Any row notification re-runs the filter, including the row's own IsEnabled change raised
        /// by UpdateFilterItem. That second pass finds no change, so the loop stops after one extra
        /// evaluation.
        /// </summary>
        void OnFilteredProjectItemViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is FilteredProjectItemViewModel)
                UpdateFilterItem(sender as FilteredProjectItemViewModel);
        }
        
		void AddToWorkspace()
		{
			_parent.Add(_filteredDataSet);
		}
		void RemoveFromWorkspace()
		{
			_parent.Remove(_filteredDataSet);
		}

		void AddItemHelper(ProjectTreeItemViewModel treeItem, Object groupInfo)
		{
			// Nodes whose type does not match DataSetType produce no row and are skipped silently.
			FilteredProjectItemViewModel filteredItem = null;

			switch(_filteredDataSet.DataSetType)
			{
				case FilteredDataSet.DataSetTypeCode.Bursts:
					if (treeItem is ProjectBurstViewModel)
						filteredItem = new FilteredProjectItemViewModel(treeItem, groupInfo);
					break;
				case FilteredDataSet.DataSetTypeCode.Steps:
					if (treeItem is ProjectStepViewModel)
						filteredItem = new FilteredProjectItemViewModel(treeItem, groupInfo);
					break;

			}

			if (filteredItem != null)
			{
			    filteredItem.IsEnabled = _filteredDataSet.Filter.Execute(filteredItem.Data);
			    _totalItemsCount++;
			    if (filteredItem.IsEnabled)
			        _enabledItemsCount++;
                

			    CheckPropColumns(filteredItem);
			    // Indexed before Items.Add, so handlers triggered by the add can already find the
			    // row through the indexer.
			    _index.Add(treeItem.ID, filteredItem);
                Items.Add(filteredItem);
			}
		}
		/// <summary>
		/// Depth-first walk that subscribes every node, including file nodes. Once a file node is
		/// passed, its name becomes the group key for that node's descendants and for the later
		/// siblings in the same loop.
		/// </summary>
		void AddBranchHelper(IList<ProjectTreeItemViewModel> source, Object groupInfo)
		{
			foreach (ProjectTreeItemViewModel projectItem in source)
			{
				AddItemHelper(projectItem, groupInfo);
				projectItem.PropertyChanged += treeItem_PropertyChanged;
                if (projectItem is ProjectFileViewModel)  
                    groupInfo = GetGroupInfo(projectItem as ProjectFileViewModel);
				if (projectItem.Items != null)
					AddBranchHelper(projectItem.Items, groupInfo);
			}
		}
        /// <summary>
        /// Appends keys not seen before, in first-seen order, to both PropColumns and _columnNames.
        /// </summary>
        void CheckPropColumns(FilteredProjectItemViewModel filteredItem)
        {
            foreach(var key in filteredItem.GetColumnNames)
            {
                if(!_columnNames.ContainsKey(key))
                {
                    PropColumns.Add(key);
                    _columnNames.Add(key, true);
                }
            }
        }
		/// <summary>
		/// Resets the enabled count and recounts every row. Each IsEnabled change also triggers
		/// UpdateFilterItem, which then sees no change and only adds to RaisedEventsFilterExecute.
		/// </summary>
		void UpdateFilterAll()
		{
            _enabledItemsCount = 0;
			foreach (FilteredProjectItemViewModel projectItem in Items)
			{
				projectItem.IsEnabled = _filteredDataSet.Filter.Execute(projectItem.Data);
                if(projectItem.IsEnabled)
                    _enabledItemsCount++;
			    RaisedEventsFilterExecute++;
			}
		    OnPropertyChanged("RaisedEventsFilterExecute");
			OnPropertyChanged("EnabledItemsCount");
		}
		/// <summary>
		/// Moves the enabled count by one only when the row's state actually flips, so repeated
		/// calls with unchanged data leave it alone.
		/// </summary>
		void UpdateFilterItem(FilteredProjectItemViewModel item)
		{
			bool newIsEnebled = _filteredDataSet.Filter.Execute(item.Data);
			if (item.IsEnabled != newIsEnebled)
			{
			    if (newIsEnebled)
			        _enabledItemsCount++;
			    else
			        _enabledItemsCount--;
			    item.IsEnabled = newIsEnebled;
			    OnPropertyChanged("EnabledItemsCount");
			}
		    RaisedEventsFilterExecute++;
            OnPropertyChanged("RaisedEventsFilterExecute");
		}

		/// <summary>
		/// Walks up the Parent chain recursively and returns null when no file ancestor exists.
		/// </summary>
		ProjectFileViewModel GetParentProjectFile(ProjectTreeItemViewModel item)
		{
			if (item.Parent != null)
			{
				if (item.Parent is ProjectFileViewModel)
					return item.Parent as ProjectFileViewModel;
				else
					return GetParentProjectFile(item.Parent);
			}
			return null;
		}
		string GetGroupInfo(ProjectFileViewModel item)
		{
			return item.FileName;
		}

        /// <summary>
        /// Clears first so that removed columns disappear. Each column gets a read-only property
        /// whose ValuePath "." hands the whole row to ColumnValueSelector, with the column name as
        /// the converter parameter.
        /// </summary>
        internal void RefreshViewColumns()
        {
            View.ItemProperties.Clear();
            foreach (var columnName in PropColumns)
            { 
                View.ItemProperties.Add(new DataGridItemProperty
                {
                    ValuePath = ".",
                    Name = columnName,
                    Converter = new Converter.ColumnValueSelector(),
                    ConverterParameter = columnName,
                    DataType = typeof(object),
                    IsReadOnly = true
                });
            }
            View.Refresh();
        }
	}
}

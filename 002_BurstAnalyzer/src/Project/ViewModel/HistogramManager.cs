/*
 * Keeps one shared manager that connects a single project's filtered data sets and stored
 * histograms to the collections a WPF view binds to. SetProject must be called before most members
 * work. It hooks the project's filtered-data-set changes, builds one workspace per stored 1D or 2D
 * histogram, and fills ProjectDataViewModels with the project followed by its data sets. The add
 * commands point the new-histogram dialog at data set 0 and make it the current item of the
 * workspaces view. When the dialog raises its create request, the histogram data is cloned into
 * the project's list and shown as a new workspace, and workspaces that ask to close are disposed
 * and removed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;

using Burst_Analyzer.DataModel;
using Burst_Analyzer.DataModel.Histogram;


namespace Burst_Analyzer.Project.ViewModel
{
    public sealed class HistogramManager : ViewModelBase
    {
        /// <summary>
        /// Double-checked locking in Instance relies on this field being volatile, so a thread that
        /// skips the lock still sees the fully constructed object.
        /// </summary>
        private static volatile HistogramManager instance;
        private static object syncRoot = new Object();
        ProjectTreeViewModel _projectVM;
        private List<HistogramData> _histogramCollection = new List<HistogramData>();
        private ObservableCollection<WorkspaceViewModel> _projectDataViewModels;
        private ObservableCollection<WorkspaceViewModel> _workspaces;
        RelayCommand _add1DHistogramCommand;
        RelayCommand _add2DHistogramCommand;
        RelayCommand _addDataSetCommand;
        /// <summary>
        /// One dialog object is reused for every new histogram; the constructor subscribes to its
        /// create request once.
        /// </summary>
        NewHistogramDialogViewModel _newHistogramDialogViewModel = new NewHistogramDialogViewModel();
        NewDataSetViewModel _newDataSetViewModel = new NewDataSetViewModel();
        /// <summary>
        /// Both settings view models are built lazily from the current project's data sets and
        /// reset to null by SetProject, so the next read builds them for the new project.
        /// </summary>
        HistogramSettings1DViewModel _histogram1DSettingsViewModel;
        HistogramSettings2DViewModel _histogram2DSettingsViewModel;
        private int _mainTabActiveItem;

        /// <summary>
        /// The constructor is private, so Instance is the only way to get an object; the dialog is
        /// made non-closable here.
        /// </summary>
        HistogramManager()
        {
            _projectDataViewModels = new ObservableCollection<WorkspaceViewModel>();
            _newHistogramDialogViewModel.RequestCreateHistogram += OnRequestNewHistogram;
            _newHistogramDialogViewModel.CanClose = false;
        }

        public static HistogramManager Instance
        {
            get
            {
                // The outer check avoids taking the lock after creation, and the inner check stops
                // two threads that both saw null from building two managers.
                if(instance==null)
                {
                    lock(syncRoot)
                    {
                        if(instance ==null)
                            instance = new HistogramManager();
                    }
                }
                return instance;
            }
        }

        public ObservableCollection<WorkspaceViewModel> Workspaces
        {
            get
            {
                // The collection exists only once a project is set, so this returns null before
                // SetProject. First creation also hooks OnWorkspacesChanged, which attaches close
                // handling to every workspace added later.
                if (_workspaces == null && _projectVM != null )
                {
                    _workspaces = new ObservableCollection<WorkspaceViewModel>();
                    _workspaces.CollectionChanged += this.OnWorkspacesChanged;
                    _newHistogramDialogViewModel.DataSets =_projectVM.FilteredDataSets;
                    OnPropertyChanged("NewHistogramDialogVM");
                    
                }
        
                return _workspaces;
            }
        }

        public NewHistogramDialogViewModel NewHistogramDialogVM
        {
            get
            {
                return _newHistogramDialogViewModel;
            }
        }

        public NewDataSetViewModel NewDataSetDialogVM
        {
            get
            {
                return _newDataSetViewModel;
            }

        }

        public bool IsCollectionVisible { get; set; }

        public int MainTabActiveItem
        {
            get
            {
                // A negative stored index, such as -1, reads back as 0 without raising a change
                // notification.
                if (_mainTabActiveItem < 0)
                    _mainTabActiveItem = 0;
                return _mainTabActiveItem;
            }
            set
            {
                _mainTabActiveItem = value;
                OnPropertyChanged("MainTabActiveItem");
            }
        }

        public HistogramSettings1DViewModel Histogram1DSettings {
            get {
                // This reads _projectVM.FilteredDataSets, so it requires SetProject to have been
                // called first.
                if (_histogram1DSettingsViewModel == null)
                {
                    _histogram1DSettingsViewModel = new HistogramSettings1DViewModel(_projectVM.FilteredDataSets);
                }

                return _histogram1DSettingsViewModel;
            }
        }

        public HistogramSettings2DViewModel Histogram2DSettings
        {
            get
            {
                if (_histogram2DSettingsViewModel == null)
                {
                    _histogram2DSettingsViewModel = new HistogramSettings2DViewModel(_projectVM.FilteredDataSets);
                }

                return _histogram2DSettingsViewModel;
            }

        }

        public ObservableCollection<WorkspaceViewModel> ProjectDataViewModels
        {
            get { return _projectDataViewModels; }
        }

        public void SetProject(ProjectTreeViewModel projectVM)
        {
            if (projectVM == null)
                throw new ArgumentNullException();
            
            // This detaches from the previous project's collection, so that project's later
            // changes no longer reach this manager.
            if(_projectVM!=null)
                _projectVM.FilteredDataSets.CollectionChanged -= FilteredDataSets_CollectionChanged;
            
            _projectVM = projectVM;
            _projectVM.FilteredDataSets.CollectionChanged += FilteredDataSets_CollectionChanged;
            _newHistogramDialogViewModel.DataSets = _projectVM.FilteredDataSets;
            _histogram1DSettingsViewModel = null;
            _histogram2DSettingsViewModel = null;
            // The list is shared by reference with the project, so histograms added in
            // OnRequestNewHistogram go straight into the project's list.
            _histogramCollection = _projectVM.HistogramDataSets;

            // Only an existing collection is cleared; otherwise the first Workspaces read in the
            // loop below creates it, which is possible now that _projectVM is set.
            if (_workspaces != null)
                Workspaces.Clear();

            // Nulling the commands makes their getters build fresh command objects on the next
            // read.
            _add1DHistogramCommand = null;
            _add2DHistogramCommand = null;
            // Each stored histogram gets one workspace chosen by its runtime type; entries that
            // are neither 1D nor 2D are skipped.
            foreach (HistogramData data in _histogramCollection )
            {
                if (data is HistogramData1D)
                {
                    Workspaces.Add(new Histogram1DViewModel((data as HistogramData1D), projectVM.FilteredDataSets, _histogramCollection));
                }
                else if (data is HistogramData2D)
                {
                    Workspaces.Add(new Histogram2DViewModel((data as HistogramData2D),projectVM.FilteredDataSets, _histogramCollection));
                }
            }

            ProjectDataViewModels.Clear();
            // The project node is placed first and marked non-closable, followed by each filtered
            // data set in collection order.
            _projectVM.CanClose = false;
            ProjectDataViewModels.Add(_projectVM);
            foreach (FilteredDataSetViewModel fdsvm in _projectVM.FilteredDataSets)
            {
                ProjectDataViewModels.Add(fdsvm);
            }
        }

        /// <summary>
        /// Mirrors changes in the project's filtered data sets into ProjectDataViewModels. A
        /// Replace carries both new and old items, so it adds and then removes. A Reset from Clear
        /// carries neither, so the list is left unchanged.
        /// </summary>
        void FilteredDataSets_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            if(sender is ObservableCollection<FilteredDataSetViewModel>)
            {
                if (e.NewItems != null && e.NewItems.Count != 0)
                {

                    foreach (object o in e.NewItems)
                    {
                        WorkspaceViewModel filtDataSet = o as WorkspaceViewModel;
                        if (filtDataSet != null)
                        {
                            ProjectDataViewModels.Add(filtDataSet);
                        }
                    }

                }
                if (e.OldItems != null && e.OldItems.Count != 0)
                {
                    // Removed items are cast directly to WorkspaceViewModel, unlike added items,
                    // which are filtered with as.
                    foreach (WorkspaceViewModel workspace in e.OldItems)
                    {
                        ProjectDataViewModels.Remove(workspace);

                    }

                }

                OnPropertyChanged("ProjectDataViewModels");
            
            }
        }

        /// <summary>
        /// Execute switches to tab 1, selects data set 0, shows the collection, sets the 1D type
        /// and makes the dialog the current workspace. Can-execute is false only when a project
        /// exists and it has no data sets or its first set has no items; with no project it returns
        /// true.
        /// </summary>
        public ICommand Add1DHistogramCommand
        {
            get
            {
                if (_add1DHistogramCommand == null)
                {
                    _add1DHistogramCommand = new RelayCommand(param =>
                    {
                      MainTabActiveItem = 1;
                      _newHistogramDialogViewModel.DataSetIndex = 0;
                      IsCollectionVisible = true;
                      OnPropertyChanged("IsCollectionVisible");
                      _newHistogramDialogViewModel.HistogramType = HistogramType.Hist1D;
                      ICollectionView view = CollectionViewSource.GetDefaultView(Workspaces);
                      if (view != null)
                          view.MoveCurrentTo(_newHistogramDialogViewModel);
                    }
                        , param => {
                            // Only index 0 is checked because execute always sets DataSetIndex to
                            // 0.
                            if(_projectVM!=null)
                                if (_projectVM.FilteredDataSets.Count == 0 || _projectVM.FilteredDataSets[0].Items.Count == 0)
                                    return false;
                                
                            return true;
                        
                        }); 
                }
                return _add1DHistogramCommand;
            }
        }

        public ICommand Add2DHistogramCommand
        {
            get
            {
                if (_add2DHistogramCommand == null)
                {
                    // This mirrors the 1D command, except it does not change MainTabActiveItem and
                    // it sets the 2D type.
                    _add2DHistogramCommand = new RelayCommand(param =>
                    {
                        _newHistogramDialogViewModel.DataSetIndex = 0;
                        IsCollectionVisible = true;
                        OnPropertyChanged("IsCollectionVisible");
                        _newHistogramDialogViewModel.HistogramType = HistogramType.Hist2D;
                        ICollectionView view = CollectionViewSource.GetDefaultView(Workspaces);
                        if (view != null)
                            view.MoveCurrentTo(_newHistogramDialogViewModel);
                    }
                        , param => {
                            if (_projectVM != null)
                                if (_projectVM.FilteredDataSets.Count == 0 || _projectVM.FilteredDataSets[0].Items.Count == 0)
                                    return false;

                            return true;

                        }); 
                }
               
                return _add2DHistogramCommand;
            }
        }

        public ICommand AddDataSetCommand
        {
            get
            {
                if (_addDataSetCommand == null)
                {
                    // Convert.ToInt32 accepts a boxed int or a numeric string such as "1". A null
                    // parameter becomes 0, and values matching neither constant do nothing.
                    _addDataSetCommand = new RelayCommand(p =>
                        {
                           int dataSetType = Convert.ToInt32(p);
                           if (dataSetType == Const.DataSetType_BurstSet)
                               AddDataSet(Const.DataSetType_BurstSet, "Burst");
                           else if (dataSetType == Const.DataSetType_StepSet)
                               AddDataSet(Const.DataSetType_StepSet, "Step");

                        }, p => true);

                    
                }
                return _addDataSetCommand;
            }
        }

        void AddDataSet(int dataSetType, string name)
        {
            // This requires SetProject to have been called, since _projectVM is dereferenced.
            _projectVM.AddDataSet(dataSetType, name);
        }

        /// <summary>
        /// Subscribing added workspaces and unsubscribing removed ones means every workspace
        /// currently in the collection routes its close request to OnWorkspaceRequestClose.
        /// </summary>
        private void OnWorkspacesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count != 0)
            {
                foreach (object o in e.NewItems)
                {
                    WorkspaceViewModel workspaceViewModel = o as WorkspaceViewModel;
                    if (workspaceViewModel != null)
                        workspaceViewModel.RequestClose += this.OnWorkspaceRequestClose;
                }
            }
            if (e.OldItems != null && e.OldItems.Count != 0)
                foreach (WorkspaceViewModel workspace in e.OldItems)
                {
                    workspace.RequestClose -= this.OnWorkspaceRequestClose;
                }

        }

        public void OnWorkspaceRequestClose(object sender, EventArgs e)
        {
            WorkspaceViewModel workspace = sender as WorkspaceViewModel;
            // The handler unsubscribes before removal, and the Remove below triggers
            // OnWorkspacesChanged to unsubscribe again. Removing an already removed handler does
            // nothing. The sender must be a WorkspaceViewModel, or the cast yields null and this
            // line throws.
            workspace.RequestClose -= this.OnWorkspaceRequestClose;
            
            workspace.Dispose();
            Workspaces.Remove(workspace);
        }

        private void OnRequestNewHistogram(object sender, EventArgs e)
        {
            NewHistogramDialogViewModel histo = sender as NewHistogramDialogViewModel;
            HistogramSettingsViewModel settingsViewModel = null;
            if(histo!=null)
                settingsViewModel = histo.Settings;
   
            WorkspaceViewModel histoViewModel = null;
            if (settingsViewModel is HistogramSettings1DViewModel)
            {
                // The list receives the result of Clone() rather than the dialog's own data
                // object. Only the 1D view model is calculated at creation.
                HistogramData1D histogramData = (settingsViewModel.HistogramData.Clone() as HistogramData1D);
                _histogramCollection.Add(histogramData);
               histoViewModel = new Histogram1DViewModel(histogramData, _projectVM.FilteredDataSets, _histogramCollection);
                (histoViewModel as Histogram1DViewModel).Calculate();

            }
            if(settingsViewModel is HistogramSettings2DViewModel)
            {
                HistogramData2D histogramData = (settingsViewModel.HistogramData.Clone() as HistogramData2D);

                _histogramCollection.Add(histogramData);
                histoViewModel = new Histogram2DViewModel(histogramData, _projectVM.FilteredDataSets, _histogramCollection);
            }

            // If the settings are neither 1D nor 2D, nothing is added, and MoveCurrentTo is then
            // called with null.
            if (histoViewModel != null)
            {
                Workspaces.Add(histoViewModel);
                OnPropertyChanged("Workspaces");
            }
            ICollectionView view = CollectionViewSource.GetDefaultView(Workspaces);
            if (view != null)
                view.MoveCurrentTo(histoViewModel);
        }
        public event EventHandler RequestNewHistogram;
        private void OnRequestNewHistogram()
        {

            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler handler = RequestNewHistogram;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

    }
}

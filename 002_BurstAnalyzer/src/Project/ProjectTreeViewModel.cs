/*
 * Keeps a tree of view models over a ProjectTree model of files, bursts and steps, so the model,
 * the view-model tree and the filtered data sets stay in step. Every add goes to the model first
 * and then through AddItemHelper, which builds view models depth-first, indexes them by ID and
 * tells each FilteredDataSetViewModel about them. Every removal goes through RemoveItemHelper,
 * which removes children before their parent. SetProjectTree replaces the whole model and rebuilds
 * everything. Load reads older file versions through a V1 loader and converts them in
 * UpgradeProjectFileV1. Collection and property change handlers keep selection, expansion and
 * filtered data sets current.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using Burst_Analyzer.Configuration;
using Burst_Analyzer.DataModel;
using Burst_Analyzer.DataModel.Histogram;
using Burst_Analyzer.Project;


namespace Burst_Analyzer.Project
{
    /// <summary>
    /// Workspace view model for the project tree; it owns the ProjectTree model, the root
    /// view-model collection, two lookup dictionaries and the list of filtered data set view
    /// models.
    /// </summary>
    public class ProjectTreeViewModel : WorkspaceViewModel
    {
        #region Data

        /// <summary>
        /// Model being shown; it is replaced only by SetProjectTree, and all adds and removals here
        /// are also applied to it.
        /// </summary>
        private ProjectTree _projectTree;
        /// <summary>
        /// Current selection; the setter clears IsSelected on the previous item, and
        /// OnProjectTreeItemPropertyChanged assigns it when an item reports IsSelected.
        /// </summary>
        private ProjectTreeItemViewModel _selectedItem;
        private ProjectTreeItemViewModel _mouseHoverItem;
        /// <summary>
        /// Number of view models at every tree level; AddItemHelper adds one per item,
        /// RemoveItemHelper subtracts one, and SetProjectTree resets it to zero.
        /// </summary>
        private int _totalItemsCount;

        /// <summary>
        /// Path of the project file; an empty value disables SaveCommand, and Load also uses it
        /// while reading relative paths.
        /// </summary>
        private string _filename;

        private RelayCommand _saveCommand;
        private RelayCommand _removePiCommand;

        // Order is important, create index before adding data to tree
        private Dictionary<int, ProjectTreeItem> _indexItem;
        /// <summary>
        /// Reverse lookup from model item to its view model; it is filled and emptied together with
        /// _indexItem, so both always hold the same items.
        /// </summary>
        private Dictionary<ProjectTreeItem, ProjectTreeItemViewModel> _indexItemVM;

        #endregion

        #region Constructor

        /// <summary>
        /// Items and FilteredDataSets must exist before SetProjectTree runs, because it removes
        /// items from Items, clears FilteredDataSets and then fills both; the new tree is a
        /// standard empty project from InitStandard.
        /// </summary>
        public ProjectTreeViewModel()
        {
            _filename = string.Empty;

            Items = new ObservableCollectionEx<ProjectTreeItemViewModel>();
            Items.CollectionChanged += OnCollectionChanged;

            // Create new defaults
            _indexItem = new Dictionary<int, ProjectTreeItem>();
            _indexItemVM = new Dictionary<ProjectTreeItem, ProjectTreeItemViewModel>();

            FilteredDataSets = new ObservableCollection<FilteredDataSetViewModel>();

            var tmpProjectTreeData = new ProjectTree();
            tmpProjectTreeData.InitStandard();
            SetProjectTree(tmpProjectTreeData);
        }

        #endregion

        #region Public Interface
        
        /// <summary>
        /// Replaces the model and rebuilds all view state from it: old view models are torn down,
        /// the filtered data sets are recreated, and the tree is rebuilt item by item. A null tree
        /// throws before anything changes.
        /// </summary>
        private void SetProjectTree(ProjectTree projectTree)
        {
            if (projectTree == null)
            {
                throw new ArgumentNullException("projectTree");
            }

            _projectTree = projectTree;

            // Tears down the current view models, their index entries and their filtered data set
            // entries; at this point _projectTree already refers to the new tree.
            RemoveBranchHelper(Items);
            _totalItemsCount = 0;

            // Compatibility with old file format
            if (_projectTree.FilteredDataSets.Count == 0)
            {
                // Projects without filtered data sets get the two standard sets, Bursts at index 0
                // and Steps at index 1, which the CanClose lines below depend on.
                _projectTree.FilteredDataSets.Add(new FilteredDataSet(FilteredDataSet.DataSetTypeCode.Bursts));
                _projectTree.FilteredDataSets.Add(new FilteredDataSet(FilteredDataSet.DataSetTypeCode.Steps));

                _projectTree.FilteredDataSets[0].Name = "Bursts";
                _projectTree.FilteredDataSets[1].Name = "Steps";
            }

            // Clearing the selection before the rebuild deselects the old item, so no view model
            // from the discarded tree stays selected.
            SelectedItem = null;

            FilteredDataSets.Clear();
            foreach (FilteredDataSet dataSet in _projectTree.FilteredDataSets)
            {
                // Each data set view model is given its model, the shared model list and the root
                // Items, so it can reach every tree view model.
                FilteredDataSets.Add(new FilteredDataSetViewModel(dataSet, _projectTree.FilteredDataSets, Items));
            }
            
            // First two DataSets are Bursts and Steps, they have CanClose = false
            FilteredDataSets[0].CanClose = false;
            // Indexing 0 and 1 requires at least two data sets; the block above supplies them only
            // when the list is empty.
            FilteredDataSets[1].CanClose = false;

            foreach (FilteredDataSetViewModel dataSetVM in FilteredDataSets)
            {
                // Closing a data set is handled by dataSetVM_RequestClose, which also detaches
                // this handler.
                dataSetVM.RequestClose += dataSetVM_RequestClose;
            }

            foreach (ProjectTreeItem item in _projectTree.Items)
            {
                // Index -1 appends in model order, and calcProps false marks loaded items in
                // ProjectTreeItemsAdded as not needing property calculation.
                AddItemHelper(item, null, -1, false);
            }

            // Exposes the new tree's histogram list directly; this class never fills or rebuilds
            // it.
            HistogramDataSets = projectTree.HistogramDataSets;

            if (Items.Count > 0)
            {
                // After a rebuild the first root item, usually the first file, becomes the
                // selection.
                SelectedItem = Items[0];
            }
        }


        public int FileVersion
        {
            get { return _projectTree.FileVersion; }
        }

        public string Comment
        {
            // Don't need to handle notifications

            get { return _projectTree.Comment; }
            set
            {
                // Notification is raised only on a real change, so setting the same text again
                // stays silent.
                if (_projectTree.Comment != value)
                {
                    _projectTree.Comment = value;
                    OnPropertyChanged("Comment");
                }
            }
        }

        public ProjectConfig Config
        {
            // Don't need to handle notifications

            get { return _projectTree.Config; }
            // The setter raises no PropertyChanged, so bound views do not see a replaced Config.
            set { _projectTree.Config = value; }
        }

        public string Filename
        {
            get { return _filename; }
            set
            {
                if (value != _filename)
                {
                    _filename = value;
                    OnPropertyChanged("Filename");
                }
            }
        }

        /// <summary>
        /// The title is fixed; the empty setter ignores any assigned value.
        /// </summary>
        public string DisplayName
        {
            get { return "Project"; }
            set { }
        }


        // Just for testing
        public int RaisedEventsCollectionChanged { get; private set; }
        /// <summary>
        /// Count handler calls for test code; each increment raises its own PropertyChanged.
        /// </summary>
        public int RaisedEventsPropertyChanged { get; private set; }


        /// <summary>
        /// Root items, normally files; nested items are held in each view model's own Items
        /// collection.
        /// </summary>
        public ObservableCollectionEx<ProjectTreeItemViewModel> Items { get; private set; }
        public ObservableCollection<FilteredDataSetViewModel> FilteredDataSets { get; private set; }

        public List<HistogramData> HistogramDataSets { get; private set; }


        /// <summary>
        /// Clears IsSelected on the old item before reassigning the field. If that change is
        /// reported back through OnProjectTreeItemPropertyChanged, the old item still equals
        /// _selectedItem, so the nested set does nothing. The new item's IsSelected is left as it
        /// is.
        /// </summary>
        public ProjectTreeItemViewModel SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                if (_selectedItem != value)
                {
                    // Deselect current selection
                    if (_selectedItem != null)
                    {
                        _selectedItem.IsSelected = false;
                    }

                    _selectedItem = value;

                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        /// <summary>
        /// Moves the IsMouseOver flag from the old item to the new one;
        /// OnProjectTreeItemPropertyChanged ignores IsMouseOver, so these writes cause no feedback.
        /// </summary>
        public ProjectTreeItemViewModel MouseHoverItem
        {
            get
            {
                return _mouseHoverItem;
            }
            set
            {
                if (_mouseHoverItem != value)
                {
                    // Deselect current selection
                    if (_mouseHoverItem != null)
                    {
                        _mouseHoverItem.IsMouseOver = false;
                    }

                    _mouseHoverItem = value;

                    // Select new selection
                    if (_mouseHoverItem != null)
                    {
                        _mouseHoverItem.IsMouseOver = true;
                    }

                    OnPropertyChanged("MouseHoverItem");
                }
            }
        }

        /// <summary>
        /// Counts items at all depths, not just the roots; OnCollectionChanged raises its
        /// notification after each collection change.
        /// </summary>
        public int TreeItemsCount
        {
            get { return _totalItemsCount; }
        }


        /// <summary>
        /// Resets to a fresh standard project; Filename is cleared afterwards, which disables
        /// SaveCommand.
        /// </summary>
        public void Clear()
        {
            var newProjectTreeData = new ProjectTree();
            newProjectTreeData.InitStandard();
            SetProjectTree(newProjectTreeData);

            Filename = string.Empty;
        }


        #region SaveProjectCommand

        /// <summary>
        /// Created on first access and then reused; it can run only while Filename is non-empty.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    _saveCommand = new RelayCommand(
                        param => this.Save(),
                        param => this.CanSave());
                }
                return _saveCommand;
            }
        }

        private void Save()
        {
            _projectTree.Save(this.Filename);
        }

        /// <summary>
        /// Compares with String.Empty only, so Filename is the single condition for enabling save.
        /// </summary>
        private bool CanSave()
        {
            return this.Filename != String.Empty;
        }

        #endregion // SaveProjectCommand


        /// <summary>
        /// Loads a project file, picks a reader by its version and swaps in the result with
        /// SetProjectTree. Unsupported versions restore the old Filename and throw
        /// FileFormatException.
        /// </summary>
        public void Load(string filename)
        {
            // Keep a backup of the filename
            string oldFilename = this.Filename;

            // Temporarily set the filename for relative filenames in the project file (eg. .set or .bhz files)
            this.Filename = filename;

            // A negative version means the version could not be recognised.
            int version = ProjectTreeUtils.GetProjectFileVersion(filename);
            if (version < 0)
            {
                string msg = String.Format(
                    "Project File is not supported. Unknown version!\nFile path: {1}\nFile name: {2}\nFile Version: {3}\nCurrent Version: {4}",
                    "Burst Analyzer",
                    Path.GetDirectoryName(filename), Path.GetFileName(filename),
                    version, ProjectTree.CurrentVersion);
                // Restoring the old name before throwing leaves the current project's path
                // unchanged when loading fails.
                this.Filename = oldFilename;
                throw new FileFormatException(msg);
            }
            // Files newer than ProjectTree.CurrentVersion are rejected rather than partly read.
            if (version > ProjectTree.CurrentVersion)
            {
                string msg = string.Format(
                    "Project File is too new.\nPlease update the main application{0}\nFile path: {1}\nFile name: {2}\nFile Version: {3}\nSupported Version: {4}",
                    "Burst Analyzer",
                    Path.GetDirectoryName(filename), Path.GetFileName(filename),
                    version, ProjectTree.CurrentVersion);
                this.Filename = oldFilename;
                throw new FileFormatException(msg);
            }

            ProjectTree projectTreeData = null;
            // Version 0 and OriginalFileVersion go through the V1 loader and the upgrade;
            // Version_2 is read directly. Any other version within range leaves projectTreeData
            // null, so the current tree is kept.
            switch (version)
            {
                case 0: // Backward compatility (started using variable version with version 1)
                case ProjectTree.FileVersionCodes.OriginalFileVersion:
                    var v1_project = DataModel.V1.ProjectTree.Load(filename);
                    projectTreeData = UpgradeProjectFileV1(v1_project);
                    break;
                case ProjectTree.FileVersionCodes.Version_2:
                    // Added meta data for threshold values such as Lee, Paramthreshold, etc.
                    projectTreeData = ProjectTree.Load(filename);
                    break;
            }

            if (projectTreeData != null)
            {
                SetProjectTree(projectTreeData);
            }

            // If no filename retrieved from project file,
            // keep name of project file after loading (true if not set OR loaded from new file)
            if (string.IsNullOrEmpty(this.Filename))
            {
                // Filename is only empty here when the argument itself was null or empty; the
                // previous name is then restored.
                this.Filename = oldFilename;
            }
        }

        /// <summary>
        /// Builds a current-format ProjectTree from a V1 project by copying the comment and config,
        /// converting time thresholds to bins, and rebuilding the file, burst and step hierarchy.
        /// </summary>
        private ProjectTree UpgradeProjectFileV1(DataModel.V1.ProjectTree project)
        {
            var projectTreeData = new ProjectTree();

            projectTreeData.Comment = project.Comment;
            projectTreeData.Config.AuxFuncCalcWeighted = project.Config.AuxFuncCalcWeighted;
            projectTreeData.Config.AuxFuncList = project.Config.AuxFuncList;
            projectTreeData.Config.BurstProperties = project.Config.BurstProperties;
            projectTreeData.Config.StepProperties = project.Config.StepProperties;
            projectTreeData.Config.ParamFcs = project.Config.ParamFcs;
            projectTreeData.Config.ParamLifetimeCorrections = project.Config.ParamLifetimeCorrections;
            projectTreeData.Config.ParamTimeTraces = project.Config.ParamTimeTraces;
            projectTreeData.Config.TimeBin_ms = project.Config.TimeBin_ms;
            projectTreeData.Config.ParamBurst = project.Config.ParamBurst;
            projectTreeData.Config.ParamNoiseCorrection = project.Config.ParamNoiseCorrection;

            // Fix time thresholds to have unit burst instead of ms (divide by bin width)
            foreach (MultiLevelItem item in projectTreeData.Config.ParamBurst.MinLevel.Items)
            {
                // Example: with TimeBin_ms 0.5, a level of 5 becomes 10. Each level is divided
                // once, in place.
                item.Level = item.Level / projectTreeData.Config.TimeBin_ms;
            }
            foreach (MultiLevelItem item in projectTreeData.Config.ParamBurst.FlankLevel.Items)
            {
                item.Level = item.Level / projectTreeData.Config.TimeBin_ms;
            }
            foreach (MultiLevelItem item in projectTreeData.Config.ParamBurst.AvgMin.Items)
            {
                item.Level = item.Level / projectTreeData.Config.TimeBin_ms;
            }
            foreach (MultiLevelItem item in projectTreeData.Config.ParamBurst.AvgMax.Items)
            {
                item.Level = item.Level / projectTreeData.Config.TimeBin_ms;
            }
            foreach (MultiLevelItem item in projectTreeData.Config.ParamBurst.PeakLevel.Items)
            {
                item.Level = item.Level / projectTreeData.Config.TimeBin_ms;
            }
            for (int i = 0; i < projectTreeData.Config.ParamNoiseCorrection.Offset.Count; i++)
            {
                // Noise offsets are converted the same way, index by index, writing back into the
                // same list.
                projectTreeData.Config.ParamNoiseCorrection.Offset[i] = projectTreeData.Config.ParamNoiseCorrection.Offset[i] / projectTreeData.Config.TimeBin_ms;
            }


            // Files go at the root, bursts under their file and steps under their burst, in the V1
            // order through AddItem rather than AddItemSorted. Null burst or step lists are
            // skipped.
            foreach (DataModel.V1.ProjectFile file in project.Files)
            {
                var newFile = new ProjectFile(file.FileName, file.FileType);
                projectTreeData.AddItem(newFile, null);

                if (file.Bursts != null)
                {
                    foreach (DataModel.V1.ProjectBurst burst in file.Bursts)
                    {
                        var newBurst = new ProjectBurst(burst.Start, burst.Width);
                        projectTreeData.AddItem(newBurst, newFile);

                        if (burst.Steps != null)
                        {
                            foreach (DataModel.V1.ProjectStep step in burst.Steps)
                            {
                                var newStep = new ProjectStep(step.Start, step.Width);
                                projectTreeData.AddItem(newStep, newBurst);
                            }
                        }
                    }
                }
            }

            return projectTreeData;
        }

        #region RemovePiCommand

        /// <summary>
        /// Created on first access; it removes the current SelectedItem and is enabled only while
        /// an item is selected.
        /// </summary>
        public ICommand RemovePiCommand
        {
            get
            {
                if (_removePiCommand == null)
                {
                    _removePiCommand = new RelayCommand(
                        param => this.RemoveProjectItem(SelectedItem),
                        param => this.IsProjectItemSelected());
                }
                return _removePiCommand;
            }
        }

        /// <summary>
        /// Removes one item and its subtree. The selection moves to a neighbouring sibling first,
        /// so the tree still shows a selection afterwards. A null argument does nothing.
        /// </summary>
        public void RemoveProjectItem(ProjectTreeItemViewModel removeVM)
        {
            if (removeVM == null)
            {
                return;
            }

            if (SelectedItem.Equals(removeVM))
            {
                SelectedItem = null;
            }

            // The sibling is marked selected before removal; OnProjectTreeItemPropertyChanged then
            // makes it SelectedItem. An item without siblings leaves no selection.
            ProjectTreeItemViewModel nextSibling = GetNextSibling(removeVM);
            if (nextSibling != null)
            {
                nextSibling.IsSelected = true;
            }

            RemoveItemHelper(removeVM);
        }

        /// <summary>
        /// Removes several items. If one of them is selected, selection moves to that item's
        /// parent, or to null for a root item. The items are then removed from the end of the list
        /// backwards.
        /// </summary>
        public void RemoveProjectItems(IList<ProjectTreeItemViewModel> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (ProjectTreeItemViewModel itemVM in items)
            {
                if (itemVM.Equals(SelectedItem))
                {
                    SelectedItem = SelectedItem.Parent;
                    break;
                }
            }

            for (int i = items.Count -1; i >= 0; i--)
            {
                RemoveItemHelper(items[i]);
            }
        }


        // This method should no be public, because I don't hanlde the case of
        // no next sibling, in this case the parent should be selected

        ProjectTreeItemViewModel GetNextSibling(ProjectTreeItemViewModel itemVM)
        {
            // Next sibling if there is one, else the previous one. Example: in [A, B, C], B gives
            // C, C gives B, and an only child gives null.
            IList<ProjectTreeItemViewModel> siblings;

            if (itemVM.Parent == null)
            {
                siblings = Items;
            }
            else
            {
                siblings = itemVM.Parent.Items;
            }

            int index = siblings.IndexOf(itemVM);
            if (index + 1 < siblings.Count)
            {
                return siblings[index + 1];
            }
            else if (index - 1 >= 0)
            {
                return siblings[index - 1];
            }
            else
            {
                return null;
            }
        }


        private bool IsProjectItemSelected()
        {
            return SelectedItem != null;
        }

        #endregion // RemovePiCommand


        /// <summary>
        /// Only the ".set" extension is accepted, compared case-sensitively, so "x.SET" throws; the
        /// file is added to the model first and then to the view with calcProps true.
        /// </summary>
        public void AddFile(string filename)
        {
            if (Path.GetExtension(filename) == ".set")
            {
                var file = new ProjectFile(filename, DataModel.V1.FileTypes.SPC);
                _projectTree.AddItem(file, null);
                AddItemHelper(file, null, -1, true);
            }
            else
            {
                throw new FileFormatException("File format is unknown!");
            }
        }


        /// <summary>
        /// Adds a burst under parentVM in sorted position. A null parent, or one whose ID is not
        /// indexed, is ignored silently.
        /// </summary>
        public void AddBurst(double start, double width, ProjectTreeItemViewModel parentVM)
        {
            if (parentVM == null)
            {
                return;
            }
            if (_indexItem.ContainsKey(parentVM.ID))
            {
                ProjectTreeItem parent = _indexItem[parentVM.ID];
                var burst = new ProjectBurst(start, width);
                // AddItemSorted returns the model position, and the view model is inserted at the
                // same index, so both child lists keep the same order.
                int insertIndex = _projectTree.AddItemSorted(burst, parent);
                AddItemHelper(burst, parentVM, insertIndex, true);
            }
        }

        /// <summary>
        /// Same flow as AddBurst, creating a ProjectStep under the given parent.
        /// </summary>
        public void AddStep(double start, double width, ProjectTreeItemViewModel parentVM)
        {
            if (parentVM == null)
            {
                return;
            }
            if (_indexItem.ContainsKey(parentVM.ID))
            {
                ProjectTreeItem parent = _indexItem[parentVM.ID];
                var step = new ProjectStep(start, width);
                int insertIndex = _projectTree.AddItemSorted(step, parent);
                AddItemHelper(step, parentVM, insertIndex, true);
            }
        }
        

        /// <summary>
        /// Raised once for each view model created or removed, including every item of a subtree;
        /// ProjectTreeItemsAdded carries the calcProps flag.
        /// </summary>
        public event EventHandler<ProjectTreeItemsAddedEventArgs> ProjectTreeItemsAdded;
        public event EventHandler<ProjectTreeItemsRemovedEventArgs> ProjectTreeItemsRemoved;

        
        #region AddFilteredDataSet

        /// <summary>
        /// Creates a filtered data set view model and adds it to the workspace. An empty name falls
        /// back to "Bursts" or "Steps" by type; other types keep the empty name. Its RequestClose
        /// is handled like the standard sets.
        /// </summary>
        public void AddDataSet(int dataSetType, string name)
        {
            var newDataSet = new FilteredDataSet(dataSetType);
            var dataSetVM = new FilteredDataSetViewModel(new FilteredDataSet(dataSetType), _projectTree.FilteredDataSets, Items);
            dataSetVM.DisplayName = name;
            if (string.IsNullOrEmpty(name))
            {
                switch (dataSetType)
                {
                    case FilteredDataSet.DataSetTypeCode.Bursts:
                        dataSetVM.DisplayName = "Bursts";
                        break;
                    case FilteredDataSet.DataSetTypeCode.Steps:
                        dataSetVM.DisplayName = "Steps";
                        break;
                }
            }

            dataSetVM.RequestClose += dataSetVM_RequestClose;

            dataSetVM.AddToWorkspaceCommand.Execute(null);

            FilteredDataSets.Add(dataSetVM);
        }

        /// <summary>
        /// Detaches itself first, so a second close request from the same view model is not handled
        /// again; the view model then leaves the workspace and the list.
        /// </summary>
        private void dataSetVM_RequestClose(object sender, EventArgs e)
        {
            FilteredDataSetViewModel dataSetVM = sender as FilteredDataSetViewModel;
            if (dataSetVM != null)
            {
                dataSetVM.RequestClose -= dataSetVM_RequestClose;
                dataSetVM.RemoveFromWorkspaceCommand.Execute(null);
                FilteredDataSets.Remove(dataSetVM);
            }
        }

        #endregion // AddFilteredDataSet


        #region ProjectTreeItems_Helper

        /// <summary>
        /// Creates the view model for one model item, indexes it in both dictionaries, inserts it
        /// at insertIndex or appends it when the index is negative, then recurses into the item's
        /// children. Items go in before their children, and each raises ProjectTreeItemsAdded
        /// before its children do.
        /// </summary>
        private void AddItemHelper(ProjectTreeItem item, ProjectTreeItemViewModel parentVM, int insertIndex, bool calcProps)
        {
            _totalItemsCount += 1;

            var vm = ProjectTreeUtils.CreateViewModel(item, parentVM);

            // Get Collections of all page VMs for direct access
            _indexItem.Add(vm.ID, item);
            // Dictionary.Add throws on a repeated ID or item, so an item cannot be indexed twice.
            _indexItemVM.Add(item, vm);

            if (vm.Parent == null)
            {
                if (Items == null)
                {
                    Items = new ObservableCollectionEx<ProjectTreeItemViewModel>();
                    Items.CollectionChanged += OnCollectionChanged;
                }

                if (insertIndex >= 0)
                {
                    Items.Insert(insertIndex, vm);
                }
                else
                {
                    Items.Add(vm);
                }
            }
            else
            {
                // A parent's child collection is created when its first child arrives and is
                // subscribed to OnCollectionChanged; RemoveItemHelper sets it back to null when
                // the last child leaves.
                if (vm.Parent.Items == null)
                {
                    vm.Parent.Items = new ObservableCollectionEx<ProjectTreeItemViewModel>();
                    vm.Parent.Items.CollectionChanged += OnCollectionChanged;
                }

                if (insertIndex >= 0)
                {
                    vm.Parent.Items.Insert(insertIndex, vm);
                }
                else
                {
                    vm.Parent.Items.Add(vm);
                }

                // Filtered data sets are told only about items with a parent; root items are not
                // added to them.
                foreach (FilteredDataSetViewModel dataSetVM in FilteredDataSets)
                {
                    dataSetVM.AddItem(vm);
                }
            }

            if (ProjectTreeItemsAdded != null)
            {
                ProjectTreeItemsAdded(this, new ProjectTreeItemsAddedEventArgs(vm, vm.Parent, calcProps));
            }

            if (item.Items != null)
            {
                foreach (ProjectTreeItem child in item.Items)
                {
                    // Children are always appended (-1) in model order and inherit the caller's
                    // calcProps.
                    AddItemHelper(child, vm, -1, calcProps);
                }
            }            
        }

        /// <summary>
        /// Removes one view model and its item from every structure: its children go first, then
        /// the model entry under its model parent, both index entries, the filtered data set
        /// entries, the count and finally the view-model collection. ProjectTreeItemsRemoved is
        /// raised last.
        /// </summary>
        private void RemoveItemHelper(ProjectTreeItemViewModel itemVM)
        {
            if (itemVM.Items != null)
            {
                RemoveBranchHelper(itemVM.Items);
            }

            // The ID must still be indexed; a missing key makes the dictionary lookup throw.
            ProjectTreeItem item = _indexItem[itemVM.ID];

            ProjectTreeItem parent = null;            
            if (itemVM.Parent != null)
            {
                parent = _indexItem[itemVM.Parent.ID];
            }

            _projectTree.RemoveItem(item, parent);
            
            _indexItemVM.Remove(item);
            _indexItem.Remove(itemVM.ID);

            foreach (FilteredDataSetViewModel dataSetVM in FilteredDataSets)
            {
                dataSetVM.RemoveItem(itemVM);
            }

            _totalItemsCount -= 1;

            if (itemVM.Parent == null)
            {
                Items.Remove(itemVM);
            }
            else
            {
                itemVM.Parent.Items.Remove(itemVM);
                if (itemVM.Parent.Items.Count == 0)
                {
                    // An emptied child list is unsubscribed and set to null, so later adds create
                    // a fresh collection and Items == null checks still mean "no children".
                    itemVM.Parent.Items.CollectionChanged -= OnCollectionChanged;
                    itemVM.Parent.Items = null;
                }
            }

            if (ProjectTreeItemsRemoved != null)
            {
                ProjectTreeItemsRemoved(this, new ProjectTreeItemsRemovedEventArgs(itemVM));
            }
        }

        /// <summary>
        /// Walks backwards because each removal shrinks the list; moving forwards would skip every
        /// other item.
        /// </summary>
        private void RemoveBranchHelper(IList<ProjectTreeItemViewModel> items)
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                if (items[i].Items != null)
                {
                    RemoveBranchHelper(items[i].Items);
                }
                RemoveItemHelper(items[i]);
            }
        }

        #endregion // ProjectTreeItems Helper

        #endregion // Public Interface

        #region Workspace Overrides

        // This overridden method is invoked when this workspace is being closed.
        // We want to make sure all of our tree's view-models get closed properly.
        protected override void OnDispose()
        {
            // Removes every view model and index entry before dropping the root collection and its
            // subscription.
            RemoveBranchHelper(Items);

            Items.CollectionChanged -= OnCollectionChanged;
            Items = null;

            this.Dispose();
        }

        #endregion // Workspace Overrides


        #region EventHandler

        /// <summary>
        /// Keeps PropertyChanged subscriptions in step with the collections: items that come in are
        /// subscribed and items that leave are unsubscribed. On Reset each filtered data set
        /// refreshes its Items. TreeItemsCount is re-announced after every change.
        /// </summary>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count != 0)
            {
                foreach (ProjectTreeItemViewModel item in e.NewItems)
                {
                    item.PropertyChanged += OnProjectTreeItemPropertyChanged;
                }
            }

            if (e.OldItems != null && e.OldItems.Count != 0)
            {
                foreach (ProjectTreeItemViewModel item in e.OldItems)
                {
                    item.PropertyChanged -= OnProjectTreeItemPropertyChanged;
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                var items = sender as IList<ProjectTreeItemViewModel>;
                if (items != null)
                {
                    foreach (FilteredDataSetViewModel dataSet in FilteredDataSets)
                    {
                        dataSet.Items.Update();
                    }
                }
            }

            OnPropertyChanged("TreeItemsCount");

            RaisedEventsCollectionChanged += 1;
            OnPropertyChanged("RaisedEventsCollectionChanged");
        }
        

        /// <summary>
        /// Reacts to item property changes. IsMouseOver returns at once, without counting.
        /// IsSelected makes the sender the selection and expands only its direct parent here.
        /// PropItems is passed on to each data set's filtered entry for that ID.
        /// </summary>
        void OnProjectTreeItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is ProjectTreeItemViewModel)
            {
                switch (e.PropertyName)
                {
                    case "IsMouseOver":
                        return;

                    case "IsSelected":
                        SelectedItem = sender as ProjectTreeItemViewModel;
                        if (SelectedItem != null && SelectedItem.Parent != null)
                        {
                            // Expand parents of selected item, so that the selected item is visible in the project tree control
                            SelectedItem.Parent.IsExpanded = true;
                        }
                        break;

                    case "PropItems": // only need to check changes to Items when they affect the filter criteria
                        foreach (FilteredDataSetViewModel dataSet in FilteredDataSets)
                        {
                            // The data set indexer is looked up by the item's ID; data sets that
                            // do not hold the item give null and are skipped.
                            FilteredProjectItemViewModel filteredItem = dataSet[(sender as ProjectTreeItemViewModel).ID];
                            if (filteredItem != null)
                            {
                                filteredItem.ItemChanged(e.PropertyName);
                            }
                        }
                        break;
                }
            }

            // Only relevant for unit tests.
            // Check RaisedEventsPropertyChanged to see if event is raised
            RaisedEventsPropertyChanged += 1;
            OnPropertyChanged("RaisedEventsPropertyChanged");
        }

        #endregion // Event Handling
    }
}

/*
 * View models for a tree of files, ranges and per-segment computed values. Each wraps a model
 * object, writes property changes straight through to it and raises change notifications for bound
 * views. ProjectTreeItemViewModel holds the parent link, the child collection, selection and
 * expansion state and a process-wide ID. ProjectRangeViewModel adds start, width and a keyed set
 * of ProjectPropertyViewModel entries whose text is joined into its DisplayName. Burst and step
 * view models behave as ranges, and ProjectFileViewModel adds file name, comment and error state.
 * Range values are filled by repeated SetPropItem (or ClearPropItems) calls followed by one
 * NotifyChangedPropItems so the shown text refreshes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using Burst_Analyzer.Configuration;
using Burst_Analyzer.DataModel;
using Burst_Analyzer.Project.View;


namespace Burst_Analyzer.Project
{
    using Burst_Analyzer.Project;
    using System.Collections;
    using System.Linq;
    using System.Windows.Controls;



    public class ProjectTreeItemViewModel : ViewModelBase, IComparable<ProjectTreeItemViewModel>
    {
        private readonly ProjectTreeItem _projectTreeItem;
        private readonly ProjectTreeItemViewModel _parent;
        private ObservableCollectionEx<ProjectTreeItemViewModel> _items;

        private bool _isSelected;
        private bool _isExpanded;
        private bool _isMouseOver;

        /// <summary>
        /// Counter shared by every tree view model type; it starts at 0 and each constructor takes
        /// the current value and then increments it, so IDs are unique and ascend in construction
        /// order within a run.
        /// </summary>
        private static int nextID = 0;
        private readonly int _ID;


        public ProjectTreeItemViewModel(ProjectTreeItem projectTreeItem, ProjectTreeItemViewModel parent)
        {
            _projectTreeItem = projectTreeItem;
            _parent = parent;

            _ID = nextID++;

            // Children start as null rather than empty. ItemsCount and AllItems treat null as no
            // children, and a collection is attached only through this setter. Here the value
            // equals the field, so no notification is raised.
            Items = null;
        }


        public string Name
        {
            get
            {
                return _projectTreeItem.Name;
            }
        }


        public ObservableCollectionEx<ProjectTreeItemViewModel> Items
        {
            get
            {
                return _items;
            }
            set
            {
                if (value != _items)
                {
                    _items = value;
                    OnPropertyChanged("Items");
                }
            }
        }


        /// <summary>
        /// Walks the subtree depth-first and yields each descendant only after all of its own
        /// descendants; this node itself is never yielded. Example: this → A → B yields B, then A.
        /// A child without an Items collection is yielded without recursing into it.
        /// </summary>
        public IEnumerable<ProjectTreeItemViewModel> AllItems()
        {
            if (Items != null)
                foreach (var item in Items)
                {
                    if (item.Items != null)
                        foreach (ProjectTreeItemViewModel subitem in item.AllItems())
                        {
                            yield return subitem;
                        }
                    yield return item;
                }
        }



        public int ItemsCount
        {
            get
            {
                return (Items == null ? 0 : Items.Count);
            }
        }


        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }


        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");

                    // Expanding a node also expands its parent, and that setter recurses up to the
                    // root so the node becomes reachable; collapsing leaves ancestors as they are.
                    if (_isExpanded && _parent != null)
                        _parent.IsExpanded = true;
                }
            }
        }


        public bool IsMouseOver
        {
            get
            {
                return _isMouseOver;
            }
            set
            {
                if (value != _isMouseOver)
                {
                    _isMouseOver = value;
                    OnPropertyChanged("IsMouseOver");
                }
            }
        }


        public ProjectTreeItemViewModel Parent
        {
            get
            {
                return _parent;
            }
        }


        public int ID
        {
            get
            {
                return _ID;
            }
        }




        /// <summary>
        /// Orders siblings by Name with the current culture's string comparison, so ID and
        /// insertion order play no part in sorting.
        /// </summary>
        int IComparable<ProjectTreeItemViewModel>.CompareTo(ProjectTreeItemViewModel other)
        {
            return Name.CompareTo(other.Name);
        }
    } // public class ProjectTreeItemViewModel : ViewModelBase, IComparable<ProjectTreeItemViewModel>






    // =========================================================================
    // ProjectRangeViewModel
    //
    // =========================================================================
    #region ProjectRangeViewModel

    public class ProjectRangeViewModel : ProjectTreeItemViewModel
    {
        private readonly ProjectRange _projectRange;

        public ProjectRangeViewModel(ProjectRange projectRange, ProjectTreeItemViewModel parent)
            : base(projectRange, parent)
        {
            // The base constructor has only stored the reference, so a null range still fails here
            // before PropItems is built.
            if (projectRange == null)
                throw new ArgumentNullException("projectRange");

            _projectRange = projectRange;

            // Maps a combined key to a wrapper for each entry of the range's own PropItems list;
            // ClearPropItems and SetPropItem keep the dictionary and that list in step.
            PropItems = new Dictionary<string, ProjectPropertyViewModel>();

            string key;
            ProjectPropertyViewModel item;
            foreach (ProjectProperty propItem in projectRange.PropItems)
            {
                // The key is group, underscore, name and channel number run together: group
                // "LifeTime", name "tau" and channel 1 give "LifeTime_tau1". SetPropItem builds
                // the same key, so it finds these entries. If two model entries yield the same
                // key, Dictionary.Add throws ArgumentException.
                key = propItem.Group + "_" + propItem.Name + propItem.Channel.ToString();
                item = new ProjectPropertyViewModel(propItem);
                PropItems.Add(key, item);
            }
        }




        // ---------------------------------------------------------------------
        // public properties
        // ---------------------------------------------------------------------
        #region public properties

        public double Start
        {
            get
            {
                return _projectRange.Start;
            }
            set
            {
                if (value != _projectRange.Start)
                {
                    _projectRange.Start = value;
                    // DisplayName is built from Start and Width, so both notifications are raised
                    // together. Width does the same below.
                    OnPropertyChanged("Start");
                    OnPropertyChanged("DisplayName");
                }
            }
        }


        public double Width
        {
            get
            {
                return _projectRange.Width;
            }
            set
            {
                if (value != _projectRange.Width)
                {
                    _projectRange.Width = value;
                    OnPropertyChanged("Width");
                    OnPropertyChanged("DisplayName");
                }
            }
        }


        public Dictionary<string, ProjectPropertyViewModel> PropItems { get; set; }



        public void ClearPropItems()
        {
            // Empties the model list and the dictionary together, so no wrapper is left pointing
            // at a removed model entry. No notification is raised here; call
            // NotifyChangedPropItems afterwards for the display to update.
            _projectRange.PropItems.Clear();
            PropItems.Clear();
        }


        /// <summary>
        /// Updates the entry for this group, name and channel if it exists. Otherwise it creates a
        /// model property, appends it to the range's list and wraps it. All fields are then written
        /// through the wrapper into the model property, except Visible, which lives only in the
        /// wrapper. No notification is raised on the range itself.
        /// </summary>
        public void SetPropItem(string group, string name, int channel, double value, bool visible)
        {
            string key = group + "_" + name + channel.ToString();
        
            ProjectPropertyViewModel item = null;

            if (PropItems.ContainsKey(key))
            {
                item = PropItems[key];
            }
            else
            {
                ProjectProperty prop = new ProjectProperty();
                _projectRange.PropItems.Add(prop);
                item = new ProjectPropertyViewModel(prop);
                PropItems.Add(key, item);
            }

            item.Group = group;
            item.Name = name;
            item.Channel = channel;
            item.Value = value;
            item.Visible = visible;
            
        }


        /// <summary>
        /// Called once after a batch of SetPropItem or ClearPropItems calls, so bindings re-read
        /// PropItems and the DisplayName text built from it.
        /// </summary>
        public void NotifyChangedPropItems()
        {
            OnPropertyChanged("PropItems");
            OnPropertyChanged("DisplayName");
        }

        #endregion




        // ---------------------------------------------------------------------
        // override 
        // ---------------------------------------------------------------------
        public override string DisplayName
        {
            get
            {
                // Start and Width use the current culture, unlike the property values. Start 12.5
                // and Width 3 give "12.5 (3 ms)" under an English culture.
                string ret = String.Format("{0} ({1} ms)", Start, Width);

                // Each visible entry is appended after a space, in the dictionary's enumeration
                // order. An entry that formats to empty text still adds the space.
                foreach (ProjectPropertyViewModel propItem in PropItems.Values)
                    if (propItem.Visible)
                        ret += " " + propItem.ToString();
                
                return ret;
            }
        }


    } // public class ProjectRangeViewModel : ProjectTreeItemViewModel

    #endregion






    // =========================================================================
    // ProjectBurstViewModel
    //
    // =========================================================================
    #region ProjectBurstViewModel

    public class ProjectBurstViewModel : ProjectRangeViewModel
    {
        private readonly ProjectRange _projectBurst;

        public ProjectBurstViewModel(ProjectRange projectBurst, ProjectTreeItemViewModel parent)
            : base(projectBurst, parent)
        {
            // The base constructor has already checked the same argument; this type adds no
            // behaviour to ProjectRangeViewModel.
            if (projectBurst == null)
                throw new ArgumentNullException("projectBurst");

            _projectBurst = projectBurst;
        }
    }

    #endregion







    // =========================================================================
    // ProjectFileViewModel
    //
    // =========================================================================
    #region ProjectFileViewModel

    public class ProjectFileViewModel : ProjectTreeItemViewModel
    {
        private readonly ProjectFile _projectFile;
        private string _errorText;
        /// <summary>
        /// Filled once in the constructor. Description returns a fresh array copy on each read, so
        /// callers cannot change this list.
        /// </summary>
        List<string> _description;


        public ProjectFileViewModel(ProjectFile projectFile, ProjectTreeItemViewModel parent)
            : base(projectFile, parent)
        {
            if (projectFile == null)
                throw new ArgumentNullException("projectFile");

            _projectFile = projectFile;


            _description = new List<string>();
            _description.Add("Becker&Hickl DPC230 FIFO-Mode");
            _description.Add("XXX MB in 4 Files");
        }




        // ---------------------------------------------------------------------
        // overridden public properties
        // ---------------------------------------------------------------------
        #region overridden public properties

        public override string DisplayName
        {
            get
            {
                // Shows only the last path segment of FileName; "data\run1.spc" shows as
                // "run1.spc".
                return Path.GetFileName(FileName);
            }
        }

        #endregion







        // ---------------------------------------------------------------------
        // additional public properties
        // ---------------------------------------------------------------------
        #region additional public properties

        public string FileName
        {
            get
            {
                return _projectFile.FileName;
            }
            set
            {
                if (value != _projectFile.FileName)
                {
                    _projectFile.FileName = value;
                    // Raises Name, DisplayName and ToolTip so bindings to any of them are refreshed.
                    // Name itself is read from the wrapped tree item.
                    OnPropertyChanged("Name");
                    OnPropertyChanged("DisplayName");
                    OnPropertyChanged("ToolTip");
                }
            }
        }


        public double TimeBase_ns
        {
            // Read-only pass-through with no change notification.
            get { return _projectFile.TimeBase_ns; }
        }


        public string Comment
        {
            get
            {
                return _projectFile.Comment;
            }
            set
            {
                if (value != _projectFile.Comment)
                {
                    _projectFile.Comment = value;
                    OnPropertyChanged("Comment");
                }
            }
        }


        public string[] Description
        {
            get
            {
                return _description.ToArray();
            }
        }


        public string ErrorText
        {
            get
            {
                return _errorText;
            }
            set
            {
                if (value != _errorText)
                {
                    _errorText = value;
                    OnPropertyChanged("ErrorText");
                    // HasError and ToolTip are derived from the error text, so they are raised
                    // together with it.
                    OnPropertyChanged("HasError");
                    OnPropertyChanged("ToolTip");
                }
            }
        }


        public bool HasError
        {
            get
            {
                // Null and empty text both mean no error, so setting ErrorText to string.Empty
                // clears the error state.
                return !string.IsNullOrEmpty(_errorText);
            }
        }


        public string ToolTip
        {
            get
            {
                // An error message takes precedence over the file name as the tooltip.
                if (HasError)
                    return ErrorText;
                else
                    return FileName;
            }
        }

        #endregion



    } // public class ProjectFileViewModel : ProjectTreeItemViewModel

    #endregion





    // =========================================================================
    // ProjectPropertyViewModel
    //
    // =========================================================================
    #region ProjectPropertyViewModel

    public class ProjectPropertyViewModel : ViewModelBase
    {
        private ProjectProperty _propItem;
        /// <summary>
        /// Visibility is kept here and not in the wrapped ProjectProperty. It starts true for every
        /// new wrapper, including the ones ProjectRangeViewModel's constructor rebuilds.
        /// </summary>
        private bool _visible;

        public ProjectPropertyViewModel(ProjectProperty propItem)
        {
            _propItem = propItem;
            _visible = true;
        }


        public string Group
        {
            get { return _propItem.Group; }
            set
            {
                if (value != _propItem.Group)
                {
                    _propItem.Group = value;
                    OnPropertyChanged("Group");
                }
            }
        }


        public string Name
        {
            get { return _propItem.Name; }
            set
            {
                if (value != _propItem.Name)
                {
                    _propItem.Name = value;
                    OnPropertyChanged("Name");
                }
            }
        }


        public int Channel
        {
            get { return _propItem.Channel; }
            set
            {
                if (value != _propItem.Channel)
                {
                    _propItem.Channel = value;
                    OnPropertyChanged("Channel");
                }
            }
        }


        public double Value
        {
            get { return _propItem.Value; }
            set
            {
                if (value != _propItem.Value)
                {
                    _propItem.Value = value;
                    OnPropertyChanged("Value");
                }
            }
        }


        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (value != _visible)
                {
                    _visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }


        public override string ToString()
        {
            // Hidden entries format as empty text, and so do AuxFunc names other than Mean and
            // StDev and groups matching none of the EnumPropSet names below.
            if (!Visible)
                return string.Empty;

            string ret = string.Empty;
            // Invariant culture keeps the decimal point the same in every locale. Intensity 42.66
            // gives "42.7"; Mean 1.234 gives "1.23".
            CultureInfo ci = CultureInfo.InvariantCulture;

            if (Group.Equals(EnumPropSet.Intensity.ToString()))
            {
                ret += Value.ToString("0.#", ci);
            }
            else
                if (Group.Equals(EnumPropSet.AuxFunc.ToString()))
                {
                    if (Name == "Mean")
                        ret += Value.ToString("0.00", ci);
                    if (Name == "StDev")
                        ret += "~" + Value.ToString("0.00 ", ci);
                }
                else
                    if (Group.Equals(EnumPropSet.LifeTime.ToString()))
                    {
                        // Lifetime entries carry their name and unit: "tau" with 2.34 gives
                        // "tau=2.3 ns".
                        ret += Name + "=" + Value.ToString("0.0", ci) + " ns";
                    }
                    else
                        if (Group.Equals(EnumPropSet.ACF.ToString()) || Group.Equals(EnumPropSet.CCF.ToString()))
                        {
                            // Trailing zero decimals are dropped: "G0" with 1.04 gives "G0=1".
                            ret += Name + "=" + Value.ToString("0.#", ci);
                        }

            return ret;

        }

    } // public class ProjectPropertyViewModel : ViewModelBase

    #endregion





    // =========================================================================
    // ProjectStepViewModel
    //
    // =========================================================================
    #region ProjectStepViewModel

    public class ProjectStepViewModel : ProjectRangeViewModel
    {
        private readonly ProjectRange _projectStep;

        public ProjectStepViewModel(ProjectRange projectStep, ProjectTreeItemViewModel parent)
            : base(projectStep, parent)
        {
            // This type adds no behaviour to ProjectRangeViewModel; the null check repeats the
            // base one under this parameter's name.
            if (projectStep == null)
                throw new ArgumentNullException("projectStep");

            _projectStep = projectStep;

        }
    }

    #endregion






}

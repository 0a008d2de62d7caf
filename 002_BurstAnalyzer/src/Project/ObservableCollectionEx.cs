/*
 * Event argument types for items added to or removed from the project tree, plus an
 * ObservableCollection that can hold back change notifications. While
 * DelayCollectionChangeNotification is true every CollectionChanged is dropped, and switching it
 * off sends a single Reset, which is how AddRange turns many Adds into one notice.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Burst_Analyzer.Project
{
    public class ProjectTreeItemsRemovedEventArgs : System.EventArgs
    {
        public IEnumerable<ProjectTreeItemViewModel> OldItems { get; private set; }

        public ProjectTreeItemsRemovedEventArgs(IEnumerable<ProjectTreeItemViewModel> items)
        {
            OldItems = items;
        }

        /// <summary>
        /// The single-item overloads wrap the item in a one-element array, so handlers always
        /// enumerate a sequence.
        /// </summary>
        public ProjectTreeItemsRemovedEventArgs(ProjectTreeItemViewModel item)
        {
            OldItems = new[] { item };
        }        
    }

    public class ProjectTreeItemsAddedEventArgs : System.EventArgs
    {
        public IEnumerable<ProjectTreeItemViewModel> NewItems { get; private set; }
        public ProjectTreeItemViewModel Parent { get; private set; }
        public bool CalcProps { get; private set; }

        public ProjectTreeItemsAddedEventArgs(IList<ProjectTreeItemViewModel> items, ProjectTreeItemViewModel parent, bool calcProps)
        {
            NewItems = items;
            Parent = parent;
            CalcProps = calcProps;
        }
        
        public ProjectTreeItemsAddedEventArgs(ProjectTreeItemViewModel item, ProjectTreeItemViewModel parent, bool calcProps)
        {
            NewItems = new[] { item };
            Parent = parent;
            CalcProps = calcProps;
        }
    }

    public class ObservableCollectionEx<T> : ObservableCollection<T>
	{
		#region public properties

        /// <summary>
        /// Only CollectionChanged is held back; PropertyChanged for Count and the indexer still
        /// fires for each change.
        /// </summary>
        bool _delayCollectionChangeNotification;
        public bool DelayCollectionChangeNotification
        {
            get
            {
                return _delayCollectionChangeNotification;
            }
            set
            {
                if (_delayCollectionChangeNotification != value)
                {
                    _delayCollectionChangeNotification = value;

                    // If we switch back (=false), we do a collection changed notification manually
                    if (!value)
                    {
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    }                    
                }
            }
        }
        #endregion

		#region public methods

        /// <summary>
        /// Adding three items this way raises no Add events and exactly one Reset; the flag is
        /// always left false afterwards, so a delay the caller switched on is ended here too.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            // Delay collection change notification until all the items are added, send once after loop
            DelayCollectionChangeNotification = true;
            foreach (T item in items)
            {
                Add(item);
            }
            DelayCollectionChangeNotification = false;            
        }
        #endregion

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_delayCollectionChangeNotification)
            {
                base.OnCollectionChanged(e);
            }
        }

        /// <summary>
        /// Raises a Reset through the base class directly, so listeners are told to re-read the
        /// list even while notifications are delayed.
        /// </summary>
        public void Update()
        {
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}

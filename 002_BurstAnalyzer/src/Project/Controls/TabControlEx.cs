/*
 * Builds the tab strip by hand from a bound collection of WorkspaceViewModel objects rather than
 * through ItemsSource. Each view model gets a TabItem whose DataContext is that view model, whose
 * header is the view model drawn through TabItemsTemplate, and whose content is a ContentControl
 * bound to the DataContext. CollectionChanged events from the bound collection are replayed onto
 * Items, so tab order follows collection order. An optional NewTabViewModel adds one extra tab
 * that is moved back to the end after every change, which keeps each real tab's index equal to its
 * collection index.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using System.Windows.Data;

namespace Burst_Analyzer.Project.Controls
{
    public class TabControlEx : TabControl
    {
        public static readonly DependencyProperty TabItemsProperty = DependencyProperty.Register("TabItems", typeof(ObservableCollection<WorkspaceViewModel>), typeof(TabControlEx), new UIPropertyMetadata(null, TabItemsChanged));
        public static readonly DependencyProperty TabItemsTemplateProperty = DependencyProperty.Register("TabItemsTemplate", typeof(DataTemplate), typeof(TabControlEx), new UIPropertyMetadata(null));
		public static readonly DependencyProperty NewTabViewModelProperty = DependencyProperty.Register("NewTabViewModel", typeof(WorkspaceViewModel), typeof(TabControlEx), new UIPropertyMetadata(null,NewTabChanged));

		private TabItem NewTabItem;
		
		public ObservableCollection<WorkspaceViewModel> TabItems
        {
            get { return (ObservableCollection<WorkspaceViewModel>)GetValue(TabItemsProperty); }
            set { SetValue(TabItemsProperty, value); }
        }
        public DataTemplate TabItemsTemplate
        {
            get { return (DataTemplate)GetValue(TabItemsTemplateProperty); }
            set { SetValue(TabItemsTemplateProperty, value); }
        }

	    public object NewTabViewModel
		{
			get { return (WorkspaceViewModel)this.GetValue(NewTabViewModelProperty); }
			set { this.SetValue(NewTabViewModelProperty, value); }
		}

        private static void NewTabChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TabControlEx tabControl = obj as TabControlEx;

			if (tabControl != null)
			{
				if (e.Property == NewTabViewModelProperty)
				{
					// The old extra tab is removed before the replacement is appended, so at most
					// one exists.
					if (e.OldValue != null)
					{
						tabControl.Items.Remove(tabControl.NewTabItem);
						tabControl.NewTabItem = null;
					}
					if (e.NewValue != null)
					{
						tabControl.NewTabItem = tabControl.CreateTabItem((WorkspaceViewModel)e.NewValue);
						tabControl.Items.Add(tabControl.NewTabItem);
					}
				}
			}
        }

        private static void TabItemsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TabControlEx tabControl = obj as TabControlEx;
            if (tabControl != null)
            {
                if (e.Property == TabItemsProperty)
                {
                    ObservableCollection<WorkspaceViewModel> oldCollection = e.OldValue as ObservableCollection<WorkspaceViewModel>;

                    if (oldCollection != null)
                    {
                        // Unsubscribing from the previous collection stops its later changes from
                        // editing this control's tabs.
                        oldCollection.CollectionChanged -= tabControl.OnViewsCollectionChanged;
                    }

                    // Clearing also drops the extra tab; the replay below appends it again at the
                    // end.
                    tabControl.Items.Clear();

                    ObservableCollection<WorkspaceViewModel> newViews = e.NewValue as ObservableCollection<WorkspaceViewModel>;

                    if (newViews != null)
                    {
                        newViews.CollectionChanged += tabControl.OnViewsCollectionChanged;
                        // The whole new collection is replayed as one Add at index 0, so the
                        // incremental path also builds the initial tabs.
                        tabControl.OnViewsCollectionChanged(tabControl, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newViews, 0));
                    }
                }
            }
        }

        private void OnViewsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Walk through all the views, make sure they match up with the
            // tabs and are in the right order

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    // NewStartingIndex is -1 when the sender gives no position, so it is clamped
                    // to 0; adding two views at index 3 inserts tabs at 3 and 4.
                    int index = System.Math.Max(0, e.NewStartingIndex);

                    foreach (object view in e.NewItems)
                    {
                        Items.Insert(index++, CreateTabItem(view));

                    }

                    break;
                case NotifyCollectionChangedAction.Replace:
                    RemoveTabItem(e.OldItems[0]);
                    Items.Insert(e.NewStartingIndex, CreateTabItem(e.NewItems[0]));
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (object view in e.OldItems)
                    {
                        RemoveTabItem(view);
                    }
                    break;
                case NotifyCollectionChangedAction.Move:
                    // Moves use Items positions directly, which match collection positions because
                    // the extra tab is always last.
                    object viewMove = Items.GetItemAt(e.OldStartingIndex);
                    Items.Remove(viewMove);
                    Items.Insert(e.NewStartingIndex, viewMove);
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // A Reset, as raised by Clear, removes every tab before any listed views are
                    // added back.
                    Items.Clear();
                    if (e.NewItems != null)
                    {
                        foreach (object view in e.NewItems)
                        {
                            Items.Add(CreateTabItem(view));
                        }
                    }
                    break;
            }

			//update new tab item
			if(Items.Contains(NewTabItem))
			{ 
				// Removing the extra tab and adding it again moves it behind any tabs just
				// inserted.
				Items.Remove(NewTabItem); 
			}
			if(!Items.Contains(NewTabItem) && NewTabItem != null)
			{ 
				Items.Add(NewTabItem); 
			}
        }

        /// <summary>
        /// Each tab's content is a non-focusable ContentControl bound to the inherited DataContext,
        /// so the view model's data template supplies the page body while the wrapper itself never
        /// takes keyboard focus.
        /// </summary>
        private TabItem CreateTabItem(object view)
        {
            TabItem item = new TabItem();
            if (TabItemsTemplate != null)
            {
                item.HeaderTemplate = TabItemsTemplate;
            }
            item.DataContext = view;

            // A binding with a Source and no Path yields the view model itself as Header, so
            // TabItemsTemplate decides how it is drawn; view must be a WorkspaceViewModel or the
            // cast throws.
            Binding b = new Binding();
            b.Source = (WorkspaceViewModel)view; // this is the object you want to display in the tab control
            // You want to bind to the Header property on the TabItem. 
            item.SetBinding(TabItem.HeaderProperty, b);

            // You want to bind to the Content too
            item.Content = new ContentControl();
            (item.Content as ContentControl).Focusable = false;
            (item.Content as ContentControl).SetBinding(ContentControl.ContentProperty, new Binding());

            return item;
        }
        /// <summary>
        /// Finds the tab by reference equality on DataContext and removes only the first match; an
        /// unknown view leaves the tabs unchanged.
        /// </summary>
        private void RemoveTabItem(object view)
        {
            TabItem item = null;
            // Find the container
            foreach (TabItem tabItem in Items)
            {
                if (tabItem.DataContext == view)
                {
                    item = tabItem;
                    break;
                }
            }
            // remove it if it was there
            if (item != null)
            {
                Items.Remove(item);
            }
        }
    }
}

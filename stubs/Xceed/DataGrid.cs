/*
 * Stand-in for the Xceed WPF data grid: WPF's DataGrid showing one read-only text column per item
 * property of its DataGridCollectionView (a ListCollectionView). No group headers, no editing
 * through item properties, no Xceed themes or views.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]

namespace Xceed.Wpf.DataGrid
{
    public class DataGridSelectionChangedEventArgs : EventArgs
    {
    }

    public delegate void DataGridSelectionChangedEventHandler(object sender, DataGridSelectionChangedEventArgs e);

    public class DataGridControl : System.Windows.Controls.DataGrid
    {
        DataGridCollectionView _view;

        public DataGridControl()
        {
            AutoGenerateColumns = false;
        }

        public new event DataGridSelectionChangedEventHandler SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectionChanged != null)
                SelectionChanged(this, new DataGridSelectionChangedEventArgs());
        }

        // The columns follow the ItemProperties of a DataGridCollectionView given as ItemsSource.
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            if (_view != null)
                _view.ItemProperties.CollectionChanged -= ItemProperties_CollectionChanged;
            _view = newValue as DataGridCollectionView;
            if (_view != null)
                _view.ItemProperties.CollectionChanged += ItemProperties_CollectionChanged;
            ItemProperties_CollectionChanged(null, null);
        }

        void ItemProperties_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Columns.Clear();
            if (_view == null)
                return;
            foreach (var p in _view.ItemProperties)
                Columns.Add(new DataGridTextColumn
                {
                    Header = p.Name,
                    IsReadOnly = p.IsReadOnly,
                    Binding = new Binding(p.ValuePath) { Converter = p.Converter, ConverterParameter = p.ConverterParameter }
                });
        }
    }

    public class DataGridCollectionView : ListCollectionView
    {
        public DataGridCollectionView(IEnumerable source) : base(Synchronized(source as IList ?? source.Cast<object>().ToList()))
        {
            ItemProperties = new ObservableCollection<DataGridItemProperty>();
        }

        // The source may change on a worker thread ("Refresh all"); registered before the view is made,
        // the view takes those changes on its own thread.
        static IList Synchronized(IList source)
        {
            BindingOperations.EnableCollectionSynchronization(source, new object());
            return source;
        }

        public new ObservableCollection<DataGridItemProperty> ItemProperties { get; private set; }
    }

    public class DataGridGroupDescription : PropertyGroupDescription
    {
        public DataGridGroupDescription(string propertyName) : base(propertyName) { }
    }

    public class DataGridItemProperty
    {
        public string ValuePath { get; set; }
        public string Name { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public Type DataType { get; set; }
        public bool IsReadOnly { get; set; }
    }
}

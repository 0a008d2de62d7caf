namespace Burst_Analyzer.Project
{
    /// <summary>
    /// Interaction logic for FilteredDataSetControl.xaml
    /// </summary>
    public partial class FilteredDataSetControl : System.Windows.Controls.UserControl
    {
        public FilteredDataSetControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is a workaround for a performance issue in the grid control:
        /// Grid is performing a complete items reload every time when the grid gets visible.
        /// ItemsSource is set to null and than to the previous source.
        /// But this unfortunately happens frequently, e.g. when a window is moved.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var savedItems = this.dataGrid.ItemsSource;
            this.dataGrid.ItemsSource = null;
            this.dataGrid.ItemsSource = savedItems;
        }

        /// <summary>
        /// Notify the IsSelected property of the viewmodel that 
        /// the user intends to select this item.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, Xceed.Wpf.DataGrid.DataGridSelectionChangedEventArgs e)
        {
            var grid = sender as Xceed.Wpf.DataGrid.DataGridControl;
            var item = grid.SelectedItem as FilteredProjectItemViewModel;
            if (item != null)
            {
                // Set only the very first item of a multiselect group
                // This will connect to all burst views and notifies them.
                item.IsSelected = true;
            }
        }
    }
}

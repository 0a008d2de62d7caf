/*
 * User control hosting a filter panel with an expander and an owner-settable list of parameter
 * IDs.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Burst_Analyzer.Project.View
{
    /// <summary>
    /// Interaction logic for FilterView.xaml
    /// </summary>
    public partial class FilterView : UserControl
    {




        /// <summary>
        /// Registered as attached but read through the instance wrapper below. The default list is
        /// one object created at registration, so every FilterView without its own value returns
        /// that same list.
        /// </summary>
        public static readonly DependencyProperty ParamIDsProperty =
            DependencyProperty.RegisterAttached("ParamIDs",
            typeof(List<string>), typeof(FilterView),
            new UIPropertyMetadata(new List<string>()));
        
        public List<string> ParamIDs
        {
            get
            {
                return (List<string>)this.GetValue(ParamIDsProperty);
            }
            set
            {
                this.SetValue(ParamIDsProperty, value);
            }
        }





        public FilterView()
        {
            InitializeComponent();
        }

        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Only opens the expander; collapsing it again is left to the expander.
            this.filterExpander.IsExpanded = true;
        }
    }
}

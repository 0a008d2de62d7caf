namespace Burst_Analyzer.Project
{
    /// <summary>
    /// Interaction logic for ProjectTreeControl.xaml
    /// </summary>
    public partial class ProjectTreeControl : System.Windows.Controls.UserControl
    {
        public ProjectTreeControl()
        {
            InitializeComponent();
        }

    }
}

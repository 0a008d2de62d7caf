/*
 * A modal dialog that binds to itself, so the header label shows Header and the text box writes
 * InputString on every keystroke. OK sets DialogResult to true and Cancel sets it to false, and
 * the caller reads InputString after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Input;

namespace Burst_Analyzer
{
    /// <summary>
    /// Interaktionslogik für WindowLicenseKey.xaml
    /// </summary>
    public partial class WindowLicenseKey : Window
    {
        public string InputString { get; set; }
        public string Header { get; set; }

        public WindowLicenseKey()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public static RoutedCommand CommandOk = new RoutedCommand();
        public static RoutedCommand CommandCancel = new RoutedCommand();

        private void CommandOk_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void CommandCancel_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}

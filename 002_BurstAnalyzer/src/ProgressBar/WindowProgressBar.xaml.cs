/*
 * Shows a BackgroundWorker's progress in a non-modal window: reported percentages and status text
 * update the bar, Cancel requests cancellation, and completion reports any error and closes the
 * window. It must be built before the worker starts, or early events reach no handler.
 */
using System.Windows;

namespace Burst_Analyzer.ProgressBar
{
    public partial class WindowProgressBar : Window
    {
        public int Position
        {
            get { return (int)progressBar1.Value; }            
        }

        System.ComponentModel.BackgroundWorker backgroundWorker = new System.ComponentModel.BackgroundWorker();

        public WindowProgressBar(System.ComponentModel.BackgroundWorker bw)
        {
            this.InitializeComponent();

            this.backgroundWorker = bw;
            this.backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(backgroundWorker1_RunWorkerCompleted);
            this.backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(backgroundWorker1_ProgressChanged);
        }

        public void Start()
        {
            this.buttonCancel.IsEnabled = true;
            this.Show();
        }

        void backgroundWorker1_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            this.progressBar1.Value = e.ProgressPercentage;
            // UserState must be a string or null; any other object makes the cast throw.
            this.tbStatus.Text = (string)e.UserState;
        }

        void backgroundWorker1_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
                MessageBox.Show(e.Error.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            
            this.Close();
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // The window stays open until the worker finishes; CancelAsync only sets
            // CancellationPending, and throws if the worker does not support cancellation.
            tbStatus.Text = "Cancelling...";
            this.buttonCancel.IsEnabled = false;
            this.backgroundWorker.CancelAsync();
        }
    }
}

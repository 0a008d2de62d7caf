/*
 * A settings dialog that binds its main grid to a noise-correction configuration object, so edits
 * in the bound controls go straight into that object; the close button only closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Burst_Analyzer.Configuration
{
    /// <summary>
    /// Interaction logic for WindowParamNoiseCorrection.xaml
    /// </summary>
    public partial class WindowParamNoiseCorrection : Window
    {
        private ConfigNoiseCorrection configParam;

        public WindowParamNoiseCorrection()
        {
            Init();
        }

        /// <summary>
        /// A null argument is replaced by a fresh default configuration, so the grid always gets an
        /// object to bind to.
        /// </summary>
        public WindowParamNoiseCorrection(ConfigNoiseCorrection cfgData)
        {
            if (cfgData == null)
            {
                cfgData = new ConfigNoiseCorrection();
            }
            configParam = cfgData;

            Init();
        }

        private void Init()
        {
            InitializeComponent();

            this.gridMain.DataContext = configParam;
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}

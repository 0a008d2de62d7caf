/*
 * Dialog that edits a ConfigNoiseCorrection in place: the given object itself becomes the grid's
 * DataContext, so edits bound in the layout reach the caller's configuration with no copy or apply
 * step.
 */
using System.Windows;

using Burst_Analyzer.Configuration;

namespace Burst_Analyzer.Dialogs
{
    public partial class WindowParamCrosstalkCorrection : Window
    {
        ConfigNoiseCorrection configParam;

        public WindowParamCrosstalkCorrection()
        {
            Init();
        }

        /// <summary>
        /// A null argument is replaced by a fresh default the caller cannot see; configParam must
        /// be set before Init, which binds it, and the parameterless constructor leaves it null.
        /// </summary>
        public WindowParamCrosstalkCorrection(ConfigNoiseCorrection cfgData)
        {
            if (cfgData == null)
                cfgData = new ConfigNoiseCorrection();
            configParam = cfgData;

            Init();
        }

        private void Init()
        {
            this.InitializeComponent();

            //Set data context
            this.gridMain.DataContext = configParam;
        }

        /// <summary>
        /// Click on button close closes the window.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}

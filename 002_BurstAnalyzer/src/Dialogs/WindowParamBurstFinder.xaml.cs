/*
 * A dialog for the burst-finder thresholds that edits the passed ConfigBursts in place. Init binds
 * each MultiLevel group to its Link button and binds its first four items to four panels. A Link
 * button click cycles that group's Logic value. The close button copies the enabled flags and the
 * logic from PeakLevel onto PeakWidth before closing.
 */
using System.Windows;
using System.Windows.Controls;
using Burst_Analyzer.Configuration;

namespace Burst_Analyzer.Dialogs
{
    /// <summary>
    /// Interaction logic for WindowParamBurstFinder.xaml
    /// </summary>
    public partial class WindowParamBurstFinder : Window
    {
        #region Fields

        private ConfigBursts configParamBursts;
        #endregion Fields

        #region Constructors
        public WindowParamBurstFinder()
        {
            configParamBursts = new ConfigBursts();
            Init();
        }

        /// <summary>
        /// A null argument gets the same default ConfigBursts as the parameterless constructor, so
        /// Init always has groups to bind.
        /// </summary>
        public WindowParamBurstFinder(ConfigBursts cfgData)
        {
            if (cfgData == null)
                cfgData = new ConfigBursts();

            configParamBursts = cfgData;
            Init();
        }

        #endregion Constructors

        #region Methods
        /// <summary>
        /// InitializeComponent must come first so the named controls exist. Each group must hold at
        /// least four Items, otherwise the indexers throw ArgumentOutOfRangeException.
        /// </summary>
        private void Init()
        {
            InitializeComponent();

            Link1.DataContext = configParamBursts.MinLevel;
            MultiLevel11.DataContext = configParamBursts.MinLevel.Items[0];
            MultiLevel12.DataContext = configParamBursts.MinLevel.Items[1];
            MultiLevel13.DataContext = configParamBursts.MinLevel.Items[2];
            MultiLevel14.DataContext = configParamBursts.MinLevel.Items[3];

            Link2.DataContext = configParamBursts.FlankLevel;
            MultiLevel21.DataContext = configParamBursts.FlankLevel.Items[0];
            MultiLevel22.DataContext = configParamBursts.FlankLevel.Items[1];
            MultiLevel23.DataContext = configParamBursts.FlankLevel.Items[2];
            MultiLevel24.DataContext = configParamBursts.FlankLevel.Items[3];

            Link3.DataContext = configParamBursts.AvgMin;
            MultiLevel31.DataContext = configParamBursts.AvgMin.Items[0];
            MultiLevel32.DataContext = configParamBursts.AvgMin.Items[1];
            MultiLevel33.DataContext = configParamBursts.AvgMin.Items[2];
            MultiLevel34.DataContext = configParamBursts.AvgMin.Items[3];

            Link4.DataContext = configParamBursts.AvgMax;
            MultiLevel41.DataContext = configParamBursts.AvgMax.Items[0];
            MultiLevel42.DataContext = configParamBursts.AvgMax.Items[1];
            MultiLevel43.DataContext = configParamBursts.AvgMax.Items[2];
            MultiLevel44.DataContext = configParamBursts.AvgMax.Items[3];

            Link5.DataContext = configParamBursts.PeakLevel;
            MultiLevel51.DataContext = configParamBursts.PeakLevel.Items[0];
            MultiLevel52.DataContext = configParamBursts.PeakLevel.Items[1];
            MultiLevel53.DataContext = configParamBursts.PeakLevel.Items[2];
            MultiLevel54.DataContext = configParamBursts.PeakLevel.Items[3];

            // PeakWidth has no Link button of its own; its Logic is taken from PeakLevel when the
            // close button is clicked.
            MultiLevel61.DataContext = configParamBursts.PeakWidth.Items[0];
            MultiLevel62.DataContext = configParamBursts.PeakWidth.Items[1];
            MultiLevel63.DataContext = configParamBursts.PeakWidth.Items[2];
            MultiLevel64.DataContext = configParamBursts.PeakWidth.Items[3];

            Link7.DataContext = configParamBursts.PhotMin;
            MultiLevel71.DataContext = configParamBursts.PhotMin.Items[0];
            MultiLevel72.DataContext = configParamBursts.PhotMin.Items[1];
            MultiLevel73.DataContext = configParamBursts.PhotMin.Items[2];
            MultiLevel74.DataContext = configParamBursts.PhotMin.Items[3];

            Link8.DataContext = configParamBursts.PhotMax;
            MultiLevel81.DataContext = configParamBursts.PhotMax.Items[0];
            MultiLevel82.DataContext = configParamBursts.PhotMax.Items[1];
            MultiLevel83.DataContext = configParamBursts.PhotMax.Items[2];
            MultiLevel84.DataContext = configParamBursts.PhotMax.Items[3];
        }


        /// <summary>
        /// Each Link button's DataContext is the MultiLevel group set in Init. A click adds one to
        /// Logic to step to the next BoolAusw value, and from Sum it wraps back to And, so repeated
        /// clicks cycle through the values.
        /// </summary>
        private void Link_Click(object sender, RoutedEventArgs e)
        {
            MultiLevel p = (MultiLevel)((Button)sender).DataContext;
            if (p.Logic == BoolAusw.Sum)
                p.Logic = BoolAusw.And;
            else
                p.Logic = p.Logic + 1;
        }

        #endregion Methods

        /// <summary>
        /// PeakWidth mirrors PeakLevel item by item: each width item takes the enabled flag of the
        /// level item at the same index, so PeakLevel needs at least as many items as PeakWidth.
        /// This copy runs only in this handler, so closing the window another way leaves PeakWidth
        /// as it was.
        /// </summary>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // correct peakWidth parameters
            for (int i = 0; i < configParamBursts.PeakWidth.Items.Count; i++)
            {
                configParamBursts.PeakWidth.Items[i].Enabled = configParamBursts.PeakLevel.Items[i].Enabled;
            }
            configParamBursts.PeakWidth.Logic = configParamBursts.PeakLevel.Logic;
            Close();
        }
    }
}

/*
 * A dialog for editing time traces as lists of router channels. Init fills the "cmRouter" context
 * menu with one entry per channel, labelled with the photon count from the index-file router info
 * where one exists, and binds the tree view to the TimeTraces config. A plus button on a trace
 * stores that trace in currentTimeTrace and opens the menu, and picking an entry inserts that
 * router into the trace's list. RouterChannelRemove takes a router item as its command parameter
 * and removes it from whichever trace holds it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Burst_Analyzer.Configuration;
using Burst_Analyzer.DataFileHandling;

namespace Burst_Analyzer.Dialogs
{
    /// <summary>
    /// Interaction logic for WindowTimeTraceDef.xaml
    /// </summary>
    public partial class WindowTimeTraceDef : Window
    {
        #region Fields

        public static RoutedCommand RouterChannelAdd = new RoutedCommand();
        public static RoutedCommand RouterChannelRemove = new RoutedCommand();

        private TimeTraces configParam;
        private TimeTraceDef currentTimeTrace;

        /// <summary>
        /// May be null, in which case the menu entries show no count.
        /// </summary>
        List<IndexFileRouterChannel> routerInfo;
        double binToTime_ns;
        #endregion Fields

        #region Constructors
        public WindowTimeTraceDef()
        {
            Init();
        }

        public WindowTimeTraceDef(TimeTraces cfgData, List<IndexFileRouterChannel> idxFileRouterInfo, double binToTime_ns)
        {
            if (cfgData == null)
                cfgData = new TimeTraces();

            configParam = cfgData;
            routerInfo = idxFileRouterInfo;
            this.binToTime_ns = binToTime_ns;

            Init();
        }

        #endregion Constructors

        #region Methods
        public void Init()
        {
            InitializeComponent();

            ContextMenu cm = (ContextMenu)tvTimeTraceList.FindResource("cmRouter");
            // If several router-info entries share a channel, the last one's Sum is shown. The
            // channel number is kept in Tag and read back when the entry is clicked. Each call
            // adds a full set of entries to the menu.
            for (int i = 0; i < Const.RouterChannelMax; i++)
            {
                int idx = -1;
                if (routerInfo != null)
                {
                    for (int j = 0; j < routerInfo.Count; j++)
                    {
                        if (i == routerInfo[j].RouterChannel)
                            idx = j;
                    }
                }
                MenuItem mi = new MenuItem();
                string headerText = "Router " + i.ToString();
                if (idx >= 0)
                {
                    headerText += " (#" + routerInfo[idx].Sum.ToString() + ")";
                }
                mi.Header = headerText;
                mi.Tag = i;
                mi.Click += RouterChannelAdd_Executed;
                cm.Items.Add(mi);
            }

            tvTimeTraceList.DataContext = configParam;
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void RouterChannelAdd_Executed(object sender, RoutedEventArgs e)
        {
            if (currentTimeTrace == null) return;

            int routerNo = (int)(sender as MenuItem).Tag;
            int idx = -1;
            // Scanning backwards leaves idx at the lowest index whose Router is at least routerNo,
            // so a sorted list stays sorted. With routers 0, 2, 5, adding 3 gives idx 2 and the
            // list 0, 2, 3, 5; adding 7 finds no match and appends.
            for (int i = currentTimeTrace.RouterList.Count - 1; i >= 0; i--)
            {
                TimeTraceDefItem item = currentTimeTrace.RouterList[i];
                if (item.Router >= routerNo)
                    idx = i;
            }

            TimeTraceDefItem newItem = new TimeTraceDefItem { Router = routerNo };
            if (idx >= 0)
            {
                currentTimeTrace.RouterList.Insert(idx, newItem);
            }
            else
            {
                currentTimeTrace.RouterList.Add(newItem);
            }

            // Cleared so that a later menu click without a preceding plus-button click does
            // nothing.
            currentTimeTrace = null;
        }

        private void RouterChannelRemove_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            TimeTraceDef ttrace = null;
            TimeTraceDefItem rtItem = e.Parameter as TimeTraceDefItem;
            if (rtItem == null) return;
            
            // search item in the config array
            foreach (var inst in configParam.TimeTraceList)
            {
                foreach (var item in inst.RouterList)
                {
                    if (item.Equals(rtItem))
                        ttrace = inst;
                }
            }
            // and remove it from the list
            if (ttrace != null)
                ttrace.RouterList.Remove(rtItem);
        }

        private void btnPlus_Click(object sender, RoutedEventArgs e)
        {
            currentTimeTrace = (sender as Button).Tag as TimeTraceDef;
            ContextMenu cm = (ContextMenu)tvTimeTraceList.FindResource("cmRouter");
            cm.PlacementTarget = sender as Button;
            cm.IsOpen = true;
        }
        #endregion Methods

    }
}

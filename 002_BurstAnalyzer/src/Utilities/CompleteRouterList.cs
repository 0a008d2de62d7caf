using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Burst_Analyzer.Configuration;

namespace Burst_Analyzer.Utilities
{
    /// <summary>
    /// Complete form of time trace definition. Contains all (maybe not activated) primary routers (from time trace 1-4).
    /// </summary>
    public class CompleteRouterList
    {
        #region private variables


        /// <summary>
        /// Helper class of materialized view
        /// </summary>
        private List<List<TimeTraceWrapperItem>> completeRouterList;

        #endregion

        /// <summary>
        /// Materialized view of time trace definition. Containes all 16 routers, also the not activated ones.
        /// The ResultFxData calculation and view of histogram of separate router uses this list.
        /// </summary>
        /// <param name="source">Time Trace definition (List of time Traces with every router)</param>
        public CompleteRouterList(BindingList<TimeTraceDef> source, double binWidth_ns, int binCount)
        {
            completeRouterList = new List<List<TimeTraceWrapperItem>>(Const.RouterChannelMax);
            CreateCompleteRouterList(source, binWidth_ns, binCount);
        }

        /// <summary>
        /// Returns created materialized view
        /// </summary>
        public List<List<TimeTraceWrapperItem>> Items
        {
            get { return completeRouterList; }
        }


        /// <summary>
        /// Creates a materialized view of time trace definition.
        /// This list contains ALL router. Maybe not activated routers in time trace definition list.
        /// [
        ///  [router [0,1,...15(16)
        ///   TimeTrace [0,1,2,3]
        ///  ]
        /// ]
        /// </summary>
        private void CreateCompleteRouterList(BindingList<TimeTraceDef> timeTraces, double binWidth_ns, int binCount)
        {
            completeRouterList.Clear();
            for (int i = 0; i < Const.RouterChannelMax; i++) //every router
            {
                completeRouterList.Add(new List<TimeTraceWrapperItem>());
            }

            for (int traceNo = 0; traceNo < timeTraces.Count; traceNo++)
            {
                foreach (TimeTraceDefItem item in timeTraces[traceNo].RouterList)
                {
                    var wrapper = new TimeTraceWrapperItem();
                    wrapper.Router = item.Router;
                    wrapper.TraceNo = traceNo;
                    wrapper.MicrotimeEnabled = item.MicrotimeEnabled;
                    wrapper.MicrotimeStart_ns = item.MicrotimeStart_ns;
                    wrapper.MicrotimeStop_ns = item.MicrotimeStop_ns;

                    wrapper.MicrotimeStart_bin = Math.Max(0, Math.Min(binCount - 1, (int)Math.Round(wrapper.MicrotimeStart_ns / binWidth_ns)));
                    wrapper.MicrotimeStop_bin = Math.Max(0, Math.Min(binCount - 1, (int)Math.Round(wrapper.MicrotimeStop_ns / binWidth_ns)));

                    completeRouterList[item.Router].Add(wrapper);
                }
            }
        }
    }
}

/*
 * Holds the list of time-trace definitions, which starts empty. InitStandard replaces its contents
 * with four defaults, each giving one trace a name, a colour and one router index. The list object
 * itself cannot be replaced, so bindings to TimeTraceList stay attached and follow adds and
 * removals through BindingList's ListChanged events.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace Burst_Analyzer.Configuration
{
    public class TimeTraces : INotifyPropertyChanged
    {
        BindingList<TimeTraceDef> timeTraceList;

        public TimeTraces()
        {
            timeTraceList = new BindingList<TimeTraceDef>();
        }

        public void InitStandard()
        {
            // The four traces must be added before their RouterList entries, because the indexer
            // reads positions 0 to 3; afterwards TraceN carries router N-1, e.g. Trace3 gets
            // router 2.
            TimeTraceList.Clear();
            TimeTraceList.Add(new TimeTraceDef(){Name = "Trace1", TraceColor = new Color() { A = 255, R = 0, G = 0, B = 255 }});
            TimeTraceList.Add(new TimeTraceDef() { Name = "Trace2", TraceColor = new Color() { A = 255, R = 0, G = 127, B = 0 } });
            TimeTraceList.Add(new TimeTraceDef() { Name = "Trace3", TraceColor = new Color() { A = 255, R = 255, G = 127, B = 0 } });
            TimeTraceList.Add(new TimeTraceDef() { Name = "Trace4", TraceColor = new Color() { A = 255, R = 255, G = 0, B = 0 } });
            TimeTraceList[0].RouterList.Add(new TimeTraceDefItem() { Router = 0 });
            TimeTraceList[1].RouterList.Add(new TimeTraceDefItem() { Router = 1 });
            TimeTraceList[2].RouterList.Add(new TimeTraceDefItem() { Router = 2 });
            TimeTraceList[3].RouterList.Add(new TimeTraceDefItem() { Router = 3 });
        }

        public BindingList<TimeTraceDef> TimeTraceList
        {
            get { return timeTraceList; }
        }

        // Implement INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

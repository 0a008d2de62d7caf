/*
 * Holds one time trace definition: its name, display colour, visibility and the BindingList of
 * router items assigned to it. Every setter raises PropertyChanged with the property's name, so
 * bound views refresh, and the constructor starts from an empty name, a visible trace, opaque
 * black and an empty router list.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Media;

namespace Burst_Analyzer.Configuration
{
    /// <summary>
    /// Encapsulates a single time trace definition
    /// </summary>
    public class TimeTraceDef : INotifyPropertyChanged
    {
        #region Member
        /// <summary>
        /// Time trace name
        /// </summary>
        private string name;

        /// <summary>
        /// Color of the time trace
        /// </summary>
        private Color traceColor;

        /// <summary>
        /// Determines whether the time trace will be visible
        /// </summary>
        private bool visible;

        /// <summary>
        /// List of structs containing the assigned routers to this time trace
        /// </summary>
        private BindingList<TimeTraceDefItem> routerList;
        #endregion

        #region .ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="TimeTraceDef" /> class.
        /// </summary>
        public TimeTraceDef()
        {
            // The setters are used here instead of the fields, so each default already raises
            // PropertyChanged, although nothing can be subscribed yet.
            Name = string.Empty;
            Visible = true;
            // Alpha is 255, so the default black is fully opaque.
            TraceColor = new Color() { A = 255, R = 0, G = 0, B = 0 };
            RouterList = new BindingList<TimeTraceDefItem>();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Time trace name
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // The event is raised on every assignment, even when the new value equals the old
                // one.
                name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Color of the time trace
        /// </summary>
        public Color TraceColor
        {
            get { return traceColor; }
            set
            {
                traceColor = value;
                OnPropertyChanged("TraceColor");
            }
        }

        /// <summary>
        /// Determines whether the time trace will be visible
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                OnPropertyChanged("Visible");
            }
        }

        /// <summary>
        /// List of structs containing the assigned routers to this time trace
        /// </summary>
        public BindingList<TimeTraceDefItem> RouterList
        {
            get { return routerList; }
            set
            {
                // Only replacing the whole list raises RouterList. Items added to or removed from
                // the current list are reported by the BindingList's own ListChanged event
                // instead.
                routerList = value;
                OnPropertyChanged("RouterList");
            }
        }
        #endregion

        #region INotifyPropertyChanged Members
        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}

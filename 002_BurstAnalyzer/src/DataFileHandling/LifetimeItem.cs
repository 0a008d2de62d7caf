/*
 * Holds a lifetime result: the lifetime and the position and count value of its maximum, each
 * raising PropertyChanged on every set. Unlike LifetimeCorrectionDefWrapper it applies no offset,
 * so Lifetime_ns returns exactly what was stored; all three values start at zero.
 */
using System.ComponentModel;

using Burst_Analyzer.Configuration;

namespace Burst_Analyzer.DataFileHandling
{
    public class LifetimeItem : INotifyPropertyChanged
    {
        double lifetime_ns;
        double maxPosition_ns;
        double maxValue_counts;
        
        public LifetimeItem()
        {
        }

        public double Lifetime_ns
        {
            get { return lifetime_ns; }
            set
            {
                lifetime_ns= value;
                OnPropertyChanged("Lifetime_ns");
            }
        }

        public double MaxPosition_ns
        {
            get { return maxPosition_ns; }
            set
            {
                maxPosition_ns = value;
                OnPropertyChanged("MaxPosition_ns");
            }
        }

        public double MaxValue_counts
        {
            get { return maxValue_counts; }
            set
            {
                maxValue_counts = value;
                OnPropertyChanged("MaxValue_counts");
            }
        }

        // Implement INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

}
}

/*
 * Holds one lifetime offset in nanoseconds, zero by default; every set raises PropertyChanged for
 * Offset_ns even when the value is unchanged, and LifetimeCorrectionDefWrapper subtracts this
 * offset from the lifetime it reports.
 */
using System.ComponentModel;

namespace Burst_Analyzer.Configuration
{
    public class LifetimeCorrectionDef : INotifyPropertyChanged
    {
        double offset;

        public LifetimeCorrectionDef()
        {
            offset = 0;
        }

        public double Offset_ns
        {
            get { return offset; }
            set
            {
                offset = value;
                OnPropertyChanged("Offset_ns");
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

/*
 * Pairs one measured lifetime, with the position and height of its maximum, with a shared
 * LifetimeCorrectionDef, and reports the lifetime minus that definition's offset. Offset edits go
 * through to the shared definition, so every holder of the same object sees them.
 */
using System.ComponentModel;

using Burst_Analyzer.Configuration;

namespace Burst_Analyzer.DataFileHandling
{
    public class LifetimeCorrectionDefWrapper : INotifyPropertyChanged
    {
        double lifetime_ns;
        double maxPosition_ns;
        double maxValue_counts;
        
        LifetimeCorrectionDef lifetimeCorrectionDef;

        public LifetimeCorrectionDefWrapper(LifetimeCorrectionDef lcd)
        {
            lifetimeCorrectionDef = lcd;
        }

        /// <summary>
        /// Stores the raw value but returns it corrected, so a get after a set differs by the
        /// offset: set 3.5 with an offset of 0.5 and 3.0 comes back. A null definition makes the
        /// getter throw.
        /// </summary>
        public double Lifetime_ns
        {
            get { return lifetime_ns - lifetimeCorrectionDef.Offset_ns; }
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
        public double Offset_ns
        {
            get { return lifetimeCorrectionDef.Offset_ns; }
            set
            {
                lifetimeCorrectionDef.Offset_ns = value;
                // Lifetime_ns is raised too because its corrected value depends on the offset;
                // edits made directly on the definition raise neither name on this wrapper.
                OnPropertyChanged("Lifetime_ns");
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

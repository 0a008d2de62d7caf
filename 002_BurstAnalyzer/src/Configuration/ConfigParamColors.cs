/*
 * Keeps the plot colours for the time traces and the auxiliary curves, all fully opaque. The four
 * auxiliary colours raise PropertyChanged when set, so bound views repaint. The trace colours live
 * in an ObservableCollection that starts empty and is filled only by InitStandard; bindings see
 * its edits through the collection's own change events.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

namespace Burst_Analyzer.Configuration
{
    public class ConfigParamColors : INotifyPropertyChanged
    {
        private ObservableCollection<Color> timeTrace;
        private Color auxiliaryACF;
        private Color auxiliaryCCF;
        private Color auxiliaryFit;
        private Color auxiliaryUserFunc;

        /// <summary>
        /// Defaults: the ACF, CCF and user-function curves are pure blue (0,0,255) and the fit
        /// curve is pure red, all with full alpha.
        /// </summary>
        public ConfigParamColors()
        {
            TimeTrace = new ObservableCollection<Color>();
            AuxiliaryACF = new Color() { A = 255, R = 0, G = 0, B = 255 };
            AuxiliaryCCF = new Color() { A = 255, R = 0, G = 0, B = 255 };
            AuxiliaryFit = new Color() { A = 255, R = 255, G = 0, B = 0 };
            AuxiliaryUserFunc = new Color() { A = 255, R = 0, G = 0, B = 255 };
        }

        /// <summary>
        /// Clears before adding, so repeated calls still leave exactly four entries, in the order
        /// blue, dark green, orange and red; these match the colours TimeTraces.InitStandard gives
        /// Trace1 to Trace4.
        /// </summary>
        public void InitStandard()
        {
            TimeTrace.Clear();
            TimeTrace.Add(new Color() { A = 255, R = 0, G = 0, B = 255 });
            TimeTrace.Add(new Color() { A = 255, R = 0, G = 127, B = 0 });
            TimeTrace.Add(new Color() { A = 255, R = 255, G = 127, B = 0 });
            TimeTrace.Add(new Color() { A = 255, R = 255, G = 0, B = 0 });
        }

        /// <summary>
        /// Replacing the collection raises no PropertyChanged, so a view bound to the old instance
        /// keeps showing it.
        /// </summary>
        public ObservableCollection<Color> TimeTrace
        {
            get { return timeTrace; }
            set { timeTrace = value; }
        }

        public Color AuxiliaryACF 
        {
            get { return auxiliaryACF; }
            set
            {
               auxiliaryACF = value;
               OnPropertyChanged("AuxiliaryACF");
            }
        }

        public Color AuxiliaryCCF
        {
            get { return auxiliaryCCF; }
            set
            {
                auxiliaryCCF = value;
                OnPropertyChanged("AuxiliaryCCF");
            }
        }

        public Color AuxiliaryFit
        {
            get { return auxiliaryFit; }
            set
            {
                auxiliaryFit = value;
                OnPropertyChanged("AuxiliaryFit");
            }
        }

        public Color AuxiliaryUserFunc
        {
            get { return auxiliaryUserFunc; }
            set
            {
                auxiliaryUserFunc = value;
                OnPropertyChanged("AuxiliaryUserFunc");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged = delegate{ };

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

/*
 * Holds the fit settings and fit results that the UI binds to, plus the library of fit functions
 * that WindowFitFuncLib edits. Each setter stores its value and then raises PropertyChanged with
 * the property's name, so bound controls refresh. The function list is a BindingList, so adding or
 * removing a function also notifies its listeners.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;

namespace Burst_Analyzer.CurveFit
{
    public class CurveFitting : INotifyPropertyChanged
    {
        private int _maxIter;
        private bool _weighted;
        private int _result_Iter;
        private double _result_wrms;

        public BindingList<FitFunc> FitFuncList { get; set; }
        
        /// <summary>
        /// Defaults are 200 iterations with weighting on. The library starts empty rather than
        /// null, so dialogs can bind to it and add to it at once.
        /// </summary>
        public CurveFitting()
        {
            MaxIter = 200;
            Weighted = true;
            FitFuncList = new BindingList<FitFunc>();
        }

        #region Properties
        public int MaxIter
        {
            get { return _maxIter; }
            set { _maxIter = value; OnPropertyChanged("MaxIter"); }
        }

        public bool Weighted
        {
            get { return _weighted; }
            set { _weighted = value; OnPropertyChanged("Weighted"); }
        }

        /// <summary>
        /// This class never sets the result properties itself; they stay at zero until a caller
        /// writes them after a fit.
        /// </summary>
        public int Result_Iter
        {
            get { return _result_Iter; }
            set { _result_Iter = value; OnPropertyChanged("Result_Iter"); }
        }

        public double Result_wrms
        {
            get { return _result_wrms; }
            set { _result_wrms = value; OnPropertyChanged("Result_wrms"); }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string name)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}

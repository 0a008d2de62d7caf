/*
 * One extra named entry in a function's FitParamExtList. It holds a name and two double-valued
 * properties, and each property raises PropertyChanged when set.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;


namespace Burst_Analyzer.CurveFit
{
    public class FitParamExt : INotifyPropertyChanged
    {
        private string _name;
        private double _functionStr;
        private double _formatStr;
        
        /// <summary>
        /// Sets nothing, so Name starts null and both doubles start at 0.
        /// </summary>
        public FitParamExt()
        {

        }

        #region properties

        public string Name { get { return _name; } set { _name = value; OnPropertyChanged("Name"); } }
        public double FunctionStr { get { return _functionStr; } set { _functionStr = value; OnPropertyChanged("FunctionStr"); } }
        public double FormatStr { get { return _formatStr; } set { _formatStr = value; OnPropertyChanged("FormatStr"); } }
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Lets a bound list or grid pick up edits to these entries.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}

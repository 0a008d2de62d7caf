/*
 * One named fit parameter with its start value, current value, bounds and fixed flag, bindable to
 * grids through PropertyChanged. A new parameter starts at zero, unbounded and free to vary. Value
 * is excluded from XML serialization, so a saved library keeps the name, start value, bounds and
 * flag but not the result of the last fit.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;


namespace Burst_Analyzer.CurveFit
{
    public class FitParam : INotifyPropertyChanged
    {
        private string _name;
        private double _value;
        private double _initValue;
        private double _lBound;
        private double _uBound;
        private bool _fixed;

        /// <summary>
        /// Value is set after InitValue so that it begins equal to the start value, here 0.
        /// </summary>
        public FitParam()
        {
            //behind is initialization
            Name = string.Empty;
            InitValue = 0;
            Value = InitValue;
            LBound = double.NegativeInfinity;
            UBound = double.PositiveInfinity;
            Fixed = false;
        }

        #region properties

        public string Name { get { return _name; } set { _name = value; OnPropertyChanged("Name"); } }
        /// <summary>
        /// Because Value is ignored, a loaded parameter keeps the constructor's 0 in Value until
        /// something writes it.
        /// </summary>
        [XmlIgnore]
        public double Value { get { return _value; } set { _value = value; OnPropertyChanged("Value"); } }
        public double InitValue { get { return _initValue; } set { _initValue = value; OnPropertyChanged("InitValue"); } }
        /// <summary>
        /// The bounds default to minus and plus infinity, meaning no bound. Nothing here checks
        /// that LBound is below UBound or that InitValue lies between them.
        /// </summary>
        public double LBound { get { return _lBound; } set { _lBound = value; OnPropertyChanged("LBound"); } }
        public double UBound { get { return _uBound; } set { _uBound = value; OnPropertyChanged("UBound"); } }
        public bool Fixed { get { return _fixed; } set { _fixed = value; OnPropertyChanged("Fixed"); } }
        #endregion

        #region INotifyPropertyChanged Members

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

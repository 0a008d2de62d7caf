/*
 * Describes one user-defined auxiliary function, namely its name, formula string, y-axis limits
 * and visibility, and raises PropertyChanged on each set so bound UI stays current. The y-limit
 * setters keep YminValue at or below YmaxValue by moving or clamping the other bound.
 */
using System.ComponentModel;

namespace Burst_Analyzer.Configuration
{
    public class AuxiliaryFunctionDef : INotifyPropertyChanged
    {
        private string name;
        private string functionString;
        private bool yminFixed;
        private bool ymaxFixed;
        private double yminValue;
        private double ymaxValue;
        private bool visible;

        public AuxiliaryFunctionDef()
        {
            // Defaults: an empty name and formula, free y-limits with a starting range of 0 to 1,
            // and visible.
            this.name = string.Empty;
            this.functionString = string.Empty;
            this.yminFixed = false;
            this.ymaxFixed = false;
            this.yminValue = 0;
            this.ymaxValue = 1;
            this.visible = true;
        }

        public string Name
        {
            get { return name; }
            // Raises PropertyChanged on every set, even when the value is the same.
            set 
            { 
                name = value; 
                OnPropertyChanged("Name");
            }
        }

        public string FunctionString
        {
            get { return functionString; }
            set
            {
                functionString = value;
                OnPropertyChanged("FunctionString");
            }
        }

        public bool YminFixed
        {
            get { return yminFixed; }
            set
            {
                yminFixed = value;
                OnPropertyChanged("YminFixed");
            }
        }

        public bool YmaxFixed
        {
            get { return ymaxFixed; }
            set
            {
                ymaxFixed = value;
                OnPropertyChanged("YmaxFixed");
            }
        }

        public double YminValue
        {
            get { return yminValue; }
            set
            {
                // Setting the same value raises no event.
                if (yminValue != value)
                {
                    // Raising the minimum above the maximum drags the maximum with it, e.g. min 0
                    // and max 1 with a new min of 5 give min 5 and max 5, and YmaxValue is
                    // reported before YminValue.
                    if (value > ymaxValue)
                    {
                        ymaxValue = value;
                        OnPropertyChanged("YmaxValue");
                    }

                    yminValue = value;
                    OnPropertyChanged("YminValue");
                }
            }
        }
        public double YmaxValue
        {
            get { return ymaxValue; }
            set
            {
                if (ymaxValue != value)
                {
                    // A maximum at or below the minimum is clamped to the minimum, e.g. min 2 with
                    // a requested max of -1 stores 2.
                    if (value <= yminValue)
                        value = yminValue;

                    ymaxValue = value;
                    OnPropertyChanged("YmaxValue");
                }
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                OnPropertyChanged("Visible");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate to a local first means a handler removed at the same time
            // cannot leave a null between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}

/*
 * Describes one user fit function and turns it into a compiled model ready for fitting. FitFunc is
 * the editable, bindable definition: a name, a formula string, an x range and two bindable
 * parameter lists. FitFuncWithData takes such a definition and builds the argument names with x
 * first and the parameters after it, in list order. It hands those names and the formula to
 * UserFunc, compiles it and copies the parameters. It also carries arrays for measured x, log x,
 * y, weights and fitted y.
 */
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Windows;

namespace Burst_Analyzer.CurveFit
{
    public class FitFunc : INotifyPropertyChanged
    {
        private string _name;
        private string _functionStr;
        private double _xmin, _xmax;

        public BindingList<FitParam> FitParamList { get; set; }
        public BindingList<FitParamExt> FitParamExtList { get; set; }

        public FitFunc()
        {
            // The x range starts unbounded on both sides, so a new function covers every x until
            // the user narrows it.
            Xmin = double.NegativeInfinity;
            Xmax = double.PositiveInfinity;
            FitParamList = new BindingList<FitParam>();
            FitParamExtList = new BindingList<FitParamExt>();
        }

        #region properties

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged("Name"); }
        }

        public string FunctionStr
        {
            get { return _functionStr; }
            set { _functionStr = value; OnPropertyChanged("FunctionStr"); }
        }

        public double Xmin
        {
            get { return _xmin; }
            set { _xmin = value; OnPropertyChanged("Xmin"); }
        }

        public double Xmax
        {
            get { return _xmax; }
            set { _xmax = value; OnPropertyChanged("Xmax"); }
        }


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

    public class FitFuncWithData
    {
        /// <summary>
        /// FitModel is the formula to evaluate; the data arrays stay null in both constructors
        /// until a caller fills them.
        /// </summary>
        public UserFunc FitModel { get; set; }
        public List<FitParam> FitParamList { get; set; }

        public double[] DataX { get; set; }
        public double[] DataLogX { get; set; }  //log值会存在问题，故存储logX数据
        public double[] DataY { get; set; }
        public double[] DataW { get; set; }
        public double[] FitY { get; set; }

        /// <summary>
        /// Leaves FitModel without a formula and the parameter list empty.
        /// </summary>
        public FitFuncWithData()
        {
            FitModel = new UserFunc();
            FitParamList = new List<FitParam>();
        }

        /// <summary>
        /// Example: parameters a and b give the argument names {"x","a","b"}, so x is always the
        /// first argument and the parameter order follows FitParamList.
        /// </summary>
        public FitFuncWithData(FitFunc sourceFunc)
        {
            //generate paramlist string for usrfunc
            List<string> paramlist = new List<string>();
            paramlist.Add("x"); //the 1st variable name is "x"
            foreach (var p in sourceFunc.FitParamList)
            {
                paramlist.Add(p.Name);
            }

            string[] reallist = paramlist.ToArray();
            FitModel = new UserFunc();
            FitModel.SetFunction(sourceFunc.Name, sourceFunc.FunctionStr, reallist);
            FitModel.Compile();
            // The List copy holds the same FitParam objects as the source, so values written to
            // them during a fit are seen through the source function too.
            FitParamList = new List<FitParam>(sourceFunc.FitParamList);
        }

    }
}

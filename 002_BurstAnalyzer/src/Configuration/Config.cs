/*
 * Holds the application's settings: the configuration file path, a version number, colour
 * settings, curve-fit models, default folders and export choices. The parameterless constructor
 * marks the object as version 0 and runs VersionConverter, which creates the colour and fitting
 * objects and brings everything to version 2. XmlSerializer also uses this constructor before
 * filling in values read from a file. Init then adds the built-in fit models, folder defaults and
 * export defaults for a fresh configuration. Most setters raise PropertyChanged so bound controls
 * follow changes.
 */
namespace Burst_Analyzer.Configuration
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using Burst_Analyzer.CurveFit;

    public class Config : INotifyPropertyChanged
    {
        #region Fields

        private string filename;
        /// <summary>
        /// Version number of the stored layout; VersionConverter reads it to decide which upgrade
        /// steps still have to run.
        /// </summary>
        private int version;
        private ConfigParamColors paramColors;
        private CurveFitting curveFitting;
        private string pathDataFiles;
        private string pathProjects;
        private bool exportAsBinStream;
        private bool exportAsPhotonStream;
        private bool exportAllBursts;

        #endregion

        #region Constructors

        /// <summary>
        /// Version 0 makes VersionConverter run every step, so ParamColors and CurveFitting exist
        /// before Init or deserialization touches them.
        /// </summary>
        public Config()
        {
            this.Version = 0;
            this.VersionConverter();
        }





        /// <summary>
        /// Must run after the constructor, which creates ParamColors and CurveFitting. It only
        /// calls Add on FitFuncList and never clears it, so each call adds all eight models again.
        /// </summary>
        public void Init()
        {
            this.ParamColors.InitStandard();

            #region Init Fit functions

            //****** Fit-Funktionen ******

            FitFunc mFitFunc = new FitFunc();

            // Each FunctionStr is an expression in x that names its fit parameters by identifier,
            // and every name used in the string has a matching FitParam in the same model.
            mFitFunc.Name = "FreeDiff3D_1Diff";
            mFitFunc.FunctionStr = "1/N*(1/(1+x/tauDiff))*(1/Math.Sqrt(1+omegaZ*omegaZ*x/tauDiff))";
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauDiff", InitValue = 1.0, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "N", InitValue = 1.0, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "omegaZ", InitValue = 0.1, LBound = 0 });
            mFitFunc.Xmin = 0;
            mFitFunc.Xmax = double.PositiveInfinity;
            this.CurveFitting.FitFuncList.Add(mFitFunc);

            // The collection initializer inside this object initializer calls Add on the existing
            // FitParamList rather than assigning a new list. Xmin and Xmax are not set here, so
            // this model keeps FitFunc's own values for them. F is the only parameter with an
            // upper bound.
            mFitFunc = new FitFunc()
            {
                Name = "FreeDiff3D_1Diff_1Triplet",
                FunctionStr = "(1-F+F*Math.Exp(-x/tauTriplet))/N/Math.Sqrt(1+omegaZ*omegaZ*x/tauDiff)/(1+x/tauDiff)",
                FitParamList = { 
                    new FitParam() { Name = "F", InitValue = 0.2, LBound = 0, UBound = 1, Fixed = false },
                    new FitParam() { Name = "tauDiff", InitValue = 1.0, LBound = 0 },
                    new FitParam() { Name = "N", InitValue = 1.0, LBound = 0 },
                    new FitParam() { Name = "tauTriplet", InitValue = 0.1, LBound = 0 }, 
                    new FitParam() { Name = "omegaZ", InitValue = 0.1, LBound = 0 } }
            };
            this.CurveFitting.FitFuncList.Add(mFitFunc);

            mFitFunc = new FitFunc();
            mFitFunc.Name = "FreeDiff3D_2Diff";
            // Mixes two diffusion terms weighted A1 and 1 − A1. Math.Sqrt(1/z) here equals the
            // 1/Math.Sqrt(z) form used in the single-component model.
            mFitFunc.FunctionStr = "(1/N)*(A1*((1/(1+x/tauDiff1))*(1/Math.Sqrt(1+omegaZ*omegaZ*x/tauDiff1)))+(1-A1)*((1/(1+x/tauDiff2))*Math.Sqrt(1/(1+omegaZ*omegaZ*x/tauDiff2))))";
            mFitFunc.FitParamList.Add(new FitParam() { Name = "N", InitValue = 1.0, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "A1", InitValue = 0.5, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauDiff1", InitValue = 0.1, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauDiff2", InitValue = 1.0, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "omegaZ", InitValue = 0.1, LBound = 0 });
            mFitFunc.Xmin = 0;
            mFitFunc.Xmax = double.PositiveInfinity;
            this.CurveFitting.FitFuncList.Add(mFitFunc);

            mFitFunc = new FitFunc();
            // Multiplies the one-component diffusion term by 1 − A_bunch·(1 − e^(−x/tauBunch)).
            // That factor is 1 at x = 0 and falls toward 1 − A_bunch once x is much larger than
            // tauBunch.
            mFitFunc.Name = "FreeDiff3D_1Diff_1Bunch";
            mFitFunc.FunctionStr = "(1/N)*((1/(1+x/tauDiff1))*Math.Sqrt(1/(1+omegaZ*omegaZ*x/tauDiff1)))*(1-(A_bunch*(1-Math.Exp(-x/tauBunch))))";
            mFitFunc.FitParamList.Add(new FitParam() { Name = "N", InitValue = 1.0, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauDiff1", InitValue = 1.0, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "omegaZ", InitValue = 0.1, LBound = 0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "A_bunch", InitValue = 0.1, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauBunch", InitValue = 0.001, LBound = 0.0 });
            mFitFunc.Xmin = 0;
            mFitFunc.Xmax = double.PositiveInfinity;
            this.CurveFitting.FitFuncList.Add(mFitFunc);

            mFitFunc = new FitFunc();
            mFitFunc.Name = "FreeDiff3D_2Diff_1Bunch";
            mFitFunc.FunctionStr = "(1/N)*(A1*((1/(1+x/tauDiff1))*Math.Sqrt(1/(1+omegaZ*omegaZ*x/tauDiff1)))+(1-A1)*((1/(1+x/tauDiff2))*Math.Sqrt(1/(1+omegaZ*omegaZ*x/tauDiff2))))*(1-(A_bunch*(1-Math.Exp(-x/tauBunch))))";
            mFitFunc.FitParamList.Add(new FitParam() { Name = "N", InitValue = 1.0, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "A1", InitValue = 0.5, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauDiff1", InitValue = 0.1, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauDiff2", InitValue = 10, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "omegaZ", InitValue = 0.15, LBound = 0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "A_bunch", InitValue = 0.05, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauBunch", InitValue = 0.003, LBound = 0.0 });
            mFitFunc.Xmin = 0;
            mFitFunc.Xmax = double.PositiveInfinity;
            this.CurveFitting.FitFuncList.Add(mFitFunc);

            //2D

            mFitFunc = new FitFunc();
            // The 2D models drop the omegaZ square-root factor, so they have no omegaZ parameter.
            mFitFunc.Name = "FreeDiff2D_1Diff";
            mFitFunc.FunctionStr = "1/N*(1/(1+x/tauDiff))";
            mFitFunc.FitParamList.Add(new FitParam() { Name = "N", InitValue = 1.0, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauDiff", InitValue = 1.0, LBound = 0.0 });
            mFitFunc.Xmin = 0;
            mFitFunc.Xmax = double.PositiveInfinity;
            this.CurveFitting.FitFuncList.Add(mFitFunc);

            mFitFunc = new FitFunc();
            mFitFunc.Name = "FreeDiff2D_2Diff";
            mFitFunc.FunctionStr = "(1/N)*(A1*(1/(1+x/tauDiff1))+(1-A1)*(1/(1+x/tauDiff2)))";
            mFitFunc.FitParamList.Add(new FitParam() { Name = "N", InitValue = 1.0, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "A1", InitValue = 0.5, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauDiff1", InitValue = 0.1, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauDiff2", InitValue = 10, LBound = 0.0 });
            mFitFunc.Xmin = 0;
            mFitFunc.Xmax = double.PositiveInfinity;
            this.CurveFitting.FitFuncList.Add(mFitFunc);

            mFitFunc = new FitFunc();
            mFitFunc.Name = "FreeDiff2D_1Diff_1Bunch";
            mFitFunc.FunctionStr = "(1/N)*(1/(1+x/tauDiff1))*(1-(A_bunch*(1-Math.Exp(-x/tauBunch))))";
            mFitFunc.FitParamList.Add(new FitParam() { Name = "N", InitValue = 1.0, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauDiff1", InitValue = 1.0, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "A_bunch", InitValue = 0.1, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauBunch", InitValue = 0.001, LBound = 0.0 });
            mFitFunc.Xmin = 0;
            mFitFunc.Xmax = double.PositiveInfinity;
            this.CurveFitting.FitFuncList.Add(mFitFunc);

            mFitFunc = new FitFunc();
            mFitFunc.Name = "FreeDiff2D_2Diff_1Bunch";
            mFitFunc.FunctionStr = "(1/N)*(A1*(1/(1+x/tauDiff1))+(1-A1)*(1/(1+x/tauDiff2)))*(1-(A_bunch*(1-Math.Exp(-x/tauBunch))))";
            mFitFunc.FitParamList.Add(new FitParam() { Name = "N", InitValue = 1.0, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "A1", InitValue = 0.5, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauDiff1", InitValue = 0.1, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauDiff2", InitValue = 10, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "A_bunch", InitValue = 0.1, LBound = 0.0 });
            mFitFunc.FitParamList.Add(new FitParam() { Name = "tauBunch", InitValue = 0.001, LBound = 0.0 });
            mFitFunc.Xmin = 0;
            mFitFunc.Xmax = double.PositiveInfinity;
            this.CurveFitting.FitFuncList.Add(mFitFunc);

            //****** Fit-Funktionen ******

            #endregion

            this.PathDataFiles = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            this.PathProjects = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // These three lines assign the fields directly, so unlike the path setters above they
            // raise no PropertyChanged. The values match the ones VersionConverter sets.
            this.exportAsBinStream = true;
            this.exportAsPhotonStream = false;
            this.exportAllBursts = true;
        }



        #endregion

        #region Properties


        /// <summary>
        /// ParamColors and CurveFitting raise no PropertyChanged when replaced, so bindings are not
        /// told about a swapped object.
        /// </summary>
        public ConfigParamColors ParamColors
        {
            get { return this.paramColors; }
            set { this.paramColors = value; }
        }


        /// <summary>
        /// As a public read/write property, Filename is written into the XML file with the other
        /// settings and restored on load.
        /// </summary>
        public string Filename
        {
            get { return this.filename; }
            set { this.filename = value; OnPropertyChanged("Filename"); }
        }


        public int Version
        {
            get { return this.version; }
            set { this.version = value; OnPropertyChanged("Version"); }
        }

        public CurveFitting CurveFitting
        {
            get { return this.curveFitting; }
            set { this.curveFitting = value; }
        }


        public string PathDataFiles
        {
            get { return this.pathDataFiles; }
            set { this.pathDataFiles = value; OnPropertyChanged("PathDataFiles"); }
        }


        public string PathProjects
        {
            get { return this.pathProjects; }
            set { this.pathProjects = value; OnPropertyChanged("PathProjects"); }
        }


        public bool ExportAsBinStream
        {
            get { return this.exportAsBinStream; }
            set { this.exportAsBinStream = value; OnPropertyChanged("ExportAsBinStream"); }
        }


        public bool ExportAsPhotonStream
        {
            get { return this.exportAsPhotonStream; }
            set { this.exportAsPhotonStream = value; OnPropertyChanged("ExportAsPhotonStream"); }
        }


        public bool ExportAllBursts
        {
            get { return this.exportAllBursts; }
            set { this.exportAllBursts = value; OnPropertyChanged("ExportAllBursts"); }
        }

        #endregion



        #region INotifyPropertyChanged events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the event to a local before the null check means a handler removed on another
        /// thread cannot cause a null call between the check and the invoke.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
        

        /// <summary>
        /// Upgrades in steps that all run within one call: each block ends by setting the next
        /// version number, so the following block runs too. A version 0 object passes both blocks
        /// and ends at 2. A loaded file marked 1 runs only the second block, and version 2 or
        /// higher is left as it is.
        /// </summary>
        public void VersionConverter()
        {
            if (Version == 0)
            {
                // Clears Filename and replaces ParamColors and CurveFitting with new instances, so
                // anything they held before is dropped.
                Filename = string.Empty;
                ParamColors = new ConfigParamColors();
                CurveFitting = new CurveFitting();
                Version = 1;
            }

            if (Version == 1)
            {
                // For version 1 data, the three export settings are set to these defaults,
                // replacing whatever the object held.
                ExportAsBinStream = true;
                ExportAsPhotonStream = false;
                ExportAllBursts = true;

                // This step reads ParamColors.TimeTrace, so ParamColors must not be null here; the
                // version 0 step ensures that for a fresh object.
                if (ParamColors.TimeTrace.Count == 0)
                {
                    // The ParamColors-Dictionary needs to be filled!
                    ParamColors.InitStandard();
                }
                Version = 2;
            }
        }

    }
}

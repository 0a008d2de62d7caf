/*
 * Collects a project's settings: the time bin, the burst, FCS and noise-correction parameters,
 * lifetime offsets, time-trace definitions, two property definitions, the auxiliary function list
 * and a weighting flag. Each setter swaps a reference and raises PropertyChanged for that property
 * name only; edits inside a sub-object raise just that sub-object's own events, if any. The time
 * bin is stored once, as whole microseconds, and exposed read-only in µs and read-write in ms.
 */
using System.ComponentModel;

using Burst_Analyzer.Configuration;

namespace Burst_Analyzer.DataModel
{
    public class ProjectConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// Single source for both time-bin properties; the default of 1000 means a 1 ms bin.
        /// </summary>
        int timeBin_us;
        ConfigBursts paramBurst;
        ConfigFcs paramFcs;
        ConfigNoiseCorrection paramNoiseCorrection;
        LifetimeCorrectionList paramLifetimeCorrections;
        TimeTraces paramTimeTraces;
        ProjectPropertyDef burstProperties;
        ProjectPropertyDef stepProperties;
        AuxiliaryFunctionList auxFuncList;
        bool auxFuncCalcWeighted;

        public int TimeBin_us
        {
            get { return timeBin_us; }
        }

        public double TimeBin_ms
        {
            get { return timeBin_us * 0.001; }
            // Rounds to whole microseconds, so 1.0004 ms becomes 1000.4 and then 1000 µs, reading
            // back as 1.0 ms; Math.Round sends an exact .5 to the even neighbour. Both names are
            // raised because both getters read the same field.
            set
            {
                timeBin_us = (int)System.Math.Round(value * 1000);
                OnPropertyChanged("TimeBin_us");
                OnPropertyChanged("TimeBin_ms");
            }
        }

        /// <summary>
        /// Every part is created fresh through its setter, which raises PropertyChanged before
        /// anyone can subscribe. The lifetime-offset list and the time-trace list start empty here;
        /// their InitStandard methods fill them with defaults.
        /// </summary>
        public ProjectConfig()
        {
            timeBin_us = 1000;
            ParamBurst = new ConfigBursts();
            ParamFcs = new ConfigFcs();
            ParamNoiseCorrection = new ConfigNoiseCorrection();
            ParamLifetimeCorrections = new LifetimeCorrectionList();
            ParamTimeTraces = new TimeTraces();
            BurstProperties = new ProjectPropertyDef();
            StepProperties = new ProjectPropertyDef();
            AuxFuncList = new AuxiliaryFunctionList();
            AuxFuncCalcWeighted = true;
        }

        public ConfigBursts ParamBurst
        {
            get { return paramBurst; }
            set
            {
                paramBurst = value;
                OnPropertyChanged("ParamBurst");
            }
        }

        public ConfigFcs ParamFcs
        {
            get { return paramFcs; }
            set
            {
                paramFcs = value;
                OnPropertyChanged("ParamFcs");
            }
        }

        public ConfigNoiseCorrection ParamNoiseCorrection
        {
            get { return paramNoiseCorrection; }
            set
            {
                paramNoiseCorrection = value;
                OnPropertyChanged("ParamNoiseCorrection");
            }
        }

        /// <summary>
        /// Replacing this list does not rebuild any LifetimeCorrectionListWrapper made from the old
        /// one; those wrappers keep the old definition objects.
        /// </summary>
        public LifetimeCorrectionList ParamLifetimeCorrections
        {
            get { return paramLifetimeCorrections; }
            set
            {
                paramLifetimeCorrections = value;
                OnPropertyChanged("ParamLifetimeCorrections");
            }
        }

        public TimeTraces ParamTimeTraces
        {
            get { return paramTimeTraces; }
            set
            {
                paramTimeTraces = value;
                OnPropertyChanged("ParamTimeTraces");
            }
        }

        public ProjectPropertyDef BurstProperties
        {
            get { return burstProperties; }
            set
            {
                burstProperties = value;
                OnPropertyChanged("BurstProperties");
            }
        }

        public ProjectPropertyDef StepProperties
        {
            get { return stepProperties; }
            set
            {
                stepProperties = value;
                OnPropertyChanged("StepProperties");
            }
        }

        public AuxiliaryFunctionList AuxFuncList
        {
            get { return auxFuncList; }
            set
            {
                auxFuncList = value;
                OnPropertyChanged("AuxFuncList");
            }
        }

        public bool AuxFuncCalcWeighted
        {
            get { return auxFuncCalcWeighted; }
            set
            {
                auxFuncCalcWeighted = value;
                OnPropertyChanged("AuxFuncCalcWeighted");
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

/*
 * Gathers the project-wide settings: the time bin, the parameter objects for bursts, FCS, noise
 * correction, lifetime corrections and time traces, the property definitions for bursts and steps,
 * and the auxiliary function list. Every one of them is created with defaults in the constructor.
 * Replacing any of them through its setter raises PropertyChanged with that property's name. The
 * time bin is kept as whole microseconds and exposed read-only in microseconds and read-write in
 * milliseconds.
 */
using System;
using System.ComponentModel;

namespace Burst_Analyzer.DataModel.V1
{
	public class ProjectConfig : INotifyPropertyChanged
	{
		/// <summary>
		/// Whole microseconds, so the time bin can only change through the TimeBin_ms setter.
		/// </summary>
		private int timeBin_us;
		private Burst_Analyzer.Configuration.ConfigBursts paramBurst;
		private Burst_Analyzer.Configuration.ConfigFcs paramFcs;
		private Burst_Analyzer.Configuration.ConfigNoiseCorrection paramNoiseCorrection;
		private Burst_Analyzer.Configuration.LifetimeCorrectionList paramLifetimeCorrections;
		private Burst_Analyzer.Configuration.TimeTraces paramTimeTraces;
		private Burst_Analyzer.Configuration.ProjectPropertyDef burstProperties;
		private Burst_Analyzer.Configuration.ProjectPropertyDef stepProperties;
		private Burst_Analyzer.Configuration.AuxiliaryFunctionList auxFuncList;
		private bool auxFuncCalcWeighted;

		public int TimeBin_us
		{
			get
			{
				return this.timeBin_us;
			}
		}

		/// <summary>
		/// The setter truncates toward zero, so 1.2345 ms becomes 1234 µs and 0.0009 ms becomes 0
		/// µs. Both names are raised because both views of the same field change.
		/// </summary>
		public Double TimeBin_ms
		{
			get
			{
				return this.timeBin_us * 1E-3;
			}
			set
			{
				this.timeBin_us = (int)Math.Truncate(value * 1000);
				this.OnPropertyChanged("TimeBin_us");
				this.OnPropertyChanged("TimeBin_ms");
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectConfig"/> class.
		/// </summary>
		public ProjectConfig()
		{
			// Defaults to 1000 µs, that is 1 ms, set on the field so no notification is needed.
			this.timeBin_us = 1000;
			// The setters raise PropertyChanged here, but no handler can be attached yet, so
			// nothing is sent; both property definitions start with empty group lists.
			this.ParamBurst = new Burst_Analyzer.Configuration.ConfigBursts();
			this.ParamFcs = new Burst_Analyzer.Configuration.ConfigFcs();
			this.ParamNoiseCorrection = new Burst_Analyzer.Configuration.ConfigNoiseCorrection();
			this.ParamLifetimeCorrections = new Burst_Analyzer.Configuration.LifetimeCorrectionList();
			this.ParamTimeTraces = new Burst_Analyzer.Configuration.TimeTraces();
			this.BurstProperties = new Burst_Analyzer.Configuration.ProjectPropertyDef();
			this.StepProperties = new Burst_Analyzer.Configuration.ProjectPropertyDef();
			this.AuxFuncList = new Burst_Analyzer.Configuration.AuxiliaryFunctionList();
			this.AuxFuncCalcWeighted = true;
		}

		/// <summary>
		/// The setter replaces the whole sub-config object; edits made inside the existing object
		/// raise that object's own PropertyChanged, not this one.
		/// </summary>
		public Burst_Analyzer.Configuration.ConfigBursts ParamBurst
		{
			get
			{
				return paramBurst;
			}
			set
			{
				paramBurst = value;
				OnPropertyChanged("ParamBurst");
			}
		}

		public Burst_Analyzer.Configuration.ConfigFcs ParamFcs
		{
			get
			{
				return paramFcs;
			}
			set
			{
				paramFcs = value;
				OnPropertyChanged("ParamFcs");
			}
		}

		public Burst_Analyzer.Configuration.ConfigNoiseCorrection ParamNoiseCorrection
		{
			get
			{
				return paramNoiseCorrection;
			}
			set
			{
				paramNoiseCorrection = value;
				OnPropertyChanged("ParamNoiseCorrection");
			}
		}

		public Burst_Analyzer.Configuration.LifetimeCorrectionList ParamLifetimeCorrections
		{
			get
			{
				return paramLifetimeCorrections;
			}
			set
			{
				paramLifetimeCorrections = value;
				OnPropertyChanged("ParamLifetimeCorrections");
			}
		}

		public Burst_Analyzer.Configuration.TimeTraces ParamTimeTraces
		{
			get
			{
				return paramTimeTraces;
			}
			set
			{
				paramTimeTraces = value;
				OnPropertyChanged("ParamTimeTraces");
			}
		}

		public Burst_Analyzer.Configuration.ProjectPropertyDef BurstProperties
		{
			get
			{
				return burstProperties;
			}
			set
			{
				burstProperties = value;
				OnPropertyChanged("BurstProperties");
			}
		}

		public Burst_Analyzer.Configuration.ProjectPropertyDef StepProperties
		{
			get
			{
				return stepProperties;
			}
			set
			{
				stepProperties = value;
				OnPropertyChanged("StepProperties");
			}
		}

		public Burst_Analyzer.Configuration.AuxiliaryFunctionList AuxFuncList
		{
			get
			{
				return auxFuncList;
			}
			set
			{
				auxFuncList = value;
				OnPropertyChanged("AuxFuncList");
			}
		}

		public bool AuxFuncCalcWeighted
		{
			get
			{
				return auxFuncCalcWeighted;
			}
			set
			{
				auxFuncCalcWeighted = value;
				OnPropertyChanged("AuxFuncCalcWeighted");
			}
		}


		/// <summary>
		/// 	Event der den Verständigungsmechanismus 
		///     bei Änderung des jeweiligen Controlelements realisiert.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// 	OnPropertyChanged(),
		///		Benachrichtigung abschicken, wenn sich ein anderer Wert als der einzugebene ergibt.
		///	</summary>
		///	<param name="name">
		/// 	Parameter um die Managed Property zu identifizieren,
		/// 	in unserem Fall ein Name.
		/// </param>
		protected void OnPropertyChanged(string name)
		{
			// The handler is copied to a local so it cannot become null between the null check and
			// the call.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}

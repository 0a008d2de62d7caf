using System.ComponentModel;

namespace Burst_Analyzer.Configuration
{
	public class ProjectPropertyDef : INotifyPropertyChanged
	{
		private BindingList<ProjectPropertyGroupDef> groupDef;

		public ProjectPropertyDef()
		{
			this.groupDef = new BindingList<ProjectPropertyGroupDef>();
		}

		public BindingList<ProjectPropertyGroupDef> GroupDef
		{
			get
			{
				return this.groupDef;
			}
		}

		public void InitBurstStandard()
		{
			this.groupDef.Clear();
			this.groupDef.Add(new ProjectPropertyGroupDef { PropSet = EnumPropSet.Intensity, Calc = true, Visible = true }); 
			this.groupDef.Add(new ProjectPropertyGroupDef { PropSet = EnumPropSet.AuxFunc, Calc = false, Visible = false });
			this.groupDef.Add(new ProjectPropertyGroupDef { PropSet = EnumPropSet.LifeTime, Calc = false, Visible = false });
			this.groupDef.Add(new ProjectPropertyGroupDef { PropSet = EnumPropSet.ACF, Calc = false, Visible = false });
			this.groupDef.Add(new ProjectPropertyGroupDef { PropSet = EnumPropSet.CCF, Calc = false, Visible = false });
		}

		public void InitStepStandard()
		{
			this.groupDef.Clear();
			this.groupDef.Add(new ProjectPropertyGroupDef { PropSet = EnumPropSet.Intensity, Calc = false, Visible = false });  
			this.groupDef.Add(new ProjectPropertyGroupDef { PropSet = EnumPropSet.AuxFunc, Calc = true, Visible = true }); 
			this.groupDef.Add(new ProjectPropertyGroupDef { PropSet = EnumPropSet.LifeTime, Calc = false, Visible = false });
			this.groupDef.Add(new ProjectPropertyGroupDef { PropSet = EnumPropSet.ACF, Calc = false, Visible = false });
			this.groupDef.Add(new ProjectPropertyGroupDef { PropSet = EnumPropSet.CCF, Calc = false, Visible = false });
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
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
	}

	public class ProjectPropertyGroupDef : INotifyPropertyChanged
	{
		private EnumPropSet propSet;
		private bool calc;
		private bool visible;

		public EnumPropSet PropSet { get { return this.propSet; } set { this.propSet = value; OnPropertyChanged("PropSet"); } }

		public bool Calc { get { return this.calc; } set { this.calc = value; OnPropertyChanged("Calc"); } }

		public bool Visible { get { return this.visible; } set { this.visible = value; OnPropertyChanged("Visible"); } }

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
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}

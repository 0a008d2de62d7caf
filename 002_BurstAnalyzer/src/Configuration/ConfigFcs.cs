using System.ComponentModel;

namespace Burst_Analyzer.Configuration
{
	public class ConfigFcs : INotifyPropertyChanged
	{
		private bool _autoUpdateChart;
		private int _pointsPerCascade;
		private double _tauMinData_ms;
		private double _tauMaxData_ms;
		private int _acfTimeTrace;
		private int _ccfTimeTrace1;
		private int _ccfTimeTrace2;

		public ConfigFcs ()
		{
			this.AutoUpdateChart = true;
			this.PointsPerCascade = 16;
			this.TauMinData_ms = 0;
			this.TauMaxData_ms = double.PositiveInfinity;
			this.AcfTimeTrace = 0;
			this.CcfTimeTrace1 = 0;
			this.CcfTimeTrace2 = 1;
		}

		/// <summary>
		/// Update Fcs Chart automatically after
		/// reading a new bcr
		/// </summary>
		public bool AutoUpdateChart
		{
			get
			{
				return _autoUpdateChart;
			}
			set
			{
				_autoUpdateChart = value;
				OnPropertyChanged ("AutoUpdateChart");
			}
		}

		public int PointsPerCascade
		{
			get
			{
				return _pointsPerCascade;
			}
			set
			{
				_pointsPerCascade = value;
				OnPropertyChanged ("PointsPerCascade");
			}
		}

		public double TauMinData_ms
		{
			get
			{
				return _tauMinData_ms;
			}
			set
			{
				_tauMinData_ms = value;
				OnPropertyChanged ("TauMinData_ms");
			}
		}

		public double TauMaxData_ms
		{
			get
			{
				return _tauMaxData_ms;
			}
			set
			{
				_tauMaxData_ms = value;
				OnPropertyChanged ("TauMaxData_ms");
			}
		}

		/// <summary>
		/// Routernumber of the trace for which ACF is calculated
		/// </summary>
		/// <returns>The time trace.</returns>
		public int AcfTimeTrace
		{
			get
			{
				return _acfTimeTrace;
			}
			set
			{
				_acfTimeTrace = value;
				OnPropertyChanged ("AcfTimeTrace");
			}
		}

		/// <summary>
		/// Routernumber of the trace for which CCF is calculated
		/// </summary>
		/// <returns>The time trace.</returns>
		public int CcfTimeTrace1
		{
			get
			{
				return _ccfTimeTrace1;
			}
			set
			{
				_ccfTimeTrace1 = value;
				OnPropertyChanged ("CcfTimeTrace1");
			}
		}

		/// <summary>
		/// Routernumber of the trace for which CCF is calculated
		/// </summary>
		/// <returns>The time trace.</returns>
		public int CcfTimeTrace2
		{
			get
			{
				return _ccfTimeTrace2;
			}
			set
			{
				_ccfTimeTrace2 = value;
				OnPropertyChanged ("CcfTimeTrace2");
			}
		}


		/// <summary>
		/// Event der den Verständigungsmechanismus 
		/// bei Änderung des jeweiligen Controlelements realisiert.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// 	OnPropertyChanged(),
		/// 	Benachrichtigung abschicken, wenn sich ein anderer Wert als der einzugebene ergibt.
		/// </summary>
		/// <param name="name">
		/// 	Parameter um die Managed Property zu identifizieren,
		/// 	in unserem Fall ein Name.
		/// </param>
		protected void OnPropertyChanged (string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler (this, new PropertyChangedEventArgs (name));
			}
		}
	}
}

using System.ComponentModel;

namespace Burst_Analyzer.Configuration
{
	public class TimeTraceDefItem : INotifyPropertyChanged
	{
		private int router;
		private bool microtimeEnabled;
		private double microtimeStart_ns;
		private double microtimeStop_ns;

		public TimeTraceDefItem()
		{
			this.MicrotimeEnabled = false;
		}
			
		public int Router { get { return this.router; } set { this.router = value; OnPropertyChanged("Router"); } }
		public bool MicrotimeEnabled { get { return this.microtimeEnabled; } set { this.microtimeEnabled = value; OnPropertyChanged("MicrotimeEnabled"); } }
		public double MicrotimeStart_ns { get { return this.microtimeStart_ns; } set { this.microtimeStart_ns = value; OnPropertyChanged("MicrotimeStart_ns"); } }
		public double MicrotimeStop_ns { get { return this.microtimeStop_ns; } set { this.microtimeStop_ns = value; OnPropertyChanged("MicrotimeStop_ns"); } }
		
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

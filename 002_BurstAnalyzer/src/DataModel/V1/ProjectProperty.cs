using System.ComponentModel;

namespace Burst_Analyzer.DataModel.V1
{
	public class ProjectProperty : INotifyPropertyChanged
	{
		private string _name;
		private double _value;
		private bool _visible = true;

		public string Name { get { return this._name; } set { this._name = value; OnPropertyChanged("Name"); } }
		public double Value { get { return this._value; } set { this._value = value; OnPropertyChanged("Value"); } }
		public bool Visible { get { return this._visible; } set { this._visible = value; OnPropertyChanged("Visible"); } }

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

/*
 * Formats a group of project properties as one line of text, with a different format for each
 * property set. The Intensity, LifeTime, ACF and CCF sets show only visible items. The AuxFunc set
 * shows all items as low and high pairs. PropertyGroupItems has to be set before ToString is
 * called.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using Burst_Analyzer.Configuration;

namespace Burst_Analyzer.DataModel.V1
{
	public class ProjectPropertyGroupItem : INotifyPropertyChanged
	{
		private EnumPropSet propSet;

		public EnumPropSet PropSet { get { return this.propSet; } set { this.propSet = value; this.OnPropertyChanged("PropSet"); } }

		public ObservableCollection<ProjectProperty> PropertyGroupItems { get; set; }

		public override string ToString()
		{
			// Stays null if no item is shown, or if PropSet matches no case; appending to null
			// yields just the appended text.
			string result = null;

			// The invariant culture keeps "." as the decimal separator on every locale.
			CultureInfo provider = CultureInfo.InvariantCulture;

			switch (this.propSet)
			{
				case EnumPropSet.Intensity:
					// Visible values with at most one decimal, each followed by a space: 12.34
					// gives "12.3 ".
					for (int i = 0; i < this.PropertyGroupItems.Count; i++)
					{
						if (this.PropertyGroupItems[i].Visible)
							result += this.PropertyGroupItems[i].Value.ToString("0.#", provider) + " ";
					}
					break;
				case EnumPropSet.AuxFunc:
						result = string.Empty;
						// Items pair up, so 1.5 and 2.25 give "1.50~2.25 "; Visible is ignored
						// here, and with an odd count the last value has no "~" and no trailing
						// space.
						for (int i = 0; i < this.PropertyGroupItems.Count; i++)
						{
							if (i % 2 == 0)
							{
								result += this.PropertyGroupItems[i].Value.ToString("0.00", provider);
							}
							else
							{
								result += "~" + this.PropertyGroupItems[i].Value.ToString("0.00 ", provider);
							}
						}
					break;
				case EnumPropSet.LifeTime:
					// Each visible item is shown as name, value and unit, such as "tau=3.2 ns ".
					for (int i = 0; i < this.PropertyGroupItems.Count; i++)
					{
						if (this.PropertyGroupItems[i].Visible)
							result += this.PropertyGroupItems[i].Name + "=" + this.PropertyGroupItems[i].Value.ToString("0.0", provider) + " ns ";
					}
					break;
				case EnumPropSet.ACF:
				// ACF and CCF share one format: name equals value with at most one decimal.
				case EnumPropSet.CCF:
					for (int i = 0; i < this.PropertyGroupItems.Count; i++)
					{
						if (this.PropertyGroupItems[i].Visible)
							result += this.PropertyGroupItems[i].Name + "=" + this.PropertyGroupItems[i].Value.ToString("0.#", provider)
								+ " ";
					}
					break;
			}
			return result;
		}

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

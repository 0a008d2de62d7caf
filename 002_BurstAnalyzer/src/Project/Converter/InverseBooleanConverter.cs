/*
 * One-way converter that negates a bool for a bool target.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Burst_Analyzer.Project.Converter
{
	[ValueConversion(typeof(bool), typeof(bool))]
	public class InverseBooleanConverter : IValueConverter
	{
		#region Public Methods

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Only an exact bool target is accepted, so a bool? target such as a nullable
			// IsChecked throws; a null or non-bool value also throws at the cast.
			if (targetType != typeof(bool))
			{
				throw new InvalidOperationException("The target must be a boolean");
			}

            return (bool)value == false;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion // Public Methods
	}
}

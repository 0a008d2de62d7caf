/*
 * One-way converter that hides an element when the bound bool is true and shows it when it is
 * false.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Burst_Analyzer.Project.Converter
{
	[ValueConversion(typeof(bool), typeof(Visibility))]
    public class InverseBooleanToVisibilityConverter : IValueConverter
    {
		#region Public Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
			if (targetType != typeof(Visibility))
			{
				throw new InvalidOperationException("The target must be a boolean");
			}

            // Collapsed rather than Hidden, so a true value also frees the element's layout space;
            // a null or non-bool value throws at this cast.
            return (bool)value
               ? Visibility.Collapsed
               : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

		#endregion // Public Methods
	}
}

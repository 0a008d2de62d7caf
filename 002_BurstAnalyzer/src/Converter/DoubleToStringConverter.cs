/*
 * Formats a double as text for WPF bindings and parses text back into a double. A binding
 * parameter, if given, is used as the numeric format string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Burst_Analyzer.Converter
{
    [ValueConversion(typeof(double), typeof(string))]
    public class DoubleToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            
            string str;

            if (parameter == null)
            {
                double dbl = (double)value; // UNBOXING!!!!!!!!!!
                str = dbl.ToString(culture);
            }
            else
            {
                // The parameter must be a .NET numeric format string: with "F2", 3.14159 becomes
                // "3.14" in a culture whose decimal separator is a dot.
                str = ((double)value).ToString((string)parameter, culture);
            }
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dbl;
            // Commas are first turned into dots, then dots into the culture's decimal separator,
            // so either mark is accepted as decimal point. With a comma culture, "1.5" becomes
            // "1,5" and parses as 1.5. Unparseable text yields 0.
            if (double.TryParse(((string)value).Replace(",",".").Replace(".", culture.NumberFormat.NumberDecimalSeparator), System.Globalization.NumberStyles.Float, culture, out dbl))
                return dbl;
            return 0;

        }
    }
}

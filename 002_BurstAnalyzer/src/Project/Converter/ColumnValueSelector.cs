/*
 * One-way converter that looks up the value named by the string converter parameter in a
 * FilteredProjectItemViewModel's Data and returns it rounded to three decimals.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Burst_Analyzer.Project.Converter
{
    public class ColumnValueSelector : IValueConverter
    {
        private NumberFormatInfo numberFormat = (NumberFormatInfo)NumberFormatInfo.InvariantInfo.Clone();

        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var viewModel = value as FilteredProjectItemViewModel;

            // Input that is not such a view model gives null, while a missing Data dictionary or
            // an absent key gives NaN.
            if (viewModel == null)
            {
                return null;
            }

            var dict = viewModel.Data;
            if(dict == null)
                return double.NaN;

            object outValue;

            if (!dict.TryGetValue((string)parameter, out outValue))
            {
                return double.NaN;
            }

            if (outValue is IConvertible)
            {
                // Convertible values become doubles rounded to three places, so 2.34567 gives
                // 2.346; any other value is returned unchanged.
                return Math.Round(((IConvertible)outValue).ToDouble(null), 3);
            }

            return outValue;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}

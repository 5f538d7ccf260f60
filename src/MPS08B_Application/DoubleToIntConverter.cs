/*
 * Bridges a numeric binding between double and int: values are rounded to int for the target and
 * parsed back to double for the source.
 */
using System;
using System.Windows.Data;

namespace MPS08B_Application
{
    internal class DoubleToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4.
            return System.Convert.ToInt32(value);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Text that does not parse goes back to the source as 0.
            bool parsed = double.TryParse(value.ToString(), out double result);
            return parsed ? result : 0;
        }
    }
}

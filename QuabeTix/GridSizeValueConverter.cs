/*
 * Turns a bound string into a WPF star-sized grid length string by appending an asterisk, and
 * returns null when converting back.
 */
using System;
using System.Windows.Data;

namespace QuabeTix
{
    [ValueConversion(typeof(string), typeof(string))] 
    public class GridSizeValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            string str = value as string;
            // A null or non-string value makes str null, so the result is just "*".
            return str + "*";
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}

/*
 * Binding converter that renders every value as an empty string, so the bound unread count never
 * shows text; converting back throws NotImplementedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DRALEDEX.comm
{
    public class NoReadCountConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

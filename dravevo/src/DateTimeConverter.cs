/*
 * WPF value converter for showing times in bindings. default(DateTime) shows as "-", a year before
 * 2014 as "---", and any other value through its own ToString, which uses the thread's current
 * culture rather than the culture argument.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace dravevo
{
    public class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                DateTime dt = (DateTime)value;
                if (dt == default(DateTime))
                    return "-";
                else
                {
                    dt = (DateTime)value;
                    if (dt.Year < 2014)
                    {
                        return "---";
                    }
                    else
                        return value.ToString();
                }
            }
            else
                return value.ToString();
        }

        // not used
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WellboreView3D
{
    /// <summary>
    /// Grid converter of the pumping schedule: shows a double rounded to 2 decimals and reads an
    /// edited text back (comma or dot as decimal sign). Text that is no number is refused, so the
    /// cell keeps its value.
    /// </summary>
    public class DoubleRounding : IValueConverter
    {
        protected int decimals = 2;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
                return Math.Round((double)value, decimals).ToString(CultureInfo.InvariantCulture);
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double result;
            if (value != null && double.TryParse(value.ToString().Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return result;
            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// As DoubleRounding with 3 decimals, for rates and job totals of additives.
    /// </summary>
    public class DoubleRounding2 : DoubleRounding
    {
        public DoubleRounding2()
        {
            decimals = 3;
        }
    }
}

/*
 * Formats a bound DateTime, or a string parsed with the invariant culture, as display text. The
 * binding parameter picks the pattern, and anything that cannot be read as a date is shown
 * unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BrileRen.Converter
{
    /// <summary>
    /// Shows a server date or time: parameter "0" the date, "1" the time, "2" date and time.
    /// </summary>
    public class DatetimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DateTime date;
            // A null value, or a string such as "abc" that fails to parse, is returned unchanged
            // rather than failing the binding.
            if (value is DateTime)
                date = (DateTime)value;
            else if (value == null || !DateTime.TryParse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                return value;

            // Any parameter other than "1" or "2", including none, gives the date alone; the
            // culture argument is not used.
            switch (parameter?.ToString())
            {
                case "1": return date.ToString("HH:mm");
                case "2": return date.ToString("dd/MM/yyyy HH:mm");
                default: return date.ToString("dd/MM/yyyy");
            }
        }

        /// <summary>
        /// Throws, so bindings using this converter must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

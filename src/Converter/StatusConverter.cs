/*
 * Returns a report status as its own text or as a colour, chosen by the binding parameter; a null
 * status becomes the empty string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace BrileRen.Converter
{
    /// <summary>
    /// A report's status: parameter "1" its text, "2" its colour.
    /// </summary>
    public class StatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string status = value?.ToString() ?? "";
            // Any parameter other than "2", including none, returns the text.
            if (parameter?.ToString() != "2")
                return status;
            // Exact, case-sensitive matches only; any other status, the empty string included, is
            // grey.
            switch (status)
            {
                case "Aberto": return Color.Orange;
                case "Em análise": return Color.Gold;
                case "Concluído": return Color.Green;
                default: return Color.Gray;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

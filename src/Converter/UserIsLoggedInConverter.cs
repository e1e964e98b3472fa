using System;
using System.Globalization;
using BrileRen.Models;
using Xamarin.Forms;

namespace BrileRen.Converter
{
    /// <summary>
    /// Parameter "0": true when the user is signed in; "1": true when signed out.
    /// </summary>
    public class UserIsLoggedInConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool loggedIn = (value as UsuarioLogado)?.username != null;
            return parameter?.ToString() == "1" ? !loggedIn : loggedIn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

using System;
using System.Globalization;
using BrileRen.Lang;
using BrileRen.Models;
using Xamarin.Forms;

namespace BrileRen.Converter
{
    /// <summary>
    /// The signed-in user's name, else the login text.
    /// </summary>
    public class UserOrLoginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            UsuarioLogado user = value as UsuarioLogado;
            if (user?.username == null)
                return AppLang.btnEntrar;
            return string.IsNullOrEmpty(user.name) ? user.username : user.name;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

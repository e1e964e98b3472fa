/*
 * Shows the login button text while nobody is signed in, else the user's display text.
 */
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
            // Only a null username means signed out; an empty one goes on to UserConverter, which
            // then gives the anonymous text.
            if ((value as UsuarioLogado)?.username == null)
                return AppLang.btnEntrar;
            // Delegates so that the name and username fallback stays in UserConverter.
            return new UserConverter().Convert(value, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

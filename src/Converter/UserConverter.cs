/*
 * Gives a comment author's display text, falling back from the name to the username to the
 * anonymous text.
 */
using System;
using System.Globalization;
using BrileRen.Lang;
using BrileRen.Models;
using Xamarin.Forms;

namespace BrileRen.Converter
{
    /// <summary>
    /// A comment's author: the user's name, else the username, else the anonymous text.
    /// </summary>
    public class UserConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            UsuarioLogado user = value as UsuarioLogado;
            // Anything that is not a UsuarioLogado, null included, counts as anonymous.
            if (user == null)
                return AppLang.UsuarioAnonimo;
            if (!string.IsNullOrEmpty(user.name))
                return user.name;
            // An empty name falls through, so name "" with username "u1" gives "u1"; both empty
            // gives the anonymous text.
            return string.IsNullOrEmpty(user.username) ? AppLang.UsuarioAnonimo : user.username;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

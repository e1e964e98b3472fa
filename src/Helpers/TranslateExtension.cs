using System;
using BrileRen.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen.Helpers
{
    /// <summary>
    /// XAML {i18n:Translate Key}: the text stored under Key in AppLang, or the key itself when none is.
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return "";
            return AppLang.ResourceManager.GetString(Text, AppLang.Culture) ?? Text;
        }
    }
}

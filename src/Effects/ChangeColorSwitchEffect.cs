/*
 * Declares two attached Color properties, both defaulting to Color.Default, with the static Get
 * and Set pairs that let XAML set them on any Switch as attributes.
 */
using Xamarin.Forms;

namespace BrileRen.Effects
{
    /// <summary>
    /// The colours of a Switch when on and off, read by each platform.
    /// </summary>
    public static class ChangeColorSwitchEffect
    {
        /// <summary>
        /// The registered name "TrueColor" must match the GetTrueColor and SetTrueColor accessors
        /// for XAML to find them.
        /// </summary>
        public static readonly BindableProperty TrueColorProperty =
            BindableProperty.CreateAttached("TrueColor", typeof(Color), typeof(ChangeColorSwitchEffect), Color.Default);

        public static readonly BindableProperty FalseColorProperty =
            BindableProperty.CreateAttached("FalseColor", typeof(Color), typeof(ChangeColorSwitchEffect), Color.Default);

        public static Color GetTrueColor(BindableObject view) => (Color)view.GetValue(TrueColorProperty);
        public static void SetTrueColor(BindableObject view, Color value) => view.SetValue(TrueColorProperty, value);
        /// <summary>
        /// Reads and writes go through the bindable property store, so styles and bindings can set
        /// these colours too.
        /// </summary>
        public static Color GetFalseColor(BindableObject view) => (Color)view.GetValue(FalseColorProperty);
        public static void SetFalseColor(BindableObject view, Color value) => view.SetValue(FalseColorProperty, value);
    }
}

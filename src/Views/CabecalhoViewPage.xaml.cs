/*
 * Loads a header view from its XAML, then gives its top bar a larger top padding on iOS only;
 * other platforms keep the XAML padding.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CabecalhoViewPage : ContentView
    {
        public CabecalhoViewPage()
        {
            // This must run first, because topBar is only assigned when the XAML loads.
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                topBar.Padding = new Thickness(2, 33, 2, 10);
            }
        }
    }
}

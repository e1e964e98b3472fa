/*
 * Builds the page from its XAML markup and shows it without a navigation bar.
 */
using Xamarin.Forms;

namespace BrileRen.Views
{
    public partial class InicioPage : ContentPage
    {
        public InicioPage()
        {
            InitializeComponent();
            // The setting only takes effect when this page is hosted inside a NavigationPage.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

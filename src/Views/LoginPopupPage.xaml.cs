/*
 * Builds the page from its XAML and hides the navigation bar when hosted in a NavigationPage.
 */
using Xamarin.Forms;

namespace BrileRen.Views
{
    public partial class LoginPopupPage : ContentPage
    {
        public LoginPopupPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

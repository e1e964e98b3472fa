/*
 * Builds a Xamarin.Forms page from its XAML and hides its navigation bar.
 */
using Xamarin.Forms;

namespace BrileRen.Views
{
    public partial class ListSmsCardsPage : ContentPage
    {
        public ListSmsCardsPage()
        {
            InitializeComponent();
            // This only has an effect when a NavigationPage hosts this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

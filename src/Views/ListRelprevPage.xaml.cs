/*
 * Code-behind for a XAML page that loads its markup and hides the navigation bar.
 */
using BrileRen.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListRelprevPage : ContentPage
	{
		public ListRelprevPage()
		{
			InitializeComponent();
            // This only takes effect when the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
	}
}

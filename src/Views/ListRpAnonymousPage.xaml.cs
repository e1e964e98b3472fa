/*
 * Builds a Xamarin.Forms page from its compiled XAML and hides the navigation bar.
 */
using BrileRen.Converter;
using BrileRen.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListRpAnonymousPage : ContentPage
	{
		public ListRpAnonymousPage ()
		{
            InitializeComponent();
            // This attached property only takes effect when a NavigationPage hosts this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
	}
}

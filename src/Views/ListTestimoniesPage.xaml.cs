/*
 * Builds a Xamarin.Forms page from its compiled XAML and hides the navigation bar in the
 * constructor.
 */
using BrileRen.Helpers;
using BrileRen.ViewModels;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListTestimoniesPage : ContentPage
    {
        public ListTestimoniesPage()
        {
            InitializeComponent();
            // Takes effect only when a NavigationPage hosts this page.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

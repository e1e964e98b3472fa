/*
 * Builds the page's XAML layout, keeps its binding context as a CommentsPageViewModel, and hides
 * the navigation bar.
 */
using BrileRen.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentsPage : ContentPage
    {
        CommentsPageViewModel viewModel;
        public CommentsPage()
        {
            InitializeComponent ();
            // Must follow InitializeComponent so it reads the context that setup assigned; a
            // context of another type throws InvalidCastException.
            viewModel = (CommentsPageViewModel)BindingContext;
     
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

/*
 * Shows a final page without a navigation bar, where the hardware back button sends the user home
 * through the view model instead of returning to the previous page.
 */
using BrileRen.ViewModels;
using Prism.Navigation;
using Xamarin.Forms;

namespace BrileRen.Views
{
    public partial class SendTestimonyFinalPage : ContentPage
    {
        private SendTestimonyFinalPageViewModel viewModel;

        public SendTestimonyFinalPage()
        {
            InitializeComponent();
            // Has to run after InitializeComponent, because the cast reads the BindingContext that
            // the markup sets up.
            viewModel = (SendTestimonyFinalPageViewModel)BindingContext;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            viewModel.GoHome();
            // Returning true marks the press handled, so the default back navigation is skipped.
            return true;
        }
    }
}

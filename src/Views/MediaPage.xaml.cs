/*
 * Plays the view model's video URL while the page is shown, and pauses it when the page leaves.
 */
using BrileRen.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen.Views
{
    public partial class MediaPage : ContentPage
    {
        MediaPageViewModel viewModel;
        public MediaPage()
        {
            InitializeComponent();

            // Reads the view model that the XAML set, so this must follow InitializeComponent.
            viewModel = (MediaPageViewModel)this.BindingContext;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();


            // Setting the source on every appearance reloads the current URL.
            videoPlayer.Source = new FormsVideoLibrary.UriVideoSource { Uri = viewModel.Url };
            videoPlayer.Play();
            Title = viewModel.Title;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            videoPlayer.Pause();
        }

    }
}

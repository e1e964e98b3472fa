using BrileRen.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen.Views
{
    public partial class MediaPage : ContentPage
    {
        MediaPageViewModel t;
        public MediaPage()
        {
            InitializeComponent();

            t = (MediaPageViewModel)this.BindingContext;
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();


            videoPlayer.Source = new FormsVideoLibrary.UriVideoSource { Uri = t.Url };
            videoPlayer.Play();
            Title = t.Title;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            videoPlayer.Pause();
        }

    }
}

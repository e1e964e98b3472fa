/*
 * Start-page view model that shows the app version and offers three commands, each navigating to a
 * page. They share IsLoading as a guard, so a second tap while a navigation is still running is
 * ignored.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using Xamarin.Forms;

namespace BrileRen.ViewModels
{
    public class InicioPageViewModel : BindableBase
    {
        private INavigationService _navigationService;
        private string _lblVersao;
        private string _imgLogin;

        /// <summary>
        /// Shared guard for all three navigation commands. It is reset only after the awaited
        /// navigation completes.
        /// </summary>
        private bool _isloading;

        public string LblVersao
        {
            get => _lblVersao;
            set => SetProperty(ref _lblVersao, value);
        }

        public string ImgLogin
        {
            get => _imgLogin;
            set => SetProperty(ref _imgLogin, value);
        }

        public bool IsLoading
        {
            get => _isloading;
            set => SetProperty(ref _isloading, value);
        }

        public DelegateCommand ViewTestimoniesCommand { get; set; }
        public DelegateCommand NewRelprevCommand { get; set; }
        public DelegateCommand NewSMSCardCommand { get; set; }

        public InicioPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            ViewTestimoniesCommand = new DelegateCommand(ViewTestimonies);
            NewRelprevCommand = new DelegateCommand(NewRelprev);
            NewSMSCardCommand = new DelegateCommand(NewSMSCard);

            // The label is the localized prefix followed by the version string from the platform's
            // IVersion implementation, which DependencyService resolves.
            LblVersao = Lang.AppLang.lblVersion + DependencyService.Get<IVersion>().ConsultarVersao();
        }

        /// <summary>
        /// Same pattern as the other two commands: return at once if busy, otherwise set the flag,
        /// await the navigation, and then clear it.
        /// </summary>
        private async void NewRelprev()
        {
            if (IsLoading) return;
            IsLoading = true;

            await _navigationService.NavigateAsync("NewRelprevPage");

            IsLoading = false;
        }

        private async void NewSMSCard()
        {
            if (IsLoading) return;
            IsLoading = true;

            await _navigationService.NavigateAsync("SendSMSCardPage");

            IsLoading = false;
        }

        private async void ViewTestimonies()
        {
            if (IsLoading) return;
            IsLoading = true;

            await _navigationService.NavigateAsync("ListTestimoniesPage");

            IsLoading = false;
        }
    }
}

/*
 * Offers the ways to start a new report. Photo, gallery, audio and video all go through Navegar to
 * "SendRpSimplifiedPage" with a "tipo" string, while the written option opens "SendRelprevPage". A
 * tapped option's color is set to vColor as press feedback. All four Prism navigation callbacks
 * reset the five colors to white, which clears the highlight when the page is left or shown again.
 * LoginLogout reads the stored user and either opens the login popup or confirms a logout. GoBack
 * returns to the navigation root.
 */
using BrileRen.Database;
using BrileRen.Lang;
using BrileRen.Util;
using Plugin.FileUploader;
using Plugin.Media;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using Xamarin.Forms;

namespace BrileRen.ViewModels
{
    public class NewRelprevPageViewModel : BindableBase, INavigatingAware, INavigatedAware
    {
        private INavigationService _navigationService { get; }

        public DelegateCommand NewRelprevAudioCommand { get; set; }
        public DelegateCommand NewRelprevVideoCommand { get; set; }
        public DelegateCommand NewRelprevGaleriaCommand { get; set; }
        public DelegateCommand NewRelprevEscritoCommand { get; set; }
        public DelegateCommand NewRelprevFotoCommand { get; set; }
        public DelegateCommand GoBackCommand { get; set; }
        public DelegateCommand LoginLogoutCommand { get; set; }

        private Color _imageColorPressed;
        public Color ImageColorPressed 
        {
            get => _imageColorPressed;
            set=>SetProperty(ref _imageColorPressed, value);
        }

        private Color _videoColorPressed;
        public Color VideoColorPressed 
        {
            get => _videoColorPressed;
            set=>SetProperty(ref _videoColorPressed, value);
        }

        private Color _audioColorPressed;
        public Color AudioColorPressed 
        {
            get => _audioColorPressed;
            set=>SetProperty(ref _audioColorPressed, value);
        }

        private Color _escritoColorPressed;
        public Color EscritoColorPressed 
        {
            get => _escritoColorPressed;
            set=>SetProperty(ref _escritoColorPressed, value);
        }

        private Color _galeriaColorPressed;
        public Color GaleriaColorPressed 
        {
            get => _galeriaColorPressed;
            set=>SetProperty(ref _galeriaColorPressed, value);
        }

        private string _imgLogin;
        public string ImgLogin 
        {
            get => _imgLogin;
            set=>SetProperty(ref _imgLogin, value);
        }

        /// <summary>
        /// This is the highlight color for a pressed option, LightGray from the constructor.
        /// Because it is a plain field, changing it raises no change notification.
        /// </summary>
        public Color vColor;

        public NewRelprevPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            NewRelprevAudioCommand = new DelegateCommand(NewRelprevAudio);
            NewRelprevVideoCommand = new DelegateCommand(NewRelprevVideo);
            NewRelprevGaleriaCommand = new DelegateCommand(NewRelprevGaleria);
            NewRelprevEscritoCommand = new DelegateCommand(NewRelprevEscrito);
            NewRelprevFotoCommand = new DelegateCommand(NewRelprevFoto);
            LoginLogoutCommand = new DelegateCommand(LoginLogout);
            GoBackCommand = new DelegateCommand(GoBack);

            ImageColorPressed = Color.White;
            VideoColorPressed = Color.White;
            AudioColorPressed = Color.White;
            GaleriaColorPressed = Color.White;
            EscritoColorPressed = Color.White;
            vColor = Color.LightGray;
        }

        private async void LoginLogout()
        {
            Models.UsuarioLogado user = new ConfigDataAccess().GetUsuario();
            // This uses the same logged-out test as MenuPageViewModel.Login: the user is logged
            // out only when both username and password are null.
            if (user.username == null && user.password == null)
                await _navigationService.NavigateAsync("LoginPopupPage");
            else
            {
                // Logout runs only if the user accepts the confirmation dialog.
                if(await DialogService.MostrarAlertaAsync(AppLang.lblWarning, AppLang.msgLogout))
                    Services.LoginService.Logout();
            }
                
        }

        private void GoBack()
        {
            // This goes to the root of the navigation stack, not back one page.
            _navigationService.GoBackToRootAsync();
        }

        private async void NewRelprevEscrito()
        {

            // The highlight is set before navigation is awaited, so it shows during the
            // transition. The navigation callbacks reset it to white afterwards.
            EscritoColorPressed = vColor;
            await _navigationService.NavigateAsync("SendRelprevPage");
        }

        private void NewRelprevFoto()
        {
            ImageColorPressed = vColor;
            Navegar("image");
        }

        private void NewRelprevGaleria()
        {
            GaleriaColorPressed = vColor;
            Navegar("galeria");
        }

        private void NewRelprevAudio()
        {

            AudioColorPressed = vColor;
            Navegar("audio");
        }

        private void NewRelprevVideo()
        {
            
            VideoColorPressed = vColor;
            Navegar("video");
        }

        /// <summary>
        /// Callers pass "image", "galeria", "audio" or "video" as tipo. Every caller sends false
        /// for "loged", whatever user is stored.
        /// </summary>
        private async void Navegar(string Vparam)
        {
            var nav = new NavigationParameters();
            nav.Add("tipo", Vparam);
            nav.Add("loged", false);
            await _navigationService.NavigateAsync("SendRpSimplifiedPage", nav);
        }

        /// <summary>
        /// Each navigation callback below does the same reset, so no option stays highlighted no
        /// matter which page event fires first.
        /// </summary>
        public void OnNavigatingTo(NavigationParameters parameters)
        {
            ImageColorPressed = Color.White;
            VideoColorPressed = Color.White;
            AudioColorPressed = Color.White;
            GaleriaColorPressed = Color.White;
            EscritoColorPressed = Color.White;
        }

        public void OnNavigatingFrom(NavigationParameters pairs)
        {
            ImageColorPressed = Color.White;
            VideoColorPressed = Color.White;
            AudioColorPressed = Color.White;
            GaleriaColorPressed = Color.White;
            EscritoColorPressed = Color.White;
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {

            ImageColorPressed = Color.White;
            VideoColorPressed = Color.White;
            AudioColorPressed = Color.White;
            GaleriaColorPressed = Color.White;
            EscritoColorPressed = Color.White;
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            ImageColorPressed = Color.White;
            VideoColorPressed = Color.White;
            AudioColorPressed = Color.White;
            GaleriaColorPressed = Color.White;
            EscritoColorPressed = Color.White;
        }
    }
}

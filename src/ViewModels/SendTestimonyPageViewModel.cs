/*
 * Backs a testimony page that has a confirmed back action, a login/logout toggle and a move to the
 * confirmation page. The stored user is read from ConfigDataAccess once at construction for User,
 * and read again on each LoginLogout, so a login finished in the popup is seen on the next tap.
 * ImgLogin comes from Ferramentas.SetImgLogin at start and after a logout. FinalPage passes no
 * keys, so the confirmation page shows its generic upload message.
 */
using BrileRen.Database;
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.Util;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Net.Http;
using Xamarin.Forms;

namespace BrileRen.ViewModels
{
    public class SendTestimonyPageViewModel : BindableBase
    {
        private INavigationService _navigationService;

        private UsuarioLogado _user;
        public UsuarioLogado User
        {
            get { return _user; }
            set { SetProperty(ref _user, value); }
        }
        private string _username;
        public string Username
        {
            get { return _username; }
            set { SetProperty(ref _username, value); }
        }
        private string _password;
        public string Password
        {
            get { return _password; }
            set { SetProperty(ref _password, value); }
        }

        public DelegateCommand GoBackCommand { get; set; }
        public DelegateCommand FinalTestimonyCommand { get; set; }
        public DelegateCommand LoginLogoutCommand { get; set; }

        private string _description;
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        private string _subtitle;
        public string Subtitle
        {
            get { return _subtitle; }
            set { SetProperty(ref _subtitle, value); }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        private bool _isloading;
        public bool IsLoading
        {
            get { return _isloading; }
            set { SetProperty(ref _isloading, value); }
        }

        private bool _acceptterms;
        public bool AcceptTerms
        {
            get { return _acceptterms; }
            set { SetProperty(ref _acceptterms, value); }
        }

        private bool _notidentify;
        public bool NotIdentify
        {
            get { return _notidentify; }
            set { SetProperty(ref _notidentify, value); }
        }

        private bool _formvisible;
        public bool FormVisible
        {
            get { return _formvisible; }
            set { SetProperty(ref _formvisible, value); }
        }

        private string _imgLogin;
        public string ImgLogin
        {
            get { return _imgLogin; }
            set { SetProperty(ref _imgLogin, value); }
        }

        public SendTestimonyPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            GoBackCommand = new DelegateCommand(GoBack);
            FinalTestimonyCommand = new DelegateCommand(FinalPage);
            LoginLogoutCommand = new DelegateCommand(LoginLogout);
            // Loaded once; LoginLogout does not refresh this property after a login or logout.
            User = new ConfigDataAccess().GetUsuario();
            ImgLogin = Ferramentas.SetImgLogin();
        }
        /// <summary>
        /// async void, so exceptions from the dialog or the navigation are not passed back to the
        /// command.
        /// </summary>
        private async void GoBack()
        {
            // True only when the OK button is pressed; Cancel keeps the user on the page.
            bool response = await DialogService.MostrarAlertaAsync(AppLang.lblWarning, AppLang.lblGoBackNotice);
            if (response)
            {
                await _navigationService.GoBackAsync();
            }
        }

        private async void LoginLogout()
        {
            UsuarioLogado user = new ConfigDataAccess().GetUsuario();
            // The user counts as logged out only when both username and password are null; if just
            // one is null, the logout branch runs.
            if (user.username == null && user.password == null)
            {
                // ImgLogin is not recomputed on this branch, so the icon changes only on a later
                // logout or a new instance.
                await _navigationService.NavigateAsync("LoginPopupPage");
            }
            else
            {
                bool response = await DialogService.MostrarAlertaAsync(AppLang.lblWarning, AppLang.msgLogout);
                if (response)
                {
                    // The image is refreshed after Logout so it reflects the stored state.
                    LoginService.Logout();
                    ImgLogin = Ferramentas.SetImgLogin();
                }
            }
        }

        public void FinalPage()
        {
            // No keys are added, so the final page falls through to lblTestimonyUploadSuccessfully
            // and sets no hash.
            NavigationParameters para = new NavigationParameters();
            _navigationService.NavigateAsync("SendTestimonyFinalPage", para);
        }
    }
}

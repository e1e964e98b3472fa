/*
 * Backs a login popup whose Username and Password fields bind here. LoginCommand checks that both
 * fields are filled in, copies them into the reused user object and calls LoginService.Login. On
 * success the popup goes back and passes "logado" as the "logado" parameter. When it is closed
 * without logging in, it passes "não" under the same key, so the calling page can tell the two
 * outcomes apart. A failed login shows a message and clears only the password.
 */
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.Util;
using Prism.Commands;
using Prism.Navigation;

namespace BrileRen.ViewModels
{
    public class LoginPopupPageViewModel : ViewModelBase, System.ComponentModel.INotifyPropertyChanged, INavigationAware
    {
        private INavigationService _navigationService { get; }

        private string _username;
        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        private string _password;
        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        private string _btnEntrar;
        public string BtnEntrar
        {
            get => _btnEntrar;
            set => SetProperty(ref _btnEntrar, value);
        }

        private string _email;
        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }

        private bool _isloading;
        public bool IsLoading
        {
            get => _isloading;
            set => SetProperty(ref _isloading, value);
        }

        private bool _firstLogin;
        public bool FirstLogin
        {
            get => _firstLogin;
            set => SetProperty(ref _firstLogin, value);
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        public DelegateCommand LoginCommand { get; set; }
        public DelegateCommand GoBackCommand { get; set; }
        public DelegateCommand OnCloseButtonTapped { get; set; }
        /// <summary>
        /// This one instance is shared by every attempt, and each Login call overwrites its
        /// username and password.
        /// </summary>
        public UsuarioLogado user = new UsuarioLogado();
        public LoginPopupPageViewModel(INavigationService navigationService):base(navigationService)
        {
            _navigationService = navigationService;
            IsEnabled = true;
            BtnEntrar = AppLang.btnEntrar;
            LoginCommand = new DelegateCommand(Login);
            OnCloseButtonTapped = new DelegateCommand(CloseAllPopup);
        }

        private void CloseAllPopup()
        {
            var navigationParams = new NavigationParameters();
            // "não" tells the page underneath that the popup was dismissed without a login.
            navigationParams.Add("logado", "não");
            _navigationService.GoBackAsync(navigationParams);
        }

        private void Login()
        {
            // This ignores taps while an earlier attempt is still marked as loading.
            if (IsLoading)
                return;

            // Validation runs before IsLoading is set, so a rejected form never leaves the loading
            // flag on.
            if (!FormValidation())
                return;

            IsLoading = true;
            user.password = Password;
            user.username = Username;

            // LoginService.Login is called synchronously, so IsLoading is reset at the end of both
            // branches right after it returns.
            if (LoginService.Login(user))
            {
                var navigationParams = new NavigationParameters();
                navigationParams.Add("logado", "logado");
                _navigationService.GoBackAsync(navigationParams);
            }
            else
            {
                DialogService.MsgLong(AppLang.msgTextAlertaSenhaEmail);
                // Only the password is cleared after a failure, so the user can retry without
                // retyping the username.
                Password = "";
            }
            IsLoading = false;
        }

        private bool FormValidation()
        {
            // Only null is rejected. An empty string passes, so after a failed attempt has set
            // Password to "" the next tap still reaches LoginService.
            if (Username == null || Password == null)
            {
                DialogService.MostrarMensagem(AppLang.Alert, AppLang.msgTextAlertaSenhaEmail);
                return false;
            }

            return true;
        }
    }
}

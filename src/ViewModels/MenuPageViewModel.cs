/*
 * Drives the side menu of a master-detail layout. Each item builds a new page instance and hands
 * it to App.MDNavigate, while home goes through App.MDNavigateRoot. User holds the stored
 * credentials read from ConfigDataAccess. Login opens the login popup only when no credentials are
 * stored, and Logout clears them after the user confirms.
 */
using BrileRen.Database;
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.Util;
using BrileRen.Views;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace BrileRen.ViewModels
{
    public class MenuPageViewModel : BindableBase
    {
        private UsuarioLogado _user;

        public UsuarioLogado User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        public DelegateCommand GoToNewRelprevPageCommand { get; }
        public DelegateCommand GoToHomePageCommand { get; }
        public DelegateCommand GoToSendSMSCardPageCommand { get; }
        public DelegateCommand GoToListTestimoniesPageCommand { get; }
        public DelegateCommand GoToListRpAnonymousPageCommand { get; }
        public DelegateCommand GoToListSmsCardsPageCommand { get; }
        public DelegateCommand LoginCommand { get; }
        public DelegateCommand LogoutCommand { get; }
        public MenuPageViewModel()
        {
            GoToNewRelprevPageCommand = new DelegateCommand(GoToNewRelprevPage);
            GoToHomePageCommand = new DelegateCommand(GoToHomePage);
            GoToSendSMSCardPageCommand = new DelegateCommand(GoToSendSMSCardPage);
            GoToListTestimoniesPageCommand = new DelegateCommand(GoToListTestimoniesPage);
            GoToListSmsCardsPageCommand = new DelegateCommand(GoToListSmsCardsPage);
            GoToListRpAnonymousPageCommand = new DelegateCommand(GoToListRpAnonymousPage);
            LoginCommand = new DelegateCommand(Login);
            LogoutCommand = new DelegateCommand(Logout);
            // The stored user is read once here and is refreshed only by Login and Logout.
            User = new ConfigDataAccess().GetUsuario();
        }

        private async void GoToHomePage()
        {
            await App.MDNavigateRoot();
        }

        private async void GoToNewRelprevPage()
        {
            await App.MDNavigate(new NewRelprevPage());
        }

        private async void GoToSendSMSCardPage()
        {
            await App.MDNavigate(new SendSMSCardPage());
        }

        private async void GoToListTestimoniesPage()
        {
            await App.MDNavigate(new ListTestimoniesPage());
        }

        private async void GoToListRpAnonymousPage()
        {
            await App.MDNavigate(new ListRpAnonymousPage());
        }

        private async void GoToListSmsCardsPage()
        {
            await App.MDNavigate(new ListSmsCardsPage());
        }

        private async void Login()
        {
            // The user counts as logged out only when both fields are null. If either one is set,
            // nothing happens.
            if(User.username==null && User.password == null)
            {
                await App.MDNavigate(new LoginPopupPage());
                // User is read again once the navigation task completes, so the menu shows
                // whatever is stored at that moment.
                User = new ConfigDataAccess().GetUsuario();
            }
            
        }

        private async void Logout()
        {
            if (await DialogService.MostrarAlertaAsync(AppLang.lblWarning, AppLang.msgLogout))
            {
                LoginService.Logout();
                // A fresh UsuarioLogado replaces the bound user, so the menu stops showing the old
                // credentials without reading storage.
                User = new UsuarioLogado();
            }
               
        }
    }
}

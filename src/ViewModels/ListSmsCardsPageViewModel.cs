/*
 * Looks up an SMS card by the typed protocol and the stored user's id, then opens EditSMSCardPage
 * with the card. The service's sms_manager value is passed as "edit", and EditSMSCardPageViewModel
 * copies it into Editable, which decides whether risk selection can change. IsLoading keeps a
 * second search from starting while one is running.
 */
using BrileRen.Database;
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.Util;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace BrileRen.ViewModels
{
    public class ListSmsCardsPageViewModel : BindableBase
    {
        private readonly INavigationService _navigationService;
        private bool _isloading;
        private string _protocol;
        private UsuarioLogado _user;

        public bool IsLoading
        {
            get => _isloading;
            set => SetProperty(ref _isloading, value);
        }

        public string Protocol
        {
            get => _protocol;
            set => SetProperty(ref _protocol, value);
        }

        public UsuarioLogado User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        public DelegateCommand SearchCommand { get; set; }

        public ListSmsCardsPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            SearchCommand = new DelegateCommand(Search);
            // The user comes from local storage once, at construction, and Search needs its id.
            User = new ConfigDataAccess().GetUsuario();
        }

        private async void Search()
        {
            if (IsLoading) return;
            IsLoading = true;
            // Expects a stored user; User.id is read before the request is made.
            int uid = User.id;
			SmsCardEdit sms_card_edit = ServiceWS.GetSmsCard(Protocol, uid);
            // A null response is treated as a connection failure, and a response without a card as
            // an unknown protocol. Only a found card leads to navigation.
            if (sms_card_edit == null)
            {
                DialogService.MostrarMensagem(AppLang.lblWarning, AppLang.Conexao);
            }
            else if (sms_card_edit.sms_card == null)
            {
                DialogService.MostrarMensagem(AppLang.lblWarning, AppLang.InvalidProtocol);
            }
            else
            {
                NavigationParameters parameters = new NavigationParameters
                {
                    { "sms_card", sms_card_edit.sms_card },
                    { "edit", sms_card_edit.sms_manager }
                };
                await _navigationService.NavigateAsync("EditSMSCardPage", parameters);
            }

            IsLoading = false;
        }
    }
}

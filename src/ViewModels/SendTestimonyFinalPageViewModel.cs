/*
 * Fills the confirmation page on its first navigation: it picks a success message and a protocol
 * line from the parameter keys and keeps the hash for copying. The keys are checked in the order
 * relprev, sms_create, sms_update. When none of them is present, only a generic upload message is
 * set and the hash stays null. HomeCommand returns to the navigation root, and CopyCommand puts
 * the hash on the clipboard.
 */
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.Util;
using Plugin.Clipboard;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System.Net.Http;
using Xamarin.Forms;

namespace BrileRen.ViewModels
{
    public class SendTestimonyFinalPageViewModel : BindableBase, INavigatingAware
    {
        private INavigationService _navigationService;

        public DelegateCommand HomeCommand { get; set; }
        public DelegateCommand CopyCommand { get; set; }
        protected bool HasInitialized { get; set; }

        private Relprev _relprev;
        public Relprev Relprev
        {
            get { return _relprev; }
            set { SetProperty(ref _relprev, value); }
        }

        /// <summary>
        /// Set only in the three protocol branches of OnNavigatingTo; Copy reads it.
        /// </summary>
        private string hash;

        private string _message;
        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        private string _protocol;
        public string Protocol
        {
            get { return _protocol; }
            set { SetProperty(ref _protocol, value); }
        }
        private bool _isrelprev;
        public bool IsRelprev
        {
            get { return _isrelprev; }
            set
            {
                SetProperty(ref _isrelprev, value);

            }
        }
        public SendTestimonyFinalPageViewModel(INavigationService navigationService)
        {
            HomeCommand = new DelegateCommand(GoHome);
            CopyCommand = new DelegateCommand(Copy);

            _navigationService = navigationService;
        }

        public void GoHome()
        {
            _navigationService.GoBackToRootAsync();

        }

        void Copy()
        {
            CrossClipboard.Current.SetText(hash);
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            // Only the first navigation fills the page, so navigating back to it keeps the
            // original message and hash.
            if (HasInitialized)
                return;

            HasInitialized = true;

            if (parameters.ContainsKey("relprev"))
            {
                Relprev = parameters.GetValue<Relprev>("relprev");
                Message = AppLang.SendRelprevSuccessfully;
                // A Relprev passed as null would throw here when hash_id is read.
                hash = Relprev.hash_id;
                Protocol = AppLang.lblProtocol + ": " + hash;
                IsRelprev = true;
            }
            else if (parameters.ContainsKey("sms_create"))
            {
                Message = AppLang.SendSMSSuccessfully;
                hash = parameters.GetValue<string>("hash");
                Protocol = AppLang.lblProtocol + ": " + hash;
                // IsRelprev is set by each branch that has a hash, not only the relprev one.
                IsRelprev = true;
            }
            else if (parameters.ContainsKey("sms_update"))
            {
                Message = AppLang.EditSMSSuccessfully;
                hash = parameters.GetValue<string>("hash");
                Protocol = AppLang.lblProtocol + ": " + hash;
                IsRelprev = true;
            }
            else
            {
                // Nothing sets hash on this path, so Copy puts a null value on the clipboard.
                Message = AppLang.lblTestimonyUploadSuccessfully;
            }
        }
    }
}

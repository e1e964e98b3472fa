/*
 * Shows a Relprev and a message received through navigation. It opens MediaPage for a media
 * attachment and CommentsPage for the comment list. IsLoading serves as a re-entry guard: while
 * one navigation is awaited, further taps on either command return at once, so a double tap pushes
 * only one page. Parameters are applied only on the first OnNavigatingTo.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Net.Http;
using BrileRen.Models;
using BrileRen.Services;

namespace BrileRen.ViewModels
{
    public class ShowRelprevPageViewModel : BindableBase, INavigatingAware
    {
        private INavigationService _navigationService;

        protected bool HasInitialized { get; set; }

        private string _message;
        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value); }
        }

        private Relprev _relprev;
        public Relprev Relprev
        {
            get { return _relprev; }
            set { SetProperty(ref _relprev, value); }
        }

        /// <summary>
        /// Height for the attachments list, at 36 units per attachment.
        /// </summary>
        private int _attachheight;
        public int AttachHeight
        {
            get { return _attachheight; }
            set { SetProperty(ref _attachheight, value); }
        }

        public DelegateCommand<Attachments> ItemAttachmentTappedCommand { get; set; }
        public DelegateCommand AllCommentsCommand { get; set; }
        public DelegateCommand GoBackCommand { get; set; }

        private bool _isloading;
        public bool IsLoading
        {
            get { return _isloading; }
            set { SetProperty(ref _isloading, value); }
        }

        public ShowRelprevPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            GoBackCommand = new DelegateCommand(GoBack);
            AllCommentsCommand = new DelegateCommand(AllComments);
            ItemAttachmentTappedCommand = new DelegateCommand<Attachments>(ItemAttachment);
        }

        void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        private async void ItemAttachment(Attachments rel)
        {
            if (IsLoading)
                return;

            // An attachment without the audio, image or video flag is ignored and no page opens.
            if (!rel.audio_type && !rel.image_type && !rel.video_type)
            {
                return;
            }
            IsLoading = true;
            var para = new NavigationParameters()
            {
                {"attachment", rel}
            };
            await _navigationService.NavigateAsync("MediaPage", para);
            // Cleared only after NavigateAsync completes, so taps made during the transition are
            // dropped.
            IsLoading = false;
        }

        private async void AllComments()
        {
            if (IsLoading)
            {
                return;
            }

            IsLoading = true;

            // Relprev is dereferenced here, so this command needs the "relprev" key to have been
            // passed.
            var para = new NavigationParameters()
            {
                {"comments", Relprev.comments}
            };
            await _navigationService.NavigateAsync("CommentsPage", para);
            IsLoading = false;
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            // Later navigations back to this page keep the values from the first one.
            if (HasInitialized)
                return;

            HasInitialized = true;
            Message = parameters.GetValue<string>("message");
            if (parameters.ContainsKey("relprev"))
            {
                Relprev = parameters.GetValue<Relprev>("relprev");
                // For example, 3 attachments give 3 × 36 = 108.
                AttachHeight = Relprev.attachments.Count * 36;
            }
        }
    }
}

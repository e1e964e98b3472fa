/*
 * Backs the comments page. On the first navigation it copies the comment list passed under the
 * "comments" key into the bindable Comments property. GoBackCommand returns to the previous page
 * through the Prism navigation service.
 */
using BrileRen.Models;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BrileRen.ViewModels
{
    public class CommentsPageViewModel : BindableBase, INavigatingAware
    {
        INavigationService _navigationService;

        protected bool HasInitialized { get; set; }

        private List<Comments> _comments;
        public List<Comments> Comments
        {
            get => _comments;
            set => SetProperty(ref _comments, value);
        }


        private bool _isloading;
        public bool IsLoading
        {
            get { return _isloading; }
            set { SetProperty(ref _isloading, value); }
        }

        public DelegateCommand GoBackCommand { get; set; }

        public CommentsPageViewModel(INavigationService navigationService)
        {
            GoBackCommand = new DelegateCommand(GoBack);
            _navigationService = navigationService;
        }

        async void GoBack()
        {
            await _navigationService.GoBackAsync();
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            // The guard runs the body once per instance, so a later navigation to the same
            // instance keeps the first list even if new parameters carry another.
            if (HasInitialized)
            {
                return;
            }

            HasInitialized = true;

            // Without the key, Comments stays at its previous value, null on a new instance.
            if (parameters.ContainsKey("comments"))
            {

                Comments = parameters.GetValue<List<Comments>>("comments");
            }

        }
    }
}

/*
 * Fetches the testimony list once, when the view model is built, and exposes it for binding.
 * Tapping an item opens "MediaPage" and passes the tapped Testimony under the key "testimony",
 * which MediaPageViewModel.OnNavigatingTo reads. Other commands open "SendTestimonyPage" or go
 * back one page. IsLoading guards the tap handler so that only one MediaPage navigation runs at a
 * time.
 */
using System.Collections.Generic;
using BrileRen.Models;
using BrileRen.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

namespace BrileRen.ViewModels
{
    public class ListTestimoniesPageViewModel : BindableBase
    {
        readonly INavigationService _navigationService;

        private List<Testimony> _testimonies;
        public List<Testimony> Testimonies
        {
            get => _testimonies;
            set
            {
                SetProperty(ref _testimonies, value);
            }
        }
        private bool _isloading;

        public bool IsLoading
        {
            get => _isloading;
            set => SetProperty(ref _isloading, value);
        }

        public DelegateCommand<Testimony> ItemTestimonyTappedCommand { get; set; }
        public DelegateCommand sendTestimonyCommand { get; set; }
        public DelegateCommand GoBackCommand { get; set; }
        public DelegateCommand NovoTestemunhoCommand { get; set; }
        public ListTestimoniesPageViewModel(INavigationService navigationService)
        {
            // The list is loaded synchronously before any command exists, and nothing in this
            // class loads it again.
            Testimonies = ServiceWS.GetTestimonies();
            ItemTestimonyTappedCommand = new DelegateCommand<Testimony>(ItemTestimony);
            GoBackCommand = new DelegateCommand(GoBack);
            NovoTestemunhoCommand = new DelegateCommand(NovoTestemunho);
            _navigationService = navigationService;
        }

        private async void NovoTestemunho()
        {
            await _navigationService.NavigateAsync("SendTestimonyPage");
        }

        private async void ItemTestimony(Testimony rel)
        {
            // IsLoading stays true until the awaited navigation finishes, so a quick double tap
            // pushes MediaPage only once.
            if (IsLoading)
                return;

            IsLoading = true;
            var nav = new NavigationParameters();
            // The key "testimony" must match the key MediaPageViewModel checks, or the media page
            // gets no data.
            nav.Add("testimony", rel);
            await _navigationService.NavigateAsync("MediaPage", nav);
            IsLoading = false;
        }

        private void GoBack()
        {
            _navigationService.GoBackAsync();
        }
    }
}

/*
 * View model for a list of reports that is loaded once, synchronously, in the constructor. Tapping
 * an item opens it on ShowRelprevPage. The insert command opens SendRpSimplifiedPage with a
 * "loged" flag. Both commands share IsLoading so only one navigation runs at a time.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System.Collections.ObjectModel;
using BrileRen.Services;
using BrileRen.Models;

namespace BrileRen.ViewModels
{
    public class ListRelprevPageViewModel : BindableBase
    {
        private INavigationService _navigationService;
        private ObservableCollection<Relprev> _relprevs;
        private bool _isloading;

        public ObservableCollection<Relprev> Relprevs
        {
            get => _relprevs;
            set
            {
                SetProperty(ref _relprevs, value);
            }
        }

        public bool IsLoading
        {
            get => _isloading;
            set => SetProperty(ref _isloading, value);
        }

        public DelegateCommand<Relprev> ItemRelprevTappedCommand { get; set; }
        public DelegateCommand InserirRelprevCommand { get; set; }

        public ListRelprevPageViewModel(INavigationService navigationService)
        {
            // Fetched before _navigationService is assigned; this is fine because the commands can
            // only run after the constructor returns.
            Relprevs = ServiceWS.GetListRelprev();
            ItemRelprevTappedCommand = new DelegateCommand<Relprev>(ItemRelprev);
            InserirRelprevCommand = new DelegateCommand(InserirRelprev);
            _navigationService = navigationService;
        }

        private async void InserirRelprev()
        {
            if (IsLoading) return;
            IsLoading = true;

            // The key is spelled "loged", which the target page must read under that exact name.
            NavigationParameters parameters = new NavigationParameters
            {
                { "loged", true }
            };
            await _navigationService.NavigateAsync("SendRpSimplifiedPage", parameters);

            IsLoading = false;
        }

        /// <summary>
        /// The tapped report object itself is handed to ShowRelprevPage under the "relprev" key.
        /// </summary>
        private async void ItemRelprev(Relprev rel)
        {
            if (IsLoading) return;
            IsLoading = true;

            NavigationParameters parameters = new NavigationParameters
            {
                { "relprev", rel }
            };
            await _navigationService.NavigateAsync("ShowRelprevPage", parameters);

            IsLoading = false;
        }
    }
}

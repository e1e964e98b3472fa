/*
 * View model for the report list, which also lets the user look up a report. The constructor picks
 * the data source: the signed-in user's reports from the service, or, when no one is signed in,
 * the reports matching the hash ids kept in the local ConfigDataAccess store. ListViewVisible and
 * NaoTemRelprev are always set as opposites, so either the list or the "no reports" message shows.
 * Besides opening a tapped item, the user can filter the list by Words and Code, or open a single
 * report by its Protocol. All three commands share IsLoading so that only one runs at a time.
 */
using BrileRen.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using BrileRen.Util;
using BrileRen.Lang;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using BrileRen.Models;
using BrileRen.Database;

namespace BrileRen.ViewModels
{
    public class ListRpAnonymousPageViewModel : BindableBase
    {
        private INavigationService _navigationService;
        private bool _listViewVisible;
        private bool _naoTemRelprev;
        private ObservableCollection<Relprev> _relprevs;
        private bool _isloading;
        private string _protocol;
        private string _words;
        private string _code;
        /// <summary>
        /// Read from the local ConfigDataAccess store once, in the constructor.
        /// </summary>
        private UsuarioLogado _user;

        public bool ListViewVisible
        {
            get => _listViewVisible;
            set
            {
                SetProperty(ref _listViewVisible, value);
            }
        }

        public bool NaoTemRelprev
        {
            get => _naoTemRelprev;
            set
            {
                SetProperty(ref _naoTemRelprev, value);
            }
        }

        public ObservableCollection<Relprev> Relprevs
        {
            get => _relprevs;
            set => SetProperty(ref _relprevs, value);
        }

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

        public string Words
        {
            get => _words;
            set => SetProperty(ref _words, value);
        }

        public string Code
        {
            get => _code;
            set => SetProperty(ref _code, value);
        }

        public UsuarioLogado User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }


        public DelegateCommand<Relprev> ItemRelprevTappedCommand { get; set; }
        public DelegateCommand GoBackCommand { get; set; }
        public DelegateCommand SearchCommand { get; set; }
        public DelegateCommand SearchRelprevsCommand { get; set; }

        public ListRpAnonymousPageViewModel(INavigationService navigationService)
        {
            User = new ConfigDataAccess().GetUsuario();
            if (LoginService.UserIsLoggedIn())
            {
                Relprevs = ServiceWS.GetListRelprev();
            }
            else
            {
                // Without a signed-in user, the list is limited to the ids that GetHashIds returns
                // from local storage.
                Relprevs = ServiceWS.GetListRelprevAnonymous(new ConfigDataAccess().GetHashIds());
            }
            ItemRelprevTappedCommand = new DelegateCommand<Relprev>(ItemRelprev);
            GoBackCommand = new DelegateCommand(GoBack);
            SearchCommand = new DelegateCommand(Search);
            SearchRelprevsCommand = new DelegateCommand(SearchRelprevs);
            _navigationService = navigationService;
            // Relprevs is null when the signed-in user has no reports. The two visibility flags are
            // always set as opposites, so either the list or the empty message is shown.
            if (Relprevs?.Count > 0)
            {
                ListViewVisible = true;
                NaoTemRelprev = false;
            }
            else
            {
                ListViewVisible = false;
                NaoTemRelprev = true;
            }
        }

        /// <summary>
        /// Replaces the whole list with the service's results for the current Words and Code, then
        /// recomputes both visibility flags.
        /// </summary>
        private async void SearchRelprevs()
        {
            if (IsLoading) return;
            IsLoading = true;

            await Task.Delay(100);
            Relprevs = await ServiceWS.GetListRelprev(Words, Code);
            // When Relprevs is null, the lifted comparison null > 0 is false, so the list hides
            // and the empty message shows.
            ListViewVisible = Relprevs?.Count > 0;
            NaoTemRelprev = !ListViewVisible;
            await Task.Delay(100);

            IsLoading = false;
        }

        /// <summary>
        /// A null result is reported as a connection problem, and a result with a null subject as
        /// an invalid protocol. Only a report with a subject is opened.
        /// </summary>
        private async void Search()
        {
            if (IsLoading) return;
            IsLoading = true;

            // Synchronous call that uses the typed protocol as is; an empty Protocol is not
            // checked for here.
            Relprev relprev = ServiceWS.GetRelprevAnonymous(Protocol);
            if (relprev == null)
            {
                DialogService.MostrarMensagem(AppLang.lblWarning, AppLang.Conexao);
            }
            else if (relprev.subject == null)
            {
                DialogService.MostrarMensagem(AppLang.lblWarning, AppLang.InvalidProtocol);
            }
            else
            {
                NavigationParameters parameters = new NavigationParameters
                {
                    { "relprev", relprev }
                };
                await _navigationService.NavigateAsync("ShowRelprevPage", parameters);
            }

            IsLoading = false;
        }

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

        /// <summary>
        /// GoBackAsync is not awaited, so the method returns before the navigation finishes.
        /// </summary>
        private void GoBack()
        {
            _navigationService.GoBackAsync();
        }
    }
}

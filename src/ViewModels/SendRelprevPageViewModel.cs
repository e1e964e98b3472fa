/*
 * Backs a Prism page for filling in a Relprev record. The constructor seeds an empty Relprev, the
 * current date and time, the stored user and the login image. InitializeVariablesAsync then loads
 * the aircraft, base, operator and contractor lists from ServiceWS and preselects the first
 * aircraft, operator and contractor. Back and cancel both ask for confirmation before popping the
 * navigation stack, and the login button either opens the login popup or logs out after a prompt.
 * FinalPage passes a finished Relprev on to SendTestimonyFinalPage. Most properties notify the
 * view through SetProperty; the selected date and time are plain auto-properties.
 */
using BrileRen.Database;
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.Util;
using BrileRen.Views;
using FormsVideoLibrary;
using Plugin.AudioRecorder;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrileRen.ViewModels
{
    public class SendRelprevPageViewModel : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// Assigned last in the constructor, so nothing reached from InitializeVariables can
        /// navigate.
        /// </summary>
        private readonly INavigationService _navigationService;
        private bool _enabledUpload = false;
        private bool _removeIsVisible = false;
        private UsuarioLogado _user;
        private string _username;
        private string _password;
        private string _filepath;
        private string _subtitle;
        private string _name;
        private bool _isaudio;
        private bool _isvideo;
        private bool _isimg;
        private Relprev _relprev;
        private List<Aircrafts> _aircrafts;
        private int _aircraftIndex;
        private Aircrafts _aircraftSelecionado;
        private List<Operator> _operators;
        private Operator _operatorSelecionado;
        private List<Contractor> _contractors;
        private int _contractorIndex;
        private string _otherContractor;
        private Contractor _contractorSelecionado;
        private int _operatorIndex;
        private List<Bases> _bases;
        private Bases _baseSelecionada;
        private bool _isloading;
        private bool _notidentify;
        private bool _formvisible;
        private string _imgLogin;
        private bool _camera;
        private int _imageIndex;

        public DelegateCommand GoBackCommand { get; set; }
        public DelegateCommand CancelarCommand { get; set; }
        public DelegateCommand LoginLogoutCommand { get; set; }

        /// <summary>
        /// One PermissionsService per view model, consulted only through HasPermissions.
        /// </summary>
        private readonly PermissionsService _permissionsService = new PermissionsService();

        public SendRelprevPageViewModel(INavigationService navigationService)
        {
             // Runs before _navigationService is set, which works only because InitializeVariables
             // touches local data and never navigates.
             InitializeVariables();

            // Navegação
            GoBackCommand = new DelegateCommand(GoBack);
            // Cancel and back share GoBack, so both show the same confirmation prompt.
            CancelarCommand = new DelegateCommand(GoBack);
            LoginLogoutCommand = new DelegateCommand(LoginLogout);
            _navigationService = navigationService;
        }

        protected bool HasInitialized
        {
            get; set;
        }

        public bool ErrorMessageVisiliby { get; set; }

        public Command OnValidationCommand { get; set; }

        private void InitializeVariables()
        {
            Relprev = new Relprev();
            DataSelecionada = DateTime.Now;
            // Both values come from one DateTime.Now reading, so date and time agree; a reading of
            // 14:30:05 yields a TimeSpan of 14:30:05.
            Horaselecionada = DataSelecionada.TimeOfDay;

            ConfigDataAccess configData = new ConfigDataAccess();
            // Reads the stored user synchronously from local configuration when the view model is
            // built; LoginLogout reads it again instead of trusting this copy.
            User = configData.GetUsuario();
            // Set again after a logout so the login button image follows the session state.
            ImgLogin = Ferramentas.SetImgLogin();
            RemoveIsVisible = false;

        }

        /// <summary>
        /// Until this completes, Aircrafts, Bases, Operators and Contractors stay null. The four
        /// lists are fetched one after another, and any exception from any of them lands in the
        /// catch, which shows the connection message and replaces the whole MainPage with a new
        /// NavigatorPage instead of navigating back. After a failure the method returns before any
        /// selection is made.
        /// </summary>
        public async Task InitializeVariablesAsync()
        {
            try
            {
                Aircrafts = await ServiceWS.GetListAircraft();
                Bases = await ServiceWS.GetListBases();
                Operators = await ServiceWS.GetListOperators();
                Contractors = await ServiceWS.GetListContractors();
            }
            catch
            {
                DialogService.MostrarMensagem(AppLang.TitleRelprev, AppLang.Conexao);
                Application.Current.MainPage = new NavigatorPage();
                return;
            }

            // These lines run outside the try. An empty list makes ElementAt throw
            // ArgumentOutOfRangeException, which the connection handler does not catch. Each
            // selected item and its index are set together so they stay in step. No base is
            // preselected, so BaseSelecionada stays null until the user picks one.
            OperatorSelecionado = Operators.ElementAt(0);
            OperatorIndex = 0;

            AircraftSelecionado = Aircrafts.ElementAt(0);
            AircraftIndex = 0;

            ContractorSelecionado = Contractors.ElementAt(0);
            ContractorIndex = 0;

        }

        /// <summary>
        /// Login state is read fresh from storage, so it reflects a login made in the popup after
        /// this page was built. A user with both username and password null means no session, and
        /// the popup opens. Otherwise the user must confirm before logging out. Because this is
        /// async void, exceptions after an await are not seen by the command.
        /// </summary>
        private async void LoginLogout()
        {
            ConfigDataAccess configDataAccess = new ConfigDataAccess();
            UsuarioLogado user = configDataAccess.GetUsuario();
            if (user.username == null && user.password == null)
            {
                await _navigationService.NavigateAsync("LoginPopupPage");
            }
            else
            {
                bool confirmacao = await DialogService.MostrarAlertaAsync(AppLang.lblWarning, AppLang.msgLogout);
                if (confirmacao == true)
                {
                    LoginService.Logout();
                    // Refreshes the button image so it matches the logged-out state.
                    ImgLogin = Ferramentas.SetImgLogin();
                }
            }
        }

        private async void GoBack()
        {
            // Leaves the page only on confirmation; declining keeps everything entered.
            bool confirmacao = await DialogService.MostrarAlertaAsync(AppLang.lblWarning, AppLang.lblGoBackNotice);
            if (confirmacao == true)
            {
                await _navigationService.GoBackAsync();
            }
        }

        /// <summary>
        /// NavigateAsync is not awaited, so this returns before navigation finishes. The Relprev
        /// travels under the key "relprev".
        /// </summary>
        public void FinalPage(Relprev relprev)
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("relprev", relprev);
            _navigationService.NavigateAsync("SendTestimonyFinalPage", parameters);
        }

        /// <summary>
        /// Returns false right after showing the message; MostrarMensagem is not awaited, so
        /// callers continue while the dialog is still open.
        /// </summary>
        private async Task<bool> HasPermissions()
        {
            var ok = await _permissionsService.OkAsync();
            if (!ok)
            {
                DialogService.MostrarMensagem("Permission Denied", "Can not continue, try again.");
                return false;
            }
            return true;
        }

        #region Public Properties
        public UsuarioLogado User
        {
            get => _user;
            set => SetProperty(ref _user, value);
        }

        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public string FilePath
        {
            get => _filepath;
            set => SetProperty(ref _filepath, value);
        }

        public string Subtitle
        {
            get => _subtitle;
            set => SetProperty(ref _subtitle, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public bool IsAudio
        {
            get => _isaudio;
            set => SetProperty(ref _isaudio, value);
        }

        public bool IsVideo
        {
            get => _isvideo;
            set => SetProperty(ref _isvideo, value);
        }

        public bool IsImage
        {
            get => _isimg;
            set => SetProperty(ref _isimg, value);
        }

        public bool EnabledUpload
        {
            get => _enabledUpload;
            set => SetProperty(ref _enabledUpload, value);
        }

        public bool RemoveIsVisible
        {
            get => _removeIsVisible;
            set => SetProperty(ref _removeIsVisible, value);
        }

        public Relprev Relprev
        {
            get => _relprev;
            set
            {
                SetProperty(ref _relprev, value);
            }
        }

        /// <summary>
        /// Horaselecionada and DataSelecionada are plain auto-properties that raise no change
        /// notification, so assigning them later does not update bound controls.
        /// </summary>
        public TimeSpan Horaselecionada { get; set; }

        public DateTime DataSelecionada { get; set; }

        public List<Aircrafts> Aircrafts
        {
            get => _aircrafts;
            set => SetProperty(ref _aircrafts, value);
        }

        public int AircraftIndex
        {
            get => _aircraftIndex;
            set => SetProperty(ref _aircraftIndex, value);
        }

        public Aircrafts AircraftSelecionado
        {
            get => _aircraftSelecionado;
            set => SetProperty(ref _aircraftSelecionado, value);
        }

        public List<Operator> Operators
        {
            get => _operators;
            set => SetProperty(ref _operators, value);
        }

        public Operator OperatorSelecionado
        {
            get => _operatorSelecionado;
            set => SetProperty(ref _operatorSelecionado, value);
        }

        public List<Contractor> Contractors
        {
            get => _contractors;
            set => SetProperty(ref _contractors, value);
        }

        public int ContractorIndex
        {
            get => _contractorIndex;
            set => SetProperty(ref _contractorIndex, value);
        }

        public string OtherContractor
        {
            get => _otherContractor;
            set => SetProperty(ref _otherContractor, value);
        }

        public Contractor ContractorSelecionado
        {
            get => _contractorSelecionado;
            set => SetProperty(ref _contractorSelecionado, value);
        }

        public int OperatorIndex
        {
            get => _operatorIndex;
            set => SetProperty(ref _operatorIndex, value);
        }

        public List<Bases> Bases
        {
            get => _bases;
            set => SetProperty(ref _bases, value);
        }

        public Bases BaseSelecionada
        {
            get => _baseSelecionada;
            set => SetProperty(ref _baseSelecionada, value);
        }

        public bool IsLoading
        {
            get => _isloading;
            set => SetProperty(ref _isloading, value);
        }

        public bool NotIdentify
        {
            get => _notidentify;
            set => SetProperty(ref _notidentify, value);
        }

        public bool FormVisible
        {
            get => _formvisible;
            set => SetProperty(ref _formvisible, value);
        }

        public string ImgLogin
        {
            get => _imgLogin;
            set => SetProperty(ref _imgLogin, value);
        }

        public bool Camera
        {
            get => _camera;
            set => SetProperty(ref _camera, value);
        }

        public int ImageIndex
        {
            get => _imageIndex;
            set => SetProperty(ref _imageIndex, value);
        }

        #endregion
    }
}

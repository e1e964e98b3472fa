/*
 * Holds the state of a paged form that builds an SMS card: header fields, integer deviation
 * counters grouped by letter, and one media attachment for each of the first two pages.
 * SetCurrentPage, NextPage and PreviousPage always call SaveFile first, which copies the shared
 * FilePath and IsAudio/IsImage/IsVideo fields into the slot for the page being left. Then they
 * change CurrentPage and recompute IsOneOrTwoPage. RecoverFile does the reverse for the new page.
 * BuildSmsCard turns the fields into string-valued SmsCard and Deviation models, and FinalPage
 * opens the confirmation page with a hash.
 */
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.Util;
using BrileRen.ViewModels;
using BrileRen.Views;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace BrileRen.ViewModels
{
    public class SendSMSCardPageViewModel : BindableBase
    {
        /// <summary>
        /// Injected by Prism; only FinalPage uses it here.
        /// </summary>
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Holds 0 until SetCurrentRiskIdCommand runs; BuildSmsCard sends 0 as null through
        /// IntToString.
        /// </summary>
        private int _currentRiskId;
        public int CurrentRiskId
        {
            get { return _currentRiskId; }
            set { SetProperty(ref _currentRiskId, value); }
        }

        /// <summary>
        /// Expected to be one of Units; it can be null, in which case GetUnitId gives null.
        /// </summary>
        private Unit _unit;
        public Unit Unit
        {
            get { return _unit; }
            set { SetProperty(ref _unit, value); }
        }
        /// <summary>
        /// These plain auto-properties raise no change notification, so values set from code are
        /// not pushed to bound controls.
        /// </summary>
        public string Place { get; set; }
        public string AreaManagement { get; set; }
        /// <summary>
        /// Set to DateTime.Now at start; BuildSmsCard uses only its Date part.
        /// </summary>
        public DateTime EventDate { get; set; }
        /// <summary>
        /// Only Hours and Minutes are sent; seconds and fractions are dropped.
        /// </summary>
        public TimeSpan EventHour { get; set; }
        public string Observator { get; set; }

        private int _numberOfPeople;
        public int NumberOfPeople
        {
            get { return _numberOfPeople; }
            set { SetProperty(ref _numberOfPeople, value); }
        }

        private int _numberOfDeviations;
        public int NumberOfDeviations
        {
            get { return _numberOfDeviations; }
            set { SetProperty(ref _numberOfDeviations, value); }
        }
        public string Status { get; set; }
        public string Observation { get; set; }
        public string Recommendation { get; set; }
        public string CorrectiveAction { get; set; }
        public DateTime CloseDate { get; set; }
        /// <summary>
        /// Each letter-number counter from A1 to G4 is copied by BuildSmsCard into the matching
        /// lowercase Deviation field as a decimal string, so an untouched counter is sent as "0".
        /// </summary>
        private int _a1;
        public int A1
        {
            get { return _a1; }
            set { SetProperty(ref _a1, value); }
        }
        private int _a2;
        public int A2
        {
            get { return _a2; }
            set { SetProperty(ref _a2, value); }
        }
        private int _a3;
        public int A3
        {
            get { return _a3; }
            set { SetProperty(ref _a3, value); }
        }
        private int _a4;
        public int A4
        {
            get { return _a4; }
            set { SetProperty(ref _a4, value); }
        }
        private int _b1;
        public int B1
        {
            get { return _b1; }
            set { SetProperty(ref _b1, value); }
        }
        private int _b2;
        public int B2
        {
            get { return _b2; }
            set { SetProperty(ref _b2, value); }
        }
        private int _b3;
        public int B3
        {
            get { return _b3; }
            set { SetProperty(ref _b3, value); }
        }
        private int _b4;
        public int B4
        {
            get { return _b4; }
            set { SetProperty(ref _b4, value); }
        }
        private int _b5;
        public int B5
        {
            get { return _b5; }
            set { SetProperty(ref _b5, value); }
        }
        private int _b6;
        public int B6
        {
            get { return _b6; }
            set { SetProperty(ref _b6, value); }
        }
        private int _b7;
        public int B7
        {
            get { return _b7; }
            set { SetProperty(ref _b7, value); }
        }
        private int _b8;
        public int B8
        {
            get { return _b8; }
            set { SetProperty(ref _b8, value); }
        }
        private int _b9;
        public int B9
        {
            get { return _b9; }
            set { SetProperty(ref _b9, value); }
        }
        private int _b10;
        public int B10
        {
            get { return _b10; }
            set { SetProperty(ref _b10, value); }
        }
        private int _c1;
        public int C1
        {
            get { return _c1; }
            set { SetProperty(ref _c1, value); }
        }
        private int _c2;
        public int C2
        {
            get { return _c2; }
            set { SetProperty(ref _c2, value); }
        }
        private int _c3;
        public int C3
        {
            get { return _c3; }
            set { SetProperty(ref _c3, value); }
        }
        private int _c4;
        public int C4
        {
            get { return _c4; }
            set { SetProperty(ref _c4, value); }
        }
        private int _c5;
        public int C5
        {
            get { return _c5; }
            set { SetProperty(ref _c5, value); }
        }
        private int _c6;
        public int C6
        {
            get { return _c6; }
            set { SetProperty(ref _c6, value); }
        }
        private int _c7;
        public int C7
        {
            get { return _c7; }
            set { SetProperty(ref _c7, value); }
        }
        private int _d1;
        public int D1
        {
            get { return _d1; }
            set { SetProperty(ref _d1, value); }
        }
        private int _d2;
        public int D2
        {
            get { return _d2; }
            set { SetProperty(ref _d2, value); }
        }
        private int _d3;
        public int D3
        {
            get { return _d3; }
            set { SetProperty(ref _d3, value); }
        }
        private int _e1;
        public int E1
        {
            get { return _e1; }
            set { SetProperty(ref _e1, value); }
        }
        private int _e2;
        public int E2
        {
            get { return _e2; }
            set { SetProperty(ref _e2, value); }
        }
        private int _e3;
        public int E3
        {
            get { return _e3; }
            set { SetProperty(ref _e3, value); }
        }
        private int _f1;
        public int F1
        {
            get { return _f1; }
            set { SetProperty(ref _f1, value); }
        }
        private int _f2;
        public int F2
        {
            get { return _f2; }
            set { SetProperty(ref _f2, value); }
        }
        private int _f3;
        public int F3
        {
            get { return _f3; }
            set { SetProperty(ref _f3, value); }
        }
        private int _g1;
        public int G1
        {
            get { return _g1; }
            set { SetProperty(ref _g1, value); }
        }
        private int _g2;
        public int G2
        {
            get { return _g2; }
            set { SetProperty(ref _g2, value); }
        }
        private int _g3;
        public int G3
        {
            get { return _g3; }
            set { SetProperty(ref _g3, value); }
        }
        private int _g4;
        public int G4
        {
            get { return _g4; }
            set { SetProperty(ref _g4, value); }
        }
        /// <summary>
        /// Unlike the other counters, this is a string and is passed to Deviation unchanged,
        /// including null.
        /// </summary>
        public string G5 { get; set; }

        /// <summary>
        /// Set by OpenDeviationCommand from its string parameter.
        /// </summary>
        private int _deviationOpen;
        public int DeviationOpen
        {
            get { return _deviationOpen; }
            set { SetProperty(ref _deviationOpen, value); }
        }

        /// <summary>
        /// NextPage and PreviousPage keep this in the range 0 to 4, but SetCurrentPage accepts any
        /// value.
        /// </summary>
        private int _currentPage;
        public int CurrentPage
        {
            get { return _currentPage; }
            set { SetProperty(ref _currentPage, value); }
        }

        /// <summary>
        /// True only when CurrentPage is 0 or 1, the pages that have attachment slots. It starts as
        /// true.
        /// </summary>
        private bool _isOneOrTwoPage;
        public bool IsOneOrTwoPage
        {
            get { return _isOneOrTwoPage; }
            set { SetProperty(ref _isOneOrTwoPage, value); }
        }

        /// <summary>
        /// Filled synchronously from ServiceWS in the constructor; stays null if that call throws.
        /// </summary>
        private List<Unit> _units;
        public List<Unit> Units
        {
            get { return _units; }
            set { SetProperty(ref _units, value); }
        }

        /// <summary>
        /// Working copy of the attachment for the current page. SaveFile and RecoverFile move it to
        /// and from the per-page slots.
        /// </summary>
        private string _filepath;
        public string FilePath
        {
            get { return _filepath; }
            set { SetProperty(ref _filepath, value); }
        }
        private bool _isaudio;
        public bool IsAudio
        {
            get { return _isaudio; }
            set { SetProperty(ref _isaudio, value); }
        }
        private bool _isvideo;
        public bool IsVideo
        {
            get { return _isvideo; }
            set { SetProperty(ref _isvideo, value); }
        }
        private bool _isimg;
        public bool IsImage
        {
            get { return _isimg; }
            set { SetProperty(ref _isimg, value); }
        }

        private bool _loading;
        public bool Loading
        {
            get { return _loading; }
            set { SetProperty(ref _loading, value); }
        }

        /// <summary>
        /// Slot for page 0, written by SaveFile and read by RecoverFile.
        /// </summary>
        public string FilePathOne { get; set; }
        public bool IsAudioOne { get; set; }
        public bool IsVideoOne { get; set; }
        public bool IsImageOne { get; set; }

        /// <summary>
        /// Slot for page 1; pages 2 to 4 have no slot.
        /// </summary>
        public string FilePathTwo { get; set; }
        public bool IsAudioTwo { get; set; }
        public bool IsVideoTwo { get; set; }
        public bool IsImageTwo { get; set; }

        public DelegateCommand<string> SetCurrentRiskIdCommand { get; set; }
        public DelegateCommand<string> OpenDeviationCommand { get; set; }
        public DelegateCommand SendSMSCardCommand { get; set; }

        /// <summary>
        /// InitializeVariables runs before the commands are created, so a failed unit load still
        /// leaves both commands assigned.
        /// </summary>
        public SendSMSCardPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            InitializeVariables();

            SetCurrentRiskIdCommand = new DelegateCommand<string>(SetCurrentRiskId);
            OpenDeviationCommand = new DelegateCommand<string>(OpenDeviation);
        }

        private void InitializeVariables()
        {
            try
            {
                // This service call is synchronous and runs on the constructing thread, so page
                // creation waits for it.
                Units = ServiceWS.GetListUnits();
            }
            catch
            {
                // Any exception lands here. The alert is not awaited, so the main page is replaced
                // right after the alert is requested, and the rest of the method still runs.
                DialogService.MostrarMensagem(AppLang.Alert, AppLang.Conexao);
                Application.Current.MainPage = new NavigatorPage();
            }
            // EventHour comes from the same DateTime value, so date and time describe one moment.
            EventDate = DateTime.Now;
            EventHour = EventDate.TimeOfDay;

            IsOneOrTwoPage = true;
        }

        private void SetCurrentRiskId(string RiskId)
        {
            // Convert.ToInt32 turns null into 0 and throws FormatException on text that is not a
            // number.
            CurrentRiskId = Convert.ToInt32(RiskId);
        }

        /// <summary>
        /// SaveFile has to run before CurrentPage changes so the working attachment goes into the
        /// slot of the page being left, not the one being entered.
        /// </summary>
        public void SetCurrentPage(int Page)
        {
            SaveFile();
            CurrentPage = Page;
            IsOneOrTwo();
        }

        public void NextPage()
        {
            SaveFile();
            // The cap is 4: from page 4 the page stays 4, but SaveFile and IsOneOrTwo still run.
            if (CurrentPage < 4)
            {
                CurrentPage += 1;
            }
            IsOneOrTwo();
        }
        public void PreviousPage()
        {
            SaveFile();
            // The floor is 0: from page 0 the page stays 0.
            if (CurrentPage > 0)
            {
                CurrentPage -= 1;
            }
            IsOneOrTwo();
        }
        public void IsOneOrTwo()
        {
            if (CurrentPage == 0 || CurrentPage == 1)
            {
                IsOneOrTwoPage = true;
            }
            else
            {
                IsOneOrTwoPage = false;
            }
        }

        /// <summary>
        /// Stores nothing when CurrentPage is 2 or higher, so attachment edits made there are not
        /// kept in any slot.
        /// </summary>
        public void SaveFile()
        {
            if (CurrentPage == 0)
            {
                FilePathOne = FilePath;
                IsAudioOne = IsAudio;
                IsImageOne = IsImage;
                IsVideoOne = IsVideo;
            }
            else if (CurrentPage == 1)
            {
                FilePathTwo = FilePath;
                IsAudioTwo = IsAudio;
                IsImageTwo = IsImage;
                IsVideoTwo = IsVideo;
            }
        }

        /// <summary>
        /// On pages without a slot, the working fields are left unchanged.
        /// </summary>
        public void RecoverFile()
        {
            if (CurrentPage == 0)
            {
                FilePath = FilePathOne;
                IsAudio = IsAudioOne;
                IsImage = IsImageOne;
                IsVideo = IsVideoOne;
            }
            else if (CurrentPage == 1)
            {
                FilePath = FilePathTwo;
                IsAudio = IsAudioTwo;
                IsImage = IsImageTwo;
                IsVideo = IsVideoTwo;
            }
        }

        /// <summary>
        /// Reads the current property values at call time. Every integer becomes its ToString form,
        /// and null strings stay null.
        /// </summary>
        public SmsCard BuildSmsCard()
        {
            Deviation dev = new Deviation()
            {
                a1 = A1.ToString(),
                a2 = A2.ToString(),
                a3 = A3.ToString(),
                a4 = A4.ToString(),
                b1 = B1.ToString(),
                b2 = B2.ToString(),
                b3 = B3.ToString(),
                b4 = B4.ToString(),
                b5 = B5.ToString(),
                b6 = B6.ToString(),
                b7 = B7.ToString(),
                b8 = B8.ToString(),
                b9 = B9.ToString(),
                b10 = B10.ToString(),
                c1 = C1.ToString(),
                c2 = C2.ToString(),
                c3 = C3.ToString(),
                c4 = C4.ToString(),
                c5 = C5.ToString(),
                c6 = C6.ToString(),
                c7 = C7.ToString(),
                d1 = D1.ToString(),
                d2 = D2.ToString(),
                d3 = D3.ToString(),
                e1 = E1.ToString(),
                e2 = E2.ToString(),
                e3 = E3.ToString(),
                f1 = F1.ToString(),
                f2 = F2.ToString(),
                f3 = F3.ToString(),
                g1 = G1.ToString(),
                g2 = G2.ToString(),
                g3 = G3.ToString(),
                g4 = G4.ToString(),
                g5 = G5
            };
            SmsCard smsCard = new SmsCard()
            {
                observation = Observation,
                recommendation = Recommendation,
                risk_analysis_id = IntToString(CurrentRiskId),
                configuration_unit_id = GetUnitId(Unit),
                place = Place,
                area_management = AreaManagement,
                event_date = EventDate.Date.ToString("dd/MM/yyyy"),
                event_hour = string.Format("{0:00}:{1:00}", EventHour.Hours, EventHour.Minutes),
                observator = Observator,
                number_of_people = NumberOfPeople.ToString(),
                number_of_deviations = NumberOfDeviations.ToString(),
                deviation = dev
            };
            return smsCard;
        }

        /// <summary>
        /// Maps 0 to null and any other value to its decimal text.
        /// </summary>
        private string IntToString(int integer)
        {
            if (integer == 0) return null;
            return integer.ToString();
        }

        public void FinalPage(string hash)
        {
            // The confirmation view model checks for "sms_create" to choose its success message
            // and reads "hash" for the protocol line.
            NavigationParameters para = new NavigationParameters()
            {
                {"sms_create",true },
                {"hash" ,hash}

            };
            // The navigation task is not awaited, so this method returns before the page is shown.
            _navigationService.NavigateAsync("SendTestimonyFinalPage", para);
        }

        /// <summary>
        /// A null unit throws NullReferenceException inside the try, and the catch turns that, or
        /// any other exception, into null.
        /// </summary>
        private string GetUnitId(Unit unit)
        {
            try
            {
                return unit.id.ToString();
            }
            catch
            {
                return null;
            }
        }

        private void OpenDeviation(string DeviationNumber)
        {
            // Parsed the same way as SetCurrentRiskId: null gives 0 and text that is not a number
            // throws.
            DeviationOpen = Convert.ToInt32(DeviationNumber);
        }
    }
}

/*
 * View model for an existing SMS card that can be viewed or, if allowed, edited across pages 0 to
 * 4. The constructor fetches the unit list and sets defaults. OnNavigatingTo then receives the
 * card and an edit flag and lets LoadSmsCard turn the card's string fields into the int and text
 * properties bound to the view. BuildSmsCard turns those properties back into an SmsCard with a
 * nested Deviation. Pages 0 and 1 each keep their own attachment: before every page change,
 * SaveFile copies the current FilePath and media flags into that page's slot, and RecoverFile
 * copies them back.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using BrileRen.Util;
using BrileRen.Lang;
using BrileRen.Services;
using BrileRen.Models;
using System.Collections.Generic;
using System;

namespace BrileRen.ViewModels
{
    public class EditSMSCardPageViewModel : BindableBase, INavigatingAware
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Server id of the card, taken from the card passed in during navigation and written back
        /// by BuildSmsCard so the built card carries the same id; it stays 0 if no card arrived.
        /// </summary>
        private int id;

        private string _observation;
        private string _recommendation;
        private int _currentRiskId;
        private Unit _unit;
        private int _unitIndex;
        private string _place;
        private string _areaManagement;
        private DateTime _eventDate;
        private TimeSpan _eventHour;
        private string _observator;
        private int _numberOfPeople;
        private int _numberOfDeviations;

        /// <summary>
        /// Deviation counters, one for each field of Deviation from a1 to g4. BuildSmsCard and
        /// LoadSmsCard map them one to one, and G5 is the only text field.
        /// </summary>
        private int _a1;
        private int _a2;
        private int _a3;
        private int _a4;
        private int _b1;
        private int _b2;
        private int _b3;
        private int _b4;
        private int _b5;
        private int _b6;
        private int _b7;
        private int _b8;
        private int _b9;
        private int _b10;
        private int _c1;
        private int _c2;
        private int _c3;
        private int _c4;
        private int _c5;
        private int _c6;
        private int _c7;
        private int _d1;
        private int _d2;
        private int _d3;
        private int _e1;
        private int _e2;
        private int _e3;
        private int _f1;
        private int _f2;
        private int _f3;
        private int _g1;
        private int _g2;
        private int _g3;
        private int _g4;
        private string _g5;

        /// <summary>
        /// Set by OpenDeviationCommand from its string argument. CurrentPage is kept between 0 and
        /// 4 by NextPage and PreviousPage.
        /// </summary>
        private int _deviationOpen;
        private int _currentPage;
        /// <summary>
        /// True while CurrentPage is 0 or 1, the two pages that have their own attachment slots.
        /// </summary>
        private bool _isOneOrTwoPage;

        private List<Unit> _units;

        /// <summary>
        /// Attachment shown on the current page. SaveFile and RecoverFile swap it with the per-page
        /// copies.
        /// </summary>
        private string _filepath;
        private bool _isaudio;
        private bool _isvideo;
        private bool _isimg;
        private bool _loading;
        private bool _editable;

        public string Observation
        {
            get => _observation;
            set => SetProperty(ref _observation, value);
        }
        public string Recommendation
        {
            get => _recommendation;
            set => SetProperty(ref _recommendation, value);
        }
        public int CurrentRiskId
        {
            get => _currentRiskId;
            set => SetProperty(ref _currentRiskId, value);
        }
        public Unit Unit
        {
            get => _unit;
            set => SetProperty(ref _unit, value);
        }
        public int UnitIndex
        {
            get => _unitIndex;
            set => SetProperty(ref _unitIndex, value);
        }
        public string Place
        {
            get => _place;
            set => SetProperty(ref _place, value);
        }
        public string AreaManagement
        {
            get => _areaManagement;
            set => SetProperty(ref _areaManagement, value);
        }
        public DateTime EventDate
        {
            get => _eventDate;
            set => SetProperty(ref _eventDate, value);
        }
        public TimeSpan EventHour
        {
            get => _eventHour;
            set => SetProperty(ref _eventHour, value);
        }
        public string Observator
        {
            get => _observator;
            set => SetProperty(ref _observator, value);
        }
        public int NumberOfPeople
        {
            get => _numberOfPeople;
            set => SetProperty(ref _numberOfPeople, value);
        }
        public int NumberOfDeviations
        {
            get => _numberOfDeviations;
            set => SetProperty(ref _numberOfDeviations, value);
        }
        /// <summary>
        /// Plain auto-properties with no change notification, so a bound view does not refresh when
        /// code sets them.
        /// </summary>
        public string Status { get; set; }
        public string CorrectiveAction { get; set; }
        public DateTime CloseDate { get; set; }

        public int A1
        {
            get => _a1;
            set => SetProperty(ref _a1, value);
        }
        public int A2
        {
            get => _a2;
            set => SetProperty(ref _a2, value);
        }
        public int A3
        {
            get => _a3;
            set => SetProperty(ref _a3, value);
        }
        public int A4
        {
            get => _a4;
            set => SetProperty(ref _a4, value);
        }
        public int B1
        {
            get => _b1;
            set => SetProperty(ref _b1, value);
        }
        public int B2
        {
            get => _b2;
            set => SetProperty(ref _b2, value);
        }
        public int B3
        {
            get => _b3;
            set => SetProperty(ref _b3, value);
        }
        public int B4
        {
            get => _b4;
            set => SetProperty(ref _b4, value);
        }
        public int B5
        {
            get => _b5;
            set => SetProperty(ref _b5, value);
        }
        public int B6
        {
            get => _b6;
            set => SetProperty(ref _b6, value);
        }
        public int B7
        {
            get => _b7;
            set => SetProperty(ref _b7, value);
        }
        public int B8
        {
            get => _b8;
            set => SetProperty(ref _b8, value);
        }
        public int B9
        {
            get => _b9;
            set => SetProperty(ref _b9, value);
        }
        public int B10
        {
            get => _b10;
            set => SetProperty(ref _b10, value);
        }
        public int C1
        {
            get => _c1;
            set => SetProperty(ref _c1, value);
        }
        public int C2
        {
            get => _c2;
            set => SetProperty(ref _c2, value);
        }
        public int C3
        {
            get => _c3;
            set => SetProperty(ref _c3, value);
        }
        public int C4
        {
            get => _c4;
            set => SetProperty(ref _c4, value);
        }
        public int C5
        {
            get => _c5;
            set => SetProperty(ref _c5, value);
        }
        public int C6
        {
            get => _c6;
            set => SetProperty(ref _c6, value);
        }
        public int C7
        {
            get => _c7;
            set => SetProperty(ref _c7, value);
        }
        public int D1
        {
            get => _d1;
            set => SetProperty(ref _d1, value);
        }
        public int D2
        {
            get => _d2;
            set => SetProperty(ref _d2, value);
        }
        public int D3
        {
            get => _d3;
            set => SetProperty(ref _d3, value);
        }
        public int E1
        {
            get => _e1;
            set => SetProperty(ref _e1, value);
        }
        public int E2
        {
            get => _e2;
            set => SetProperty(ref _e2, value);
        }
        public int E3
        {
            get => _e3;
            set => SetProperty(ref _e3, value);
        }
        public int F1
        {
            get => _f1;
            set => SetProperty(ref _f1, value);
        }
        public int F2
        {
            get => _f2;
            set => SetProperty(ref _f2, value);
        }
        public int F3
        {
            get => _f3;
            set => SetProperty(ref _f3, value);
        }
        public int G1
        {
            get => _g1;
            set => SetProperty(ref _g1, value);
        }
        public int G2
        {
            get => _g2;
            set => SetProperty(ref _g2, value);
        }
        public int G3
        {
            get => _g3;
            set => SetProperty(ref _g3, value);
        }
        public int G4
        {
            get => _g4;
            set => SetProperty(ref _g4, value);
        }
        public string G5
        {
            get => _g5;
            set => SetProperty(ref _g5, value);
        }
        public int DeviationOpen
        {
            get => _deviationOpen;
            set => SetProperty(ref _deviationOpen, value);
        }
        public int CurrentPage
        {
            get => _currentPage;
            set => SetProperty(ref _currentPage, value);
        }
        public bool IsOneOrTwoPage
        {
            get => _isOneOrTwoPage;
            set => SetProperty(ref _isOneOrTwoPage, value);
        }
        public List<Unit> Units
        {
            get => _units;
            set => SetProperty(ref _units, value);
        }
        public string FilePath
        {
            get => _filepath;
            set => SetProperty(ref _filepath, value);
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
        /// <summary>
        /// Per-page attachment slots for pages 0 ("One") and 1 ("Two"). SaveFile writes them and
        /// RecoverFile reads them.
        /// </summary>
        public string FilePathOne { get; set; }
        public bool IsAudioOne { get; set; }
        public bool IsVideoOne { get; set; }
        public bool IsImageOne { get; set; }
        public string FilePathTwo { get; set; }
        public bool IsAudioTwo { get; set; }
        public bool IsVideoTwo { get; set; }
        public bool IsImageTwo { get; set; }
        public bool Loading
        {
            get => _loading;
            set => SetProperty(ref _loading, value);
        }
        /// <summary>
        /// Comes from the "edit" navigation parameter, and SetCurrentRiskId ignores taps while it
        /// is false.
        /// </summary>
        public bool Editable
        {
            get => _editable;
            set => SetProperty(ref _editable, value);
        }

        public DelegateCommand<string> SetCurrentRiskIdCommand { get; set; }
        public DelegateCommand<string> OpenDeviationCommand { get; set; }
        public DelegateCommand SendSMSCardCommand { get; set; }

        public EditSMSCardPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            // Runs before the commands are created; if loading units fails it replaces the
            // application's main page and then goes on with the defaults.
            InitializeVariables();
            SetCurrentRiskIdCommand = new DelegateCommand<string>(SetCurrentRiskId);
            OpenDeviationCommand = new DelegateCommand<string>(OpenDeviation);
        }

        private void InitializeVariables()
        {
            try
            {
                // Synchronous web request. On any exception the user gets a connection message and
                // the root page becomes NavigatorPage, Units stays null, and LoadSmsCard checks
                // for that before its unit lookup.
                Units = ServiceWS.GetListUnits();
            }
            catch
            {
                DialogService.MostrarMensagem(AppLang.Alert, AppLang.Conexao);
                Xamarin.Forms.Application.Current.MainPage = new Views.NavigatorPage();
            }
            // Date and hour both come from the same moment, for example 14:30:12 gives EventHour
            // 14:30:12, which BuildSmsCard sends as "14:30". LoadSmsCard overwrites them only when
            // the card has values.
            EventDate = DateTime.Now;
            EventHour = EventDate.TimeOfDay;
            // Matches the default CurrentPage of 0.
            IsOneOrTwoPage = true;
        }

        /// <summary>
        /// Convert.ToInt32 turns a null argument into 0 and throws FormatException for non-numeric
        /// text. The value is applied only when Editable is true.
        /// </summary>
        private void SetCurrentRiskId(string RiskId)
        {
            if (Editable)
            {
                CurrentRiskId = Convert.ToInt32(RiskId);
            }
        }

        /// <summary>
        /// Saves the leaving page's attachment first, because SaveFile picks its slot from
        /// CurrentPage. Page is not range-checked here, unlike NextPage and PreviousPage.
        /// </summary>
        public void SetCurrentPage(int Page)
        {
            SaveFile();
            CurrentPage = Page;
            IsOneOrTwo();
        }

        /// <summary>
        /// Stops at 4: on page 4 the page stays the same, but SaveFile and IsOneOrTwo still run.
        /// </summary>
        public void NextPage()
        {
            SaveFile();
            if (CurrentPage < 4)
            {
                CurrentPage++;
            }
            IsOneOrTwo();
        }

        /// <summary>
        /// Stops at 0, the mirror of NextPage.
        /// </summary>
        public void PreviousPage()
        {
            SaveFile();
            if (CurrentPage > 0)
            {
                CurrentPage--;
            }
            IsOneOrTwo();
        }

        /// <summary>
        /// Recomputed after every page change so IsOneOrTwoPage follows CurrentPage, for example
        /// page 1 gives true and page 2 gives false.
        /// </summary>
        private void IsOneOrTwo()
        {
            if (CurrentPage == 0 || CurrentPage == 1)
            {
                IsOneOrTwoPage = true;
                return;
            }
            IsOneOrTwoPage = false;
        }

        /// <summary>
        /// Only pages 0 and 1 have slots; on pages 2 to 4 nothing is stored. It must run while
        /// CurrentPage still names the page being left, or the attachment would be filed under the
        /// new page.
        /// </summary>
        public void SaveFile()
        {
            if (CurrentPage == 0)
            {
                FilePathOne = FilePath;
                IsAudioOne = IsAudio;
                IsImageOne = IsImage;
                IsVideoOne = IsVideo;
                return;
            }
            if (CurrentPage == 1)
            {
                FilePathTwo = FilePath;
                IsAudioTwo = IsAudio;
                IsImageTwo = IsImage;
                IsVideoTwo = IsVideo;
            }
        }

        /// <summary>
        /// Reverse of SaveFile. On pages 2 to 4 the current FilePath and flags are left unchanged.
        /// </summary>
        public void RecoverFile()
        {
            if (CurrentPage == 0)
            {
                FilePath = FilePathOne;
                IsAudio = IsAudioOne;
                IsImage = IsImageOne;
                IsVideo = IsVideoOne;
                return;
            }
            if (CurrentPage == 1)
            {
                FilePath = FilePathTwo;
                IsAudio = IsAudioTwo;
                IsImage = IsImageTwo;
                IsVideo = IsVideoTwo;
            }
        }

        /// <summary>
        /// Each counter becomes its decimal string, so 3 gives "3" and 0 gives "0"; only the risk
        /// id turns 0 into null. G5 is copied as is.
        /// </summary>
        public SmsCard BuildSmsCard()
        {
            Deviation Deviation = new Deviation()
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
            // A risk id of 0 goes out as null, and so does a null Unit's id. The hour is
            // zero-padded, so 9:05 goes as "09:05". In the date pattern the "/" is replaced by the
            // current culture's date separator.
            SmsCard Card = new SmsCard()
            {
                id = id,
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
                deviation = Deviation
            };
            return Card;
        }

        /// <summary>
        /// Reverse of BuildSmsCard. It needs Card.deviation to be non-null, since every counter is
        /// read through it. StrToInt turns a null counter into 0.
        /// </summary>
        private void LoadSmsCard(SmsCard Card)
        {
            A1 = StrToInt(Card.deviation.a1);
            A2 = StrToInt(Card.deviation.a2);
            A3 = StrToInt(Card.deviation.a3);
            A4 = StrToInt(Card.deviation.a4);
            B1 = StrToInt(Card.deviation.b1);
            B2 = StrToInt(Card.deviation.b2);
            B3 = StrToInt(Card.deviation.b3);
            B4 = StrToInt(Card.deviation.b4);
            B5 = StrToInt(Card.deviation.b5);
            B6 = StrToInt(Card.deviation.b6);
            B7 = StrToInt(Card.deviation.b7);
            B8 = StrToInt(Card.deviation.b8);
            B9 = StrToInt(Card.deviation.b9);
            B10 = StrToInt(Card.deviation.b10);
            C1 = StrToInt(Card.deviation.c1);
            C2 = StrToInt(Card.deviation.c2);
            C3 = StrToInt(Card.deviation.c3);
            C4 = StrToInt(Card.deviation.c4);
            C5 = StrToInt(Card.deviation.c5);
            C6 = StrToInt(Card.deviation.c6);
            C7 = StrToInt(Card.deviation.c7);
            D1 = StrToInt(Card.deviation.d1);
            D2 = StrToInt(Card.deviation.d2);
            D3 = StrToInt(Card.deviation.d3);
            E1 = StrToInt(Card.deviation.e1);
            E2 = StrToInt(Card.deviation.e2);
            E3 = StrToInt(Card.deviation.e3);
            F1 = StrToInt(Card.deviation.f1);
            F2 = StrToInt(Card.deviation.f2);
            F3 = StrToInt(Card.deviation.f3);
            G1 = StrToInt(Card.deviation.g1);
            G2 = StrToInt(Card.deviation.g2);
            G3 = StrToInt(Card.deviation.g3);
            G4 = StrToInt(Card.deviation.g4);
            G5 = Card.deviation.g5;
            Observation = Card.observation;
            Recommendation = Card.recommendation;
            // A null risk id becomes 0, and IntToString sends 0 back as null, so a card without a
            // risk keeps none after being rebuilt.
            CurrentRiskId = StrToInt(Card.risk_analysis_id);
            // -1 means no unit is selected. It stays -1 when the card has no unit, Units could not
            // be loaded or the unit id is not in Units. The Unit property itself is not set here.
            UnitIndex = -1;
            if (Card.configuration_unit != null && Units != null)
            {
                int i = 0;
                // Linear search that takes the first unit whose id matches, with i counting
                // positions. For example, unit ids [4, 7, 9] and a card unit id of 7 give
                // UnitIndex 1.
                foreach (Unit unit in Units)
                {
                    if (unit.id == Card.configuration_unit.id)
                    {
                        UnitIndex = i;
                        break;
                    }
                    i++;
                }
            }
            Place = Card.place;
            AreaManagement = Card.area_management;
            // Parsed by Convert.ToDateTime with the current culture. A null date keeps the default
            // of the current date set in InitializeVariables.
            if (Card.event_date != null)
            {
                EventDate = Convert.ToDateTime(Card.event_date);
            }
            if (Card.event_hour != null)
            {
                // The hour text is parsed as a whole DateTime and only its time of day is kept, so
                // "09:05" gives 09:05:00.
                EventHour = Convert.ToDateTime(Card.event_hour).TimeOfDay;
            }
            Observator = Card.observator;
            NumberOfPeople = StrToInt(Card.number_of_people);
            NumberOfDeviations = StrToInt(Card.number_of_deviations);
        }

        /// <summary>
        /// Convert.ToInt32(string) returns 0 for null and throws for text that is not an integer.
        /// </summary>
        private int StrToInt(string str)
        {
            return Convert.ToInt32(str);
        }

        /// <summary>
        /// Zero means "not set" and goes out as null. Any other value is its decimal string, for
        /// example 5 gives "5" and -1 gives "-1".
        /// </summary>
        private string IntToString(int integer)
        {
            if (integer == 0)
            {
                return null;
            }
            return integer.ToString();
        }

        /// <summary>
        /// Opens the final page with an "sms_update" flag and the given hash. NavigateAsync is not
        /// awaited, so this returns before navigation finishes.
        /// </summary>
        public void FinalPage(string hash)
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("sms_update", true);
            parameters.Add("hash", hash);
            _navigationService.NavigateAsync("SendTestimonyFinalPage", parameters);
        }

        /// <summary>
        /// A null unit throws on unit.id, and the catch turns that into null, so a card with no
        /// unit selected is sent without a unit id.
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

        /// <summary>
        /// Parses the command argument, for example "3" gives DeviationOpen 3.
        /// </summary>
        private void OpenDeviation(string DeviationNumber)
        {
            DeviationOpen = Convert.ToInt32(DeviationNumber);
        }

        /// <summary>
        /// Makes OnNavigatingTo load the card only on the first navigation to this page, so coming
        /// back from another page does not overwrite edits.
        /// </summary>
        protected bool HasInitialized { get; set; }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            if (!HasInitialized)
            {
                HasInitialized = true;
                // Without an "sms_card" parameter nothing is loaded, and the defaults from
                // InitializeVariables stay, with id 0.
                if (parameters.ContainsKey("sms_card"))
                {
                    SmsCard Card = parameters.GetValue<SmsCard>("sms_card");
                    // id and Editable are set before LoadSmsCard. Units was already fetched in the
                    // constructor, so the unit index lookup can use it.
                    id = Card.id;
                    Editable = parameters.GetValue<bool>("edit");
                    LoadSmsCard(Card);
                }
            }
        }
    }
}

/*
 * Runs a multi-page form for building an SMS card, where the user can attach a photo, video or
 * audio recording to pages 0 and 1 and then submit the card. Capture handlers pass their file to
 * OpenImageFrame, OpenVideoFrame or OpenAudioFrame, which set the view model's media flags and
 * FilePath. On a page change, ClearFrames runs first, then viewModel.RecoverFile, then OpenFrames,
 * so the preview is rebuilt from the view model. Sending checks the unit and place, then either
 * posts the card directly or uploads it with files through the shared CrossFileUploader. The audio
 * recorder, player and a one-second timer share the seconds, minutes and timerRun fields.
 */
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.ViewModels;
using BrileRen.Util;
using FormsVideoLibrary;
using Newtonsoft.Json;
using Plugin.AudioRecorder;
using Plugin.FileUploader;
using Plugin.FileUploader.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen.Views {
    public partial class SendSMSCardPage : ContentPage {
        /// <summary>
        /// Taken from the BindingContext that InitializeComponent sets from the XAML, so the cast
        /// in the constructor throws if the XAML binds another type.
        /// </summary>
        SendSMSCardPageViewModel viewModel;
        private PermissionsService _permissionsService = new PermissionsService();
        private Queue<string> paths = new Queue<string>();
        /// <summary>
        /// Replaced by InitRecorder on every ClearFrames, so each cleared frame starts recording
        /// with a fresh recorder.
        /// </summary>
        AudioRecorderService recorder;
        AudioPlayer player;
        bool isTimerRunning = false;
        /// <summary>
        /// Generation counter: each PlayTimer takes the next value, and older timer callbacks
        /// compare against it to stop themselves.
        /// </summary>
        int timerRun;
        /// <summary>
        /// Shared by recording and playback, because both call PlayTimer, which resets these to
        /// zero.
        /// </summary>
        int seconds = 0;
        int minutes = 0;
        public SendSMSCardPage() {
            InitializeComponent();
            // Must come after InitializeComponent, because BindingContext is only set once the
            // XAML has loaded.
            viewModel = (SendSMSCardPageViewModel)BindingContext;

            NavigationPage.SetHasNavigationBar(this, false);
            InitializeVariables();
        }

        void InitializeVariables() {
            InitRecorder();

            //Init de player 
            player = new AudioPlayer();
            // Lets the play, stop and timer state recover when playback reaches the end.
            player.FinishedPlaying += FinishPlaying;

            #region Button Clicked de setar de CARREGAR foto, audio ou video
            // A null path shows the empty recorder controls. OpenAudioFrame returns before
            // StopRecording, so the actual recording starts later through RecordClicked.
            takeAudio.Clicked += (sender, args) => {
                OpenAudioFrame(null);
            };

            takeVideo.Clicked += async (sender, args) => {
                if(!await HasPermissions())
                    return;
                var media = CrossMedia.Current;
                var video = await media.TakeVideoAsync(new StoreVideoOptions {
                    Name = "video.mp4",
                    Directory = "DefaultVideos",
                    Quality = VideoQuality.High,
                    SaveToAlbum = true
                });
                // A null result means nothing was captured, so the current frame and FilePath stay
                // as they were.
                if(video == null)
                    return;
                // FilePath keeps video.Path for the upload, while the preview below is given
                // AlbumPath.
                viewModel.FilePath = video.Path;

                OpenVideoFrame(video.AlbumPath);
                // Only path strings are kept after this point, so disposing the MediaFile here
                // does not affect the stored paths.
                video.Dispose();
            };

            takeImage.Clicked += async (sender, args) => {
                if(!await HasPermissions())
                    return;
                var media = CrossMedia.Current;
                // With PhotoSize.MaxWidthHeight, the photo is scaled so that its larger side is at
                // most 2000 pixels and saved at JPEG quality 75.
                StoreCameraMediaOptions storeMediaOptions = new StoreCameraMediaOptions {
                    Directory = "Test",
                    SaveToAlbum = true,
                    CompressionQuality = 75,
                    CustomPhotoSize = 50,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 2000,
                    DefaultCamera = CameraDevice.Front
                };

                var image = await media.TakePhotoAsync(storeMediaOptions);
                if(image == null)
                    return;

                OpenImageFrame(image.Path);
                image.Dispose();
            };

            pickImage.Clicked += async (sender, args) => {
                if(!await HasPermissions())
                    return;
                MediaFile file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions {
                    PhotoSize = Plugin.Media.Abstractions.PhotoSize.Medium
                });

                // A null result means the picker closed without a choice, so the current
                // attachment is left as it is.
                if(file == null)
                    return;
                OpenImageFrame(file.Path);

                file.Dispose();
            };
            #endregion

            #region Buttons Clicked que pega a pagina que sera setada 
            // Pages 0 and 1 reload their stored attachment through RecoverFile and OpenFrames.
            // Pages 2 to 4 only clear the preview.
            Page0.Clicked += (sender, args) => {
                viewModel.SetCurrentPage(0);
                ClearFrames();
                viewModel.RecoverFile();
                OpenFrames();
            };
            Page1.Clicked += (sender, args) => {
                viewModel.SetCurrentPage(1);
                ClearFrames();
                viewModel.RecoverFile();
                OpenFrames();
            };
            Page2.Clicked += (sender, args) => {
                viewModel.SetCurrentPage(2);
                ClearFrames();
            };
            Page3.Clicked += (sender, args) => {
                viewModel.SetCurrentPage(3);
                ClearFrames();
            };
            Page4.Clicked += (sender, args) => {
                viewModel.SetCurrentPage(4);
                ClearFrames();
            };
            #endregion


        }

        /// <summary>
        /// Percentage runs from 0 to 100, and the ProgressBar runs from 0 to 1. For example, 40
        /// becomes 0.4. The update is marshalled to the main thread because it touches a view.
        /// </summary>
        private void Current_FileUploadProgress(object sender, Plugin.FileUploader.Abstractions.FileUploadProgress e) {
            Device.BeginInvokeOnMainThread(() => {
                progress.Progress = (e.Percentage / 100d);
            });
        }

        private void Current_FileUploadError(object sender, Plugin.FileUploader.Abstractions.FileUploadResponse e) {
            // Clears the send guard set by SendSmsCard so that the user can retry after the alert.
            viewModel.Loading = false;
            Device.BeginInvokeOnMainThread(() => {
                DialogService.MostrarMensagem(AppLang.Alert, AppLang.SmsUploadFailed);
                progress.IsVisible = false;
                progress.Progress = 0;
            });
        }

        private void Current_FileUploadCompleted(object sender, Plugin.FileUploader.Abstractions.FileUploadResponse e) {
            viewModel.Loading = false;
            Device.BeginInvokeOnMainThread(() => {
                // The upload response body is parsed as an SmsCard, and its hash_id selects the
                // final page.
                var smsCard = JsonConvert.DeserializeObject<SmsCard>(e.Message);

                viewModel.FinalPage(smsCard.hash_id);
                progress.IsVisible = false;
                progress.Progress = 0;
            });
        }
        /// <summary>
        /// Loading acts as a re-entry guard, so a second tap while a send is running does nothing.
        /// </summary>
        private async void SendSmsCard(object sender, EventArgs e) {
            if(viewModel.Loading)
                return;
            viewModel.Loading = true;

            var CardSend = viewModel.BuildSmsCard();
            // The unit is checked before the place. Either failure shows its alert and jumps to
            // page 4 through SetPage, and nothing is sent.
            if(CardSend.configuration_unit_id == null) {
                DialogService.MostrarMensagem(AppLang.Alert, AppLang.lblSelectUnit);
                SetPage(4);
            } else if(CardSend.place == null) {
                DialogService.MostrarMensagem(AppLang.Alert, AppLang.lblEnterPlace);
                SetPage(4);
            } else {
                await SendPost(CardSend);
            }
            // Runs on every branch, including after validation fails, so the guard never stays
            // set.
            viewModel.Loading = false;
        }
        private async Task SendPost(SmsCard CardSend) {

            await Task.Delay(1000);
            // Saving comes first, because FilePathOne and FilePathTwo, read just below, decide
            // between a plain post and a multipart upload.
            viewModel.SaveFile();

            if(viewModel.FilePathOne == null && viewModel.FilePathTwo == null) {

                // ProgressBar takes the 0 to 1 range, so 0.5 shows half a bar.
                progress.Progress = 0.5;
                // A null result leaves the user on the current page. The progress bar stays at
                // 0.5.
                var sentCard = await ServiceWS.SendSMSCard(CardSend);
                if(sentCard != null) {
                    viewModel.FinalPage(sentCard.hash_id);
                }
            } else {
                // Uploads to the base URL plus "/sms_cards" with the files and form fields built
                // below. The result arrives through the FileUpload handlers that OnAppearing
                // attached.
                await CrossFileUploader.Current.UploadFileAsync(ServiceWS.GetUrlBase() + "/sms_cards", GetListFiles(), "Tag 1", ServiceWS.GetHeaders(false), BuildPostCard(CardSend));
            }
        }
        /// <summary>
        /// Maps FilePathOne to observation_file and FilePathTwo to recommendation_file. For
        /// example, if only FilePathTwo is set, the array holds one item named recommendation_file.
        /// </summary>
        private FilePathItem[] GetListFiles() {
            List<FilePathItem> item = new List<FilePathItem>();
            if(viewModel.FilePathOne != null)
                item.Add(new FilePathItem("observation_file", viewModel.FilePathOne));
            if(viewModel.FilePathTwo != null)
                item.Add(new FilePathItem("recommendation_file", viewModel.FilePathTwo));

            return item.ToArray();
        }
        /// <summary>
        /// Flattens the card into form fields. Deviation answers use bracketed keys such as
        /// deviation[a1] so they arrive as one nested field. CardSend.deviation must be non-null,
        /// or building the dictionary throws.
        /// </summary>
        private Dictionary<string, string> BuildPostCard(SmsCard CardSend) {
            var formDataNew = new Dictionary<string, string> {
            { "observation",    CardSend.observation},
            { "recommendation",     CardSend.recommendation },
            { "risk_analysis_id",           CardSend.risk_analysis_id           },
            { "configuration_unit_id",           CardSend.configuration_unit_id           },
            { "place",           CardSend.place           },
            { "area_management",           CardSend.area_management           },
            { "event_date",            CardSend.event_date            },
            { "event_hour",            CardSend.event_hour            },
            { "observator",            CardSend.observator            },
            { "number_of_people",            CardSend.number_of_people            },
            { "number_of_deviations",            CardSend.number_of_deviations            },
            { "deviation[a1]",            CardSend.deviation.a1            },
            { "deviation[a2]",            CardSend.deviation.a2            },
            { "deviation[a3]",            CardSend.deviation.a3            },
            { "deviation[a4]",            CardSend.deviation.a4            },
            { "deviation[b1]",            CardSend.deviation.b1            },
            { "deviation[b2]",            CardSend.deviation.b2            },
            { "deviation[b3]",            CardSend.deviation.b3            },
            { "deviation[b4]",            CardSend.deviation.b4            },
            { "deviation[b5]",            CardSend.deviation.b5            },
            { "deviation[b6]",            CardSend.deviation.b6            },
            { "deviation[b7]",            CardSend.deviation.b7            },
            { "deviation[b8]",            CardSend.deviation.b8            },
            { "deviation[b9]",            CardSend.deviation.b9            },
            { "deviation[b10]",            CardSend.deviation.b10            },
            { "deviation[c1]",            CardSend.deviation.c1            },
            { "deviation[c2]",            CardSend.deviation.c2            },
            { "deviation[c3]",            CardSend.deviation.c3            },
            { "deviation[c4]",            CardSend.deviation.c4            },
            { "deviation[c5]",            CardSend.deviation.c5            },
            { "deviation[c6]",            CardSend.deviation.c6            },
            { "deviation[c7]",            CardSend.deviation.c7            },
            { "deviation[d1]",            CardSend.deviation.d1            },
            { "deviation[d2]",            CardSend.deviation.d2            },
            { "deviation[d3]",            CardSend.deviation.d3            },
            { "deviation[e1]",            CardSend.deviation.e1            },
            { "deviation[e2]",            CardSend.deviation.e2            },
            { "deviation[e3]",            CardSend.deviation.e3            },
            { "deviation[f1]",            CardSend.deviation.f1            },
            { "deviation[f2]",            CardSend.deviation.f2            },
            { "deviation[f3]",            CardSend.deviation.f3            },
            { "deviation[g1]",            CardSend.deviation.g1            },
            { "deviation[g2]",            CardSend.deviation.g2            },
            { "deviation[g3]",            CardSend.deviation.g3            },
            { "deviation[g4]",            CardSend.deviation.g4            },
            { "deviation[g5]",            CardSend.deviation.g5            },
            };
            return formDataNew;
        }

        /// <summary>
        /// Each capture handler returns early on false, so no camera or picker opens without
        /// permission.
        /// </summary>
        public async Task<bool> HasPermissions() {
            if(await _permissionsService.OkAsync())
                return true;

            await DisplayAlert("Permission Denied", "Can not continue, try again.", AppLang.OK);
            return false;
        }

        #region Ao mudar de pagina por os botoes ou condicoes
        /// <summary>
        /// Sets CurrentPage directly, unlike the previous and next handlers, and also calls
        /// IsOneOrTwo. ClearFrames must run before RecoverFile, because it empties FilePath.
        /// </summary>
        void SetPage(int page) {
            viewModel.CurrentPage = page;
            ClearFrames();
            viewModel.RecoverFile();
            OpenFrames();
            viewModel.IsOneOrTwo();
        }
        /// <summary>
        /// Same clear, recover and open order as SetPage, but the page move is left to the view
        /// model.
        /// </summary>
        void PreviusPage(object sender, EventArgs e) {
            viewModel.PreviousPage();
            ClearFrames();
            viewModel.RecoverFile();
            OpenFrames();

        }
        void NextPage(object sender, EventArgs e) {
            viewModel.NextPage();
            ClearFrames();
            viewModel.RecoverFile();
            OpenFrames();
        }
        #endregion

        /// <summary>
        /// Removing only resets the frame. The emptied FilePath is what drops the attachment.
        /// </summary>
        void RemoveFile(object sender, EventArgs args) {
            ClearFrames();
        }

        /// <summary>
        /// Resets all three media flags and returns the buttons to a record-ready state: play
        /// disabled, record enabled. It also empties FilePath and builds a new recorder.
        /// </summary>
        void ClearFrames() {
            TrueFalseImagem(false, false, false);
            RemoveButton.IsVisible = false;
            bntPlay.IsEnabled = false;
            bntPlay.BackgroundColor = Color.Silver;
            bntRecord.IsEnabled = true;
            bntRecord.BackgroundColor = Color.FromHex("#6f94dc");
            viewModel.FilePath = string.Empty;
            // Points the player at the now-empty path so that the previous video no longer shows.
            videoPlayer.Source = new FileVideoSource {
                File = viewModel.FilePath
            };
            InitRecorder();
            TestemunhoImage.Source = viewModel.FilePath;
        }

        #region Carregamento dos frames de imagem, video e audio
        /// <summary>
        /// Must stay paired with the subscriptions in OnAppearing. Otherwise each return to the
        /// page adds another handler, and one upload would run the completion logic several times.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CrossFileUploader.Current.FileUploadCompleted -= Current_FileUploadCompleted;
            CrossFileUploader.Current.FileUploadError -= Current_FileUploadError;
            CrossFileUploader.Current.FileUploadProgress -= Current_FileUploadProgress;
        }

        protected override async void OnAppearing() {
            base.OnAppearing();
            // The shared CrossFileUploader reports to the page on screen only.
            CrossFileUploader.Current.FileUploadCompleted += Current_FileUploadCompleted;
            CrossFileUploader.Current.FileUploadError += Current_FileUploadError;
            CrossFileUploader.Current.FileUploadProgress += Current_FileUploadProgress;
            // The preview is rebuilt from the view model's flags after a one-second wait.
            await Task.Delay(1000);
            OpenFrames();
        }
        /// <summary>
        /// Each flag is checked separately, so every flag that is set opens its frame.
        /// TrueFalseImagem normally leaves only one set.
        /// </summary>
        void OpenFrames() {
            if(viewModel.IsAudio)
                OpenAudioFrame(viewModel.FilePath);
            if(viewModel.IsVideo)
                OpenVideoFrame(viewModel.FilePath);
            if(viewModel.IsImage)
                OpenImageFrame(viewModel.FilePath);
        }
        /// <summary>
        /// The view model's flags pick which preview frame is shown. Every call sets all three
        /// flags.
        /// </summary>
        void TrueFalseImagem(bool pImage, bool pAudio, bool pVideo) {
            viewModel.IsImage = pImage;
            viewModel.IsAudio = pAudio;
            viewModel.IsVideo = pVideo;
        }

        /// <summary>
        /// Unlike the video frame, the image frame stores the shown path as FilePath, so picked and
        /// captured photos become the attachment.
        /// </summary>
        void OpenImageFrame(string filePath) {
            TrueFalseImagem(true, false, false);
            TestemunhoImage.Source = filePath;
            RemoveButton.IsVisible = true;
            viewModel.FilePath = filePath;
        }
        void OpenVideoFrame(string filePath) {
            // Not calling viewModel.FilePath here; the video handler sets FilePath from video.Path before
            // this call, while the frame plays AlbumPath.
            TrueFalseImagem(false, false, true);
            viewModel.IsVideo = true;
            videoPlayer.Source = new FileVideoSource {
                File = filePath
            };
            RemoveButton.IsVisible = true;
            videoPlayer.Play();
        }

        /// <summary>
        /// Resets the time labels. A non-null path marks a finished recording, and StopRecording
        /// sets the play and record buttons for it.
        /// </summary>
        void OpenAudioFrame(string filePath) {
            lblSeconds.Text = "00";
            lblMinutes.Text = "00";
            TrueFalseImagem(false, true, false);
            RemoveButton.IsVisible = true;
            viewModel.FilePath = filePath;

            if(filePath == null)
                return;
            StopRecording(filePath);
        }
        /// <summary>
        /// Recording stops by itself after 2 minutes in total, or after 5 seconds of silence once
        /// StopRecordingOnSilence is set, as RecordClicked does.
        /// </summary>
        void InitRecorder() {
            recorder = new AudioRecorderService {
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromMinutes(2),
                AudioSilenceTimeout = TimeSpan.FromSeconds(5),
            };
        }

        /// <summary>
        /// Restarts the mm:ss display from zero. Any earlier timer sees a changed timerRun on its
        /// next tick and ends.
        /// </summary>
        void PlayTimer() {
            seconds = 0;
            minutes = 0;
            isTimerRunning = true;
            int run = ++timerRun;

            Device.StartTimer(TimeSpan.FromSeconds(1), () => {
                // A timer that a later PlayTimer replaced stops here.
                if(run != timerRun)
                    return false;
                seconds++;
                // Pads single digits, so 7 is shown as "07".
                if(seconds.ToString().Length == 1)
                    lblSeconds.Text = "0" + seconds.ToString();
                else
                    lblSeconds.Text = seconds.ToString();

                // At 60 the seconds wrap. For example, tick 60 gives minutes 1, shown as "01", and
                // seconds "00".
                if(seconds == 60) {
                    minutes++;
                    seconds = 0;
                    if(minutes.ToString().Length == 1)
                        lblMinutes.Text = "0" + minutes.ToString();
                    else
                        lblMinutes.Text = minutes.ToString();
                    lblSeconds.Text = "00";
                }
                // StopTimer takes effect at the next tick, when this returns false.
                return isTimerRunning; //runs again, or not
            });
        }
        void StopTimer() {
            isTimerRunning = false;
        }

        /// <summary>
        /// The first await starts the recording and returns a task that completes when the
        /// recording ends, whether through Stop, silence or the 2-minute limit. Only Stop is
        /// enabled until then.
        /// </summary>
        async void RecordClicked(object sender, EventArgs e) {
            if(!recorder.IsRecording) {
                PlayTimer();
                recorder.StopRecordingOnSilence = true;
                var recordTask = await recorder.StartRecording();

                SetBtnAudio(false, true, false);

                await recordTask;
                StopRecording(recorder.FilePath);
            }
        }
        /// <summary>
        /// StopRecording(true) lets the recording task finish. If nothing is recording, only the
        /// stop and record buttons are flipped.
        /// </summary>
        async void StopClicked(object sender, EventArgs e) {
            if(recorder.IsRecording) {
                await recorder.StopRecording(true);
                StopRecording(recorder.FilePath);
            } else {
                bntStop.IsEnabled = false;
                bntRecord.IsEnabled = true;
            }
        }
        /// <summary>
        /// The timer is reused here to show elapsed playback. If Play throws, the recorder is
        /// rebuilt instead.
        /// </summary>
        void PlayClicked(object sender, EventArgs e) {
            try {
                player.Play(viewModel.FilePath);
                PlayTimer();
            } catch {
                InitRecorder();
            }
        }

        /// <summary>
        /// Does not stop the recorder itself. It ends the timer, enables play and record, disables
        /// stop and stores the recorded path.
        /// </summary>
        void StopRecording(string filePath) {
            StopTimer();
            SetBtnAudio(true, false, true);
            viewModel.FilePath = filePath;
        }

        /// <summary>
        /// Only play and stop change here. The record button keeps whatever state StopRecording
        /// gave it.
        /// </summary>
        void FinishPlaying(object sender, EventArgs e) {
            StopTimer();
            bntPlay.IsEnabled = true;

            bntPlay.BackgroundColor = Color.FromHex("#6f94dc");
            bntStop.IsEnabled = false;
        }

        /// <summary>
        /// Each flag sets both the color and IsEnabled of one button. For example, (false, true,
        /// false) while recording leaves only Stop enabled and colored, with the others Silver.
        /// </summary>
        void SetBtnAudio(bool pPlay, bool pStop, bool pRecord) {
            if(pPlay)
                bntPlay.BackgroundColor = Color.FromHex("#6f94dc");
            else
                bntPlay.BackgroundColor = Color.Silver;
            if(pStop)
                bntStop.BackgroundColor = Color.FromHex("#7cbb45");
            else
                bntStop.BackgroundColor = Color.Silver;
            if(pRecord)
                bntRecord.BackgroundColor = Color.FromHex("#6f94dc");
            else
                bntRecord.BackgroundColor = Color.Silver;

            bntRecord.IsEnabled = pRecord;
            bntPlay.IsEnabled = pPlay;
            bntStop.IsEnabled = pStop;
        }
        #endregion
    }
}

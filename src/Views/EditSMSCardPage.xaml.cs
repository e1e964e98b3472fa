/*
 * Runs a multi-page edit screen for an SMS card, where a page can hold one attached image, video
 * or audio clip. The attachment state lives in the view model, and the on-screen frames are kept
 * in step with it. Capture buttons fill a frame and set viewModel.FilePath. Page switches clear
 * the frames, let the view model recover the stored file, and reopen the matching frame. Sending
 * either posts the card through ServiceWS when no files are attached, or uploads form fields plus
 * files through the shared CrossFileUploader, whose events are hooked only while the page is
 * visible. A one-second tick timer shows elapsed time for both recording and playback.
 */
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.Util;
using BrileRen.ViewModels;
using Newtonsoft.Json;
using Plugin.AudioRecorder;
using Plugin.FileUploader;
using Plugin.FileUploader.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditSMSCardPage : ContentPage
    {
        //Global Variables
        EditSMSCardPageViewModel viewModel;
        /// <summary>
        /// Consulted by HasPermissions before any camera or gallery action.
        /// </summary>
        PermissionsService _permissionsService = new PermissionsService();
        
        /// <summary>
        /// Replaced by InitRecorder on every ClearFrames and after a failed playback, so each new
        /// recording starts from a fresh service.
        /// </summary>
        AudioRecorderService recorder;
        AudioPlayer player;
        /// <summary>
        /// isTimerRunning is what each timer tick returns to keep going, timerRun is a generation
        /// counter that retires older timers, and seconds and minutes hold the displayed elapsed
        /// time.
        /// </summary>
        bool isTimerRunning;
        int timerRun;
        int seconds;
        int minutes;

        public EditSMSCardPage()
        {
            InitializeComponent();
            // The cast reads the BindingContext only after InitializeComponent has run, and every
            // handler below relies on this field.
            viewModel = (EditSMSCardPageViewModel)BindingContext;
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeVariables();
        }

        void InitializeVariables()
        {
            //Recorder
            InitRecorder();
            player = new AudioPlayer();
            player.FinishedPlaying += FinishPlaying;

            //Buttons
            takeAudio.Clicked += (object sender, EventArgs args) => { OpenAudioFrame(null); };

            takeVideo.Clicked += async (object sender, EventArgs args) =>
            {
                if (!await HasPermissions()) return;

                var file = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
                {
                    Name = "video.mp4",
                    Directory = "DefaultVideos",
                    Quality = VideoQuality.Medium,
                    SaveToAlbum = true
                });

                if (file == null)
                    return;

                // OpenVideoFrame does not set FilePath itself, so the captured file's path is
                // stored here, while the player is given the album copy's path.
                viewModel.FilePath = file.Path;
                OpenVideoFrame(file.AlbumPath);

                // Both paths have been copied out before Dispose, so the frames no longer depend
                // on the MediaFile object.
                file.Dispose();
            };

            takeImage.Clicked += async (object sender, EventArgs args) =>
            {
                if (!await HasPermissions()) return;

                // Front camera, longest side capped at 2000 pixels, compression quality 75, with a
                // copy saved to the album.
                var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                {
                    Directory = "Test",
                    SaveToAlbum = true,
                    CompressionQuality = 75,
                    CustomPhotoSize = 50,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 2000,
                    DefaultCamera = CameraDevice.Front
                });

                if (file == null)
                    return;

                // OpenImageFrame stores the path in viewModel.FilePath as well as showing it.
                OpenImageFrame(file.Path);

                file.Dispose();
            };

            pickImage.Clicked += async (object sender, EventArgs args) =>
            {
                if (!await HasPermissions()) return;

                var file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.Medium,

                });

                if (file == null)
                    return;

                OpenImageFrame(file.Path);

                file.Dispose();
            };

            // SetCurrentPage runs first so RecoverFile reads the new page's file, and ClearFrames
            // runs before RecoverFile because it blanks FilePath and the three media flags, which
            // would otherwise wipe the recovered values; only pages 0 and 1 reload an attachment,
            // while pages 2 to 4 are left empty.
            Page0.Clicked += (object sender, EventArgs args) =>
            {
                viewModel.SetCurrentPage(0);
                ClearFrames();
                viewModel.RecoverFile();
                OpenFrames();
            };

            Page1.Clicked += (object sender, EventArgs args) =>
            {
                viewModel.SetCurrentPage(1);
                ClearFrames();
                viewModel.RecoverFile();
                OpenFrames();
            };

            Page2.Clicked += (object sender, EventArgs args) =>
            {
                viewModel.SetCurrentPage(2);
                ClearFrames();
            };
            Page3.Clicked += (object sender, EventArgs args) =>
            {
                viewModel.SetCurrentPage(3);
                ClearFrames();
            };
            Page4.Clicked += (object sender, EventArgs args) =>
            {
                viewModel.SetCurrentPage(4);
                ClearFrames();
            };
            //Uploading File Sync

        }

        void Current_FileUploadProgress(object sender, FileUploadProgress e)
        {
            // The ProgressBar is updated on the UI thread whatever thread raises the event;
            // dividing by 100.0 maps a percentage such as 42 to 0.42.
            Device.BeginInvokeOnMainThread(() =>
            {
                progress.Progress = e.Percentage / 100.0;
            });
        }

        private void Current_FileUploadError(object sender, FileUploadResponse e)
        {
            // Loading is cleared at once so another send can start, while the dialog and the
            // progress reset wait for the UI thread.
            viewModel.Loading = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                DialogService.MostrarMensagem(AppLang.Alert, AppLang.SmsUploadFailed);

                progress.IsVisible = false;
                progress.Progress = 0;
            });
        }

        private void Current_FileUploadCompleted(object sender, FileUploadResponse e)
        {
            viewModel.Loading = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                // The upload response body is parsed as an SmsCard, and its hash_id is handed to
                // FinalPage.
                SmsCard card = JsonConvert.DeserializeObject<SmsCard>(e.Message);
                viewModel.FinalPage(card.hash_id);

                progress.IsVisible = false;
                progress.Progress = 0;
            });
        }

        async void SendSmsCard(object sender, EventArgs e)
        {
            // Loading guards against a second tap starting a parallel send.
            if (viewModel.Loading)
                return;

            viewModel.Loading = true;
            await Task.Delay(1000);
            // The card is built before SaveFile, and the branch below tests FilePathOne and
            // FilePathTwo after SaveFile has run.
            SmsCard card = viewModel.BuildSmsCard();
            viewModel.SaveFile();

            if (viewModel.FilePathOne == null && viewModel.FilePathTwo == null)
            {
                // Progress is a 0 to 1 fraction, so 0.5 shows a half bar.
                progress.Progress = 0.5;

                // Only a non-null result moves on to the final page; a null result leaves the user
                // on this page.
                SmsCard resultado = await ServiceWS.EditSMSCard(card);
                if (resultado != null)
                {
                    viewModel.FinalPage(resultado.hash_id);
                }
            }
            else
            {

                // The target is the base URL plus "/sms_cards/" plus the card id, with the fields
                // from GetPostCard and the files from GetListFiles; the outcome arrives through
                // the uploader events hooked in OnAppearing, not through this await.
                await CrossFileUploader.Current.UploadFileAsync(ServiceWS.GetUrlBase() + "/sms_cards/" + card.id.ToString(),
                                                       GetListFiles(),
                                                       "Tag 1", ServiceWS.GetHeaders(true),
                                                       GetPostCard(card));
            }



            // Reached on both branches, so Loading is cleared here even though the upload events
            // also clear it.
            viewModel.Loading = false;
        }

        /// <summary>
        /// Adds only the paths that are set, as observation_file and recommendation_file;
        /// SendSmsCard calls this only when at least one of them is set.
        /// </summary>
        FilePathItem[] GetListFiles()
        {
            List<FilePathItem> files = new List<FilePathItem>();

            if (viewModel.FilePathOne != null)
            {
                files.Add(new FilePathItem("observation_file", viewModel.FilePathOne));
            }

            if (viewModel.FilePathTwo != null)
            {
                files.Add(new FilePathItem("recommendation_file", viewModel.FilePathTwo));
            }

            return files.ToArray();
        }

        /// <summary>
        /// Flattens the card into form fields, using bracketed keys such as deviation[a1] for the
        /// nested deviation values; card.deviation must be set, because every deviation entry reads
        /// from it.
        /// </summary>
        Dictionary<string, string> GetPostCard(SmsCard card)
        {
            return new Dictionary<string, string>()
            {
                { "observation", card.observation },
                { "recommendation", card.recommendation },
                { "risk_analysis_id", card.risk_analysis_id },
                { "configuration_unit_id", card.configuration_unit_id },
                { "place", card.place },
                { "area_management", card.area_management },
                { "event_date", card.event_date },
                { "event_hour", card.event_hour },
                { "observator", card.observator },
                { "number_of_people", card.number_of_people },
                { "number_of_deviations", card.number_of_deviations },
                { "deviation[a1]", card.deviation.a1 },
                { "deviation[a2]", card.deviation.a2 },
                { "deviation[a3]", card.deviation.a3 },
                { "deviation[a4]", card.deviation.a4 },
                { "deviation[b1]", card.deviation.b1 },
                { "deviation[b2]", card.deviation.b2 },
                { "deviation[b3]", card.deviation.b3 },
                { "deviation[b4]", card.deviation.b4 },
                { "deviation[b5]", card.deviation.b5 },
                { "deviation[b6]", card.deviation.b6 },
                { "deviation[b7]", card.deviation.b7 },
                { "deviation[b8]", card.deviation.b8 },
                { "deviation[b9]", card.deviation.b9 },
                { "deviation[b10]", card.deviation.b10 },
                { "deviation[c1]", card.deviation.c1 },
                { "deviation[c2]", card.deviation.c2 },
                { "deviation[c3]", card.deviation.c3 },
                { "deviation[c4]", card.deviation.c4 },
                { "deviation[c5]", card.deviation.c5 },
                { "deviation[c6]", card.deviation.c6 },
                { "deviation[c7]", card.deviation.c7 },
                { "deviation[d1]", card.deviation.d1 },
                { "deviation[d2]", card.deviation.d2 },
                { "deviation[d3]", card.deviation.d3 },
                { "deviation[e1]", card.deviation.e1 },
                { "deviation[e2]", card.deviation.e2 },
                { "deviation[e3]", card.deviation.e3 },
                { "deviation[f1]", card.deviation.f1 },
                { "deviation[f2]", card.deviation.f2 },
                { "deviation[f3]", card.deviation.f3 },
                { "deviation[g1]", card.deviation.g1 },
                { "deviation[g2]", card.deviation.g2 },
                { "deviation[g3]", card.deviation.g3 },
                { "deviation[g4]", card.deviation.g4 },
                { "deviation[g5]", card.deviation.g5 },
            };
        }

        public async Task<bool> HasPermissions()
        {
            // Returns true at once when access is granted; otherwise it shows an alert and returns
            // false, and the capture handlers stop there.
            if (await _permissionsService.OkAsync()) return true;
            await DisplayAlert("Permission Denied", "Can not continue, try again.", AppLang.OK);
            return false;
        }

        /// <summary>
        /// Uses the same clear, recover and reopen order as the page buttons, for the same reason.
        /// </summary>
        void PreviusPage(object sender, EventArgs e)
        {
            viewModel.PreviousPage();
            ClearFrames();
            viewModel.RecoverFile();
            OpenFrames();
        }

        void NextPage(object sender, EventArgs e)
        {
            viewModel.NextPage();
            ClearFrames();
            viewModel.RecoverFile();
            OpenFrames();
        }

        /// <summary>
        /// Removing an attachment is just a frame reset, which blanks viewModel.FilePath for the
        /// current page.
        /// </summary>
        void RemoveFile(object sender, EventArgs args) => ClearFrames();

        void ClearFrames()
        {
            // Clears all three media flags, so OpenFrames shows nothing until new values are set.
            TrueFalseImagem(false, false, false);

            this.RemoveButton.IsVisible = false;
            this.bntPlay.IsEnabled = false;
            this.bntPlay.BackgroundColor = Color.Silver;
            this.bntRecord.IsEnabled = true;
            this.bntRecord.BackgroundColor = Color.FromHex("#6f94dc");

            // The blank path is then fed to the video and image sources so the old media
            // disappears from both, and a new recorder replaces the one holding the previous
            // recording.
            viewModel.FilePath = string.Empty;
            videoPlayer.Source = new FormsVideoLibrary.FileVideoSource { File = viewModel.FilePath };
            InitRecorder();
            TestemunhoImage.Source = viewModel.FilePath;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaches exactly the handlers that OnAppearing attached, so an upload finishing
            // after navigation away does not touch this page.
            CrossFileUploader.Current.FileUploadCompleted -= Current_FileUploadCompleted;
            CrossFileUploader.Current.FileUploadError -= Current_FileUploadError;
            CrossFileUploader.Current.FileUploadProgress -= Current_FileUploadProgress;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The shared CrossFileUploader reports to the page on screen only.
            CrossFileUploader.Current.FileUploadCompleted += Current_FileUploadCompleted;
            CrossFileUploader.Current.FileUploadError += Current_FileUploadError;
            CrossFileUploader.Current.FileUploadProgress += Current_FileUploadProgress;
            await Task.Delay(1000);
            // Reopens whatever frame the view model's flags describe after the one-second delay.
            OpenFrames();
        }

        /// <summary>
        /// The flags are checked in the order audio, video, image, and each Open call resets the
        /// other flags. For example, if both IsAudio and IsVideo are true, OpenAudioFrame sets
        /// IsVideo to false, so the first true flag wins.
        /// </summary>
        void OpenFrames()
        {
            if (viewModel.IsAudio)
            {
                OpenAudioFrame(viewModel.FilePath);
            }

            if (viewModel.IsVideo)
            {
                OpenVideoFrame(viewModel.FilePath);
            }

            if (viewModel.IsImage)
            {
                OpenImageFrame(viewModel.FilePath);
            }
        }

        //Frames
        void TrueFalseImagem(bool pImage, bool pAudio, bool pVideo)
        {
            viewModel.IsImage = pImage;
            viewModel.IsAudio = pAudio;
            viewModel.IsVideo = pVideo;
        }

        void OpenImageFrame(string filePath)
        {
            TrueFalseImagem(true, false, false);
            TestemunhoImage.Source = filePath;
            RemoveButton.IsVisible = true;
            viewModel.FilePath = filePath;
        }

        void OpenVideoFrame(string filePath)
        {
            TrueFalseImagem(false, false, true);

            // Repeats the flag set by the line above.
            viewModel.IsVideo = true;
            videoPlayer.Source = new FormsVideoLibrary.FileVideoSource { File = filePath };
            RemoveButton.IsVisible = true;
            // Starts playback as soon as the frame opens.
            videoPlayer.Play();
        }

        void OpenAudioFrame(string filePath)
        {
            // The labels are reset to 00 whether or not a clip is being reopened.
            lblSeconds.Text = "00";
            lblMinutes.Text = "00";

            TrueFalseImagem(false, true, false);
            RemoveButton.IsVisible = true;
            viewModel.FilePath = filePath;
            // With a path, the clip is treated as a finished recording: StopRecording enables Play
            // and Record, disables Stop and stores the path.
            if (filePath != null)
                StopRecording(filePath);
        }

        void InitRecorder()
        {
            // Recording stops by itself after two minutes in total or after five seconds of
            // silence.
            recorder = new AudioRecorderService
            {
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromMinutes(2),
                AudioSilenceTimeout = TimeSpan.FromSeconds(5),
            }; 
        }

        //Recorder
        void PlayTimer()
        {
            // Each call restarts the count at 00:00 and takes a new generation number.
            seconds = 0;
            minutes = 0;
            isTimerRunning = true;
            int run = ++timerRun;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // A timer that a later PlayTimer replaced stops here.
                if (run != timerRun) { return false; }
                seconds++;

                // Pads a single digit with a leading zero, so 7 shows as "07".
                if (seconds.ToString().Length == 1) { lblSeconds.Text = "0" + seconds.ToString(); }
                else { lblSeconds.Text = seconds.ToString(); }

                // At the tick where seconds reaches 60, minutes goes up and the seconds label
                // returns to "00". For example, after 59 comes "01" minutes and "00" seconds.
                if (seconds == 60)
                {
                    minutes++;
                    seconds = 0;

                    if (minutes.ToString().Length == 1) { lblMinutes.Text = "0" + minutes.ToString(); }
                    else { lblMinutes.Text = minutes.ToString(); }

                    lblSeconds.Text = "00";
                }
                // Returning false ends Device.StartTimer, so StopTimer takes effect on the next
                // tick, up to a second later.
                return isTimerRunning;
            });
        }

        void StopTimer()
        {
            isTimerRunning = false;
        }

        async void RecordClicked(object sender, EventArgs e)
        {
            if (!recorder.IsRecording)
            {
                PlayTimer();
                recorder.StopRecordingOnSilence = true;
                // The first await only starts recording; the returned task completes when
                // recording ends, whether by Stop, silence or timeout, and only then is the file
                // path taken.
                var recordTask = await recorder.StartRecording();
                SetBtnAudio(false, true, false);
                await recordTask;
                StopRecording(recorder.FilePath);
            }
        }

        async void StopClicked(object sender, EventArgs e)
        {
            if (recorder.IsRecording)
            {
                // Stopping here also completes the task awaited in RecordClicked, which then runs
                // StopRecording with the same path.
                await recorder.StopRecording();
                StopRecording(recorder.FilePath);
            }
            else { bntStop.IsEnabled = false; bntRecord.IsEnabled = true; }
        }

        void PlayClicked(object sender, EventArgs e)
        {
            try
            {
                // The timer starts only if Play does not throw; on failure a fresh recorder
                // replaces the current one instead.
                player.Play(viewModel.FilePath);
                PlayTimer();
            }
            catch
            {
                InitRecorder();
            }
        }

        /// <summary>
        /// Ends the elapsed-time display, enables Play and Record, disables Stop, and keeps the
        /// clip path as the page's file.
        /// </summary>
        void StopRecording(string filePath)
        {
            StopTimer();
            SetBtnAudio(true, false, true);
            viewModel.FilePath = filePath;
        }

        /// <summary>
        /// Raised by the player when playback ends; it stops the timer and re-enables Play.
        /// </summary>
        void FinishPlaying(object sender, EventArgs e)
        {
            StopTimer();
            this.bntPlay.IsEnabled = true;
            this.bntPlay.BackgroundColor = Color.FromHex("#6f94dc");
            this.bntStop.IsEnabled = false;
        }

        //ButtonsRecorder
        void SetBtnAudio(bool pPlay, bool pStop, bool pRecord)
        {
            if (pPlay)
            {
                this.bntPlay.BackgroundColor = Color.FromHex("#6f94dc");
            }
            else
            {
                this.bntPlay.BackgroundColor = Color.Silver;
            }

            if (pStop)
            {
                this.bntStop.BackgroundColor = Color.FromHex("#7cbb45");
            }
            else
            {
                this.bntStop.BackgroundColor = Color.Silver;
            }

            if (pRecord)
            {
                this.bntRecord.BackgroundColor = Color.FromHex("#6f94dc");
            }
            else
            {
                this.bntRecord.BackgroundColor = Color.Silver;
            }
            this.bntRecord.IsEnabled = pRecord;
            this.bntPlay.IsEnabled = pPlay;
            this.bntStop.IsEnabled = pStop;
        }
    }
}

/*
 * Lets the user attach one testimony file (a photo, a video or a recorded audio clip) and upload
 * it with the form's text fields through the shared CrossFileUploader. Each capture path stores
 * its result in filePath, and the most recent capture is the one sent. FormValidation asks for
 * confirmation, then ShippingPreparation and SendTestimony start the upload. The uploader's
 * completion, error and progress events, subscribed while the page is shown, clear isBusy, update
 * the progress bar and move the view model on. Recording and playback share one elapsed-time
 * counter, which PlayTimer restarts and StopTimer ends.
 */
using BrileRen.Lang;
using BrileRen.ViewModels;
using Newtonsoft.Json;
using Prism.Navigation;
using System;
using Xamarin.Forms;
using Plugin.AudioRecorder;
using Plugin.FileUploader;
using Plugin.Media;
using System.Collections.Generic;
using System.IO;
using Plugin.Media.Abstractions;
using Plugin.FileUploader.Abstractions;
using BrileRen.Services;
using BrileRen.Util;
using System.Threading.Tasks;
using FormsVideoLibrary;

namespace BrileRen.Views
{
    public partial class SendTestimonyPage : ContentPage
    {
        AudioRecorderService recorder;
        AudioPlayer player;
        readonly PermissionsService _permissionsService = new PermissionsService();
        /// <summary>
        /// Set when an upload starts and cleared by the uploader's completion or error event, so
        /// only one upload runs at a time.
        /// </summary>
        bool isBusy = false;

        bool isTimerRunning;
        /// <summary>
        /// Generation counter for PlayTimer: each call takes a new value, so a timer started
        /// earlier can recognise that it has been replaced.
        /// </summary>
        int timerRun;
        int seconds;
        int minutes;

        /// <summary>
        /// Last capture wins: the video, photo and recording paths all overwrite this, and
        /// FormValidation rejects an empty value.
        /// </summary>
        Queue<string> paths = new Queue<string>();
        private string filePath = string.Empty;

        SendTestimonyPageViewModel viewModel;
        public SendTestimonyPage()
        {
            InitializeComponent();
            // The view model is taken from the BindingContext set up by InitializeComponent, so
            // this cast must come after that call.
            viewModel = (SendTestimonyPageViewModel)BindingContext;

            InitRecorder();
            NavigationPage.SetHasNavigationBar(this, false);
            player = new AudioPlayer();
            player.FinishedPlaying += FinishPlaying;

            takeAudio.Clicked += (sender, args) =>
            {
                FrameVideo.IsVisible = false;
                FrameImage.IsVisible = false;
                FrameRecordAudio.IsVisible = true;
            };

            takeVideo.Clicked += async (sender, args) =>
            {
                if (!await HasPermissions()) return;
                var videoOptions = new StoreVideoOptions()
                {
                    Name = "video.mp4",
                    Directory = "DefaultVideos",
                    SaveToAlbum = true,
                    Quality = VideoQuality.High
                };

                var video = await CrossMedia.Current.TakeVideoAsync(videoOptions);
                // A null result means the capture was cancelled, and the frames and filePath are
                // left as they were.
                if (video == null) return;
                FrameVideo.IsVisible = true;
                FrameImage.IsVisible = false;
                FrameRecordAudio.IsVisible = false;
                // Path is what gets uploaded, while AlbumPath is what the player shows; both are
                // read before the media file object is disposed.
                filePath = video.Path;
                videoPlayer.Source = new FileVideoSource
                {
                    File = video.AlbumPath
                };
                videoPlayer.Play();
                video.Dispose();
            };

            takeImage.Clicked += async (sender, args) =>
            {
                if (!await HasPermissions()) return;
                var image = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Test",
                    SaveToAlbum = true,
                    CompressionQuality = 75,
                    CustomPhotoSize = 50,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 2000,
                    DefaultCamera = CameraDevice.Front
                });
                if (image == null) return;
                FrameImage.IsVisible = true;
                FrameRecordAudio.IsVisible = false;
                FrameVideo.IsVisible = false;
                filePath = image.Path;
                image.Dispose();

                // Replaces the recorder with a new one that has the same timeout settings.
                if (recorder != null)
                    InitRecorder();


                TestemunhoImage.Source = filePath;
            };

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The shared CrossFileUploader reports to the page on screen only.
            CrossFileUploader.Current.FileUploadCompleted += Current_FileUploadCompleted;
            CrossFileUploader.Current.FileUploadError += Current_FileUploadError;
            CrossFileUploader.Current.FileUploadProgress += Current_FileUploadProgress;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            CrossFileUploader.Current.FileUploadCompleted -= Current_FileUploadCompleted;
            CrossFileUploader.Current.FileUploadError -= Current_FileUploadError;
            CrossFileUploader.Current.FileUploadProgress -= Current_FileUploadProgress;
        }

        private void Current_FileUploadProgress(object sender, FileUploadProgress e)
        {
            // Progress and dialog updates are marshalled to the main thread because they change UI
            // controls.
            Device.BeginInvokeOnMainThread(() =>
            {
                progress.Progress = e.Percentage / 100;
            });
        }

        /// <summary>
        /// isBusy is cleared at once, outside the main-thread block, so a new upload can be started
        /// even while the failure message is still queued.
        /// </summary>
        private void Current_FileUploadError(object sender, FileUploadResponse e)
        {
            isBusy = false;

            Device.BeginInvokeOnMainThread(() =>
            {
                DialogService.MostrarMensagem(AppLang.TitleRelprev, AppLang.lblRelprevUploadFailed);

                this.progress.IsVisible = false;
                this.progress.Progress = 0;
            });
        }

        private void Current_FileUploadCompleted(object sender, FileUploadResponse e)
        {
            isBusy = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                viewModel.FinalPage();
                this.progress.IsVisible = false;
                this.progress.Progress = 0;
            });
        }

        /// <summary>
        /// On refusal the user is alerted and false is returned, so the callers stop before opening
        /// the camera.
        /// </summary>
        public async Task<bool> HasPermissions()
        {
            if (await _permissionsService.OkAsync())
                return true;

            await DisplayAlert("Permission Denied", "Can not continue, try again.", AppLang.OK);
            return false;

        }

        private async void FormValidation(object sender, EventArgs args)
        {
            // The button stays disabled while the confirmation dialog is open. It is re-enabled as
            // soon as the upload has been dispatched, because SendTestimony is not awaited, so
            // isBusy is what blocks a second upload.
            Upload.IsEnabled = false;

            if (await DialogService.MostrarAlertaAsync(AppLang.lblWarning, AppLang.lblRelprevNotice))
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    await DisplayAlert(AppLang.TitleRelprev, AppLang.lblWithoutMedia, AppLang.OK);
                }
                else
                {
                    this.ShippingPreparation();
                }

                Upload.IsEnabled = true;
            }
            else
            {
                DialogService.MsgLong(AppLang.MsgNoConditions);
                Upload.IsEnabled = true;
            }
        }

        private void ShippingPreparation()
        {
            if (isBusy)
                return;

            isBusy = true;

            progress.IsVisible = true;
            // The upload is identified only when a user is logged in and has not chosen to stay
            // anonymous. For example, a logged-in user with NotIdentify set sends an unidentified
            // upload.
            SendTestimony(LoginService.UserIsLoggedIn() && !viewModel.NotIdentify, filePath);
        }

        private async void SendTestimony(bool identify, string file)
        {
            // Sends the file as the multipart field "file", with the description, subtitle and
            // name entries as extra form fields. The outcome arrives through the uploader events
            // and not through this call.
            await CrossFileUploader.Current.UploadFileAsync(ServiceWS.GetUrlBase() + "/configuration/testimonies.json",
                new FilePathItem("file", file), ServiceWS.GetHeaders(identify),
                new Dictionary<string, string>
                {
                    { "description", Description.Text },
                    { "subtitle", Subtitle.Text },
                    { "name", Name.Text }
                });
        }

        private void InitRecorder()
        {
            // Recording ends by itself after 2 minutes in total, or after 5 seconds of silence
            // once RecordClicked enables StopRecordingOnSilence.
            recorder = new AudioRecorderService
            {
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromMinutes(2.0),
                AudioSilenceTimeout = TimeSpan.FromSeconds(5.0)
            };
        }

        private void PlayTimer()
        {
            // Only the counters are reset here; the labels keep their old text until the first
            // tick rewrites the seconds.
            seconds = 0;
            minutes = 0;
            isTimerRunning = true;
            int run = ++timerRun;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // A timer that a later PlayTimer replaced stops here.
                if (run != timerRun)
                {
                    return false;
                }
                seconds++;

                // Pads single digits to two characters. Tracing the ticks: 9 seconds shows "09",
                // 10 shows "10", and on tick 60 the minutes become "01" and the seconds label is
                // overwritten to "00".
                if (seconds.ToString().Length == 1)
                {
                    lblSeconds.Text = "0" + seconds.ToString();
                }
                else
                {
                    lblSeconds.Text = seconds.ToString();
                }


                if (seconds == 60)
                {
                    minutes++;
                    seconds = 0;
                    if (minutes.ToString().Length == 1)
                    {
                        lblMinutes.Text = "0" + minutes.ToString();
                    }
                    else
                    {
                        lblMinutes.Text = minutes.ToString();
                    }
                    lblSeconds.Text = "00";
                }
                // Keeps the timer going until StopTimer clears isTimerRunning.
                return isTimerRunning;

            });
        }

        private void StopTimer()
        {
            isTimerRunning = false;
        }

        private async void RecordClicked(object sender, EventArgs e)
        {
            if (!recorder.IsRecording)
            {
                PlayTimer();
                recorder.StopRecordingOnSilence = true;
                // StartRecording yields an inner task, awaited below, that completes when
                // recording ends by timeout, silence or StopClicked. The buttons are switched to
                // the recording state in between.
                var audioRecordTask = await recorder.StartRecording();
                bntRecord.IsEnabled = false;
                bntRecord.BackgroundColor = Color.Silver;
                bntPlay.IsEnabled = false;
                bntPlay.BackgroundColor = Color.Silver;
                bntStop.IsEnabled = true;
                bntStop.BackgroundColor = Color.FromHex("#7cbb45");
                await audioRecordTask;
                // Resets the buttons and saves the recorder's file path whichever way the
                // recording ended.
                StopRecording();
            }
        }

        private async void StopClicked(object sender, EventArgs e)
        {
            if (recorder.IsRecording)
            {
                await recorder.StopRecording(true);
                StopRecording();
            }
            else
            {
                bntStop.IsEnabled = false;
            }
        }

        private void PlayClicked(object sender, EventArgs e)
        {
            try
            {
                // The recorder's file path is what gets played; StopRecording runs first so the
                // shared timer and buttons are reset before playback starts.
                string audioFile = recorder.GetAudioFilePath();
                if (filePath != null)
                {
                    StopRecording();
                    player.Play(audioFile);
                    PlayTimer();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void StopRecording()
        {
            StopTimer();

            bntRecord.IsEnabled = true;
            bntPlay.IsEnabled = true;
            bntStop.IsEnabled = false;
            bntRecord.IsEnabled = false;
            bntPlay.BackgroundColor = Color.FromHex("#7cbb45");
            bntRecord.BackgroundColor = Color.Silver;
            bntStop.BackgroundColor = Color.Silver;
            // Makes the recorded audio the file that FormValidation will upload.
            filePath = recorder.FilePath;
        }

        /// <summary>
        /// Raised by the player when playback ends: it stops the shared timer and restores the play
        /// button so the clip can be replayed.
        /// </summary>
        private void FinishPlaying(object sender, EventArgs e)
        {
            StopTimer();
            bntPlay.IsEnabled = true;
            bntPlay.BackgroundColor = Color.FromHex("#6f94dc");
            bntStop.IsEnabled = false;
        }
    }
}

/*
 * The page records a short audio clip and uploads the files listed in the view model's Paths as a
 * multipart request carrying a subject and a name, to an identified or an anonymous endpoint.
 * AudioRecorderService does the recording and AudioPlayer plays it back, while a one-second timer
 * shows the elapsed time as mm:ss. StopRecording leaves the new clip as the only entry in Paths.
 * The page listens to the shared CrossFileUploader's events only while it is on screen. The
 * completion handler parses the server reply, stores its hash_id and hands it to the view model.
 */
using System;
using System.Collections.Generic;
using BrileRen.Database;
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.Util;
using BrileRen.ViewModels;
using Newtonsoft.Json;
using Plugin.AudioRecorder;
using Plugin.FileUploader;
using Plugin.FileUploader.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendRpSimplifiedPage : ContentPage
    {
        private SendRpSimplifiedPageViewModel viewModel;
        /// <summary>
        /// Set by ShippingPreparation and cleared only by the upload completed or error handlers,
        /// so a second upload cannot start while one is pending.
        /// </summary>
        private bool isBusy;
        private PermissionsService _permissionsService = new PermissionsService();

        private AudioRecorderService recorder;
        private AudioPlayer player;
        private bool isTimerRunning;
        /// <summary>
        /// Generation counter: each PlayTimer call increments it, and any older timer callback sees
        /// a different value and ends itself.
        /// </summary>
        private int timerRun;
        private int seconds;
        private int minutes;
        private Queue<string> paths = new Queue<string>();

        public SendRpSimplifiedPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // The XAML supplies the BindingContext, and this cast throws if it is not a
            // SendRpSimplifiedPageViewModel.
            viewModel = (SendRpSimplifiedPageViewModel)BindingContext;

            player = new AudioPlayer();
            player.FinishedPlaying += FinishPlaying;
            // The recorder must exist before RecordClicked reads recorder.IsRecording.
            InitRecorder();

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
            // Each += in OnAppearing adds another handler, so removing them here keeps repeated
            // appearances from running every handler several times.
            CrossFileUploader.Current.FileUploadCompleted -= Current_FileUploadCompleted;
            CrossFileUploader.Current.FileUploadError -= Current_FileUploadError;
            CrossFileUploader.Current.FileUploadProgress -= Current_FileUploadProgress;
        }

        private void Current_FileUploadProgress(object sender, FileUploadProgress e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // ProgressBar.Progress expects a fraction from 0 to 1, hence the division by 100.
                progress.Progress = e.Percentage/ 100;               
            });
        }

        private void Current_FileUploadError(object sender, FileUploadResponse e)
        {
            // Clearing the flag before the dialog lets the user retry at once.
            isBusy = false;
            Device.BeginInvokeOnMainThread(() =>
            {

                DialogService.MostrarMensagem(AppLang.TitleRelprev, AppLang.lblRelprevUploadFailed);
                progress.IsVisible = false;
                progress.Progress = 0;
            });
        }

        private void Current_FileUploadCompleted(object sender, FileUploadResponse e)
        {
            isBusy = false;
            Device.BeginInvokeOnMainThread(() =>
            {
                // The reply body in e.Message is read as a Relprev, and its hash_id is saved
                // before FinalPage receives the object.
                Relprev relprev = JsonConvert.DeserializeObject<Relprev>(e.Message);
                new ConfigDataAccess().GravarHash_Id(relprev.hash_id);
                viewModel.FinalPage(relprev);
                progress.IsVisible = false;
                progress.Progress = 0;
            });
        }

        /// <summary>
        /// Resets the media flags and buttons so a new recording can be made, and replaces the
        /// recorder with a fresh instance.
        /// </summary>
        void RemoveFile(object sender, EventArgs args)
        {
            viewModel.IsImage = false;
            viewModel.IsAudio = false;
            viewModel.IsVideo = false;
            bntPlay.IsEnabled = false;
            bntPlay.BackgroundColor = Color.Silver;
            bntRecord.IsEnabled = true;
            bntRecord.BackgroundColor = Color.FromHex("#6f94dc");
            viewModel.FilePath = string.Empty;

            InitRecorder();

            TestemunhoImage.Source = viewModel.FilePath;

        }

        private async void FormValidation(object sender, EventArgs args)
        {
            // Disabled while the dialogs are open so repeated taps cannot start overlapping
            // validations, and re-enabled on every branch below.
            Upload.IsEnabled = false;
            if (await DialogService.MostrarAlertaAsync(AppLang.lblWarning, AppLang.lblRelprevNotice))
            {
                // The media check looks at FilePath, while the upload sends the entries in Paths.
                if (string.IsNullOrEmpty(viewModel.FilePath))
                {
                    await DisplayAlert(AppLang.TitleRelprev, AppLang.lblWithoutMedia, "Ok");
                }
                else
                {
                    await ShippingPreparation();
                }

                Upload.IsEnabled = true;
            }
            else
            {
                DialogService.MsgLong(AppLang.MsgNoConditions);
                Upload.IsEnabled = true;
            }
        }

        private async System.Threading.Tasks.Task ShippingPreparation()
        {
            // A tap during a pending upload is ignored. isBusy is not cleared here, because the
            // uploader's events clear it.
            if (isBusy)
            {
                return;
            }

            isBusy = true;

            progress.IsVisible = true;

            // The report is identified only when a user is logged in and has not asked to stay
            // anonymous. For example, a logged-in user with NotIdentify set gets false, which
            // selects the anonymous URL and headers.
            await SendRelprev(LoginService.UserIsLoggedIn() && !viewModel.NotIdentify);                
        }

        private async System.Threading.Tasks.Task SendRelprev(bool identify)
        {
            // One identify flag chooses both the endpoint and the headers, so the URL and the
            // credentials always match.
            await CrossFileUploader.Current.UploadFileAsync(
                                            GetURL(identify),
                                            GetFilePathItems(),
                                            "Tag 1",
                                            ServiceWS.GetHeaders(identify),
                                            new Dictionary<string, string>
                                            {
                                                ["subject"] = Subject.Text,
                                                ["name"] = Name.Text
                                            });
        }

        /// <summary>
        /// Each path becomes a form field named by its position, for example "files[0]" and then
        /// "files[1]", in the order of Paths. An empty Paths gives an empty array.
        /// </summary>
        private FilePathItem[] GetFilePathItems()
        {
            var FilePathItems = new List<FilePathItem>();
        
            int cont = 0;

            foreach (var path in viewModel.Paths)
            {
                FilePathItems.Add(new FilePathItem("files[" + cont + "]", path));
                cont++;
            }             

            return FilePathItems.ToArray();
        }

        private string GetURL(bool identify)
        {
            if (identify)
            {
                return ServiceWS.GetUrlBase() + "/relprevs/simplified.json";
            }
            else
            {
                return ServiceWS.GetUrlBase() + "/relprevs/simplified_anonymous.json";
            }
        }

        /// <summary>
        /// The recorder stops itself after two minutes in total, or after five seconds of silence
        /// once RecordClicked enables StopRecordingOnSilence.
        /// </summary>
        private void InitRecorder()
        {
            recorder = new AudioRecorderService
            {
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromMinutes(2),
                AudioSilenceTimeout = TimeSpan.FromSeconds(5)
            };
        }

        /// <summary>
        /// Resets the counters and starts a tick that updates the labels each second until
        /// StopTimer runs or a newer PlayTimer call replaces this one.
        /// </summary>
        private void PlayTimer()
        {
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

                // Pads one-digit values, so 7 shows as "07" and 12 shows as "12".
                if (seconds.ToString().Length == 1)
                {
                    lblSeconds.Text = "0" + seconds.ToString();
                }
                else
                {
                    lblSeconds.Text = seconds.ToString();
                }


                // On the sixtieth tick the minute rolls over. After "59", the display reads
                // "01:00" instead of "60".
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

                // Returning false ends Device.StartTimer, so StopTimer takes effect on the next
                // tick.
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
                // The awaited call gives back a task that completes when the recording ends,
                // whether through the stop button, silence or the timeout.
                var audioRecordTask = await recorder.StartRecording();
                bntRecord.IsEnabled = false;
                bntRecord.BackgroundColor = Color.Silver;
                bntPlay.IsEnabled = false;
                bntPlay.BackgroundColor = Color.Silver;
                bntStop.IsEnabled = true;
                bntStop.BackgroundColor = Color.FromHex("#7cbb45");

                await audioRecordTask;

                // This also runs after StopClicked has already called StopRecording with the same
                // path. Because StopRecording clears Paths before adding, Paths still ends with
                // one entry.
                StopRecording(recorder.FilePath);
            }
        }

        private async void StopClicked(object sender, EventArgs e)
        {
            if (recorder.IsRecording)
            {
                await recorder.StopRecording(true);
                StopRecording(recorder.FilePath);
            }
            else
            {
                // Nothing is being recorded, so the button is simply disabled.
                bntStop.IsEnabled = false;
            }
        }

        private void PlayClicked(object sender, EventArgs e)
        {
            try
            {
                // Plays the current FilePath. FinishPlaying stops the timer started next.
                player.Play(viewModel.FilePath);
                PlayTimer();
            }
            catch
            {
                // If playback throws, the recorder is replaced with a new instance.
                InitRecorder();
            }
        }

        private void StopRecording(string filePath)
        {
            // Clearing Paths first makes the just-recorded file the only one uploaded.
            viewModel.Paths.Clear();

            StopTimer();
            bntRecord.IsEnabled = true;
            bntPlay.IsEnabled = true;
            bntStop.IsEnabled = false;
            // This overrides the line above, so recording stays disabled until RemoveFile
            // re-enables it.
            bntRecord.IsEnabled = false;
            bntPlay.BackgroundColor = Color.FromHex("#7cbb45");
            bntRecord.BackgroundColor = Color.Silver;
            bntStop.BackgroundColor = Color.Silver;

            viewModel.FilePath = filePath;
            viewModel.Paths.Add(filePath);
        }

        /// <summary>
        /// Raised by the player when playback ends. It stops the timer and makes Play available
        /// again.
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

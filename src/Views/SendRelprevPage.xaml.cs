/*
 * Runs a report form with text fields, pickers and one kind of attachment at a time: a recorded
 * audio clip, one video, or one or more images. The attachment paths collect in Paths, while the
 * view model's IsImage, IsAudio and IsVideo flags and its FilePath record which kind is on screen;
 * choosing another kind clears the list. On send, FormValidation checks the fields and asks for
 * confirmations. ShippingPreparation then either posts without a file when FilePath is empty, or
 * starts a multipart upload through the shared CrossFileUploader. That uploader reports back
 * through events, which release isBusy and hand the returned report to the view model.
 */
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.Util;
using BrileRen.ViewModels;
using FormsVideoLibrary;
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

namespace BrileRen.Views
{
    public partial class SendRelprevPage : ContentPage
    {
        SendRelprevPageViewModel viewModel;
        /// <summary>
        /// Attachment files in send order, each uploaded as files[index]; an audio or video leaves
        /// exactly one entry, images may add several.
        /// </summary>
        List<string> Paths = new List<string>();

        bool HasInitialized;
        /// <summary>
        /// Remembers whether the last image came from the camera, so AddImage repeats the same
        /// source.
        /// </summary>
        bool Camera;
        /// <summary>
        /// Position in Paths of the image shown in TestemunhoImage.
        /// </summary>
        int ImageIndex;
        /// <summary>
        /// Set while a send is in flight so a second tap of send does nothing; cleared by the
        /// upload events or after a send without a file.
        /// </summary>
        bool isBusy;
        PermissionsService _permissionsService = new PermissionsService();
        AudioRecorderService recorder;
        AudioPlayer player;
        bool isTimerRunning;
        /// <summary>
        /// Generation counter for PlayTimer; only the timer started with the current value keeps
        /// ticking.
        /// </summary>
        int timerRun;
        int seconds;
        int minutes;
        public SendRelprevPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // The view model is taken from the BindingContext already present after
            // InitializeComponent, so the cast must match the page's markup.
            viewModel = (SendRelprevPageViewModel)BindingContext;
            InitRecorder();
            player = new AudioPlayer();
            player.FinishedPlaying += FinishPlaying;
            // Not awaited; the scroll to the top of the form runs on its own.
            ScrollToFeedback();
            takeAudio.Clicked += (sender, args) =>
            {
                // Null means no clip yet, so the audio frame opens empty with its counters at
                // 00:00.
                OpenAudioFrame(null);
            };

            takeVideo.Clicked += async (sender, args) =>
            {
                if (await HasPermissions() == false)
                {
                    return;
                }
                var mediaStorageOptions = new StoreVideoOptions()
                {
                    Name = "video.mp4",
                    Directory = "DefaultVideos",
                    Quality = VideoQuality.High,
                    SaveToAlbum = true,
                };
                var file = await CrossMedia.Current.TakeVideoAsync(mediaStorageOptions);
                if (file == null)
                {
                    return;
                }
                // A new video replaces whatever attachments were gathered before.
                Paths.Clear();
                viewModel.FilePath = file.Path;
                // The player is given the album copy, while the upload list gets file.Path.
                OpenVideoFrame(file.AlbumPath);
                Paths.Add(file.Path);
                file.Dispose();
            };

            takeImage.Clicked += async (sender, args) =>
            {
                await GImage();
            };

            pickImage.Clicked += async (sender, args) =>
            {
                await GGaleria();
            };


        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaching here matters because CrossFileUploader is shared, and a page left
            // subscribed would react to uploads started elsewhere.
            CrossFileUploader.Current.FileUploadCompleted -= Current_FileUploadCompleted;
            CrossFileUploader.Current.FileUploadError -= Current_FileUploadError;
            CrossFileUploader.Current.FileUploadProgress -= Current_FileUploadProgress;
        }

        protected async override void OnAppearing()
        {
            // The shared CrossFileUploader reports to the page on screen only.
            CrossFileUploader.Current.FileUploadCompleted += Current_FileUploadCompleted;
            CrossFileUploader.Current.FileUploadError += Current_FileUploadError;
            CrossFileUploader.Current.FileUploadProgress += Current_FileUploadProgress;
            // Subscriptions above run on every appearance, but restoring the attachment frame and
            // loading the view model run only the first time.
            if (HasInitialized)
            {
                return;
            }
            base.OnAppearing();

            Fantasma.Focus();
            Subject.Focus();
            await Task.Delay(10);
            // Reopens whichever attachment frame the view model flags say was active, using the
            // stored FilePath.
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

            await viewModel.InitializeVariablesAsync();

            HasInitialized = true;
        }

        private void Current_FileUploadProgress(object sender, FileUploadProgress e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // ProgressBar.Progress expects a fraction from 0 to 1, so the percentage is
                // divided by 100.
                progress.Progress = (e.Percentage / 100);
            });
        }

        private void Current_FileUploadError(object sender, FileUploadResponse e)
        {
            // Releasing isBusy lets the user press send again after the failure message.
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
                // The upload response body is the created report as JSON; its hash_id is passed to
                // the database layer before the view model moves to the final page.
                Relprev relprev = JsonConvert.DeserializeObject<Relprev>(e.Message);
                BrileRen.Database.ConfigDataAccess db = new Database.ConfigDataAccess();
                db.GravarHash_Id(relprev.hash_id);
                viewModel.FinalPage(relprev);
                progress.IsVisible = false;
                progress.Progress = 0;
            });
        }

        #region Imagens
        async Task GImage()
        {
            if (await HasPermissions() == false)
            {
                return;
            }
            var mediaStorageOptions = new StoreCameraMediaOptions()
            {
                Directory = "Test",
                SaveToAlbum = true,
                CompressionQuality = 75,
                CustomPhotoSize = 50,
                PhotoSize = PhotoSize.MaxWidthHeight,
                MaxWidthHeight = 2000,
                DefaultCamera = CameraDevice.Front
            };
            var file = await CrossMedia.Current.TakePhotoAsync(mediaStorageOptions);
            if (file == null)
            {
                return;
            }
            // An image replaces a recorded audio or a video, as they replace images.
            if (!viewModel.IsImage)
            {
                Paths.Clear();
            }
            OpenImageFrame(file.Path);
            Paths.Add(file.Path);
            // The newest image becomes the current one; with two images already, the third gets
            // index 2.
            ImageIndex = Paths.Count() - 1;
            Camera = true;
            file.Dispose();
        }

        async Task GGaleria()
        {
            if (await HasPermissions() == false)
            {
                return;
            }

            var pickMediaOptions = new PickMediaOptions() { PhotoSize = PhotoSize.Medium };
            var file = await CrossMedia.Current.PickPhotoAsync(pickMediaOptions);

            if (file == null)
            {
                return;
            }
            // An image replaces a recorded audio or a video, as they replace images.
            if (!viewModel.IsImage)
            {
                Paths.Clear();
            }
            OpenImageFrame(file.Path);
            Paths.Add(file.Path);
            ImageIndex = Paths.Count() - 1;
            Camera = false;
            file.Dispose();
        }

        async void AddImage(object sender, EventArgs args)
        {
            if (Camera)
            {
                await GImage();
            }
            else
            {
                await GGaleria();
            }
        }

        void NextImage(object sender, EventArgs args)
        {
            // Stops at the last image: with 3 paths and index 2 nothing changes.
            if (ImageIndex < Paths.Count() - 1)
            {
                ImageIndex++;
                var path = Paths.ElementAt(ImageIndex);
                OpenImageFrame(path);
            }
        }

        void PreviousImage(object sender, EventArgs args)
        {
            // Stops at the first image; from index 1 it moves to 0 and shows that file.
            if (ImageIndex > 0)
            {
                ImageIndex--;
                var path = Paths.ElementAt(ImageIndex);
                OpenImageFrame(path);
            }
        }

        void RemoveImage(object sender, EventArgs args)
        {
            // Removing the only image falls back to RemoveFile, which resets the whole attachment
            // state.
            if (Paths.Count() == 1)
            {
                RemoveFile(null, null);
                return;
            }
            this.Paths.RemoveAt(ImageIndex);
            // After a removal the view jumps to the last image: deleting index 0 of 3 leaves 2
            // paths and shows index 1.
            ImageIndex = Paths.Count() - 1;
            var path = Paths.ElementAt(ImageIndex);
            OpenImageFrame(path);
        }
        #endregion

        public Task ScrollToFeedback()
        {
            return ScroolRelprev.ScrollToAsync(StacklAyoutInicio, ScrollToPosition.Start, false);
        }

        public async Task<bool> HasPermissions()
        {
            // Asks PermissionsService; on refusal an alert explains why nothing happens and the
            // caller stops.
            if (await _permissionsService.OkAsync())
            {
                return true;
            };
            await DisplayAlert("Permission Denied", "Can not continue, try again.", AppLang.OK);
            return false;
        }

        void RemoveFile(object sender, EventArgs args)
        {
            TrueFalseImagem(false, false, false);
            RemoveButton.IsVisible = false;
            bntPlay.IsEnabled = false;
            bntPlay.BackgroundColor = Color.Silver;
            bntRecord.IsEnabled = true;
            bntRecord.BackgroundColor = Color.FromHex("#6f94dc");
            // An empty FilePath is what later makes ShippingPreparation send without a file.
            viewModel.FilePath = String.Empty;
            Paths.Clear();
            videoPlayer.Source = new FileVideoSource { File = viewModel.FilePath };
            // A new recorder instance replaces the old one, so a removed clip leaves nothing
            // behind in it.
            InitRecorder();
            TestemunhoImage.Source = viewModel.FilePath;
        }

        async void FormValidation(object sender, EventArgs args)
        {
            // Subject, place, report and an aircraft are required; personnel, name, base and
            // contractor may stay empty.
            if (Subject.Text == null || Place.Text == null || Report.Text == null || viewModel.AircraftSelecionado == null)
            {
                await DisplayAlert(AppLang.TitleRelprev, AppLang.lblFieldEmpty, "Ok");
                return;
            }

            // Choosing the contractor named "Outro" makes the free-text contractor field required.
            if (viewModel.ContractorSelecionado != null && viewModel.ContractorSelecionado.name == "Outro" && OtherContractor.Text == null)
            {
                await DisplayAlert(AppLang.TitleRelprev, AppLang.lblOtherContractorEmpty, "Ok");
                return;
            }

            // When the event date is today, the user must confirm the date and time shown, since
            // they may still hold the defaults.
            if (viewModel.DataSelecionada.Date == DateTime.Now.Date)
            {
                if (!await DialogService.MostrarAlertaYesNotAsync(AppLang.lblWarning, viewModel.DataSelecionada.Date.ToShortDateString() + " " + viewModel.Horaselecionada.ToString(@"hh\:mm") + " " + AppLang.ConfirmDate))
                    return;
            }
            // The report is sent only if the user accepts the notice; otherwise a long message
            // explains that it cannot go on.
            if (await DialogService.MostrarAlertaAsync(AppLang.TitleRelprev, AppLang.lblRelprevNotice))
            {
                await ShippingPreparation();
            }
            else
            {
                DialogService.MsgLong(AppLang.MsgNoConditions);
            }
        }

        async Task ShippingPreparation()
        {
            // The report goes under the user's identity only when someone is logged in and the
            // anonymous option is off.
            bool identity = LoginService.UserIsLoggedIn() && viewModel.NotIdentify == false;

            if (isBusy)
            {
                return;
            }
            isBusy = true;
            progress.IsVisible = true;
            // With no FilePath the report goes as a plain request; any entries left in Paths are
            // then not sent.
            if (String.IsNullOrEmpty(viewModel.FilePath))
            {
                await SendRelprevWithoutFile(identity);
                return;
            }
            // The upload returns once it has started; completion or failure comes later through
            // the subscribed events, which reset isBusy.
            await CrossFileUploader.Current.UploadFileAsync(GetURL(identity), GetFilePathItems(), "Tag 1", ServiceWS.GetHeaders(identity), GetPostRelprev());
        }

        FilePathItem[] GetFilePathItems()
        {
            var items = new List<FilePathItem>();
            var index = 0;
            foreach (var item in Paths)
            {
                // Field names count from zero in list order, for example files[0] and files[1] for
                // two images.
                items.Add(new FilePathItem("files[" + index + "]", item));
                index++;
            }
            return items.ToArray();
        }

        async Task SendRelprevWithoutFile(bool identify)
        {
            // Shows the bar half full, as there is no progress reporting for this request.
            progress.Progress = 0.5;
            var post = BuildPostRelprev();
            var relprev = await ServiceWS.SendRelprev(GetURL(identify), post, identify);
            // A null result leaves the user on the form, with the bar hidden and send enabled
            // again.
            if (relprev != null)
            {
                viewModel.FinalPage(relprev);
            }
            isBusy = false;
            progress.IsVisible = false;
        }

        string GetURL(bool identify)
        {
            // Identified reports and anonymous ones go to different endpoints under the same base
            // URL.
            if (identify)
            {
                return ServiceWS.GetUrlBase() + "/relprevs.json";
            }
            return ServiceWS.GetUrlBase() + "/relprevs/create_anonymous.json";
        }

        Dictionary<string, string> GetPostRelprev()
        {
            // Flattens the same data BuildPostRelprev produces into form fields for the multipart
            // upload; ids of unselected pickers stay null.
            var relprev = BuildPostRelprev();
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {   
                { "subject", relprev.subject },
                { "place", relprev.place },
                { "event_date", relprev.event_date },
                { "event_time", relprev.event_time },
                { "personnel_involved", relprev.personnel_involved },
                { "report", relprev.report },
                { "name", relprev.name },
                { "configuration_aircraft_id", relprev.configuration_aircraft_id },
                { "configuration_base_id", relprev.configuration_base_id },
                { "configuration_contractor_id", relprev.configuration_contractor_id },
                { "other_contractor", relprev.other_contractor }
            };
            return parameters;
        }

        PostRelprev BuildPostRelprev()
        {
            return new PostRelprev
            {
                subject = Subject.Text,
                place = Place.Text,
                event_date = EventDate.Date.ToString("dd/MM/yyyy"),
                event_time = EventTime.Time.ToString(),
                personnel_involved = PersonnelInvolved.Text,
                report = Report.Text,
                name = Name.Text,
                configuration_aircraft_id = GetAircraftId(viewModel.AircraftSelecionado),
                configuration_base_id = GetBaseId(viewModel.BaseSelecionada),
                configuration_contractor_id = GetContractorId(viewModel.ContractorSelecionado),
                other_contractor = OtherContractor.Text
            };
        }

        string GetAircraftId(Aircrafts aircraft)
        {
            try
            {
                // With no aircraft selected, reading id throws, and the catch turns that into a
                // null id.
                return aircraft.id.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        string GetBaseId(Bases baseSelecionada)
        {
            try
            {
                return baseSelecionada.id.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        string GetContractorId(Contractor contractor)
        {
            try
            {
                return contractor.id.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sets the three mode flags together, so at most one attachment kind is active; all false
        /// means none.
        /// </summary>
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
            // The shared remove button stays hidden for images, which have their own removal
            // through RemoveImage.
            RemoveButton.IsVisible = false;
            // FilePath follows the shown image, so any image in the list marks the report as
            // having a file.
            viewModel.FilePath = filePath;
        }

        void OpenVideoFrame(string filePath)
        {
            TrueFalseImagem(false, false, true);
            viewModel.IsVideo = true;
            // Video mode does not touch FilePath; callers set it before opening the frame.
            videoPlayer.Source = new FileVideoSource { File = filePath };
            RemoveButton.IsVisible = true;
            videoPlayer.Play();
        }

        void OpenAudioFrame(string filePath)
        {
            lblSeconds.Text = "00";
            lblMinutes.Text = "00";
            TrueFalseImagem(false, true, false);
            RemoveButton.IsVisible = true;
            // Opening with null clears FilePath, so until a clip is recorded the report would send
            // without a file.
            viewModel.FilePath = filePath;
            if (filePath == null)
            {
                return;
            }
            // A known clip is treated as a finished recording: it becomes the only path and
            // playback is enabled.
            StopRecording(filePath);
        }

        private void InitRecorder()
        {
            // A recording stops on its own after two minutes, or after five seconds of silence
            // when StopRecordingOnSilence is set.
            recorder = new AudioRecorderService
            {
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromMinutes(2),
                AudioSilenceTimeout = TimeSpan.FromSeconds(5)
            };
        }

        private void PlayTimer()
        {
            seconds = 0;
            minutes = 0;
            isTimerRunning = true;
            // Each call takes a new generation number, so a timer left from an earlier recording
            // or playback ends on its next tick.
            int run = ++timerRun;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // A timer that a later PlayTimer replaced stops here.
                if (run != timerRun)
                {
                    return false;
                }
                seconds++;
                // Pads one-digit values to two characters: 7 seconds shows as 07.
                if (seconds.ToString().Length == 1)
                {
                    lblSeconds.Text = "0" + seconds.ToString();
                }
                else
                {
                    lblSeconds.Text = seconds.ToString();
                }

                // On the tick that reaches 60, minutes go up and seconds return to 00 in the same
                // step, so 0:59 becomes 01:00.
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
                // Returning false ends the timer, which happens on the first tick after StopTimer.
                return isTimerRunning;
            });
        }

        private void StopTimer()
        {
            isTimerRunning = false;
        }

        async void RecordClicked(object sender, EventArgs e)
        {
            if (!recorder.IsRecording)
            {
                PlayTimer();
                recorder.StopRecordingOnSilence = true;
                // The first await only starts recording and yields a task that completes when
                // recording ends by silence, timeout or the stop button.
                var recordTask = await recorder.StartRecording();
                SetBtnAudio(false, true, false);
                await recordTask;
                // Whatever ended the recording, the recorder's file becomes the single attachment.
                StopRecording(recorder.FilePath);
            }
        }

        async void StopClicked(object sender, EventArgs e)
        {
            if (recorder.IsRecording)
            {
                await recorder.StopRecording(true);
                StopRecording(recorder.FilePath);
            }
            else
            {
                // When nothing is being recorded, stop just restores the record button.
                bntStop.IsEnabled = false;
                bntRecord.IsEnabled = true;
            }
        }

        void PlayClicked(object sender, EventArgs e)
        {
            try
            {
                // Plays the current attachment and counts playback time on the same labels used
                // while recording.
                player.Play(viewModel.FilePath);
                PlayTimer();
            }
            catch
            {
                // On any playback error the recorder is recreated rather than the error being
                // shown.
                InitRecorder();
            }
        }

        void StopRecording(string filePath)
        {
            StopTimer();
            // After recording, play and record are enabled and stop is disabled.
            SetBtnAudio(true, false, true);
            viewModel.FilePath = filePath;
            Paths.Clear();
            Paths.Add(filePath);
        }

        /// <summary>
        /// Raised by the player when a clip ends; it halts the counter and makes play available
        /// again.
        /// </summary>
        void FinishPlaying(object sender, EventArgs e)
        {
            StopTimer();
            bntPlay.IsEnabled = true;
            bntPlay.BackgroundColor = Color.FromHex("#6f94dc");
            bntStop.IsEnabled = false;
        }

        /// <summary>
        /// Each button is enabled according to its flag; disabled ones turn silver, and enabled
        /// ones get their active colour.
        /// </summary>
        void SetBtnAudio(bool pPlay, bool pStop, bool pRecord)
        {
            if (pPlay)
            {
                bntPlay.BackgroundColor = Color.FromHex("#6f94dc");
            }
            else
            {
                bntPlay.BackgroundColor = Color.Silver;
            }
            if (pStop)
            {
                bntStop.BackgroundColor = Color.FromHex("#7cbb45");
            }
            else
            {
                bntStop.BackgroundColor = Color.Silver;
            }
            if (pRecord)
            {
                bntRecord.BackgroundColor = Color.FromHex("#6f94dc");
            }
            else
            {
                bntRecord.BackgroundColor = Color.Silver;
            }
            bntRecord.IsEnabled = pRecord;
            bntPlay.IsEnabled = pPlay;
            bntStop.IsEnabled = pStop;
        }
    }
}

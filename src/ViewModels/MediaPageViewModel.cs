/*
 * Shows one media item received through navigation. The item is either a Testimony under
 * "testimony" or an Attachments object under "attachment". On the first navigation, OnNavigatingTo
 * picks the URL, the page title and the audio, video and image flags, plus the text-visibility
 * flags the view binds to. PlayCommand downloads the current Url to a fixed local file and plays
 * it with AudioPlayer. The constructor also builds an AudioRecorderService with time limits.
 */
using System;
using System.IO;
using System.Net;
using BrileRen.Lang;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using BrileRen.Models;
using Plugin.AudioRecorder;

namespace BrileRen.ViewModels
{
    public class MediaPageViewModel : BindableBase, INavigatingAware
    {
        INavigationService _navigationService { get; }

        private string _url;
        public string Url
        {
            get => _url;
            set => SetProperty(ref _url, value);
        }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private Testimony _testimony;
        public Testimony Testimony
        {
            get => _testimony;
            set => SetProperty(ref _testimony, value);
        }

        private Attachments _attachment;
        public Attachments Attachment
        {
            get => _attachment;
            set => SetProperty(ref _attachment, value);
        }

        private bool _isVSubtitle;

        public bool IsVSubtitle
        {
            get => _isVSubtitle;
            set => SetProperty(ref _isVSubtitle, value);
        }

        private bool _isVDescription;

        public bool IsVDescription
        {
            get => _isVDescription;
            set => SetProperty(ref _isVDescription, value);
        }

        private bool _isVName;

        public bool IsVName
        {
            get => _isVName;
            set => SetProperty(ref _isVName, value);
        }

        private bool _isvideo;

        public bool IsVideo
        {
            get => _isvideo;
            set => SetProperty(ref _isvideo, value);
        }

        private bool _isaudio;

        public bool IsAudio
        {
            get => _isaudio;
            set => SetProperty(ref _isaudio, value);
        }

        private bool _isimg;

        public bool IsImg
        {
            get => _isimg;
            set => SetProperty(ref _isimg, value);
        }


        private bool _istestimony;

        public bool IsTestimony
        {
            get => _istestimony;
            set => SetProperty(ref _istestimony, value);
        }

        public DelegateCommand btnVoltarCommand { get; }
        public DelegateCommand PlayCommand { get; }
        public DelegateCommand StopCommand { get; }
        /// <summary>
        /// This is a single fixed path in the documents folder, so each Play call overwrites the
        /// same file.
        /// </summary>
        string fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "audioapex.wav");

        protected bool HasInitialized { get; set; }

        public MediaPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;
            btnVoltarCommand = new DelegateCommand(Voltar);
            PlayCommand = new DelegateCommand(Play);
            StopCommand = new DelegateCommand(Stop);

            // The recorder stops on its own after 15 seconds in total, or after 2 seconds of
            // silence.
            recorder = new AudioRecorderService
            {
                StopRecordingAfterTimeout = true,
                TotalAudioTimeout = TimeSpan.FromSeconds(15),
                AudioSilenceTimeout = TimeSpan.FromSeconds(2)
            };
            player = new AudioPlayer();
        }

        AudioRecorderService recorder;
        AudioPlayer player;
        private void Voltar()
        {
            _navigationService.GoBackAsync();
        }

        private void Play()
        {
            try
            {
                using WebClient client = new WebClient();
                // WebClient.DownloadFile blocks the calling thread until the whole file is
                // written, and only then does playback start.
                client.DownloadFile(Url, fileName);
                if (fileName != null)
                {
                    player.Play(fileName);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void Stop()
        {
            
        }

        public void OnNavigatingTo(NavigationParameters parameters)
        {
            // Later navigations to this same instance, such as returning from another page, keep
            // the first item instead of reapplying parameters.
            if (HasInitialized)
                return;

            HasInitialized = true;

            if (parameters.ContainsKey("testimony"))
            {
                Testimony = parameters.GetValue<Testimony>("testimony");
                // A published testimony plays its edited video URL and any other plays the
                // original. In both cases the URL comes from the video objects, whatever the type
                // flags say.
                if (Testimony.publish)
                {
                    Url = Testimony.video_edited.url;
                }
                else
                {
                    Url = Testimony.video_original.url;
                }

                // These tests compare against string.Empty only, so a null field counts as
                // present. For example, a null name gives IsVName true.
                IsVSubtitle = Testimony.subtitle != string.Empty;
                IsVName = Testimony.name != string.Empty;
                IsVDescription = Testimony.description != string.Empty;
                IsAudio = Testimony.audio_type;
                IsVideo = Testimony.video_type;
                IsImg = Testimony.image_type;
                IsTestimony = true;
                Title = AppLang.lblSearchElogios;
            }

            // Both keys are checked on their own. If both are present, the attachment branch runs
            // last and overrides Url, the type flags, IsTestimony and Title.
            if (parameters.ContainsKey("attachment"))
            {
                Attachment = parameters.GetValue<Attachments>("attachment");
                Url = Attachment.url;
                IsAudio = Attachment.audio_type;
                IsVideo = Attachment.video_type;
                IsImg = Attachment.image_type;
                IsTestimony = false;
                Title = AppLang.lblAttachment;
            }

            
        }
    }
}

/*
 * Drives the simplified report page, which captures media as testimony. On the first navigation it
 * reads a "tipo" parameter. It then either flags audio or, after a permission check, launches
 * camera photo, gallery pick or video capture through CrossMedia. Captured paths accumulate in
 * Paths, and ImageIndex points at the one on screen. OpenImageFrame and OpenVideoFrame switch the
 * IsImage, IsVideo and IsAudio flags and set the preview source. The add, next, previous and
 * remove commands move through or edit Paths. Cancelling a capture with nothing attached, or
 * removing the only item, leaves the page. A toggle is copied into EnabledUpload, and FinalPage
 * forwards a Relprev to SendTestimonyFinalPage.
 */
using BrileRen.Database;
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.Util;
using FormsVideoLibrary;
using Plugin.AudioRecorder;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace BrileRen.ViewModels
{
    public class SendRpSimplifiedPageViewModel : BindableBase, INavigatingAware
    {
        private INavigationService _navigationService;
        private bool _togledIsToggled;
        private VideoSource _videoSourceFile;
        private UsuarioLogado _user;
        private string _username;
        private string _password;
        private string _filepath;
        private string _subtitle;
        private string _name;
        private bool _isaudio;
        private bool _isvideo;
        private bool _isimg;
        private bool _isloading;
        private bool _acceptterms;
        private bool _formvisible;
        private string _testemunhoImageSource;
        private bool _removeButtonVisible;
        private bool _enabledUpload;
        private string _imgLogin;
        private bool _notidentify;
        private Relprev _relprev;
        /// <summary>
        /// Holds local file paths of the captured media in capture order. Add, RemoveAt and Clear
        /// change the list in place and raise no PropertyChanged; only assigning a new list
        /// notifies bindings.
        /// </summary>
        private List<string> _paths;
        /// <summary>
        /// Records the source of the last capture, true for camera and false for gallery, so
        /// AddImage uses the same source again.
        /// </summary>
        private bool _camera;
        private int _imageIndex;

        /// <summary>
        /// Holds the "tipo" navigation parameter that chose the capture mode.
        /// </summary>
        public string tipo;

        public DelegateCommand GoBackCommand { get; set; }
        public DelegateCommand FullRelprevCommand { get; set; }
        public DelegateCommand CancelarCommand { get; set; }
        public DelegateCommand OpenFormCommand { get; set; }
        public DelegateCommand ToggledCommand { get; set; }
        public DelegateCommand LoginLogoutCommand { get; set; }
        public DelegateCommand AddImageCommand { get; set; }
        public DelegateCommand NextImageCommand { get; set; }
        public DelegateCommand PreviousImageCommand { get; set; }
        public DelegateCommand RemoveImageCommand { get; set; }

        private readonly PermissionsService _permissionsService = new PermissionsService();

        public SendRpSimplifiedPageViewModel(INavigationService navigationService)
        {
            _navigationService = navigationService;

            GoBackCommand = new DelegateCommand(GoBack);
            CancelarCommand = new DelegateCommand(GoBack);
            ToggledCommand = new DelegateCommand(Toggled);
            LoginLogoutCommand = new DelegateCommand(LoginLogout);
            AddImageCommand = new DelegateCommand(AddImage);
            NextImageCommand = new DelegateCommand(NextImage);
            PreviousImageCommand = new DelegateCommand(PreviousImage);
            RemoveImageCommand = new DelegateCommand(RemoveImage);


            // Paths must exist before any capture method runs, because they call Clear, Count and
            // Add on it without null checks. AcceptTerms starts true while EnabledUpload stays
            // false until the toggle command fires.
            ConfigDataAccess configData = new ConfigDataAccess();
            User = configData.GetUsuario();
            AcceptTerms = true;
            IsAudio = false;
            RemoveButtonVisible = false;
            EnabledUpload = false;
            TogledIsToggled = false;
            Paths = new List<string>();
        }

        /// <summary>
        /// Set on the first OnNavigatingTo so that navigating back to this page does not launch the
        /// capture again.
        /// </summary>
        protected bool HasInitialized
        {
            get; set;
        }

        #region Public Properties
        public bool TogledIsToggled
        {
            get => _togledIsToggled;
            set => SetProperty(ref _togledIsToggled, value);
        }

        public VideoSource VideoSourceFile
        {
            get => _videoSourceFile;
            set => SetProperty(ref _videoSourceFile, value);
        }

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

        public bool IsLoading
        {
            get => _isloading;
            set => SetProperty(ref _isloading, value);
        }

        public bool AcceptTerms
        {
            get => _acceptterms;
            set => SetProperty(ref _acceptterms, value);
        }

        public bool FormVisible
        {
            get => _formvisible;
            set => SetProperty(ref _formvisible, value);
        }

        public string TestemunhoImageSource
        {
            get => _testemunhoImageSource;
            set => SetProperty(ref _testemunhoImageSource, value);
        }

        public bool RemoveButtonVisible
        {
            get => _removeButtonVisible;
            set => SetProperty(ref _removeButtonVisible, value);
        }

        public bool EnabledUpload
        {
            get => _enabledUpload;
            set => SetProperty(ref _enabledUpload, value);
        }

        public string ImgLogin
        {
            get => _imgLogin;
            set => SetProperty(ref _imgLogin, value);
        }

        public bool NotIdentify
        {
            get => _notidentify;
            set => SetProperty(ref _notidentify, value);
        }

        public Relprev Relprev
        {
            get => _relprev;
            set => SetProperty(ref _relprev, value);
        }

        public List<string> Paths
        {
            get => _paths;
            set => SetProperty(ref _paths, value);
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

        #region Command Methods

        // Relprev
        private async void LoginLogout()
        {
            // Same session check as the full form: both credentials null means no login. ImgLogin
            // keeps the value set in OnNavigatingTo after a logout here.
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
                }
            }
        }

        private void Toggled()
        {
            // EnabledUpload follows the toggle only when ToggledCommand runs; setting
            // TogledIsToggled directly does not change it.
            EnabledUpload = TogledIsToggled;
        }

        private async void GoBack()
        {
            bool confirmacao = await DialogService.MostrarAlertaAsync(AppLang.lblWarning, AppLang.lblGoBackNotice);
            if (confirmacao == true)
            {
                await _navigationService.GoBackAsync();
            }
        }

        public void FinalPage(Relprev relprev)
        {
            NavigationParameters parameters = new NavigationParameters();
            parameters.Add("relprev", relprev);
            // Not awaited, so the method returns before navigation finishes. The Relprev goes
            // under the key "relprev".
            _navigationService.NavigateAsync("SendTestimonyFinalPage", parameters);

        }

        //Testemunho
        private async Task Gvideo()
        {
            // A video replaces any earlier attachments, so afterwards Paths holds only the video's
            // path. The clear happens even if permission is then denied.
            Paths.Clear();
            if (!await HasPermissions())
            {
                return;
            }
            var mediaFile = await CrossMedia.Current.TakeVideoAsync(new StoreVideoOptions
            {
                Name = "video.mp4",
                Directory = "DefaultVideos",
                Quality = VideoQuality.High,
                SaveToAlbum = true
            });
            // A cancelled recording always leaves the page, since Paths was just emptied.
            if (mediaFile == null)
            {
                await _navigationService.GoBackAsync();
                return;
            }
            FilePath = mediaFile.Path;
            // The preview plays AlbumPath, while FilePath and Paths keep mediaFile.Path.
            OpenVideoFrame(mediaFile.AlbumPath);
            Paths.Add(mediaFile.Path);
            // Only the path strings are kept, so disposing the MediaFile here is done once they
            // have been read.
            mediaFile.Dispose();
        }

        private async Task GGaleria()
        {
            // Set before the permission check, so IsImage stays true even when permission is
            // denied.
            IsImage = true;
            if (!await HasPermissions())
            {
                return;
            }
            var mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Medium
            });
            if (mediaFile == null)
            {
                // A cancel leaves the page only when nothing is attached yet.
                if (Paths.Count() == 0)
                    await _navigationService.GoBackAsync();
                return;
            }
            OpenImageFrame(mediaFile.Path);
            Paths.Add(mediaFile.Path);
            // ImageIndex moves to the newest item. With images already at indexes 0 and 1, a third
            // pick makes the count 3 and ImageIndex 2, so NextImage does nothing until
            // PreviousImage is used.
            ImageIndex = Paths.Count() - 1;
            mediaFile.Dispose();
        }

        private async Task GImage()
        {
            if (!await HasPermissions())
            {
                return;
            }
            // Takes a photo with the front camera, limits its larger side to 2000 pixels and saves
            // it to the album as well.
            var mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
            {
                Directory = "Test",
                SaveToAlbum = true,
                CompressionQuality = 75,
                CustomPhotoSize = 50,
                PhotoSize = PhotoSize.MaxWidthHeight,
                MaxWidthHeight = 2000,
                DefaultCamera = Plugin.Media.Abstractions.CameraDevice.Front
            });
            if (mediaFile == null)
            {
                // A cancel leaves the page only when nothing is attached yet.
                if (Paths.Count() == 0)
                    await _navigationService.GoBackAsync();
                return;
            }
            OpenImageFrame(mediaFile.Path);
            Paths.Add(mediaFile.Path);
            // Same indexing as the gallery path: the new photo becomes the last entry and is the
            // one shown.
            ImageIndex = Paths.Count() - 1;
            mediaFile.Dispose();
        }

        private async Task<bool> HasPermissions()
        {
            var ok = await _permissionsService.OkAsync();
            if (!ok)
            {
                // Awaits the alert, so false is returned only after the user dismisses it.
                await Application.Current.MainPage.DisplayAlert("Permission Denied", "Can not continue, try again.", AppLang.OK);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the image preview and clears the other media flags. FilePath and
        /// TestemunhoImageSource both take the given path, and the remove button appears.
        /// </summary>
        private void OpenImageFrame(string filePath)
        {
            IsImage = true;
            IsAudio = false;
            IsVideo = false;
            FilePath = filePath;
            TestemunhoImageSource = FilePath;
            RemoveButtonVisible = true;
        }

        /// <summary>
        /// Switches to video preview. FilePath is left unchanged here, since Gvideo sets it itself.
        /// </summary>
        private void OpenVideoFrame(string filePath)
        {
            IsVideo = true;
            IsImage = false;
            IsAudio = false;
            VideoSourceFile = new FileVideoSource() { File = filePath };
            RemoveButtonVisible = true;
        }

        /// <summary>
        /// Because this is async void, OnNavigatingTo returns before any capture finishes. A null
        /// or unrecognised type leaves all state as it was, and "audio" only raises the IsAudio
        /// flag without capturing anything.
        /// </summary>
        private async void SelectType(string type)
        {
            if (type != null)
            {
                switch (type)
                {
                    case "audio":
                        IsAudio = true;
                        break;

                    case "image":
                        await GImage();
                        // Camera is set only after GImage completes, so it affects later AddImage
                        // calls, not the first capture.
                        Camera = true;
                        break;

                    case "galeria":
                        await GGaleria();
                        Camera = false;
                        break;

                    case "video":
                        await Gvideo();
                        break;
                }
            }
        }

        private async void AddImage()
        {
            // Reuses the source of the original capture: camera when the page opened with "image",
            // gallery when it opened with "galeria".
            if (Camera)
            {
                await GImage();
            }
            else
            {
                await GGaleria();
            }
        }

        private void NextImage()
        {
            // Stops at the last entry; with 3 paths and ImageIndex 2, nothing changes.
            if (ImageIndex < Paths.Count() - 1)
            {
                ImageIndex++;
                string path = Paths.ElementAt(ImageIndex);
                OpenImageFrame(path);
            }
        }

        private void PreviousImage()
        {
            // Stops at the first entry; at ImageIndex 0, nothing changes.
            if (ImageIndex > 0)
            {
                ImageIndex--;
                string path = Paths.ElementAt(ImageIndex);
                OpenImageFrame(path);
            }
        }
        private async void RemoveImage()
        {
            // When only one item remains, the page is left without removing it; a video always
            // takes this branch, since its Paths holds one entry.
            if (Paths.Count() == 1)
            {
                await _navigationService.GoBackAsync();
            }
            else
            {
                Paths.RemoveAt(ImageIndex);
                // After a removal the view jumps to the last entry, not a neighbour. With 3 paths
                // and ImageIndex 0, removing leaves 2 paths, and ImageIndex 1 shows what was the
                // third item.
                ImageIndex = Paths.Count() - 1;
                string path = Paths.ElementAt(ImageIndex);
                OpenImageFrame(path);
            }
        }
        #endregion

        /// <summary>
        /// Runs its body once per view model instance, guarded by HasInitialized. A navigation
        /// without "tipo" only sets the login image and starts no capture.
        /// </summary>
        public void OnNavigatingTo(NavigationParameters parameters)
        {
            if (!HasInitialized)
            {
                HasInitialized = true;

                ImgLogin = Ferramentas.SetImgLogin();

                if (parameters.ContainsKey("tipo"))
                {
                    tipo = parameters.GetValue<string>("tipo");
                    SelectType(tipo);
                }
            }
        }
    }
}

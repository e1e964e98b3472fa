// Stand-in for the services a Xamarin.Forms platform (Android) gives Xamarin.Forms: Device.PlatformServices,
// Device.Info, the system styles and the animation ticker; no renderer.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Forms.Headless
{
    /// <summary>
    /// Answers Xamarin.Forms' platform requests without a device: main-thread checks and posts,
    /// timers and the animation ticker use MainLoop, storage uses a folder, and the system styles
    /// take their font sizes from GetNamedSize.
    /// </summary>
    internal sealed class HeadlessPlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();
        private readonly MainLoop _loop;

        public HeadlessPlatformServices(MainLoop loop)
        {
            _loop = loop;
        }

        public bool IsInvokeRequired => !_loop.IsCurrent;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light here, where a real Android platform reports the phone's current theme.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => _loop.Post(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback) => _loop.StartTimer(interval, callback);

        public Ticker CreateTicker() => new LoopTicker(_loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                var text = new StringBuilder();
                foreach (var b in hash)
                    text.Append(b.ToString("x2"));
                return text.ToString();
            }
        }

        // Sizes in device-independent units, as a phone's default theme gives them.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        // A view's own size: text about half as wide as its font is high per character, one line high.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = null;
            double fontSize = 14;
            if (view is Label label)
            {
                text = label.FormattedText?.ToString() ?? label.Text;
                fontSize = label.FontSize;
            }
            else if (view is Button button)
            {
                text = button.Text;
                fontSize = button.FontSize;
            }
            else if (view is Entry entry)
            {
                text = string.IsNullOrEmpty(entry.Text) ? entry.Placeholder : entry.Text;
                fontSize = entry.FontSize;
            }
            // A real platform measures the native control instead. Here a 5-character Label at
            // font 14 asks for 5 × 14 × 0.55 = 38.5 wide and 14 × 1.4 = 19.6 high, each clipped to
            // its constraint.
            double width = text == null ? 40 : Math.Max(1, text.Length) * fontSize * 0.55;
            double height = text == null ? 40 : fontSize * 1.4;
            var size = new Size(Math.Min(width, widthConstraint), Math.Min(height, heightConstraint));
            return new SizeRequest(size, size);
        }

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStreamAsync();
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new FolderStorage(HeadlessPlatform.DataFolder);

        /// <summary>
        /// This only writes the address to the console; a real Android platform opens it in another
        /// app.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[open] " + uri);

        /// <summary>
        /// This only writes to the console and the app keeps running.
        /// </summary>
        public void QuitApplication() => Console.WriteLine("[quit]");
    }

    internal sealed class HeadlessDeviceInfo : DeviceInfo
    {
        public HeadlessDeviceInfo()
        {
            CurrentOrientation = DeviceOrientation.Portrait;
        }

        /// <summary>
        /// The screen is fixed, and so is the portrait orientation, where a real device reports its
        /// own.
        /// </summary>
        public override Size PixelScreenSize => new Size(1080, 1920);

        public override Size ScaledScreenSize => new Size(360, 640);

        public override double ScalingFactor => 3;
    }

    // The styles Device.Styles names, which a platform supplies to every Application.
    internal sealed class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var services = Device.PlatformServices;
            var resources = new ResourceDictionary();
            resources[Device.Styles.TitleStyleKey] = LabelStyle(services.GetNamedSize(NamedSize.Title, typeof(Label), false));
            resources[Device.Styles.SubtitleStyleKey] = LabelStyle(services.GetNamedSize(NamedSize.Subtitle, typeof(Label), false));
            resources[Device.Styles.BodyStyleKey] = LabelStyle(services.GetNamedSize(NamedSize.Body, typeof(Label), false));
            resources[Device.Styles.CaptionStyleKey] = LabelStyle(services.GetNamedSize(NamedSize.Caption, typeof(Label), false));
            resources[Device.Styles.ListItemTextStyleKey] = LabelStyle(services.GetNamedSize(NamedSize.Medium, typeof(Label), false));
            resources[Device.Styles.ListItemDetailTextStyleKey] = LabelStyle(services.GetNamedSize(NamedSize.Small, typeof(Label), false));
            return resources;
        }

        private static Style LabelStyle(double fontSize)
        {
            var style = new Style(typeof(Label));
            style.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = fontSize });
            return style;
        }
    }

    // Drives Xamarin.Forms animations from the main loop, about sixty frames a second.
    internal sealed class LoopTicker : Ticker
    {
        private readonly MainLoop _loop;
        private Timer _timer;

        public LoopTicker(MainLoop loop)
        {
            _loop = loop;
        }

        protected override void EnableTimer()
        {
            _timer = new Timer(_ => _loop.Post(() => SendSignals()), null, 16, 16);
        }

        protected override void DisableTimer()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }

    // The app's isolated storage: plain files under a folder.
    internal sealed class FolderStorage : IIsolatedStorageFile
    {
        private readonly string _root;

        public FolderStorage(string root)
        {
            _root = root;
        }

        private string PathOf(string path) => Path.Combine(_root, path);

        public Task CreateDirectoryAsync(string path)
        {
            Directory.CreateDirectory(PathOf(path));
            return Task.CompletedTask;
        }

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(PathOf(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(PathOf(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) =>
            Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(PathOf(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) =>
            OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(_root);
            return Task.FromResult<Stream>(new FileStream(PathOf(path), mode, access, share));
        }
    }
}

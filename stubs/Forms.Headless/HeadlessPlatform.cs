// Stand-in for the phone's Xamarin.Forms platform (what Forms.Init, LoadApplication and the page renderers do on
// Android), with no renderer: services, one main loop, pages shown with Appearing/Disappearing, alerts answered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Forms.Headless
{
    /// <summary>An alert the app showed with Page.DisplayAlert, and the answer the user gave.</summary>
    public sealed class AlertRecord
    {
        public AlertRecord(string title, string message, string accept, string cancel, bool answer)
        {
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            Answer = answer;
        }

        public string Title { get; }
        public string Message { get; }
        /// <summary>The accept button; for a one-button alert, its only button.</summary>
        public string Accept { get; }
        /// <summary>The cancel button; null for a one-button alert.</summary>
        public string Cancel { get; }
        /// <summary>True when the accept button (or the only button) was tapped.</summary>
        public bool Answer { get; }

        public override string ToString() =>
            $"{Title}: {Message} [{Accept}{(Cancel == null ? "" : "/" + Cancel)}] -> {(Answer ? Accept : Cancel)}";
    }

    public static class HeadlessPlatform
    {
        private static readonly object Gate = new object();
        private static readonly object AlertSubscriber = new object();
        private static readonly Queue<bool> AlertAnswers = new Queue<bool>();
        private static readonly List<AlertRecord> AlertLog = new List<AlertRecord>();
        private static readonly List<Exception> ErrorLog = new List<Exception>();
        private static readonly HashSet<object> Watched = new HashSet<object>();
        private static readonly HashSet<Page> ScrollWatched = new HashSet<Page>();
        private static MainLoop _loop;
        private static Application _application;
        private static List<Page> _shown = new List<Page>();
        private static bool _refreshing;
        private static bool _refreshAgain;

        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(10);

        internal static string DataFolder =>
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        /// <summary>
        /// Sets up Xamarin.Forms as a phone's Forms.Init does: Device.PlatformServices, Device.Info, the idiom, the system
        /// styles, and the main loop. Safe to call more than once.
        /// </summary>
        public static void Start()
        {
            lock (Gate)
            {
                if (_loop != null)
                    return;
                var loop = new MainLoop();
                loop.UnhandledException += OnUnhandledException;
                Device.PlatformServices = new HeadlessPlatformServices(loop);
                Device.Info = new HeadlessDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
                // Xamarin.Forms.Xaml's [Dependency] services (IResourcesLoader, for StyleSheet sources) as on a phone.
                Xamarin.Forms.Internals.Registrar.ExtraAssemblies = new[] { typeof(Xamarin.Forms.Xaml.Extensions).Assembly };
                MessagingCenter.Subscribe<Page, AlertArguments>(AlertSubscriber, Page.AlertSignalName, OnAlert);
                _loop = loop;
            }
        }

        private static MainLoop Loop => _loop ?? throw new InvalidOperationException("HeadlessPlatform.Start() has not been called.");

        /// <summary>
        /// Shows the application's MainPage, as LoadApplication does on a phone, and follows it from then on: pages that
        /// come on screen get IsPlatformEnabled and Appearing, pages that leave get Disappearing. Clears the alerts and
        /// errors of an earlier application.
        /// </summary>
        public static void LoadApplication(Application application)
        {
            Invoke(() =>
            {
                lock (Gate)
                {
                    AlertAnswers.Clear();
                    AlertLog.Clear();
                    ErrorLog.Clear();
                }
                if (_application != null)
                {
                    _application.PropertyChanged -= OnPropertyChanged;
                    Watched.Remove(_application);
                    _application = null;
                    Refresh();
                }
                _application = application;
                Refresh();
                application.SendStart();
            });
        }

        /// <summary>The application LoadApplication shows.</summary>
        public static Application Application => _application;

        /// <summary>
        /// The page the user sees and touches: MainPage, then a flyout page's Flyout when presented or its Detail,
        /// then a navigation page's CurrentPage.
        /// </summary>
        public static Page CurrentPage => Invoke(() => Leaf(_application?.MainPage));

        // ---- main loop ----

        /// <summary>Runs the function on the main loop; the task ends with its result.</summary>
        private static Task<T> Run<T>(Func<T> function)
        {
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Loop.Post(() =>
            {
                try { result.SetResult(function()); }
                catch (Exception e) { result.SetException(e); }
            });
            return result.Task;
        }

        /// <summary>Runs the function on the main loop and waits for it (runs it at once when already there).</summary>
        public static T Invoke<T>(Func<T> function)
        {
            if (Loop.IsCurrent)
                return function();
            return Run(function).GetAwaiter().GetResult();
        }

        /// <summary>Runs the action on the main loop and waits for it (runs it at once when already there).</summary>
        public static void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>
        /// Waits until the condition, evaluated on the main loop, holds. Throws TimeoutException (naming the page on
        /// screen, its texts and any exception the app left unhandled) when it does not within the timeout (10 s by default).
        /// </summary>
        public static void WaitUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            if (Loop.IsCurrent)
                throw new InvalidOperationException("WaitUntil blocks the main loop; call it from another thread.");
            var limit = DateTime.UtcNow + (timeout ?? DefaultTimeout);
            while (true)
            {
                if (Invoke(condition))
                    return;
                if (DateTime.UtcNow > limit)
                    throw new TimeoutException("The condition did not hold in time. " + Describe());
                Thread.Sleep(20);
            }
        }

        /// <summary>Waits until a page of type T is the current page, and returns it.</summary>
        public static T WaitForPage<T>(TimeSpan? timeout = null) where T : Page
        {
            T page = null;
            WaitUntil(() => (page = Leaf(_application?.MainPage) as T) != null, timeout);
            return page;
        }

        /// <summary>Exceptions that escaped work on the main loop (on a phone, a crash), in order.</summary>
        public static IReadOnlyList<Exception> Errors
        {
            get { lock (Gate) return ErrorLog.ToList(); }
        }

        private static void OnUnhandledException(Exception e)
        {
            lock (Gate)
                ErrorLog.Add(e);
            Console.Error.WriteLine("[unhandled on the main loop] " + e);
        }

        private static string Describe()
        {
            var page = CurrentPage;
            var text = "Current page: " + (page == null ? "none" : page.GetType().Name);
            if (page != null)
                text += " (" + string.Join(" | ", Screen.Texts()) + ")";
            var alerts = Alerts;
            if (alerts.Count > 0)
                text += ". Last alert: " + alerts[alerts.Count - 1];
            var errors = Errors;
            if (errors.Count > 0)
                text += ". Unhandled: " + string.Join("; ", errors.Select(e => e.GetType().Name + ": " + e.Message));
            return text;
        }

        // ---- alerts ----

        /// <summary>
        /// Queues the answer to the next two-button alert: true taps accept, false taps cancel. With none queued, accept.
        /// A one-button alert is always accepted and takes no queued answer.
        /// </summary>
        public static void AnswerNextAlert(bool accept)
        {
            lock (Gate)
                AlertAnswers.Enqueue(accept);
        }

        /// <summary>Every alert shown since LoadApplication, in order, with the answer given.</summary>
        public static IReadOnlyList<AlertRecord> Alerts
        {
            get { lock (Gate) return AlertLog.ToList(); }
        }

        /// <summary>The last alert shown, or null.</summary>
        public static AlertRecord LastAlert
        {
            get { lock (Gate) return AlertLog.LastOrDefault(); }
        }

        // Page.DisplayAlert sends this once the page is platform-enabled; the user answers on a later turn of the loop.
        private static void OnAlert(Page page, AlertArguments arguments)
        {
            AlertRecord alert;
            bool result;
            lock (Gate)
            {
                if (arguments.Accept == null)
                {
                    // DisplayAlert(title, message, cancel): one button to tap; it takes no queued answer.
                    alert = new AlertRecord(arguments.Title, arguments.Message, arguments.Cancel, null, true);
                    result = false;
                }
                else
                {
                    result = AlertAnswers.Count == 0 || AlertAnswers.Dequeue();
                    alert = new AlertRecord(arguments.Title, arguments.Message, arguments.Accept, arguments.Cancel, result);
                }
                AlertLog.Add(alert);
            }
            Console.WriteLine("[alert] " + alert);
            Loop.Post(() => arguments.SetResult(result));
        }

        // ---- pages on screen ----

        internal static Page Leaf(Page page)
        {
            while (true)
            {
                switch (page)
                {
                    case FlyoutPage flyout:
                        page = flyout.IsPresented ? flyout.Flyout : flyout.Detail;
                        break;
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    default:
                        return page;
                }
            }
        }

        private static void CollectShown(Page page, List<Page> shown)
        {
            if (page == null)
                return;
            shown.Add(page);
            Watch(page);
            if (page is NavigationPage navigation)
            {
                CollectShown(navigation.CurrentPage, shown);
            }
            else if (page is FlyoutPage flyout)
            {
                CollectShown(flyout.Detail, shown);
                if (flyout.IsPresented)
                    CollectShown(flyout.Flyout, shown);
            }
        }

        private static void Watch(object container)
        {
            if (!Watched.Add(container))
                return;
            if (container is NavigationPage navigation)
            {
                navigation.Pushed += OnNavigated;
                navigation.Popped += OnNavigated;
                navigation.PoppedToRoot += OnNavigated;
            }
            else if (container is FlyoutPage flyout)
            {
                flyout.PropertyChanged += OnPropertyChanged;
            }
            else if (container is Application application)
            {
                application.PropertyChanged += OnPropertyChanged;
            }
        }

        private static void OnNavigated(object sender, NavigationEventArgs e) => Refresh();

        private static void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "MainPage":
                case "Detail":
                case "Flyout":
                case "Master":
                case "IsPresented":
                    Refresh();
                    break;
            }
        }

        // What a renderer does when the page tree on screen changes: pages that left disappear (and lose their
        // renderer once out of the application), pages that came get IsPlatformEnabled and appear.
        private static void Refresh()
        {
            if (_refreshing)
            {
                _refreshAgain = true;
                return;
            }
            _refreshing = true;
            try
            {
                do
                {
                    _refreshAgain = false;
                    var shown = new List<Page>();
                    if (_application != null)
                    {
                        Watch(_application);
                        CollectShown(_application.MainPage, shown);
                    }
                    var left = _shown.Where(p => !shown.Contains(p)).ToList();
                    var came = shown.Where(p => !_shown.Contains(p)).ToList();
                    _shown = shown;
                    foreach (var page in left)
                    {
                        page.SendDisappearing();
                        if (!IsInApplication(page))
                            page.IsPlatformEnabled = false;
                    }
                    foreach (var page in came)
                    {
                        page.IsPlatformEnabled = true;
                        WatchScrollViews(page);
                    }
                    foreach (var page in came)
                        page.SendAppearing();
                }
                while (_refreshAgain);
            }
            finally
            {
                _refreshing = false;
            }
        }

        private static bool IsInApplication(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e == _application)
                    return true;
            }
            return false;
        }

        // ScrollView.ScrollToAsync waits for its renderer to report the scroll done: scroll at once and report it.
        private static void WatchScrollViews(Page page)
        {
            if (!ScrollWatched.Add(page))
                return;
            foreach (var scrollView in Screen.Walk(page, false).OfType<ScrollView>())
                WatchScrollView(scrollView);
            page.DescendantAdded += (sender, e) =>
            {
                if (e.Element is ScrollView scrollView)
                    WatchScrollView(scrollView);
            };
        }

        private static void WatchScrollView(ScrollView scrollView)
        {
            if (!Watched.Add(scrollView))
                return;
            scrollView.ScrollToRequested += (sender, e) =>
            {
                if (e.Mode == ScrollToMode.Element)
                {
                    var point = scrollView.GetScrollPositionForElement((VisualElement)e.Element, e.Position);
                    scrollView.SetScrolledPosition(point.X, point.Y);
                }
                else
                {
                    scrollView.SetScrolledPosition(e.ScrollX, e.ScrollY);
                }
                scrollView.SendScrollFinished();
            };
        }
    }
}

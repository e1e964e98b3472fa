// The app's platform head for this machine, as MainActivity is on Android: starts the Xamarin.Forms platform
// (Forms.Headless), registers this platform's services and shows the App.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Forms.Headless;
using BrileRen.Views;
using Xamarin.Forms;

namespace BrileRen.Host
{
    public static class Program
    {
        private static readonly object Gate = new object();
        private static bool _registered;

        /// <summary>Shows the home page and prints its texts.</summary>
        public static int Main(string[] args)
        {
            Start();
            HeadlessPlatform.WaitForPage<InicioPage>(TimeSpan.FromSeconds(30));
            foreach (var text in Screen.Texts())
                Console.WriteLine(text);
            return 0;
        }

        /// <summary>
        /// Starts the platform, registers this platform's IVersion and IMessage, creates a new App on the main loop and
        /// shows its MainPage. Each call starts a new App (the platform and the registrations are set up once).
        /// </summary>
        public static App Start()
        {
            HeadlessPlatform.Start();
            lock (Gate)
            {
                if (!_registered)
                {
                    DependencyService.Register<IVersion, PlatformVersion>();
                    DependencyService.Register<IMessage, ConsoleToast>();
                    _registered = true;
                }
            }
            var app = HeadlessPlatform.Invoke(() => new App());
            HeadlessPlatform.LoadApplication(app);
            return app;
        }
    }

    /// <summary>This build's version: the BrileRen assembly's informational version, without its source revision.</summary>
    public class PlatformVersion : IVersion
    {
        public string ConsultarVersao()
        {
            var assembly = typeof(App).Assembly;
            var version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? assembly.GetName().Version.ToString();
            int plus = version.IndexOf('+');
            return plus < 0 ? version : version.Substring(0, plus);
        }
    }

    /// <summary>Toasts, written to the console and kept in order.</summary>
    public class ConsoleToast : IMessage
    {
        private static readonly List<string> Toasts = new List<string>();

        /// <summary>Every toast shown, in order.</summary>
        public static IReadOnlyList<string> Shown
        {
            get { lock (Toasts) return Toasts.ToList(); }
        }

        /// <summary>The last toast shown, or null.</summary>
        public static string Last
        {
            get { lock (Toasts) return Toasts.LastOrDefault(); }
        }

        public void LongAlert(string message) => Show(message);

        public void ShortAlert(string message) => Show(message);

        private static void Show(string message)
        {
            lock (Toasts)
                Toasts.Add(message);
            Console.WriteLine("[toast] " + message);
        }
    }
}

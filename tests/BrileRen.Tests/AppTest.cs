using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using BrileRen.Server;
using BrileRen.Views;
using Forms.Headless;
using Plugin.Media;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrileRen.Tests
{
    /// <summary>
    /// Each test: the server stand-in (one for the run, on a free loopback port), a data folder of the test's own,
    /// and the App as the host starts it, on its home page.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        static readonly Lazy<string> ApiUrl = new Lazy<string>(() =>
        {
            var server = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" }, Directory.CreateTempSubdirectory("brileren-server").FullName);
            server.StartAsync().GetAwaiter().GetResult();
            return server.Urls.First() + "/api/v1";
        });

        protected AppTest()
        {
            Environment.SetEnvironmentVariable("BRILEREN_API_URL", ApiUrl.Value);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("brileren-data").FullName);
            BrileRen.Host.Program.Start();
            HeadlessPlatform.WaitForPage<InicioPage>();
        }

        /// <summary>The server's JSON answer to a GET of the path, or to a POST of this JSON.</summary>
        protected static JsonNode Api(string path, string json = null)
        {
            using var http = new HttpClient();
            string url = ApiUrl.Value + "/" + path;
            var answer = json == null ? http.GetAsync(url).Result : http.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            return JsonNode.Parse(answer.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result);
        }

        /// <summary>The server's report with this protocol.</summary>
        protected static JsonNode Report(string protocol) => Api("relprevs/search.json", "{\"hash_id\":\"" + protocol + "\"}");

        protected static void OpenMenu(string item = null)
        {
            Screen.Tap(Screen.FindByImage("icone_app_menu.png"));
            HeadlessPlatform.WaitForPage<MenuPage>();
            if (item != null)
                Screen.Tap(item);
        }

        protected static void GoHome()
        {
            Screen.Tap(Screen.FindByImage("icone_app_home.png"));
            HeadlessPlatform.WaitForPage<InicioPage>();
        }

        /// <summary>Signs in from the side menu's login item.</summary>
        protected static void SignIn(string user, string password)
        {
            OpenMenu("Entrar");
            HeadlessPlatform.WaitForPage<LoginPopupPage>();
            Screen.Type(Screen.FindByName<Entry>("Username"), user);
            Screen.Type(Screen.FindByName<Entry>("Password"), password);
            Screen.Tap(Screen.FindByName<Button>("Login"));
            HeadlessPlatform.WaitForPage<InicioPage>();
        }

        /// <summary>Lets the work a tap or an answered alert posted on the main loop run.</summary>
        protected static void Settle()
        {
            for (int i = 0; i < 5; i++)
                HeadlessPlatform.Invoke(() => { });
        }

        /// <summary>Taps while the camera and the gallery answer as when the user cancels.</summary>
        protected static void TapCancellingCapture(Element button)
        {
            MediaImplementation.Cancel = true;
            try
            {
                Screen.Tap(button);
                Settle();
            }
            finally
            {
                MediaImplementation.Cancel = false;
            }
        }

        /// <summary>Records on the page's audio frame and stops; returns its play button, enabled.</summary>
        protected static Button RecordAndStop()
        {
            Screen.Tap("Gravar");
            var stop = Screen.FindByName<Button>("bntStop");
            HeadlessPlatform.WaitUntil(() => stop.IsEnabled);
            Screen.Tap(stop);
            var play = Screen.FindByName<Button>("bntPlay");
            HeadlessPlatform.WaitUntil(() => play.IsEnabled && !stop.IsEnabled);
            return play;
        }

        /// <summary>The protocol the confirmation page shows.</summary>
        protected static string ShownProtocol()
        {
            HeadlessPlatform.WaitForPage<SendTestimonyFinalPage>();
            return Screen.Texts().Single(t => t.StartsWith("Protocolo: ")).Substring("Protocolo: ".Length);
        }

        public void Dispose()
        {
            Assert.Empty(HeadlessPlatform.Errors);
        }
    }
}

/*
 * UI tests of the report consultation screens, run on the headless platform against the local
 * server that AppTest starts. Reports are first sent through the gallery flow, so both the
 * device's stored protocol list and the server hold them. The consult list then shows them, and
 * comments and attachments are checked on the detail page. Each subject carries an eight-character
 * random tag, so text checks can't match reports left by other tests on the shared server.
 */
using System;
using System.Linq;
using BrileRen.Database;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.ViewModels;
using BrileRen.Views;
using Forms.Headless;
using Xamarin.Forms;
using Xunit;

namespace BrileRen.Tests
{
    public class ConsultRelprevTests : AppTest
    {
        [Fact]
        public void AnonymousReportsAreListedOpenedCommentedAndAttachmentShown()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string first = SendByGallery("Falha A " + tag);
            SendByGallery("Falha B " + tag);
            // Each anonymous send stores its protocol on the device. AppTest gives every test its
            // own empty data folder, so exactly these two are present.
            Assert.Equal(2, new ConfigDataAccess().GetHashIds().Count);

            OpenConsult();
            Assert.Contains("Falha A " + tag, Screen.Texts());
            Assert.Contains("Falha B " + tag, Screen.Texts());
            Screen.Tap("Falha A " + tag);
            HeadlessPlatform.WaitForPage<ShowRelprevPage>();
            Assert.Contains(first, Screen.Texts());
            // The report was sent with a single gallery image, so its attachment list holds one
            // row.
            Assert.Single(Screen.Find<ListView>().ItemsSource.Cast<object>());

            Comment("Primeiro " + tag);
            Comment("Segundo " + tag);
            var texts = Screen.Texts().ToList();
            // Comments are listed newest first: the later comment has the lower index among the
            // page's texts.
            Assert.True(texts.IndexOf("Segundo " + tag) < texts.IndexOf("Primeiro " + tag));
            // Both comments were posted with no one signed in, so each shows the anonymous author
            // label.
            Assert.Equal(2, texts.Count(t => t == "Anônimo"));
            Assert.Null(Screen.FindByText("Ver todos"));

            // The first attachment row opens the media page, which loads the image from a URL
            // rather than from a local file.
            Screen.TapRow(Screen.Find<ListView>(), 0);
            HeadlessPlatform.WaitForPage<MediaPage>();
            Assert.NotNull(Screen.Find<Image>(i => i.Source is UriImageSource));
        }

        [Fact]
        public void ProtocolSearchUnknownProtocolAndSignedInListWithKeywords()
        {
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string protocol = SendByGallery("Busca " + tag);

            // A known protocol opens its detail page directly. The house icon returns to the list,
            // where an unknown protocol only raises an alert.
            OpenConsult();
            Screen.Type(Screen.Find<Entry>(e => e.Placeholder == "Buscar por protocolo"), protocol);
            Screen.Tap(Screen.FindByImage("icones_busca_relprev.png"));
            HeadlessPlatform.WaitForPage<ShowRelprevPage>();
            Assert.Contains("Busca " + tag, Screen.Texts());
            Screen.Tap(Screen.FindByImage("icone_house.png"));
            HeadlessPlatform.WaitForPage<ListRpAnonymousPage>();
            Screen.Type(Screen.Find<Entry>(e => e.Placeholder == "Buscar por protocolo"), "nada" + tag);
            Screen.Tap(Screen.FindByImage("icones_busca_relprev.png"));
            HeadlessPlatform.WaitUntil(() => HeadlessPlatform.LastAlert?.Message == "Protocolo inválido.");

            GoHome();
            SignIn("ana.souza", "gestor123");
            OpenConsult();
            // Once signed in, the list no longer shows the anonymous reports stored on the device.
            // With nothing found, a message replaces the ListView.
            Assert.Contains("Nenhum relato encontrado.", Screen.Texts());
            Assert.Null(Screen.Find<ListView>());

            // The same user sends a report from another device while the empty list is open.
            var other = new PostRelprev { subject = "Fumaça " + tag, place = "Hangar", report = "Fumaça no hangar.", event_date = "02/03/2026", event_time = "10:00" };
            // The report is posted straight through the service, outside the UI, so the open list
            // only shows it after a search reloads it.
            Assert.NotNull(ServiceWS.SendRelprev(ServiceWS.GetUrlBase() + "/relprevs.json", other, true).Result);
            Search("Fumaça " + tag);
            Assert.Contains("Fumaça " + tag, Screen.Texts());
            Assert.DoesNotContain("Nenhum relato encontrado.", Screen.Texts());
            // A keyword that matches nothing brings the empty message back and removes the list.
            Search("Incêndio " + tag);
            Assert.Contains("Nenhum relato encontrado.", Screen.Texts());
            Assert.Null(Screen.Find<ListView>());

            GoHome();
            // A gallery report sent while signed in joins the user's list. The anonymous report
            // sent before sign-in stays out.
            SendByGallery("Vazamento " + tag);
            OpenConsult();
            Assert.Contains("Vazamento " + tag, Screen.Texts());
            Assert.Contains("Fumaça " + tag, Screen.Texts());
            Assert.DoesNotContain("Busca " + tag, Screen.Texts());
            Assert.DoesNotContain("Nenhum relato encontrado.", Screen.Texts());
        }

        static void Search(string words)
        {
            Screen.Type(Screen.Find<Entry>(e => e.Placeholder == "Digite palavras-chave"), words);
            Screen.Tap(Screen.FindByImage("icones_busca_relprev.png"));
            // The list page doesn't change during a search, so WaitForPage would return at once.
            // The wait is instead on the view model's IsLoading flag.
            HeadlessPlatform.WaitUntil(() => !((ListRpAnonymousPageViewModel)Screen.Page.BindingContext).IsLoading);
        }

        static void Comment(string text)
        {
            // The alert count is taken first so the wait sees this comment's alert, not an earlier
            // alert still held in LastAlert.
            int alerts = HeadlessPlatform.Alerts.Count;
            Screen.Type(Screen.Find<Editor>(), text);
            Screen.Tap(Screen.FindByImage("icone_upload.png"));
            HeadlessPlatform.WaitUntil(() => HeadlessPlatform.Alerts.Count > alerts);
            Assert.Equal("Comentário enviado com sucesso!", HeadlessPlatform.LastAlert.Message);
            Assert.Contains(text, Screen.Texts());
        }

        static string SendByGallery(string subject)
        {
            Screen.Tap("Preencher EOH");
            HeadlessPlatform.WaitForPage<NewRelprevPage>();
            Screen.Tap("Galeria");
            HeadlessPlatform.WaitForPage<SendRpSimplifiedPage>();
            // Waits until the gallery's image is on the page before filling the form.
            HeadlessPlatform.WaitUntil(() => Screen.FindByName<Image>("TestemunhoImage")?.Source != null);
            Screen.Type(Screen.FindByName<Entry>("Subject"), subject);
            Screen.Tap(Screen.FindByName<Button>("Upload"));
            string protocol = ShownProtocol();
            // Returning home puts the app where the next send or OpenConsult expects to start.
            GoHome();
            return protocol;
        }

        static void OpenConsult()
        {
            OpenMenu("Consultar EOH");
            HeadlessPlatform.WaitForPage<ListRpAnonymousPage>();
        }
    }
}

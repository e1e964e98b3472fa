/*
 * UI tests of the written report form. They cover filling every field, attaching gallery images,
 * validating empty and 'Outro' fields, and sending anonymously or signed in. Each send is checked
 * twice: on the confirmation page's protocol and in the server's record fetched through
 * AppTest.Report. OpenForm waits for the contractor picker to hold its three options before
 * returning, so lists filled after the page appears are ready to pick from.
 */
using System;
using System.Linq;
using BrileRen.Database;
using BrileRen.Host;
using BrileRen.Lang;
using BrileRen.Views;
using Forms.Headless;
using Xamarin.Forms;
using Xunit;

namespace BrileRen.Tests
{
    public class SendRelprevTests : AppTest
    {
        static SendRelprevPage OpenForm()
        {
            Screen.Tap("Preencher EOH");
            HeadlessPlatform.WaitForPage<NewRelprevPage>();
            Screen.Tap(AppLang.lblRelprevEcrito);
            var page = HeadlessPlatform.WaitForPage<SendRelprevPage>();
            // The page is reported before its picker lists are filled, so the wait is on the
            // contractor picker's item count.
            HeadlessPlatform.WaitUntil(() => Screen.FindByName<Picker>("ContractorPicker").Items.Count == 3);
            return page;
        }

        static T Named<T>(string name) where T : Element => Screen.FindByName<T>(name);

        static void Fill(string subject, string place, string report)
        {
            Screen.Type(Named<Entry>("Subject"), subject);
            Screen.Type(Named<Entry>("Place"), place);
            Screen.Type(Named<Editor>("Report"), report);
        }

        static void Send() => Screen.Tap(Named<Button>("Upload"));

        [Fact]
        public void AnonymousReportWithTwoGalleryImagesIsStoredAndConfirmed()
        {
            // Opening, leaving and reopening the form checks that a second visit fills its pickers
            // again.
            OpenForm();
            GoHome();
            OpenForm();
            string subject = "Pneu " + Guid.NewGuid().ToString("N").Substring(0, 8);
            var yesterday = DateTime.Today.AddDays(-1);
            Fill(subject, "Pátio 2", "Pneu furado no pouso.");
            Screen.SetDate(Named<DatePicker>("EventDate"), yesterday);
            // The form's date reaches the server as yyyy-MM-dd, and the time as HH:mm, so 14:30 is
            // stored as '14:30'.
            Screen.SetTime(Named<TimePicker>("EventTime"), new TimeSpan(14, 30, 0));
            Screen.Pick(Named<Picker>("AircraftPicker"), "PS-REN");
            Screen.Pick(Named<Picker>("BasePicker"), "SBME - Macaé");
            Screen.Pick(Named<Picker>("ContractorPicker"), "Serra Verde Mineração");
            Screen.Type(Named<Entry>("PersonnelInvolved"), "Mecânico de pista");

            // A video first: the gallery image replaces it.
            Screen.Tap(Named<Button>("takeVideo"));
            Screen.Tap(Named<Button>("pickImage"));
            // The '+' button appears once the first image is in, which marks the gallery pick as
            // done.
            HeadlessPlatform.WaitUntil(() => Screen.Find<Button>(b => b.Text == "+") != null);
            var image = Named<Image>("TestemunhoImage");
            // The source is read on the UI loop through Invoke. The first image's file name is the
            // reference for the paging checks below.
            var first = HeadlessPlatform.Invoke(() => ((FileImageSource)image.Source).File);
            Screen.Tap("+");
            // '+' adds a second gallery image and shows it; '<' then goes back to the first.
            HeadlessPlatform.WaitUntil(() => ((FileImageSource)image.Source).File != first);
            Screen.Tap("<");
            HeadlessPlatform.WaitUntil(() => ((FileImageSource)image.Source).File == first);
            // A cancelled video capture must leave both images in place, as the two image
            // attachments asserted below confirm.
            TapCancellingCapture(Named<Button>("takeVideo"));

            // Queues a yes for the notice alert shown before the report is sent.
            HeadlessPlatform.AnswerNextAlert(true);
            Send();
            string protocol = ShownProtocol();
            Assert.Equal(AppLang.lblRelprevNotice, HeadlessPlatform.LastAlert.Message);
            // Only this send's protocol is stored on the device, since the data folder belongs to
            // this test alone.
            Assert.Equal(new[] { protocol }, new ConfigDataAccess().GetHashIds());

            var relprev = Report(protocol);
            Assert.Equal(subject, (string)relprev["subject"]);
            Assert.Equal("Pátio 2", (string)relprev["place"]);
            Assert.Equal(yesterday.ToString("yyyy-MM-dd"), (string)relprev["event_date"]);
            Assert.Equal("14:30", (string)relprev["event_time"]);
            Assert.Equal("Mecânico de pista", (string)relprev["personnel_involved"]);
            Assert.Equal("Pneu furado no pouso.", (string)relprev["report"]);
            Assert.Equal("PS-REN", (string)relprev["configuration_aircraft"]["prefix"]);
            Assert.Equal("SBME - Macaé", (string)relprev["configuration_base"]["name"]);
            Assert.Equal("Serra Verde Mineração", (string)relprev["configuration_contractor"]["name"]);
            // An anonymous send carries no user on the server.
            Assert.Null(relprev["user"]);
            // Two attachments, both images: the first video was replaced and the cancelled video
            // added nothing.
            Assert.Equal(new[] { true, true }, relprev["attachments"].AsArray().Select(a => (bool)a["image_type"]));
        }

        [Fact]
        public void EmptyFieldOtherContractorAndDeclinedNoticeSendNothing()
        {
            // The page is kept so the end of the test can show that no send left the form.
            var page = OpenForm();
            Screen.Type(Named<Entry>("Subject"), "Sem local");
            Screen.Type(Named<Editor>("Report"), "Relato sem local.");
            Send();
            // Place is left empty, so the first send stops at the empty-field alert.
            HeadlessPlatform.WaitUntil(() => HeadlessPlatform.LastAlert?.Message == AppLang.lblFieldEmpty);

            Screen.Type(Named<Entry>("Place"), "Hangar");
            // Choosing 'Outro' requires the free-text contractor field.
            Screen.Pick(Named<Picker>("ContractorPicker"), "Outro");
            Send();
            HeadlessPlatform.WaitUntil(() => HeadlessPlatform.LastAlert?.Message == AppLang.lblOtherContractorEmpty);

            Screen.Type(Named<Entry>("OtherContractor"), "Táxi Aéreo Sul");
            // Two queued answers: yes to the date confirmation, then no to the notice. Declining
            // the notice ends with the no-conditions toast instead of a send.
            HeadlessPlatform.AnswerNextAlert(true);
            HeadlessPlatform.AnswerNextAlert(false);
            Send();
            HeadlessPlatform.WaitUntil(() => ConsoleToast.Last == AppLang.MsgNoConditions);

            var messages = HeadlessPlatform.Alerts.Select(a => a.Message).ToList();
            // Exactly four alerts: after the declined notice, nothing is sent and no further alert
            // appears.
            Assert.Equal(4, messages.Count);
            Assert.Equal(new[] { AppLang.lblFieldEmpty, AppLang.lblOtherContractorEmpty }, messages.Take(2));
            Assert.EndsWith(AppLang.ConfirmDate, messages[2]);
            Assert.Equal(AppLang.lblRelprevNotice, messages[3]);
            Assert.Same(page, Screen.Page);
        }

        [Fact]
        public void SignedInIdentifiedReportCarriesTheUser()
        {
            OpenForm();
            // Signing in from the form returns to it with the user set, so the next send is
            // identified.
            Screen.Tap(AppLang.lblLoginWithMyUser);
            HeadlessPlatform.WaitForPage<LoginPopupPage>();
            Screen.Type(Named<Entry>("Username"), "carlos.mendes");
            Screen.Type(Named<Entry>("Password"), "senha123");
            Screen.Tap(Named<Button>("Login"));
            HeadlessPlatform.WaitForPage<SendRelprevPage>();

            string subject = "Ruído " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Fill(subject, "Sala de Operações", "Ruído na fonia.");
            Send();
            string protocol = ShownProtocol();

            var relprev = Report(protocol);
            Assert.Equal(subject, (string)relprev["subject"]);
            // The server record links the report to the signed-in user by name.
            Assert.Equal("Carlos Mendes", (string)relprev["user"]["name"]);
        }
    }
}

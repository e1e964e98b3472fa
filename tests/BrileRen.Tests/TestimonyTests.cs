/*
 * Two tests run the testimony and report flows against the running app and its API. Each tags its
 * texts with a random suffix so they can be told apart from earlier data. The tests drive pages by
 * tapping and typing, wait for page changes or alerts, then check both the screen and the stored
 * records. Both end with AssertHomeAtRoot, which confirms the final return lands on a home page
 * with a single stack entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Views;
using Forms.Headless;
using Plugin.Clipboard;
using Xamarin.Forms;
using Xunit;

namespace BrileRen.Tests
{
    public class TestimonyTests : AppTest
    {
        /// <summary>
        /// Waits for the home page, then reads the detail navigation stack on the UI thread;
        /// exactly one entry means going home reset the stack instead of pushing home on top.
        /// </summary>
        static void AssertHomeAtRoot()
        {
            HeadlessPlatform.WaitForPage<InicioPage>();
            var nav = (NavigationPage)((NavigatorPage)HeadlessPlatform.Application.MainPage).Detail;
            Assert.Single(HeadlessPlatform.Invoke(() => nav.Navigation.NavigationStack.ToList()));
        }

        [Fact]
        public void PhotoTestimonyIsSentListedAndOpensAndNoMediumSendsNothing()
        {
            // Eight hex characters of a fresh GUID make this run's texts unique, so the later
            // Single lookup and DoesNotContain check match only this run's data.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            string description = "Ótimo atendimento " + tag, subtitle = "Elogio " + tag, name = "Marta " + tag;

            Screen.Tap(Screen.Find<Button>(b => b.Text == AppLang.ButtonContact));
            HeadlessPlatform.WaitForPage<ListTestimoniesPage>();
            Screen.Tap(AppLang.lblComunicate);
            HeadlessPlatform.WaitForPage<SendTestimonyPage>();
            Screen.Type(Screen.FindByName<Entry>("Description"), description);
            Screen.Type(Screen.FindByName<Entry>("Subtitle"), subtitle);
            Screen.Type(Screen.FindByName<Entry>("Name"), name);

            var upload = Screen.FindByName<Button>("Upload");
            Screen.Tap(upload);
            // Uploading with neither photo nor recording raises the no-media alert; waiting for
            // the button to re-enable makes sure the attempt has finished before the API is
            // checked for the tag's absence.
            HeadlessPlatform.WaitUntil(() => HeadlessPlatform.LastAlert?.Message == AppLang.lblWithoutMedia && upload.IsEnabled);
            Assert.IsType<SendTestimonyPage>(Screen.Page);
            Assert.DoesNotContain(tag, Api("configuration/testimonies.json").ToJsonString());

            // A recording after a photo, then the photo again.
            Screen.Tap(Screen.FindByImage("icone_fotografia.png"));
            HeadlessPlatform.WaitUntil(() => Screen.FindByName<Frame>("FrameImage").IsVisible);
            Screen.Tap(Screen.FindByName<Button>("takeAudio"));
            RecordAndStop();
            Screen.Tap(Screen.FindByImage("icone_fotografia.png"));
            HeadlessPlatform.WaitUntil(() => Screen.FindByName<Frame>("FrameImage").IsVisible);
            Screen.Tap(upload);
            HeadlessPlatform.WaitForPage<SendTestimonyFinalPage>();
            Assert.Equal(AppLang.lblRelprevNotice, HeadlessPlatform.LastAlert.Message);
            Assert.Contains(AppLang.lblTestimonyUploadSuccessfully, Screen.Texts());
            // The testimony confirmation offers no copy action, unlike the report confirmation in
            // the next test.
            Assert.Null(Screen.FindByText(AppLang.lblCopy));

            HeadlessPlatform.Invoke(() => HeadlessPlatform.Application.MainPage.SendBackButtonPressed());
            AssertHomeAtRoot();

            Screen.Tap(Screen.Find<Button>(b => b.Text == AppLang.ButtonContact));
            HeadlessPlatform.WaitForPage<ListTestimoniesPage>();
            var list = Screen.Find<ListView>();
            // ItemsSource is read on the UI thread; Single fails if the tagged testimony is
            // missing or was saved twice.
            var item = HeadlessPlatform.Invoke(() => ((IEnumerable<Testimony>)list.ItemsSource).Single(t => t.subtitle == subtitle));
            Assert.Equal(description, item.description);
            Assert.Equal(name, item.name);
            // The last medium chosen was the photo, so the saved testimony is expected to be
            // flagged as an image even though a recording came in between.
            Assert.True(item.image_type);
            Screen.TapRow(list, item);
            HeadlessPlatform.WaitForPage<MediaPage>();
            var texts = Screen.Texts();
            Assert.Contains(subtitle, texts);
            Assert.Contains(description, texts);
            Assert.Contains(name, texts);
            Assert.NotNull(Screen.Find<Image>(i => (i.Source as UriImageSource)?.Uri.ToString() == item.video_original.url));
        }

        [Fact]
        public void ConfirmationAfterReportShowsAndCopiesProtocolAndGoesHome()
        {
            string subject = "Derrame de óleo " + Guid.NewGuid().ToString("N").Substring(0, 8);

            Screen.Tap(AppLang.FillEOH);
            HeadlessPlatform.WaitForPage<NewRelprevPage>();
            Screen.Tap(AppLang.lblRelprevGaleria);
            HeadlessPlatform.WaitForPage<SendRpSimplifiedPage>();
            HeadlessPlatform.WaitUntil(() => Screen.FindByName<Image>("TestemunhoImage").IsVisible);
            Screen.Type(Screen.FindByName<Entry>("Subject"), subject);
            Screen.Tap(Screen.FindByName<Button>("Upload"));

            // The protocol from ShownProtocol is used both to fetch the stored report for the
            // subject check and to compare with the clipboard after copying.
            string protocol = ShownProtocol();
            Assert.Equal(AppLang.lblRelprevNotice, HeadlessPlatform.LastAlert.Message);
            Assert.Contains(AppLang.SendRelprevSuccessfully, Screen.Texts());
            Assert.Equal(subject, (string)Report(protocol)["subject"]);

            Screen.Tap(AppLang.lblCopy);
            Assert.Equal(protocol, CrossClipboard.Current.GetText());

            Screen.Tap(Screen.FindByImage("icone_check_final"));
            AssertHomeAtRoot();
        }
    }
}

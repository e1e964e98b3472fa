/*
 * UI tests of the simplified report page, opened from the gallery, photo or audio options. They
 * cover image paging and removal, refused permissions, cancelled captures, a send with no media,
 * and an audio recording. Shown reads the displayed image's file on the UI loop and is null while
 * no FileImageSource is shown, so the waits use it to know the first capture has arrived. Static
 * flags on PermissionsImplementation and MediaImplementation make requests fail or cancel, and
 * they are reset so later tests start without them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BrileRen.Database;
using BrileRen.Lang;
using BrileRen.ViewModels;
using BrileRen.Views;
using Forms.Headless;
using Plugin.Permissions;
using Xamarin.Forms;
using Xunit;

namespace BrileRen.Tests
{
    public class SendRpSimplifiedTests : AppTest
    {
        static SendRpSimplifiedPage Open(string option)
        {
            Screen.Tap("Preencher EOH");
            HeadlessPlatform.WaitForPage<NewRelprevPage>();
            Screen.Tap(option);
            return HeadlessPlatform.WaitForPage<SendRpSimplifiedPage>();
        }

        static string Shown() =>
            HeadlessPlatform.Invoke(() => (Screen.FindByName<Image>("TestemunhoImage").Source as FileImageSource)?.File);

        [Fact]
        public void GalleryTwoImagesOneRemovedSentAnonymously()
        {
            var page = Open("Galeria");
            HeadlessPlatform.WaitUntil(() => Shown() != null);
            var first = Shown();
            Screen.Tap("+");
            HeadlessPlatform.WaitUntil(() => Shown() != first);
            var second = Shown();
            // A cancelled capture from '+' keeps the page open with the second image still shown.
            TapCancellingCapture(Screen.FindByText("+"));
            Assert.Same(page, Screen.Page);
            Assert.Equal(second, Shown());
            Screen.Tap("<");
            Assert.Equal(first, Shown());
            Screen.Tap(">");
            Assert.Equal(second, Shown());
            // Deleting the shown second image falls back to the first.
            Screen.Tap(Screen.FindByImage("icone_trash.png"));
            Assert.Equal(first, Shown());

            var subject = "Foto na pista " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Screen.Type(Screen.FindByName<Entry>("Subject"), subject);
            Screen.Type(Screen.FindByName<Entry>("Name"), "Joana Lima");
            Screen.Tap("Enviar");
            HeadlessPlatform.WaitForPage<SendTestimonyFinalPage>();
            // The notice is the only alert raised during the whole flow.
            Assert.Equal(AppLang.lblRelprevNotice, HeadlessPlatform.Alerts.Single().Message);

            var hashId = new ConfigDataAccess().GetHashIds().Single();
            Assert.Contains(AppLang.lblProtocol + ": " + hashId, Screen.Texts());
            var relprev = Report(hashId);
            Assert.Equal(subject, (string)relprev["subject"]);
            Assert.Equal("Joana Lima", (string)relprev["name"]);
            Assert.Null(relprev["user"]);
            Assert.NotNull(relprev["event_date"]);
            var attachment = relprev["attachments"].AsArray().Single();
            // The single attachment is the first image, named after its local file.
            Assert.Equal(Path.GetFileName(first), (string)attachment["anexo_file_name"]);
            Assert.True((bool)attachment["image_type"]);
        }

        [Fact]
        public void RefusedPermissionCancelledPhotoAudioCaptureAndMissingMedia()
        {
            // Refuse stays set only while the page opens. The finally block resets it even if the
            // wait throws.
            PermissionsImplementation.Refuse = true;
            try
            {
                var refused = (SendRpSimplifiedPageViewModel)Open("Galeria").BindingContext;
                HeadlessPlatform.WaitUntil(() => HeadlessPlatform.LastAlert?.Title == "Permission Denied");
                // With permission refused, no media path is collected.
                Assert.Empty(refused.Paths);
            }
            finally
            {
                PermissionsImplementation.Refuse = false;
            }
            GoHome();

            var photo = Open(AppLang.lblRelprevFoto);
            HeadlessPlatform.WaitUntil(() => Shown() != null);
            TapCancellingCapture(Screen.FindByText("+"));
            Assert.Same(photo, Screen.Page);
            GoHome();

            var page = Open("Áudio");
            var vm = (SendRpSimplifiedPageViewModel)page.BindingContext;
            // The Áudio option shows the recording frame instead of an image.
            Assert.True(Screen.FindByName<Frame>("FrameRecordAudio").IsVisible);

            // Sending before anything is recorded stops at the no-media alert and stores no
            // protocol.
            Screen.Tap("Enviar");
            HeadlessPlatform.WaitUntil(() => HeadlessPlatform.LastAlert?.Message == AppLang.lblWithoutMedia);
            Assert.Empty(new ConfigDataAccess().GetHashIds());
            Assert.Same(page, Screen.Page);

            var play = RecordAndStop();
            // The recording is the page's only path and also its FilePath, and the file begins
            // with a RIFF header.
            var file = HeadlessPlatform.Invoke(() => vm.Paths.Single());
            Assert.Equal(file, vm.FilePath);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(File.ReadAllBytes(file), 0, 4));

            Screen.Tap(play);
            // Playback is detected by the play button's background changing to this color.
            HeadlessPlatform.WaitUntil(() => play.BackgroundColor == Color.FromHex("#6f94dc"));
            Assert.Same(page, Screen.Page);
        }
    }
}

/*
 * UI tests of the SMS card form, a page with several steps reached by the PageN buttons or the '>'
 * arrows. The steps hold an observation and photo, a recommendation, a risk grid, deviation
 * groups, and the unit, place, date, time and count fields. Inputs reads the Entry controls
 * currently on screen, so index positions depend on the step shown. Cards sent anonymously or by a
 * signed-in user, and edited cards, are checked on the server through the sms_cards API using the
 * protocol shown after sending.
 */
using System;
using System.Linq;
using BrileRen.Views;
using Forms.Headless;
using Xamarin.Forms;
using Xunit;

namespace BrileRen.Tests
{
    public class SmsCardTests : AppTest
    {
        /// <summary>
        /// Set once per process, so every test here shares the same tag.
        /// </summary>
        static readonly string Tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        const string Unit = "Pátio de Aeronaves";

        static Entry[] Inputs() => Screen.FindAll<Entry>().ToArray();
        static void Step(int n) => Screen.Tap(Screen.FindByName<Button>("Page" + n));
        /// <summary>
        /// A selected grid cell or option shows white text.
        /// </summary>
        static bool Marked(string cell) => ((Button)Screen.FindByText(cell)).TextColor == Color.White;

        static void FillData(string place)
        {
            Screen.Pick(Screen.Find<Picker>(), Unit);
            var inputs = Inputs();
            Screen.Type(inputs[0], place);
            Screen.Type(inputs[1], "Área " + Tag);
            // A fixed date and time make the server's event_date and event_hour predictable.
            Screen.SetDate(Screen.Find<DatePicker>(), new DateTime(2026, 3, 14));
            Screen.SetTime(Screen.Find<TimePicker>(), new TimeSpan(9, 5, 0));
            Screen.Type(inputs[2], "Observador " + Tag);
            Screen.Type(inputs[3], "4");
        }

        static string Send()
        {
            Screen.Tap("Enviar cartão");
            return ShownProtocol();
        }

        // Risk 2D (19), deviation B2 = 3, step 4 filled; no file, so the plain JSON post.
        static string SendQuickCard(string place)
        {
            Step(2);
            Screen.Tap("2D");
            Step(3);
            Screen.Tap("B");
            // On the deviations step, tapping a group letter shows its entries. The second entry
            // of group B is stored as b2.
            Screen.Type(Inputs()[1], "3");
            Step(4);
            FillData(place);
            return Send();
        }

        static void Consult(string protocol)
        {
            Screen.Type(Screen.Find<Entry>(), protocol);
            Screen.Tap(Screen.FindByImage("icones_busca_relprev.png"));
        }

        [Fact]
        public void CreatesCardWithPhotoRiskAndDeviations()
        {
            Screen.Tap("Preencher EOB");
            HeadlessPlatform.WaitForPage<SendSMSCardPage>();
            Screen.Type(Screen.Find<Entry>(), "Observação " + Tag);
            Screen.Tap(Screen.FindByImage("icone_fotografia.png"));
            // The trash icon appears once the photo is attached.
            HeadlessPlatform.WaitUntil(() => Screen.FindByImage("icone_trash.png") != null);
            Screen.Tap(">");
            Screen.Type(Screen.Find<Entry>(), "Recomendação " + Tag);
            Screen.Tap(">");
            // Tapping a risk cell marks it; cell 3B ends up on the server as risk_analysis_id 12.
            Screen.Tap("3B");
            Assert.True(Marked("3B"));
            Screen.Tap(">");
            Screen.Tap("A");
            // In group A, entries 0 and 2 are a1 and a3, and the untouched a2 comes back as '0'.
            // In group G, entry 0 is g1 and entry 4 is the free-text g5.
            Screen.Type(Inputs()[0], "2");
            Screen.Type(Inputs()[2], "1");
            Screen.Tap("G");
            Screen.Type(Inputs()[0], "5");
            Screen.Type(Inputs()[4], "Outro desvio " + Tag);
            Screen.Tap(">");
            FillData("Hangar " + Tag);

            var hash = Send();
            Assert.Contains("Cartão SMS enviado com sucesso!", Screen.Texts());

            // The card is fetched by its protocol and read under the sms_card key.
            var card = Api("sms_cards/" + hash)["sms_card"];
            Assert.Equal("Observação " + Tag, (string)card["observation"]);
            Assert.Equal("12", (string)card["risk_analysis_id"]);
            Assert.Equal(Unit, (string)card["configuration_unit"]["name"]);
            Assert.Equal("Hangar " + Tag, (string)card["place"]);
            Assert.Equal("2026-03-14", (string)card["event_date"]);
            Assert.Equal("09:05", (string)card["event_hour"]);
            var dev = card["deviation"];
            Assert.Equal(new[] { "2", "0", "1", "5" }, new[] { "a1", "a2", "a3", "g1" }.Select(k => (string)dev[k]));
            Assert.Equal("Outro desvio " + Tag, (string)dev["g5"]);
            // The photo comes back as an image-type attachment with a URL.
            Assert.True((bool)card["attchments_url"]["image_type"]);
            Assert.NotNull((string)card["attchments_url"]["url"]);
        }

        [Fact]
        public void ManagerConsultsAndEditsCard()
        {
            SignIn("ana.souza", "gestor123");
            Screen.Tap("Preencher EOB");
            HeadlessPlatform.WaitForPage<SendSMSCardPage>();
            // Sent while signed in, so the card later opens editable. The last test shows the same
            // edit page read-only when no one is signed in.
            var hash = SendQuickCard("Pátio " + Tag);

            OpenMenu("Consultar EOB");
            HeadlessPlatform.WaitForPage<ListSmsCardsPage>();
            Consult(hash);
            HeadlessPlatform.WaitForPage<EditSMSCardPage>();
            // The edit page reloads every step from the saved card: unit, date, time, risk cell
            // and deviation counts.
            Step(4);
            var picker = Screen.Find<Picker>();
            Assert.Equal(Unit, picker.Items[picker.SelectedIndex]);
            Assert.Equal(new DateTime(2026, 3, 14), Screen.Find<DatePicker>().Date);
            Assert.Equal(new TimeSpan(9, 5, 0), Screen.Find<TimePicker>().Time);
            Step(2);
            Assert.True(Marked("2D"));
            Step(3);
            Screen.Tap("B");
            Assert.Equal("3", Inputs()[1].Text);

            Step(2);
            // Risk cells are exclusive: choosing 1A unmarks 2D.
            Screen.Tap("1A");
            Assert.True(Marked("1A") && !Marked("2D"));
            Step(4);
            Screen.Type(Inputs()[0], "Pátio editado " + Tag);
            // Editing keeps the protocol, so the same hash comes back.
            Assert.Equal(hash, Send());
            Assert.Contains("Cartão SMS alterado com sucesso!", Screen.Texts());

            var card = Api("sms_cards/" + hash)["sms_card"];
            // 1A is stored as 21, while the untouched unit and deviation keep their saved values.
            Assert.Equal("21", (string)card["risk_analysis_id"]);
            Assert.Equal("Pátio editado " + Tag, (string)card["place"]);
            Assert.Equal(Unit, (string)card["configuration_unit"]["name"]);
            Assert.Equal("3", (string)card["deviation"]["b2"]);
        }

        [Fact]
        public void MissingUnitUnknownProtocolAndReadOnlyCard()
        {
            Screen.Tap("Preencher EOB");
            HeadlessPlatform.WaitForPage<SendSMSCardPage>();
            Screen.Tap("Enviar cartão");
            // Without a unit, the send stops at an alert and the form stays open.
            HeadlessPlatform.WaitUntil(() => HeadlessPlatform.LastAlert?.Message == "Selecione a unidade.");
            Assert.IsType<SendSMSCardPage>(HeadlessPlatform.CurrentPage);
            Assert.NotNull(Screen.Find<Picker>());
            var hash = SendQuickCard("Sala " + Tag);

            OpenMenu("Consultar EOB");
            HeadlessPlatform.WaitForPage<ListSmsCardsPage>();
            // An unknown protocol raises an alert and leaves the list page open.
            Consult("XX" + Tag);
            HeadlessPlatform.WaitUntil(() => HeadlessPlatform.LastAlert?.Message == "Protocolo inválido.");
            Assert.IsType<ListSmsCardsPage>(HeadlessPlatform.CurrentPage);

            Consult(hash);
            HeadlessPlatform.WaitForPage<EditSMSCardPage>();
            // With no one signed in, the card opens with no send button and with disabled inputs
            // on each step.
            Assert.Null(Screen.FindByText("Enviar cartão"));
            Step(4);
            Assert.False(Screen.Find<Picker>().IsEnabled);
            Assert.All(Inputs(), e => Assert.False(e.IsEnabled));
            Step(3);
            Screen.Tap("B");
            Assert.All(Inputs(), e => Assert.False(e.IsEnabled));
            Step(2);
            Screen.Tap("1A");
            // Taps on the risk grid are ignored here, so 2D stays marked.
            Assert.True(Marked("2D") && !Marked("1A"));
        }
    }
}

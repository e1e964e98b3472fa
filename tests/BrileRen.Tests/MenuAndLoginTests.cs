/*
 * UI tests of the side menu, the home page buttons, and sign-in and sign-out, plus direct checks
 * of how ConfigDataAccess and LoginService store the user, the auth header and protocols.
 * Navigation is judged on the root NavigatorPage. A menu tap counts as done once the menu has
 * closed and the current page of the detail NavigationPage has the expected type. Sign-in failures
 * show on two channels: a missing password raises an alert, while a wrong password shows a toast
 * through the host's ConsoleToast.
 */
using System;
using System.Linq;
using BrileRen.Database;
using BrileRen.Lang;
using BrileRen.Models;
using BrileRen.Services;
using BrileRen.Views;
using Forms.Headless;
using Xamarin.Forms;
using Xunit;
using Toast = BrileRen.Host.ConsoleToast;

namespace BrileRen.Tests
{
    public class MenuAndLoginTests : AppTest
    {
        /// <summary>
        /// The casts throw unless the main page is a NavigatorPage whose Detail is a
        /// NavigationPage.
        /// </summary>
        static NavigatorPage Root => (NavigatorPage)HeadlessPlatform.Application.MainPage;
        /// <summary>
        /// Reads the user back from storage on every call, so asserts see what was saved.
        /// </summary>
        static UsuarioLogado Stored() => new ConfigDataAccess().GetUsuario();
        static Entry Field(string name) => Screen.FindByName<Entry>(name);

        static void Open(string text, Type page)
        {
            Screen.Tap(text);
            // Both checks are needed. The page type alone can match before the menu closes, for
            // example when Início is chosen while the home page is already shown.
            HeadlessPlatform.WaitUntil(() => !Root.IsPresented && ((NavigationPage)Root.Detail).CurrentPage.GetType() == page);
        }

        static void Sign(string password)
        {
            Screen.Type(Field("Password"), password);
            Screen.Tap(Screen.FindByName<Button>("Login"));
        }

        [Fact]
        public void MenuItemsAndHomeButtonsOpenTheirPages()
        {
            OpenMenu();
            Assert.Contains("Entrar", Screen.Texts());
            Assert.DoesNotContain("Sair", Screen.Texts());
            Open("EOH - Relprev", typeof(NewRelprevPage));
            OpenMenu();
            Open("EOB - SMS", typeof(SendSMSCardPage));
            OpenMenu();
            Open("Depoimentos", typeof(ListTestimoniesPage));
            OpenMenu();
            Open("Consultar EOH", typeof(ListRpAnonymousPage));
            OpenMenu();
            Open("Consultar EOB", typeof(ListSmsCardsPage));
            OpenMenu();
            Open("Início", typeof(InicioPage));
            // Choosing Início leaves the detail stack holding only the home page, rather than
            // pushing another page onto it.
            Assert.Single(((NavigationPage)Root.Detail).Navigation.NavigationStack);

            Open("Preencher EOB", typeof(SendSMSCardPage));
            OpenMenu();
            Open("Início", typeof(InicioPage));
            // Filtering on Button by its text finds the home page's button of that name.
            Screen.Tap(Screen.Find<Button>(b => b.Text == "Depoimentos"));
            HeadlessPlatform.WaitForPage<ListTestimoniesPage>();
        }

        [Fact]
        public void SignInAndOutFromTheMenuAndSignInFromAForm()
        {
            OpenMenu();
            Screen.Tap("Entrar");
            HeadlessPlatform.WaitForPage<LoginPopupPage>();

            // Counts taken before the first attempt let each later wait detect a new toast or a
            // new alert.
            int toasts = Toast.Shown.Count, alerts = HeadlessPlatform.Alerts.Count;
            Screen.Type(Field("Username"), "carlos.mendes");
            Screen.Tap(Screen.FindByName<Button>("Login"));
            HeadlessPlatform.WaitUntil(() => HeadlessPlatform.Alerts.Count > alerts);
            Assert.Equal(AppLang.msgTextAlertaSenhaEmail, HeadlessPlatform.LastAlert.Message);
            // Settle drains the work posted after the alert, so the unchanged toast count shows
            // that a missing password raises no toast.
            Settle();
            Assert.Equal(toasts, Toast.Shown.Count);
            Assert.Null(Stored().username);

            Sign("errada");
            HeadlessPlatform.WaitUntil(() => Toast.Shown.Count > toasts);
            Assert.Equal(AppLang.msgTextAlertaSenhaEmail, Toast.Last);
            // A wrong password clears the password field and stores no user.
            Assert.Equal("", Field("Password").Text);
            Assert.Null(Stored().username);

            Sign("senha123");
            HeadlessPlatform.WaitForPage<InicioPage>();
            Assert.Equal("Carlos Mendes", Stored().name);
            // A successful sign-in stores the user's name and an access token in the header.
            Assert.False(string.IsNullOrEmpty(new ConfigDataAccess().LerHeader().access_token));
            OpenMenu();
            Assert.Contains("Carlos Mendes", Screen.Texts());

            // Declining the logout confirmation keeps the stored user and the name shown in the
            // menu.
            HeadlessPlatform.AnswerNextAlert(false);
            alerts = HeadlessPlatform.Alerts.Count;
            Screen.Tap("Sair");
            HeadlessPlatform.WaitUntil(() => HeadlessPlatform.Alerts.Count > alerts);
            Assert.Equal(AppLang.msgLogout, HeadlessPlatform.LastAlert.Message);
            Settle();
            Assert.Equal("carlos.mendes", Stored().username);
            Assert.Contains("Carlos Mendes", Screen.Texts());

            // Confirming clears the username and the access token, and the menu offers Entrar
            // again.
            HeadlessPlatform.AnswerNextAlert(true);
            Screen.Tap("Sair");
            HeadlessPlatform.WaitUntil(() => Stored().username == null && Screen.Texts().Contains("Entrar"));
            Assert.Null(new ConfigDataAccess().LerHeader().access_token);

            Open("Início", typeof(InicioPage));
            Screen.Tap("Preencher EOH");
            HeadlessPlatform.WaitForPage<NewRelprevPage>();
            Screen.Tap("Galeria");
            HeadlessPlatform.WaitForPage<SendRpSimplifiedPage>();
            // Signing in from inside a form returns to that form instead of the home page.
            Screen.Tap("Entrar com meu usuário");
            HeadlessPlatform.WaitForPage<LoginPopupPage>();
            Screen.Type(Field("Username"), "carlos.mendes");
            Sign("senha123");
            HeadlessPlatform.WaitForPage<SendRpSimplifiedPage>();
            Assert.Equal("Carlos Mendes", Stored().name);
        }

        [Fact]
        public void StoredUserHeaderAndProtocolsFollowTheStorageRules()
        {
            var config = new ConfigDataAccess();
            // On a fresh data folder GetUsuario still returns an object, but its username is null,
            // and that counts as signed out.
            Assert.NotNull(config.GetUsuario());
            Assert.Null(config.GetUsuario().username);
            Assert.False(LoginService.UserIsLoggedIn());

            config.AlterarUsuario(new UsuarioLogado { username = "ana.souza", name = "Ana Souza", password = "gestor123" });
            // With both a user and a header stored, UserIsLoggedIn reports true.
            config.GravarHeader(new Header { access_token = "token", client = "c", uid = "ana.souza" });
            Assert.Equal("Ana Souza", config.GetUsuario().name);
            Assert.True(LoginService.UserIsLoggedIn());

            // Logout keeps a user record but blanks its username and the header's token.
            LoginService.Logout();
            Assert.NotNull(config.GetUsuario());
            Assert.Null(config.GetUsuario().username);
            Assert.Null(config.LerHeader().access_token);
            Assert.False(LoginService.UserIsLoggedIn());

            // Protocols accumulate in the order they are stored.
            config.GravarHash_Id("P-1");
            config.GravarHash_Id("P-2");
            Assert.Equal(new[] { "P-1", "P-2" }, config.GetHashIds());
        }
    }
}

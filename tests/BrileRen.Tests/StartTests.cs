/*
 * Drives the started app through one test: the home page sits under the navigator with its version
 * label, the side menu opens, and a trip to the report page leads back home through the header
 * image.
 */
using BrileRen.Host;
using BrileRen.Views;
using Forms.Headless;
using Xamarin.Forms;
using Xunit;

namespace BrileRen.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void HomeShowsVersionAndHeaderOpensMenuAndGoesHome()
        {
            var first = (NavigatorPage)HeadlessPlatform.Application.MainPage;
            Assert.IsType<InicioPage>(((NavigationPage)first.Detail).CurrentPage);
            Assert.Contains("Versão " + new PlatformVersion().ConsultarVersao(), Screen.Texts());

            OpenMenu();
            Assert.True(first.IsPresented);
            Assert.IsType<MenuPage>(first.Master);

            HeadlessPlatform.Invoke(() => first.IsPresented = false);
            Screen.Tap(Screen.FindByText("Preencher EOH"));
            HeadlessPlatform.WaitForPage<NewRelprevPage>();
            Screen.Tap(Screen.FindByImage("icone_app_home.png"));
            // The home image swaps in a new main page instead of popping the stack, so the test
            // waits for the main page to differ from the first one before looking for home.
            HeadlessPlatform.WaitUntil(() => HeadlessPlatform.Application.MainPage != first);
            Assert.IsType<InicioPage>(HeadlessPlatform.WaitForPage<InicioPage>());
        }
    }
}

/*
 * Sets up a master-detail shell with a new MenuPage as master and InicioPage in a navigation stack
 * as detail, and stores itself in App.MDPage.
 */
namespace BrileRen.Views {
    
    
    public partial class NavigatorPage : Xamarin.Forms.MasterDetailPage {
        
        public NavigatorPage() {
            this.InitializeComponent();
            
            Master = new MenuPage();
            Detail = new Xamarin.Forms.NavigationPage(new InicioPage());
            App.MDPage = this;
            IsPresentedChanged += (sender, e) =>
            {
                // This runs whenever the drawer opens or closes, so each toggle swaps in a newly
                // built MenuPage.
                Master = new MenuPage();
            };
        }
    }
}

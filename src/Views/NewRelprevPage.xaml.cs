/*
 * A Xamarin.Forms page whose layout comes from its compiled XAML, shown without a navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewRelprevPage : ContentPage
    {
        public NewRelprevPage()
        {
            InitializeComponent();
            // This setting only takes effect when the page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}

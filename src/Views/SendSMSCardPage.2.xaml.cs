using Xamarin.Forms;

namespace BrileRen.Views
{
    public partial class SendSMSCardPage : ContentPage
    {
    }
}

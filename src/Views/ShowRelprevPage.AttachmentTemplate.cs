/*
 * Builds the ShowRelprevPage layout at run time: it loads the page's XAML, stores each named
 * element in its field, and gives the attachments ListView an item template made in code. Each
 * attachment row shows audio, video and image icons followed by the file name. Each icon's
 * visibility is bound to a flag on the row's item.
 */
using BrileRen.ViewModels;
using BrileRen.Models;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen.Views
{
    public partial class ShowRelprevPage : ContentPage
    {
        /// <summary>
        /// LoadFromXaml must come first, because FindByName only searches the element tree that
        /// call has just built.
        /// </summary>
        private void __InitComponentRuntime () {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml (this, typeof (ShowRelprevPage)); 
            Cabecalho = this.FindByName<global::BrileRen.Views.CabecalhoViewPage>("Cabecalho");
            FrameAttachments = this.FindByName<global::Xamarin.Forms.Frame>("FrameAttachments");
            AttachmentsList = this.FindByName<global::Xamarin.Forms.ListView>("AttachmentsList");
            // Set only after AttachmentsList has been looked up. This replaces any ItemTemplate
            // the XAML declared for the list.
            AttachmentsList.ItemTemplate = CreateAttachmentTemplate();
            lblAutor0 = this.FindByName<global::Xamarin.Forms.Label>("lblAutor0");
            lblDate0 = this.FindByName<global::Xamarin.Forms.Label>("lblDate0");
            lblComenario0 = this.FindByName<global::Xamarin.Forms.Label>("lblComenario0");
            bv0 = this.FindByName<global::Xamarin.Forms.BoxView>("bv0");
            lblAutor1 = this.FindByName<global::Xamarin.Forms.Label>("lblAutor1");
            lblDate1 = this.FindByName<global::Xamarin.Forms.Label>("lblDate1");
            lblComenario1 = this.FindByName<global::Xamarin.Forms.Label>("lblComenario1");
            bv1 = this.FindByName<global::Xamarin.Forms.BoxView>("bv1");
            lblAutor2 = this.FindByName<global::Xamarin.Forms.Label>("lblAutor2");
            lblDate2 = this.FindByName<global::Xamarin.Forms.Label>("lblDate2");
            lblComenario2 = this.FindByName<global::Xamarin.Forms.Label>("lblComenario2");
            bv2 = this.FindByName<global::Xamarin.Forms.BoxView>("bv2");
            SeeAll = this.FindByName<global::Xamarin.Forms.Button>("SeeAll");
            Comment = this.FindByName<global::Xamarin.Forms.Editor>("Comment");
            Upload = this.FindByName<global::Xamarin.Forms.Button>("Upload");
        }

        private DataTemplate CreateAttachmentTemplate()
        {
            // The factory runs for each cell the ListView creates, so every row gets its own
            // controls and bindings.
            return new DataTemplate(() =>
            {
                var audioIcon = new Image { Source = "icone_audio.png" };
                // The path is resolved against the row's BindingContext, the attachment item, and
                // its value drives IsVisible.
                audioIcon.SetBinding(VisualElement.IsVisibleProperty, "audio_type");

                var videoIcon = new Image { Source = "icone_video.png" };
                videoIcon.SetBinding(VisualElement.IsVisibleProperty, "video_type");

                var imageIcon = new Image { Source = "icone_img.png" };
                imageIcon.SetBinding(VisualElement.IsVisibleProperty, "image_type");

                var fileName = new Label
                {
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Italic
                };
                fileName.SetBinding(Label.TextProperty, "anexo_file_name");

                // A hidden icon takes no space in the horizontal stack, so a row where only
                // image_type is true shows the image icon and then the name.
                var layout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Margin = new Thickness(8),
                    Children = { audioIcon, videoIcon, imageIcon, fileName }
                };

                return new ViewCell { View = layout };
            });
        }
    }
}

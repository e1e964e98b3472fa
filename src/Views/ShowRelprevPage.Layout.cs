/*
 * Builds the report detail page entirely in code and relies on Prism's view-model autowiring to
 * supply the binding context. Three white frames, for report details, attachments and comments,
 * sit inside a scroll view below the shared header. Detail rows are bound labels made by small
 * helpers that pull styles from the application resources. The three comment slots and the see-all
 * button start hidden. The editor's text binds to the view model's Comment property, and the
 * upload button's Clicked event goes to ComentarRelprev.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BrileRen.Converter;
using BrileRen.Helpers;
using Plugin.FileUploader;
using Prism.Behaviors;
using Prism.Mvvm;
using Prism.Navigation;

namespace BrileRen.Views
{
    public partial class ShowRelprevPage : ContentPage
    {
        #region Variables

        private Guid _attachmentId;

        /// <summary>
        /// One border color shared by every frame and by the thin separators between detail rows.
        /// </summary>
        private static readonly Color FrameBorderColor = Color.FromHex("#A8B0B2");

        #endregion

        #region Controls

        private CabecalhoViewPage Cabecalho;
        private Frame FrameAttachments;
        private ListView AttachmentsList;
        private Label lblAutor0;
        private Label lblDate0;
        private Label lblComenario0;
        private BoxView bv0;
        private Label lblAutor1;
        private Label lblDate1;
        private Label lblComenario1;
        private BoxView bv1;
        private Label lblAutor2;
        private Label lblDate2;
        private Label lblComenario2;
        private BoxView bv2;
        private Button SeeAll;
        private Editor Comment;
        private Button Upload;

        #endregion

        /// <summary>
        /// The converters are registered in Resources and also passed directly to the bindings
        /// built below, so both reference the same instances.
        /// </summary>
        private void InitializeComponent()
        {
            var datetimeConverter = new DatetimeConverter();
            var statusConverter = new StatusConverter();

            Resources = new ResourceDictionary();
            Resources.Add("DatetimeToString", datetimeConverter);
            Resources.Add("StatusConverter", statusConverter);

            ViewModelLocator.SetAutowireViewModel(this, true);
            BackgroundImage = "background.png";
            Title = Translate("TituloDetalheRelPrev");

            Cabecalho = new CabecalhoViewPage();

            // Page heading with the home icon
            var homeIcon = new Image { Source = "icone_house.png" };
            var homeTap = new TapGestureRecognizer();
            homeTap.SetBinding(TapGestureRecognizer.CommandProperty, "GoBackCommand");
            homeIcon.GestureRecognizers.Add(homeTap);

            var pageTitle = new Label
            {
                Text = Translate("TitleShowRelprev"),
                HorizontalOptions = LayoutOptions.Start,
                FontSize = 12,
                TextColor = Color.White,
                VerticalOptions = LayoutOptions.End
            };

            var heading = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Start
            };
            heading.Children.Add(homeIcon);
            heading.Children.Add(pageTitle);

            // Report details
            var details = new StackLayout { Orientation = StackOrientation.Vertical };

            details.Children.Add(CreateTitleLabel("lblCodUniq"));
            details.Children.Add(CreateDescriptionLabel("Relprev.cod_uniq"));
            details.Children.Add(CreateSeparator());

            details.Children.Add(CreateTitleLabel("lblSubject"));
            details.Children.Add(CreateDescriptionLabel("Relprev.subject"));
            details.Children.Add(CreateSeparator());

            details.Children.Add(CreateTitleLabel("lblStatus"));
            var statusLine = new StackLayout { Orientation = StackOrientation.Horizontal };
            var statusColor = new BoxView { HeightRequest = 2, WidthRequest = 5 };
            statusColor.SetBinding(BoxView.ColorProperty, new Binding("Relprev.status", converter: statusConverter, converterParameter: "2"));
            statusLine.Children.Add(statusColor);
            statusLine.Children.Add(CreateDescriptionLabel("Relprev.status", statusConverter, "1"));
            details.Children.Add(statusLine);
            details.Children.Add(CreateSeparator());

            details.Children.Add(CreateTitleLabel("lblHashId"));
            details.Children.Add(CreateDescriptionLabel("Relprev.hash_id"));
            details.Children.Add(CreateSeparator());

            details.Children.Add(CreateTitleLabel("lblLocal"));
            var placeLabel = CreateDescriptionLabel("Relprev.place");
            placeLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            details.Children.Add(placeLabel);
            details.Children.Add(CreateSeparator());

            details.Children.Add(CreateTitleLabel("lblData"));
            details.Children.Add(CreateDescriptionLabel("Relprev.event_date", datetimeConverter, "0"));
            details.Children.Add(CreateSeparator());

            details.Children.Add(CreateTitleLabel("lblHora"));
            details.Children.Add(CreateDescriptionLabel("Relprev.event_time", datetimeConverter, "1"));
            details.Children.Add(CreateSeparator());

            details.Children.Add(CreateTitleLabel("lblAircraft"));
            details.Children.Add(CreateDescriptionLabel("Relprev.configuration_aircraft.prefix"));
            details.Children.Add(CreateSeparator());

            details.Children.Add(CreateTitleLabel("lblBase"));
            details.Children.Add(CreateDescriptionLabel("Relprev.configuration_base.name"));
            details.Children.Add(CreateSeparator());

            details.Children.Add(CreateTitleLabel("lblPessoaEnvolvida"));
            details.Children.Add(CreateDescriptionLabel("Relprev.personnel_involved"));
            details.Children.Add(CreateSeparator());

            details.Children.Add(CreateTitleLabel("lblRelatoEvento"));
            var reportLabel = CreateDescriptionLabel("Relprev.report");
            reportLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            details.Children.Add(reportLabel);
            details.Children.Add(CreateSeparator());

            var detailsFrame = new Frame
            {
                Padding = new Thickness(5),
                IsEnabled = false,
                BackgroundColor = Color.White,
                BorderColor = FrameBorderColor,
                Content = details
            };

            // Attachments
            var attachmentsTitle = new Label
            {
                Text = Translate("lblAttachments"),
                FontSize = 18,
                TextColor = Color.Black
            };

            AttachmentsList = new ListView
            {
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None
            };
            AttachmentsList.SetBinding(ListView.ItemsSourceProperty, "Relprev.attachments");
            var attachmentTapped = new EventToCommandBehavior
            {
                EventName = "ItemTapped",
                EventArgsParameterPath = "Item"
            };
            attachmentTapped.SetBinding(EventToCommandBehavior.CommandProperty, "ItemAttachmentTappedCommand");
            AttachmentsList.Behaviors.Add(attachmentTapped);
            AttachmentsList.ItemTemplate = CreateAttachmentTemplate();

            var attachments = new StackLayout { Orientation = StackOrientation.Vertical };
            attachments.Children.Add(attachmentsTitle);
            attachments.Children.Add(AttachmentsList);

            FrameAttachments = new Frame
            {
                Padding = new Thickness(5),
                BackgroundColor = Color.White,
                BorderColor = FrameBorderColor,
                Content = attachments
            };

            // Comments
            var commentsTitle = new Label
            {
                Text = Translate("lblComments"),
                FontSize = 18,
                TextColor = Color.Black
            };

            lblAutor0 = CreateAuthorLabel();
            lblDate0 = CreateDateLabel();
            lblComenario0 = CreateCommentLabel();
            bv0 = CreateCommentLine();

            lblAutor1 = CreateAuthorLabel();
            lblDate1 = CreateDateLabel();
            lblComenario1 = CreateCommentLabel();
            bv1 = CreateCommentLine();

            lblAutor2 = CreateAuthorLabel();
            lblDate2 = CreateDateLabel();
            lblComenario2 = CreateCommentLabel();
            bv2 = CreateCommentLine();

            SeeAll = new Button
            {
                Text = Translate("lblSeeAll"),
                HorizontalOptions = LayoutOptions.End,
                IsVisible = false
            };
            SeeAll.SetBinding(Button.CommandProperty, "AllCommentsCommand");

            var lastComments = new StackLayout { Margin = new Thickness(10, 0, 10, 0) };
            lastComments.Children.Add(CreateCommentBlock(lblAutor0, lblDate0, lblComenario0, bv0));
            lastComments.Children.Add(CreateCommentBlock(lblAutor1, lblDate1, lblComenario1, bv1));
            lastComments.Children.Add(CreateCommentBlock(lblAutor2, lblDate2, lblComenario2, bv2));
            lastComments.Children.Add(SeeAll);

            Comment = new Editor
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Comment.SetBinding(Editor.TextProperty, "Comment");

            var commentFrame = new Frame
            {
                Padding = new Thickness(5),
                HeightRequest = 200,
                BorderColor = FrameBorderColor,
                Content = Comment
            };

            Upload = new Button
            {
                Image = "icone_upload.png",
                BackgroundColor = Color.Transparent
            };
            Upload.Clicked += ComentarRelprev;

            var sendCommentLabel = new Label
            {
                Text = Translate("lblSendComment"),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            var sendComment = new StackLayout();
            sendComment.Children.Add(Upload);
            sendComment.Children.Add(sendCommentLabel);

            var newComment = new StackLayout { Margin = new Thickness(10) };
            newComment.Children.Add(commentFrame);
            newComment.Children.Add(sendComment);

            var comments = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            comments.Children.Add(commentsTitle);
            comments.Children.Add(lastComments);
            comments.Children.Add(newComment);

            var commentsFrame = new Frame
            {
                Padding = new Thickness(5),
                BackgroundColor = Color.White,
                BorderColor = FrameBorderColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = comments
            };

            // Page body
            var body = new StackLayout { Margin = new Thickness(10) };
            body.Children.Add(heading);
            body.Children.Add(detailsFrame);
            body.Children.Add(FrameAttachments);
            body.Children.Add(commentsFrame);

            var scroll = new ScrollView { Content = body };

            var root = new StackLayout();
            root.Children.Add(Cabecalho);
            root.Children.Add(scroll);

            Content = root;
        }

        /// <summary>
        /// Resolves a localized string outside XAML by calling the markup extension directly with a
        /// null service provider.
        /// </summary>
        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static Style GetStyle(string key)
        {
            // The style must already exist in the application's resource dictionary, otherwise the
            // lookup fails.
            return (Style)Application.Current.Resources[key];
        }

        private static Label CreateTitleLabel(string key)
        {
            return new Label
            {
                Text = Translate(key),
                Style = GetStyle("lblRelprevTitle")
            };
        }

        /// <summary>
        /// The path is resolved against the page's binding context, so "Relprev.subject" reads the
        /// subject of the view model's Relprev object.
        /// </summary>
        private static Label CreateDescriptionLabel(string path, IValueConverter converter = null, string parameter = null)
        {
            var label = new Label { Style = GetStyle("lblRelprevDescription") };
            // The converter and parameter are optional. For example, the event date and time use
            // the same datetime converter with parameters "0" and "1".
            label.SetBinding(Label.TextProperty, new Binding(path, converter: converter, converterParameter: parameter));
            return label;
        }

        private static BoxView CreateSeparator()
        {
            return new BoxView
            {
                Color = FrameBorderColor,
                HeightRequest = 1
            };
        }

        private static Label CreateAuthorLabel()
        {
            return new Label
            {
                IsVisible = false,
                FontSize = 11
            };
        }

        private static Label CreateDateLabel()
        {
            return new Label
            {
                IsVisible = false,
                FontSize = 11,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
        }

        private static Label CreateCommentLabel()
        {
            return new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                IsVisible = false
            };
        }

        private static BoxView CreateCommentLine()
        {
            return new BoxView
            {
                BackgroundColor = Color.DarkGray,
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };
        }

        /// <summary>
        /// Places author and date side by side, with the date pushed to the end, above the comment
        /// text and its divider.
        /// </summary>
        private static StackLayout CreateCommentBlock(Label author, Label date, Label text, BoxView line)
        {
            var header = new StackLayout { Orientation = StackOrientation.Horizontal };
            header.Children.Add(author);
            header.Children.Add(date);

            var block = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            block.Children.Add(header);
            block.Children.Add(text);
            block.Children.Add(line);
            return block;
        }
    }
}

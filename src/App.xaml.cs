/*
 * Sets up a Prism application on the DryIoc container: it registers the pages that can be reached
 * by name, sets NavigatorPage as the start page, and exposes static helpers that drive a shared
 * master-detail page. Both helpers read the static MDPage, so it must be assigned before either is
 * called.
 */
using System;
using Newtonsoft.Json;
using Prism;
using Prism.Ioc;
using BrileRen.Views;
using Prism.Behaviors;
using Prism.Mvvm;
using Prism.DryIoc;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BrileRen
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Passes a null initializer, so no platform-specific registrations are added.
        /// </summary>
        public App() : this(null) { }

        public App(IPlatformInitializer initializer) : base(initializer) { }

        /// <summary>
        /// Both helpers below throw NullReferenceException while this is null.
        /// </summary>
        public static MasterDetailPage MDPage { get; set; }
        public static async System.Threading.Tasks.Task MDNavigate(Page page)
        {
            // Closes the flyout so the detail area is visible after navigating.
            MDPage.IsPresented = false;
            // Pushes onto the detail's own stack, so the master-detail shell stays in place.
            await MDPage.Detail.Navigation.PushAsync(page);
        }
        public static async System.Threading.Tasks.Task MDNavigateRoot()
        {
            MDPage.IsPresented = false;
            // Returns the detail area to the first page of its stack.
            await MDPage.Detail.Navigation.PopToRootAsync();
        }
        protected override void OnInitialized()
        {

            // Loads App.xaml resources before any page is built.
            InitializeComponent();

            // Assigned directly, without Prism's navigation service.
            MainPage = new NavigatorPage();
        }
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each registration maps a page type to a navigation key, its class name by default.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<InicioPage>();
            containerRegistry.RegisterForNavigation<NavigatorPage>();
            containerRegistry.RegisterForNavigation<ShowRelprevPage>();
            containerRegistry.RegisterForNavigation<ListRelprevPage>();
            containerRegistry.RegisterForNavigation<ListTestimoniesPage>();
            containerRegistry.RegisterForNavigation<ListRpAnonymousPage>();
            containerRegistry.RegisterForNavigation<MediaPage>();
            containerRegistry.RegisterForNavigation<CommentsPage>();
            containerRegistry.RegisterForNavigation<SendRelprevPage>();
            containerRegistry.RegisterForNavigation<SendSMSCardPage>();
            containerRegistry.RegisterForNavigation<EditSMSCardPage>();
            containerRegistry.RegisterForNavigation<SendTestimonyPage>();
            containerRegistry.RegisterForNavigation<SendTestimonyFinalPage>();
            containerRegistry.RegisterForNavigation<SendRpSimplifiedPage>();
            containerRegistry.RegisterForNavigation<NewRelprevPage>();
            containerRegistry.RegisterForNavigation<LoginPopupPage>();
        }
    }
}

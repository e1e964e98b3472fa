// Stand-in for Prism's page navigation service (Prism.Navigation): navigates by the names RegisterForNavigation gave,
// on the Navigation of the page that holds the view it was made for.
using System;
using System.Threading.Tasks;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.Navigation
{
    internal class PageNavigationService : INavigationService
    {
        private readonly Element _view;

        // The view is a page, or a view inside one (such as a header), whose page is looked up when navigating.
        public PageNavigationService(Element view)
        {
            _view = view;
        }

        public async Task NavigateAsync(string name, NavigationParameters parameters = null)
        {
            parameters = parameters ?? new NavigationParameters();
            var current = GetPage();
            var container = ContainerLocator.Container ?? throw new InvalidOperationException("No application container is set.");
            var page = (Page)container.Resolve(name);

            (page.BindingContext as INavigatingAware)?.OnNavigatingTo(parameters);
            await current.Navigation.PushAsync(page);
            (current.BindingContext as INavigatedAware)?.OnNavigatedFrom(parameters);
            (page.BindingContext as INavigatedAware)?.OnNavigatedTo(parameters);
        }

        public async Task GoBackAsync(NavigationParameters parameters = null)
        {
            parameters = parameters ?? new NavigationParameters();
            var navigation = GetPage().Navigation;
            var stack = navigation.NavigationStack;
            var previous = stack.Count > 1 ? stack[stack.Count - 2] : null;

            var popped = await navigation.PopAsync();
            (popped?.BindingContext as INavigatedAware)?.OnNavigatedFrom(parameters);
            (previous?.BindingContext as INavigatedAware)?.OnNavigatedTo(parameters);
        }

        public Task GoBackToRootAsync()
        {
            return GetPage().Navigation.PopToRootAsync();
        }

        private Page GetPage()
        {
            var element = _view;
            while (element != null && !(element is Page))
            {
                element = element.Parent;
            }
            return (Page)element ?? throw new InvalidOperationException(_view.GetType().Name + " is not on a page.");
        }
    }
}

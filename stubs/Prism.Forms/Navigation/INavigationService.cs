// Stand-in for Prism's navigation contracts (Prism.Navigation): INavigationService and the interfaces a view model
// implements to hear of navigation (INavigatingAware, INavigatedAware, INavigationAware, IDestructible).
using System.Threading.Tasks;

namespace Prism.Navigation
{
    public interface INavigationService
    {
        Task NavigateAsync(string name, NavigationParameters parameters = null);

        Task GoBackAsync(NavigationParameters parameters = null);

        Task GoBackToRootAsync();
    }

    public interface INavigatingAware
    {
        void OnNavigatingTo(NavigationParameters parameters);
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(NavigationParameters parameters);

        void OnNavigatedTo(NavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware, INavigatingAware
    {
    }

    public interface IDestructible
    {
        void Destroy();
    }
}

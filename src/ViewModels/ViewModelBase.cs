/*
 * Base view model that implements Prism's navigation and destroy callbacks as empty virtual
 * methods, so a subclass overrides only the ones it needs. It keeps the injected navigation
 * service for subclasses and offers a bindable Title.
 */
using Prism.Mvvm;
using Prism.Navigation;

namespace BrileRen.ViewModels
{
    public class ViewModelBase : BindableBase, INavigationAware, INavigatedAware, INavigatingAware, IDestructible
    {
        protected INavigationService NavigationService
        {
            get;
            // The private setter means only the constructor assigns the service.
            private set;
        }

        string _title;
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }

        public ViewModelBase(INavigationService navigationService)
        {
            NavigationService = navigationService;
        }

        public virtual void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        public virtual void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingTo(NavigationParameters parameters)
        {
        }

        public virtual void Destroy()
        {
        }
    }
}

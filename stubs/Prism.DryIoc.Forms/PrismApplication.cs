// Stand-in for Prism.DryIoc's PrismApplication (Prism.DryIoc): the app's base, which fills its container and then
// lets the app start.
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        // Registers the app's types, then the platform's, then calls OnInitialized. The container becomes
        // ContainerLocator.Container, where view models and navigation find it.
        protected PrismApplication(IPlatformInitializer initializer)
        {
            var container = new PrismContainer();
            ContainerLocator.Container = container;
            RegisterTypes(container);
            initializer?.RegisterTypes(container);
            OnInitialized();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}

// Stand-in for Prism's container interfaces (Prism.Ioc: IContainerRegistry, IContainerProvider) and for its
// ContainerLocator, through which the navigation and view model parts find the application's container.
using System;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        // Registers the page for navigation under its type name.
        void RegisterForNavigation<TView>() where TView : Page;
    }

    public interface IContainerProvider
    {
        // Builds the type through its public constructor; a parameter that one of the instances fits takes that
        // instance, any other is built the same way.
        object Resolve(Type type, params object[] instances);

        // Builds the page registered for navigation under the name.
        object Resolve(string name);
    }

    public static class ContainerLocator
    {
        // The container of the running application (set by PrismApplication).
        public static IContainerProvider Container { get; set; }
    }
}

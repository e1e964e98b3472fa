// Stand-in for Prism's IPlatformInitializer (Prism): a platform head's registrations, passed to PrismApplication.
using Prism.Ioc;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }
}

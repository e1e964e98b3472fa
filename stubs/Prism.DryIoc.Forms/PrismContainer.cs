// Stand-in for the DryIoc container behind Prism.DryIoc's PrismApplication: pages registered for navigation by
// name, and any concrete type built through its public constructor.
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Ioc;
using Xamarin.Forms;

namespace Prism.DryIoc
{
    internal class PrismContainer : IContainerRegistry, IContainerProvider
    {
        private readonly Dictionary<string, Type> _pages = new Dictionary<string, Type>();

        public void RegisterForNavigation<TView>() where TView : Page
        {
            _pages[typeof(TView).Name] = typeof(TView);
        }

        public object Resolve(string name)
        {
            if (!_pages.TryGetValue(name, out var type))
            {
                throw new InvalidOperationException("No page is registered for navigation as " + name + ".");
            }
            return Resolve(type);
        }

        // Takes the public constructor with the most parameters; each parameter is an instance that fits it, or is
        // built the same way.
        public object Resolve(Type type, params object[] instances)
        {
            var instance = instances.FirstOrDefault(type.IsInstanceOfType);
            if (instance != null)
            {
                return instance;
            }
            if (type.IsAbstract || type.IsInterface)
            {
                throw new InvalidOperationException("Cannot build " + type.FullName + ": nothing is given for it.");
            }

            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
                ?? throw new InvalidOperationException("Cannot build " + type.FullName + ": it has no public constructor.");
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType, instances)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}

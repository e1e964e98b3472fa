// Stand-in for Prism's ViewModelLocator (Prism.Mvvm): the AutowireViewModel attached property, which gives a view
// of <Namespace>.Views.<View> a new <Namespace>.ViewModels.<View>ViewModel as its BindingContext.
using System;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool), typeof(ViewModelLocator), false, propertyChanged: OnAutowireViewModelChanged);

        public static bool GetAutowireViewModel(BindableObject bindable) => (bool)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool value) => bindable.SetValue(AutowireViewModelProperty, value);

        // Runs while the view's InitializeComponent sets the property, so the view model is in place when it returns.
        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bool)newValue)
            {
                return;
            }

            var viewType = bindable.GetType();
            var viewNamespace = viewType.Namespace ?? "";
            if (!viewNamespace.EndsWith(".Views"))
            {
                return;
            }
            var viewModelName = viewNamespace.Substring(0, viewNamespace.Length - ".Views".Length) + ".ViewModels." + viewType.Name + "ViewModel";
            var viewModelType = viewType.Assembly.GetType(viewModelName);
            if (viewModelType == null)
            {
                return;
            }

            var container = ContainerLocator.Container ?? throw new InvalidOperationException("No application container is set to build " + viewModelName + ".");
            bindable.BindingContext = container.Resolve(viewModelType, new PageNavigationService((Element)bindable));
        }
    }
}

/*
 * Header view model with two commands: OpenNavigatorCommand sets IsPresented on App.MDPage to
 * true, and HomeCommand replaces the application's root page with a new NavigatorPage.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using BrileRen.Models;
using BrileRen.Helpers;
using BrileRen.Views;

namespace BrileRen.ViewModels
{
    public class CabecalhoViewPageViewModel : BindableBase
    {
        #region Services 

        INavigationService _navigationService { get; }


        #endregion
        #region -----  Commands  ------

        public DelegateCommand OpenNavigatorCommand { get; set; }
        public DelegateCommand HomeCommand { get; set; }




        #endregion
        #region Cosntructor

        public CabecalhoViewPageViewModel(

            INavigationService navigationService)
        {

            _navigationService = navigationService;

            OpenNavigatorCommand = new DelegateCommand(OpenNavigator);
            HomeCommand = new DelegateCommand(Home);

        }

        #endregion
        #region ------  Methods  -------


        void OpenNavigator()
        {
            App.MDPage.IsPresented = true;
        }

        void Home()
        {
            // Assigning MainPage bypasses _navigationService and drops the current page stack, so
            // every Home call builds a fresh NavigatorPage.
            Application.Current.MainPage = new NavigatorPage();
        }


        #endregion
    }
}

/*
 * Shows a list of services bound to a view model, where picking one opens a detail page for that
 * service type and tapping the title icon returns to the home page. Each time the page appears it
 * checks connectivity first. When offline it shows an alert and stops. Otherwise it builds,
 * initializes and binds a new view model behind a loading dialog, and reports any failure as an
 * alert.
 */
using GaldeRix.ViewModels;
using GaldeRix.Common.Enums;
using System;
using GaldeRix.Common;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GaldeRix.Models;
using GaldeRix.Common.Resources;
using Plugin.Connectivity;
using Acr.UserDialogs;
using GaldeRix.Common.Exceptions;

namespace GaldeRix.Views.Bienestar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BienestarSelectServicePage : ContentPage
    {
        BienestarSelectServicePageViewModel ViewModel;

        /// <summary>
        /// Yields null when the application's main page is not a MainPage.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        public BienestarSelectServicePage()
        {
            InitializeComponent();
            lblSelectService.Text = TextResources.Label_Services;

            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => GoToHomePage())
            });
        }

        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        private async void servicesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Also filters the null selection raised when the selection is cleared below.
            if (!(e.SelectedItem is BienestarServiceItem item))
                return;

            await Navigation.PushAsync(new BienestarServiceDetailPage((BienestarServiceType)item.Type));

            // Clearing the selection lets the same item be picked again after returning; this
            // re-raises ItemSelected with null.
            servicesListView.SelectedItem = null;
        }

        protected async override void OnAppearing()
        {
            // When offline, no view model is built, so the binding context from the previous
            // appearance stays, or is unset on the first one.
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(),
                    TextResources.ErrorMessage_NoInternetConection,
                    TextResources.AlertButton_Ok.ToUpper());

                base.OnAppearing();
                return;
            }

            // Disposing closes the loading dialog when the block ends, including after an error
            // alert.
            using (UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage, null, null, true))
            {
                try
                {
                    // A fresh view model on every appearance means returning from the detail page
                    // reloads the list.
                    ViewModel = new BienestarSelectServicePageViewModel(TextResources.ButtonLabel_Bienestar);
                    ViewModel.Initialize();
                    BindingContext = ViewModel;
                }
                catch (ServiceProviderException)
                {
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper()
                        , TextResources.ErrorMessage_ServiceUnavailable, TextResources.AlertButton_Ok.ToUpper());
                }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper()
                        , TextResources.ErrorMessage_UnknownError, TextResources.AlertButton_Ok.ToUpper());
                }
            }

            base.OnAppearing();
        }
    }
}

/*
 * Lets the user pick a specialty for a given pet, then opens the reason-for-consultation page with
 * both. On each appearance it checks connectivity, reloads the root page's menu items, and builds,
 * initializes and binds a new view model while a loading dialog is shown. Failures show an alert
 * instead of binding. Tapping the title icon returns to the home page through the main page.
 */
using Acr.UserDialogs;
using GaldeRix.Common.Exceptions;
using GaldeRix.Common.Resources;
using GaldeRix.Models;
using GaldeRix.ViewModels;
using System;
using Plugin.Connectivity;

using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace GaldeRix.Views.VEL
{

    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class CallingVetSelectSpecialtyPage : ContentPage
    {

        /// <summary>
        /// Replaced on each successful appearance and stays null until the first one.
        /// </summary>
        CallingVetSelectSpecialtyViewModel ViewModel;



        /// <summary>
        /// Null when the application's main page is not a MainPage.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        private Pet Pet { get; set; }


        public CallingVetSelectSpecialtyPage(Pet pet)

        {

            InitializeComponent();

            // Kept so it can be passed to the next page along with the chosen specialty.
            Pet = pet;

            lblSelectSpecialty.Text = TextResources.CallingDoctorSelectSpecialty_Title;

            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => GoToHomePage())
            });
        }
        async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }


        async void specialtiesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Specialty;

            // Clearing the selection below raises this event again with a null item, and this
            // check ignores it.
            if (item == null)
            {
                return;
            }

            await Navigation.PushAsync(new CallingVetReasonForConsultationPage(Pet, item));

            // Cleared after navigating so the same specialty can be chosen again on return.
            specialtiesListView.SelectedItem = null;

        }



        protected override async void OnAppearing()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_NoInternetConection, TextResources.AlertButton_Ok.ToUpper());
                // When offline, nothing is loaded or bound, but the base handler still runs.
                base.OnAppearing();
                return;
            }

            // The loading dialog is dismissed when this block exits, which comes after any error
            // alert has been closed.
            using (UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage))
            {
                try
                {
                    await RootPage.LoadMenuItems();

                    ViewModel = new CallingVetSelectSpecialtyViewModel(TextResources.CallingDoctorSelectSpecialty_Title);
                    // Binding happens only after Initialize completes, so a failure leaves the
                    // previous binding context in place.
                    await ViewModel.Initialize();

                    BindingContext = ViewModel;
                }
                catch (ServiceProviderException)
                {
                    // A ServiceProviderException shows a service-unavailable message, and any
                    // other exception shows a generic one.
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_ServiceUnavailable, TextResources.AlertButton_Ok.ToUpper());
                }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_UnknownError, TextResources.AlertButton_Ok.ToUpper());
                }
            }

            base.OnAppearing();
        }
    }

}

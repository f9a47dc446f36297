/*
 * Shows a list of specialties and opens the reason-for-consultation page for the chosen one,
 * passing its id and name. Each time the page appears it checks connectivity. It then reloads the
 * root page's menu items under a loading dialog and builds, initializes and binds a fresh view
 * model. Service and other errors are shown as alerts rather than rethrown.
 */
using GaldeRix.Common.Exceptions;
using GaldeRix.Common.Resources;
using GaldeRix.ViewModels;
using System;
using Plugin.Connectivity;
using GaldeRix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;

namespace GaldeRix.Views.Bienestar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BienestarSelectSpecialtyPage : ContentPage
    {
        BienestarSelectSpecialtyViewModel ViewModel;
        /// <summary>
        /// The app's current main page, read as MainPage; it supplies menu loading and home
        /// navigation.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        public BienestarSelectSpecialtyPage()
        {
            InitializeComponent();

            lblSelectSpecialty.Text = TextResources.CallingDoctorSelectSpecialty_Title;

            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    GoToHomePage();
                })
            });
        }

        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        private async void specialtiesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Specialty;
            // Clearing SelectedItem after navigation raises this handler again with null, which
            // this guard ignores.
            if (item == null)
            {
                return;
            }

            // The selection is cleared after the push so the same specialty can be chosen again
            // later.
            await Navigation.PushAsync(new BienestarReasonForConsultationPage(item.Id, item.Name));

            // Manually deselect item
            specialtiesListView.SelectedItem = null;
        }

        protected override async void OnAppearing()
        {
            // When offline, no view model is built, so the binding context keeps its previous
            // value, which is null on first appearance.
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert
                    (TextResources.AlertTitle_Message.ToUpper(),
                    TextResources.ErrorMessage_NoInternetConection,
                    TextResources.AlertButton_Ok.ToUpper());

                base.OnAppearing();
                return;
            }

            // The using block closes the loading dialog on every exit, including after a caught
            // error.
            using (UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage, null, null, true, MaskType.Black))
            {
                try
                {
                    await RootPage.LoadMenuItems();

                    ViewModel = new BienestarSelectSpecialtyViewModel(TextResources.CallingDoctorSelectSpecialty_Title);
                    await ViewModel.Initialize();
                    // The binding is set only after Initialize succeeds, so a failure leaves the
                    // earlier context in place.
                    BindingContext = ViewModel;
                }
                catch (ServiceProviderException)
                {
                    await Application.Current.MainPage.DisplayAlert
                                           (TextResources.AlertTitle_Error.ToUpper(),
                                           TextResources.ErrorMessage_ServiceUnavailable,
                                           TextResources.AlertButton_Ok.ToUpper());
                }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert
                                           (TextResources.AlertTitle_Error.ToUpper(),
                                           TextResources.ErrorMessage_UnknownError,
                                           TextResources.AlertButton_Ok.ToUpper());
                }
            }

            base.OnAppearing();
        }
    }
}

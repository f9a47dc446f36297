/*
 * Runs the specialty selection screen of the calling-doctor flow. Each time the page appears, it
 * checks connectivity, reloads the root page's menu, builds and initializes a fresh view model,
 * and binds it, showing an alert if any step fails. Choosing a specialty pushes the
 * reason-for-consultation page with that specialty's id and name. Tapping the title icon returns
 * to the home page.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingDoctorSelectSpecialtyPage : ContentPage
    {
        /// <summary>
        /// Replaced on every appearance, so coming back from the next page reloads the specialties.
        /// </summary>
        ViewModels.CallingDoctorSelectSpecialtyViewModel ViewModel;
        /// <summary>
        /// The `as` cast yields null when the main page is not a MainPage, and any call through
        /// RootPage would then throw.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;

        public CallingDoctorSelectSpecialtyPage()
        {
            InitializeComponent();
            lblSelectSpecialty.Text = Common.Resources.TextResources.CallingDoctorSelectSpecialty_Title;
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

        async void specialtiesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as Models.Specialty;
            // Setting SelectedItem to null below raises this event again with no item. This check
            // stops that from navigating a second time.
            if (item == null)
                return;
            await Navigation.PushAsync(new CallingDoctorReasonForConsultationPage(item.Id,item.Name));

            // Manually deselect item.
            specialtiesListView.SelectedItem = null;
        }

        protected async override void OnAppearing()
        {
            // When offline, nothing is loaded, so the previous ViewModel and BindingContext stay
            // in place.
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert(Common.Resources.TextResources.AlertTitle_Message.ToUpper(), Common.Resources.TextResources.ErrorMessage_NoInternetConection, Common.Resources.TextResources.AlertButton_Ok.ToUpper());
                base.OnAppearing();
                return;
            }

            // The loading dialog is disposed when the using block exits, including the early
            // returns in the catch blocks.
            using (Acr.UserDialogs.UserDialogs.Instance.Loading(Common.Resources.TextResources.UserDialog_LoadingMessage))
            {
                try
                {
                    await RootPage.LoadMenuItems();

                    ViewModel = new ViewModels.CallingDoctorSelectSpecialtyViewModel(Common.Resources.TextResources.CallingDoctorSelectSpecialty_Title);
                    await ViewModel.Initialize();
                    // Binding happens only after Initialize finishes, so the page never binds a
                    // half-loaded model.
                    BindingContext = ViewModel;
                }
                catch (Common.Exceptions.ServiceProviderException)
                {
                    await Application.Current.MainPage.DisplayAlert(Common.Resources.TextResources.AlertTitle_Error.ToUpper(), Common.Resources.TextResources.ErrorMessage_ServiceUnavailable, Common.Resources.TextResources.AlertButton_Ok.ToUpper());
                    // base.OnAppearing is still called on each error path before returning.
                    base.OnAppearing();
                    return;
                }
                catch (Exception)
                {
                    await Application.Current.MainPage.DisplayAlert(Common.Resources.TextResources.AlertTitle_Error.ToUpper(), Common.Resources.TextResources.ErrorMessage_UnknownError, Common.Resources.TextResources.AlertButton_Ok.ToUpper());
                    base.OnAppearing();
                    return;
                }

            }
            base.OnAppearing();

        }
    }
}

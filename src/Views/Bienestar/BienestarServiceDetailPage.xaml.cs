/*
 * Shows the detail page for one wellness service type. The constructor builds a view model for
 * that type, picks a title by type, and wires the title icon to go home. OnAppearing checks
 * connectivity first, then initializes the view model under a loading dialog and binds it. The
 * call button pushes the user data page.
 */
using Plugin.Connectivity;
using GaldeRix.Common.Enums;
using GaldeRix.Common.Resources;
using GaldeRix.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views.Bienestar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BienestarServiceDetailPage : ContentPage
    {
        private BienestarServiceDetailPageViewModel ViewModel;
        private BienestarServiceType ServiceType;
        /// <summary>
        /// Stays null for any service type the constructor's switch does not list.
        /// </summary>
        private string _Title;
        /// <summary>
        /// The as-cast yields null when the application's main page is not a MainPage.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        public BienestarServiceDetailPage(BienestarServiceType serviceType)
        {
            InitializeComponent();

            ServiceType = serviceType;
            ViewModel = new BienestarServiceDetailPageViewModel(serviceType);

            switch (serviceType)
            {
                case BienestarServiceType.Nutrition:
                    _Title = TextResources.PageTitle_ServiceDetail_Nutrition;
                    break;
                case BienestarServiceType.Psychology:
                    _Title = TextResources.PageTitle_ServiceDetail_Psychology;
                    break;
                case BienestarServiceType.PersonalTrainer:
                    _Title = TextResources.PageTitle_ServiceDetail_PersonalTrainer;
                    break;
            }

            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => { GoToHomePage(); }) });
            btnCaller.Text = TextResources.ButtonLabel_Call.ToUpper();
        }

        private async void btnCaller_Clicked(object sender, EventArgs e)
        {
            // Pushes onto this page's own navigation stack, so back returns here.
            await Navigation.PushAsync(new BienestarUserDataPage());
        }

        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }
        protected async override void OnAppearing()
        {
            // When offline, an alert is shown and initialization is skipped, so the binding
            // context is left unchanged.
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_NoInternetConection, TextResources.AlertButton_Ok.ToUpper());
                base.OnAppearing();
                return;
            }

            // The loading dialog closes when the using block exits, after any error alert has been
            // awaited.
            using (Acr.UserDialogs.UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage))
            {
                try
                {
                    // Runs before binding so bindings read loaded data; if it throws, the binding
                    // context is not set.
                    ViewModel.Initialize();

                    this.BindingContext = ViewModel;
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

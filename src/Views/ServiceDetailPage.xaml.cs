/*
 * Shows the details of one service and offers a call action that depends on the service type. The
 * constructor stores the title, service id and type id, and wires a tap on the title icon to
 * navigate home through the app's main page. Each time the page appears, it first checks
 * connectivity and, if offline, shows an alert and stops. Otherwise it builds a fresh view model,
 * loads it with the service id, reveals the call button and renders the view model's HTML. The
 * call button's click handler uses the stored type id to choose its action and turns exceptions
 * into alerts.
 */
using GaldeRix.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Settings;
using Plugin.Connectivity;
using Xamarin.Essentials;
using GaldeRix.Common.Enums;
using GaldeRix.Common.Resources;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServiceDetailPage : ContentPage
    {
        /// <summary>
        /// Null until the first connected appearance, and replaced on each later one.
        /// </summary>
        ServiceDetailViewModel viewModel;

        /// <summary>
        /// Set once in the constructor: the service id is read when the page appears, and the type
        /// id on click.
        /// </summary>
        private int ServiceId;
        private int ServiceTypeId;
        private string _Title;

        // Constructors

        private MainPage RootPage => Application.Current.MainPage as MainPage;
        public ServiceDetailPage(string title, int serviceId, int serviceTypeId)
        {
            this.InitializeComponent();

            _Title = title;
            ServiceId = serviceId;
            ServiceTypeId = serviceTypeId;

            // Tapping the title icon navigates back to the home page.
            var imageTapGestureRecognizerForTitleImage = new TapGestureRecognizer();
            imageTapGestureRecognizerForTitleImage.Command = new Command(() =>
            {
                GoToHomePage();
            });
            this.imgTitleIcon.GestureRecognizers.Add(imageTapGestureRecognizerForTitleImage);
        }

        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        // Overridden Methods
        protected async override void OnAppearing()
        {
            // When offline, any view model from an earlier visit is kept, and base.OnAppearing
            // still runs before the early return.
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert(
                    TextResources.AlertTitle_Message.ToUpper(),
                    TextResources.ErrorMessage_NoInternetConection,
                    TextResources.AlertButton_Ok.ToUpper());
                base.OnAppearing();
                return;
            }

            // A new view model is created on every appearance, so the data reloads each time the
            // page is shown.
            viewModel = new ServiceDetailViewModel(_Title);
            await viewModel.Initialize(ServiceId);

            btnCaller.Text = "LLAMAR";

            btnCaller.IsVisible = true;

            // When the HTML is empty or whitespace, the web view keeps whatever source it had
            // before.
            if (!string.IsNullOrWhiteSpace(viewModel.HtmlContent))
            {
                this.wbvDetails.Source = new HtmlWebViewSource { Html = viewModel.HtmlContent };
            }
            base.OnAppearing();
        }
        private void btnCaller_Clicked(object sender, EventArgs e)
        {
            try
            {
                switch (ServiceTypeId)
                {
                    case (int)ServiceTypes.SOPORTE_TECNOLOGICO:
                        // Technological support opens a WhatsApp support chat; emergencies and
                        // dentistry dial the support line. Any other type id does nothing when tapped.
                        Xamarin.Forms.OpenWhatsApp.Chat.Open("+5491100000000", "Soporte tecnológico welraLin...");
                        break;
                    case (int)ServiceTypes.EMERGENCIAS:
                        PhoneDialer.Open("08109999999");
                        break;
                    case (int)ServiceTypes.ODONTOLOGIA:
                        PhoneDialer.Open("08109999999");
                        break;
                    default:
                        break;
                }

            }
            catch (FeatureNotSupportedException)
            {
                // The alert is started but not awaited, because this handler is synchronous.
                Application.Current.MainPage.DisplayAlert(
                   TextResources.AlertTitle_Error.ToUpper(),
                   TextResources.ErrorMessage_FeatureNotSupportedForDevice,
                   TextResources.AlertButton_Ok.ToUpper());
            }
            catch (Exception)
            {
                Application.Current.MainPage.DisplayAlert(
                   TextResources.AlertTitle_Error.ToUpper(),
                   TextResources.ErrorMessage_UnknownError,
                   TextResources.AlertButton_Ok.ToUpper());
            }
        }
    }
}

/*
 * Shows a support page whose title and body text come from localized resources, with a call button
 * that opens a chat to a fixed number and message. Tapping the title icon navigates home through
 * the application's root page, and failures to open the chat are reported as alerts.
 */
using GaldeRix.Common.Helpers;
using Plugin.Settings;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TechnologicalSupportPage : ContentPage
    {
        /// <summary>
        /// The as-cast yields null when the current main page is of another type.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        public TechnologicalSupportPage()
        {
            InitializeComponent();

            lblTitle.Text = Common.Resources.TextResources.PageTitle_TechnologicalSupport;
            lblSupportText1.Text = Common.Resources.TextResources.SoporteTecnologico_Text_1;
            lblSupportText2.Text = Common.Resources.TextResources.SoporteTecnologico_Text_2;

            btnCaller.Text = "LLAMAR";

            // The icon's tap runs GoToHomePage through a Command.
            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(GoToHomePage),
            });
        }

        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        private void btnCaller_Clicked(object sender, EventArgs e)
        {
            // An unsupported device gets its own message; any other exception falls to the generic
            // unknown-error alert, so the specific catch must stay first.
            try
            {
                Xamarin.Forms.OpenWhatsApp.Chat.Open("+5491155550100", "Soporte tecnológico welraLin...");
            }
            catch (FeatureNotSupportedException)
            {
                // The alert is not awaited, so the handler returns while it is still showing.
                Application.Current.MainPage.DisplayAlert(Common.Resources.TextResources.AlertTitle_Error.ToUpper(), Common.Resources.TextResources.ErrorMessage_FeatureNotSupportedForDevice, Common.Resources.TextResources.AlertButton_Ok.ToUpper());
            }
            catch (Exception)
            {
                Application.Current.MainPage.DisplayAlert(Common.Resources.TextResources.AlertTitle_Error.ToUpper(), Common.Resources.TextResources.ErrorMessage_UnknownError, Common.Resources.TextResources.AlertButton_Ok.ToUpper());
            }
        }
    }
}

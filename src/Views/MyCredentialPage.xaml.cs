/*
 * Displays the signed-in user's upper-cased full name and identifier from the session login data,
 * alerts on any failure reading them, and sends title-icon taps to the main page's home
 * navigation.
 */
using GaldeRix.Common.Helpers;
using GaldeRix.Common.Resources;
using GaldeRix.Common.SharedTypes;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCredentialPage : ContentPage
    {
        /// <summary>
        /// Yields null when the application's main page is not a MainPage.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        public MyCredentialPage()
        {
            InitializeComponent();
            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => GoToHomePage())
            });

            // Null login data or null fields throw here, landing in the generic alert below.
            try
            {
                LoginData loginData = SessionHelper.LoginData;
                lblFullName.Text = loginData.nombre.ToUpper() + " " + loginData.apellido.ToUpper();
                lblIdentifier.Text = loginData.documento.ToUpper();
            }
            catch (Exception)
            {
                Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_UnknownError, TextResources.AlertButton_Ok.ToUpper());
            }
        }

        /// <summary>
        /// Async void lets the parameterless tap command start navigation without awaiting it.
        /// </summary>
        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }
    }
}

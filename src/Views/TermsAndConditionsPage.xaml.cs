using GaldeRix.Common.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views
{
    /// <summary>
    /// Terms and Conditions page class.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TermsAndConditionsPage : ContentPage
    {
        /// <summary>
        /// Root page of the application.
        /// </summary>
        MainPage RootPage
        {
            // Yields null when the app's main page is not a MainPage, so callers must expect a
            // possibly missing root page.
            get { return Application.Current.MainPage as MainPage; }
        }

        /// <summary>
        /// Constructor of TermsAndConditions class.
        /// </summary>
        public TermsAndConditionsPage()
        {
            InitializeComponent();

            lblTitle.Text = Common.Resources.TextResources.PageTitle_TermsAndConditions;
            lblTermsAndConditions1.Text = Common.Resources.TextResources.TermsAndConditions;
            btnContiniue.Text = Common.Resources.TextResources.ButtonLabel_Continue.ToUpper();
            lblAcceptTermsAndConditions.Text = Common.Resources.TextResources.Label_AcceptTermsAndConditions;
            // Starts disabled so the terms cannot be accepted before the switch is turned on; only
            // the Toggled handler enables it.
            btnContiniue.IsEnabled = false;
        }

        /// <summary>
        /// Event handler of btnContiniue_Clicked event.
        /// </summary>
        /// <param name="sender"> Parameter that represents the btnContiniue object of this event. </param>
        /// <param name="e"> Parameter that represents the object of the btnContiniue_Clicked event. </param>
        async void btnContiniue_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // Saved before navigating, so a failed save stops the user on this page instead of
                // reaching the home page.
                SessionHelper.SaveTermsAndConditionsReading();
                //Go to home page
                await RootPage.GoToHomePage();
            }
            catch
            {
                // Any exception from saving or navigation lands here; a null root page also ends
                // here as an error alert.
                await Application.Current.MainPage.DisplayAlert(
                    Common.Resources.TextResources.AlertTitle_Error.ToUpper(),
                    Common.Resources.TextResources.ErrorMessage_ErrorWhileSavingTermsAndConditions,
                    Common.Resources.TextResources.AlertButton_Ok.ToUpper());
            }
        }

        /// <summary>
        /// Event hanlder of swAcceptTermsAndConditions_Toggled event.
        /// </summary>
        /// <param name="sender"> Parameter that represents the swAcceptTermsAndConditions object of this event. </param>
        /// <param name="e"> Parameter that represents the object of the swAcceptTermsAndConditions_Toggled event. </param>
        void swAcceptTermsAndConditions_Toggled(object sender, ToggledEventArgs e)
        {
            Switch switchSender = sender as Switch;

            // Ignores events not raised by a Switch, leaving the button state unchanged.
            if (switchSender == null)
            {
                return;
            }

            //Enable the continue button depending on the status of the switch control
            btnContiniue.IsEnabled = switchSender.IsToggled;
        }
    }
}

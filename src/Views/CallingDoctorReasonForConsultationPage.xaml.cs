/*
 * Shows the chosen specialty, collects a reason for consultation through a bound view model, and
 * on Call pushes a status page carrying the specialty id and that reason. Tapping the title icon
 * returns to the home page through the application's main page.
 */
using GaldeRix.ViewModels;
using GaldeRix.Common.Resources;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingDoctorReasonForConsultationPage : ContentPage
    {
        #region Privated Fields

        /// <summary>
        /// Created in the constructor and set as the BindingContext, so the view binds to it for
        /// the entered reason.
        /// </summary>
        private CallingDoctorReasonForConsultationViewModel ViewModel = null;
        #endregion

        #region Private Properties

        /// <summary>
        /// Uses an "as" cast, so this is null whenever the application's main page is not a
        /// MainPage.
        /// </summary>
        private MainPage RootPage { get => Application.Current.MainPage as MainPage; }

        /// <summary>
        /// Kept only to be passed on to CallingDoctorStatusPage when Call is pressed.
        /// </summary>
        private long SpecialtyId { get; set; }
        private string SpecialtyName { get; set; }

        #endregion

        /// <summary>
        /// Contructor of CallingDoctorReasonForConsultationPage
        /// </summary>
        public CallingDoctorReasonForConsultationPage(long specialtyId, string specialtyName)
        {
            InitializeComponent();

            SpecialtyId = specialtyId;
            SpecialtyName = specialtyName;

            lblSelectedSpecialtyInfoTop.Text = TextResources.CallingDoctorReasonForConsultation_InfoLabel_Top;
            // specialtyName must not be null, since ToUpper is called on it here.
            this.lblSelectedSpecialty.Text = SpecialtyName.ToUpper();
            this.lblSelectedSpecialtyInfoBottom.Text = TextResources.CallingDoctorReasonForConsultation_InfoLabel_Bottom;

            this.tbxReasonForConsultation.Placeholder = TextResources.CallingDoctorReasonForConsultation_ReasonPlaceHolder;
            this.btnCall.Text = TextResources.ButtonLabel_Call.ToUpper();

            // A tap on the title icon leaves this flow and returns to the home page.
            this.imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    GoToHomePage();
                })
            });

            ViewModel = new CallingDoctorReasonForConsultationViewModel();
            BindingContext = ViewModel;
        }

        /// <summary>
        /// Navigates to HomePage
        /// </summary>
        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        /// <summary>
        /// Metdhod triggered when buttonCall has been clicked
        /// </summary>
        private async void btnCall_Clicked(object sender, EventArgs e)
        {
            // Reads the reason from whatever is currently bound, and does nothing if the context
            // is not this view model type.
            var viewModel = this.BindingContext as CallingDoctorReasonForConsultationViewModel;

            if (viewModel == null)
                return;

            //Navigate to CallStatus screen
            await Navigation.PushAsync(new CallingDoctorStatusPage(SpecialtyId, viewModel.ReasonForConsultation));
        }

        protected override async void OnAppearing()
        {
        }
    }
}

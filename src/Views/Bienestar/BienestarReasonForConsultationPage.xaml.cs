/*
 * Shows a page where the user enters a reason for consultation for an already chosen specialty,
 * then opens the status page with that specialty's id and the reason text. The constructor sets
 * the labels, wires the title icon to return home and makes a new view model the binding context.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using GaldeRix.Common.Resources;
using GaldeRix.ViewModels;

namespace GaldeRix.Views.Bienestar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BienestarReasonForConsultationPage : ContentPage
    {
        /// <summary>
        /// Set as BindingContext in the constructor, but the click handler reads BindingContext
        /// back instead of this field.
        /// </summary>
        CallingDoctorReasonForConsultationViewModel ViewModel;

        /// <summary>
        /// Null when the app's main page is not a MainPage.
        /// </summary>
        MainPage RootPage => Xamarin.Forms.Application.Current.MainPage as MainPage;

        long SpecialtyId { get; set; }
		string SpecialtyName { get; set; }

		public BienestarReasonForConsultationPage(long specialtyId, string specialtyName)
        {
            InitializeComponent();

            SpecialtyId = specialtyId;
            SpecialtyName = specialtyName;

            // Translating..
            lblSelectedSpecialtyInfoTop.Text = TextResources.CallingDoctorReasonForConsultation_InfoLabel_Top;
            // specialtyName must not be null, because ToUpper is called on it.
            lblSelectedSpecialty.Text = SpecialtyName.ToUpper();
            lblSelectedSpecialtyInfoBottom.Text = TextResources.CallingDoctorReasonForConsultation_InfoLabel_Bottom;

            tbxReasonForConsultation.Placeholder = TextResources.CallingDoctorReasonForConsultation_ReasonPlaceHolder;
			btnCall.Text = TextResources.ButtonLabel_Call.ToUpper();

			// Re-directs to the Home Page
			imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(() => { GoToHomePage(); })
			});

			ViewModel = new CallingDoctorReasonForConsultationViewModel();
            BindingContext = ViewModel;

        }

        // Returns to the Home Page
        async void GoToHomePage() => await RootPage.GoToHomePage();

        // Takes the user to the Bienestar Services Status Page
        async void btnCall_Clicked(object sender, EventArgs e)
        {
            // If BindingContext was replaced with another type, the click does nothing.
            var viewModel = BindingContext as CallingDoctorReasonForConsultationViewModel;
            if (viewModel == null)
            {
                return;
            }

            // Passes the reason as the view model holds it at the moment of the click.
            await Navigation.PushAsync(new BienestarStatusPage(SpecialtyId, viewModel.ReasonForConsultation));
        }

        /// <summary>
        /// Nothing runs on appearing, because all setup happens in the constructor.
        /// </summary>
        protected override async void OnAppearing()
        {

        }
    }
}

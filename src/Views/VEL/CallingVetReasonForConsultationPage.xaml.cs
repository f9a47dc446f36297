/*
 * Shows which pet and specialty a vet call is for and collects a free-text reason for the
 * consultation. Tapping the title icon returns to the home page through the app's main page. The
 * call button opens the status page with the pet's id and breed, the specialty id and the entered
 * reason. The pet and specialty passed in must not be null, because the constructor reads their
 * members straight away.
 */
using GaldeRix.Common.Helpers;
using GaldeRix.Common.Resources;
using GaldeRix.Models;
using GaldeRix.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views.VEL
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingVetReasonForConsultationPage : ContentPage
    {
        CallingDoctorReasonForConsultationViewModel ViewModel;
        /// <summary>
        /// Looked up on every access, so it follows the current main page; the as-cast yields null
        /// when that page is not a MainPage.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        private Specialty Specialty { get; set; }
        private Pet Pet { get; set; }

        public CallingVetReasonForConsultationPage(Pet pet, Specialty specialty)
        {
            InitializeComponent();

            Pet = pet;
            Specialty = specialty;
            lblSelectedSpecialtyInfoTop.Text = TextResources.CallingDoctorReasonForConsultation_InfoLabel_Top;
            // ToUpper without arguments uses the current culture's casing rules.
            lblSelectedSpecialty.Text = Specialty.Name.ToUpper();
            lblReasonForConsultation.Text = TextResources.CallingDoctorReasonForConsultation_InfoLabel_Bottom;
            tbxReasonForConsultation.Placeholder = TextResources.CallingDoctorReasonForConsultation_ReasonPlaceHolder;
            lblSelectedPet.Text = TextResources.Label_SelectedPet;
            imgSelectedPetIcon.Source = Pet.TypeIconSource;
            lblSelectedPetName.Text = Pet.DisplayName;
            btnCall.Text = TextResources.ButtonLabel_CallVet.ToUpper();

            imgTitleIcon.GestureRecognizers.Add(
               new TapGestureRecognizer
               {
                   Command = new Command(() =>
                   {
                       GoToHomePage();
                   }),
                   }
               );

            ViewModel = new CallingDoctorReasonForConsultationViewModel();
            // btnCall_Clicked reads the reason back from this binding context, not from the
            // ViewModel field.
            BindingContext = ViewModel;

        }

        /// <summary>
        /// Async void so the tap command can call it; exceptions from the navigation are not
        /// returned to the caller.
        /// </summary>
        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }


        private async void btnCall_Clicked(object sender, EventArgs e)
        {
            var viewModel = BindingContext as CallingDoctorReasonForConsultationViewModel;
            // If the binding context has been replaced by another type, the click does nothing.
            if (viewModel == null)
                return;


            await Navigation.PushAsync(new CallingVetStatusPage(Pet.Id, Pet.Breed, Specialty.Id, viewModel.ReasonForConsultation));
        }

        protected override async void OnAppearing()
        {
   
        }
    }
}

/*
 * Shows a form for creating a new pet or editing an existing one, and sends the result to
 * VelService. The constructor fills labels from TextResources and picks create or edit mode by
 * whether a pet was passed in. OnAppearing builds a PetViewModel from that pet, awaits its
 * Initialize, and sets it as the BindingContext. The save and delete handlers read this
 * BindingContext or the pet, call the service behind a loading dialog, and then pop the page from
 * the navigation stack.
 */
using GaldeRix.Common.Resources;
using GaldeRix.Common.Settings;
using GaldeRix.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GaldeRix.ViewModels;
using Plugin.Connectivity;
using System;
using Plugin.Settings;
using Acr.UserDialogs;
using System.Linq;
using GaldeRix.Common.Helpers;

namespace GaldeRix.Views.VEL
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PetFormPage : ContentPage
    {
        MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// Assigned only in OnAppearing; the save handler reads BindingContext rather than this
        /// field.
        /// </summary>
        PetViewModel ViewModel;

        /// <summary>
        /// Null means create mode; otherwise its Id is used for update and delete.
        /// </summary>
        Models.Pet Pet { get; set; }

        public PetFormPage(Models.Pet pet)
        {
            InitializeComponent();
            Pet = pet;

            lblPetType.Text = TextResources.Label_PetType;
            pkrType.Title = TextResources.PlaceHolder_PetType;
            lblName.Text = TextResources.Label_Name;
            tbxName.Placeholder = TextResources.PlaceHolder_Name;
            lblBreed.Text = TextResources.Label_Breed;
            tbxBreed.Placeholder = TextResources.PlaceHolder_Breed;
            lblGender.Text = TextResources.Label_Gender;
            pkrGender.Title = TextResources.PlaceHolder_Gender;
            lblBirthDate.Text = TextResources.Label_BirthDate;
            btnDelete.Text = TextResources.ButtonLabel_Delete;
            btnSaveChanges.Text = TextResources.ButtonLabel_SaveChanges;

            if(Pet != null) {
                lblTitle.Text = TextResources.PageTitle_PetForm_Edit;
            } else {
                lblTitle.Text = TextResources.PageTitle_PetForm_Create;
                // In create mode there is nothing to delete, so the button is hidden.
                btnDelete.IsVisible = false;
            }

            // Tapping the title icon leaves the form for the home page without saving.
            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer() { 
                Command = new Xamarin.Forms.Command(() => { 
                    GoToHomePage(); 
                }) 
            });
        }

        async void GoToHomePage() {
            await RootPage.GoToHomePage();
        }

        async void btnSaveChanges_Clicked(System.Object sender, System.EventArgs e)
        {
            if(!CrossConnectivity.Current.IsConnected) {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_NoInternetConection, TextResources.AlertButton_Ok.ToUpper());
                return;
            } 
            
            // BindingContext is only set at the end of OnAppearing, after Initialize is awaited,
            // so a tap before then finds null and shows the unknown-error alert.
            var viewModel = this.BindingContext as PetViewModel;

            if(viewModel == null) {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_UnknownError, TextResources.AlertButton_Ok.ToUpper());
                return;
            }
            
            bool isAllDataValid = true;
            
            //reset fields
            this.lblTypeError.IsVisible = false;
            this.lblNameError.IsVisible = false;
            this.lblBreedError.IsVisible = false;
            this.lblGenderError.IsVisible = false;
            this.lblBirthDateError.IsVisible = false;
            
            // A null Type makes the comparison false, giving null; so Type null gives null, Id 0
            // gives null, and Id 3 gives 3.
            int? type = viewModel.Type?.Id > 0 ? (int?)viewModel.Type.Id : null;
            string name = viewModel.Name?.Trim();
            string breed = viewModel.Breed?.Trim();
            int? gender = viewModel.Gender?.Id > 0 ? (int?)viewModel.Gender.Id : null;
            DateTime? birthDate = viewModel.BirthDate;

            if(type == null || type <= 0) {
                isAllDataValid = false;
                this.lblTypeError.Text = TextResources.ErrorLabel_PetType_Empty;
                this.lblTypeError.IsVisible = true;
            }

            if(String.IsNullOrWhiteSpace(name)) {
                isAllDataValid = false;
                this.lblNameError.Text = TextResources.ErrorLabel_Name_Empty;
                this.lblNameError.IsVisible = true;
            }

            if(String.IsNullOrWhiteSpace(breed)) {
                isAllDataValid = false;
                this.lblBreedError.Text = TextResources.ErrorLabel_Breed_Empty;
                this.lblBreedError.IsVisible = true;
            }

            if(gender == null || gender <= 0) {
                isAllDataValid = false;
                this.lblGenderError.Text = TextResources.ErrorLabel_Gender_Empty;
                this.lblGenderError.IsVisible = true;
            }

            if(birthDate == null) {
                isAllDataValid = false;
                this.lblBirthDateError.Text = TextResources.ErrorLabel_BirthDate_Empty;
                this.lblBirthDateError.IsVisible = true;
            }
            
            // Every check runs before this return, so all invalid fields show their error labels
            // together.
            if(!isAllDataValid)
                return;
            
            // Disposing the returned object at the end of the using block closes the loading
            // dialog.
            using(UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage)) {
                try {
                    if(Pet == null) {
                        // The .Value reads cannot throw here, because validation already returned
                        // on any null type, gender or birth date.
                        await VelService.CreateUserPet(SessionHelper.LoginData.idcliente, name, breed, gender.Value, birthDate.Value, type.Value);
                    } else {
                        await VelService.UpdateUserPet(Pet.Id, name, breed, gender.Value, birthDate.Value, type.Value);
                    }
                } catch {
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_PetForm, TextResources.AlertButton_Ok.ToUpper());
                } finally {
                    // The page is popped whether the service call succeeded or failed, after any
                    // error alert has been closed.
                    await Navigation.PopAsync();
                }
            }
        }

        async void btnDelete_Clicked(System.Object sender, System.EventArgs e)
        {
            // Guard for create mode, where there is no pet Id to delete.
            if(Pet == null)
                return;

            var removeConfirmation = await Application.Current.MainPage.DisplayAlert(TextResources.ConfirmMessage_RemovePet_Title, TextResources.ConfirmMessage_RemovePet, TextResources.ConfirmMessage_Yes, TextResources.ConfirmMessage_No);

            // Nothing happens if the user answers no; the page stays open.
            if(removeConfirmation) {
                using(UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage)) {
                    try {
                        await VelService.DeleteUserPet(Pet.Id);
                    } catch {
                        await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_CouldNotDeletePet, TextResources.AlertButton_Ok.ToUpper());
                    } finally {
                        await Navigation.PopAsync();
                    }
                }
            }
        }

        /// <summary>
        /// This runs each time the page appears, so the view model is rebuilt from Pet and any
        /// unsaved edits in the form are replaced.
        /// </summary>
        protected override async void OnAppearing()
        {
            using(UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage)) {
                if(Pet != null) {

                    ViewModel = new PetViewModel() { Id = Pet.Id, Name = Pet.Name, Breed = Pet.Breed, BirthDate = Pet.BirthDate};
                    // Genders and Types are read only after Initialize has been awaited, because
                    // the selections below are looked up in those lists.
                    await ViewModel.Initialize();

                    if(Pet.Gender.HasValue) {
                        // The stored gender is cast to int and matched by Id; when no entry
                        // matches, FirstOrDefault leaves Gender null, and saving then shows the
                        // gender error.
                        ViewModel.Gender = ViewModel.Genders.Where(x => x.Id == (int)Pet.Gender.Value).FirstOrDefault();
                    }

                    if(Pet.Type.HasValue) {
                        // The pet type is matched by Id in the same way; no match leaves Type
                        // null.
                        ViewModel.Type = ViewModel.Types.Where(x => x.Id == (int)Pet.Type.Value).FirstOrDefault();
                    }
                } else {
                    ViewModel = new PetViewModel();
                    await ViewModel.Initialize();
                }  

                BindingContext = ViewModel;
            }
        }
    }
}

/*
 * Lets the user pick one of their pets to start a vet call, and add or edit pets from the same
 * list. Each time the page appears it builds a fresh MyPetsViewModel, loads it and binds its Pets
 * to the list. The add and edit handlers read that same ViewModel field. Selecting a pet opens the
 * specialty page for it.
 */
using System;
using System.Linq;
using GaldeRix.Common.Resources;
using GaldeRix.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views.VEL
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingVetSelectPetPage : ContentPage
    {
        /// <summary>
        /// Null until the page first appears, and replaced on each later appearance so the list
        /// shows changes made on the pet form.
        /// </summary>
        MyPetsViewModel ViewModel;

        private MainPage RootPage => Application.Current.MainPage as MainPage;

        public CallingVetSelectPetPage()
        {
            InitializeComponent();

            lblTitle.Text = TextResources.CallingVet_MyPetsPage_Label_SelectPet;

            btnAddPet.Text = TextResources.ButtonLabel_AddPet;

            // Tapping the title icon returns to the home page.
            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => { GoToHomePage(); })
            });
        }

        async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        async void btnAddPet_Clicked(object sender, EventArgs e)
        {
            // check how many pets the user can register
            if (ViewModel != null
                && ViewModel.Pets.Count >= 2)
            {
                // With two or more pets loaded, an alert fills {MaxPetsAllowed} with "2" and no
                // form opens; before loading, the limit is not checked.
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(),
                    TextResources.ErrorMessage_MaxPetsCountReached
                        .Replace("{MaxPetsAllowed}", 2.ToString()), TextResources.AlertButton_Ok.ToUpper());
                return;
            }

            // A null pet opens the form for a new pet.
            await this.Navigation.PushAsync(new PetFormPage(null));
        }

        async void cvPets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = e.CurrentSelection.FirstOrDefault() as Models.Pet;

            if (selectedItem == null)
                return;

            await this.Navigation.PushAsync(new CallingVetSelectSpecialtyPage(selectedItem));

            // Clearing the selection lets the same pet be chosen again; the empty selection this
            // raises stops at the null check above.
            cvPets.SelectedItem = null;
        }

        protected override async void OnAppearing()
        {
            // The loading dialog closes when the block ends, after the list is bound.
            using (Acr.UserDialogs.UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage))
            {
                ViewModel = new MyPetsViewModel();
                await ViewModel.Initialize();

                cvPets.ItemsSource = ViewModel.Pets;
            }
        }

        async void btnEditPet_Clicked(object sender, EventArgs e)
        {
            var btnEdit = sender as Button;
            if (btnEdit == null || btnEdit.CommandParameter == null)
                return;

            // Only ids above zero lead to the form, and only if that pet is in the loaded list.
            int petId = (int)btnEdit.CommandParameter;

            if (petId > 0)
            {
                var editPet = ViewModel.Pets.Where(x => x.Id == petId).FirstOrDefault();
                if (editPet == null)
                    return;

                await this.Navigation.PushAsync(new PetFormPage(editPet));
            }
        }
    }
}

/*
 * Lists the user's pets and reloads them through a new view model, under a loading dialog, each
 * time the page appears. The add button opens an empty pet form unless two pets are already
 * loaded. Choosing a pet opens the same form for it, and tapping the title icon goes back home
 * through the main page.
 */
using Acr.UserDialogs;
using GaldeRix.ViewModels;
using GaldeRix.Models;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views.VEL
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyPetsPage : ContentPage
	{
        /// <summary>
        /// Null until the first OnAppearing, then replaced by a fresh instance on every appearance.
        /// </summary>
        private MyPetsViewModel ViewModel;

        private MainPage RootPage => Application.Current.MainPage as MainPage;

        public MyPetsPage ()
		{
			InitializeComponent ();
            btnAddPet.Text = Common.Resources.TextResources.ButtonLabel_AddPet;
            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => { GoToHomePage(); }),
            });
        }

        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        /// <summary>
        /// Se abre el formulario de edición de mascota
        /// </summary>
        private async void btnAddPet_Clicked(object sender, EventArgs e)
        {
            // Before the first load the view model is null, so the check is skipped; the limit of
            // two appears both here and in the message.
            if(ViewModel != null && ViewModel.Pets.Count >= 2)
            {
                await Application.Current.MainPage.DisplayAlert(
                    Common.Resources.TextResources.AlertTitle_Message.ToUpper(),
                    Common.Resources.TextResources.ErrorMessage_MaxPetsCountReached.Replace("{MaxPetsAllowed}", 2.ToString()),
                    Common.Resources.TextResources.AlertButton_Ok.ToUpper());
                return;
            }
            // Passes null instead of a Pet, unlike the selection handler, which passes the chosen
            // pet.
            await this.Navigation.PushAsync(new PetFormPage(null));
        }

        /// <summary>
        /// Al seleccionar una mascota se procede a editarla.
        /// </summary>
        private async void cvPets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The null check also handles the empty selection raised when the selection is reset
            // below.
            Pet SelectedPet = e.CurrentSelection.FirstOrDefault() as Pet;
            if (SelectedPet == null)
                return;

            await this.Navigation.PushAsync(new PetFormPage(SelectedPet));

            //Se resetea la seleccion
            cvPets.SelectedItem = null;
        }

        protected override async void OnAppearing()
        {
            // Disposing the returned handle at the end of the block closes the loading dialog once
            // Initialize finishes.
            using (UserDialogs.Instance.Loading(Common.Resources.TextResources.UserDialog_LoadingMessage))
            {
                ViewModel = new MyPetsViewModel();
                await ViewModel.Initialize();
                cvPets.ItemsSource = ViewModel.Pets;
            }
        }

    }
}

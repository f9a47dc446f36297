/*
 * Shows the logged-in user's profile, pre-filled from the session login data, and lets the user
 * confirm or edit it before a vet call. On continue, it validates the phone and email, sends the
 * update to the service and refreshes the session. It then moves on to the terms page if those
 * terms are unread, otherwise to pet selection. The view model built in the constructor is the
 * binding context that the click handler reads back.
 */
using System;
using System.Linq;
using GaldeRix.Common.Helpers;
using GaldeRix.Common.Resources;
using GaldeRix.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using GaldeRix.Services;
using GaldeRix.Common.OpenTok;

namespace GaldeRix.Views.VEL
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CallingVetUserDataPage : ContentPage
	{
        private MainPage RootPage => Application.Current.MainPage as MainPage;

        private CallingDoctorUserDataViewModel ViewModel;
        
        public CallingVetUserDataPage()
		{
			
			// Designer
			InitializeComponent();

			// Set texts to display
			lblFullNameInfo.Text = TextResources.Label_CallingDoctorUserData_FullName;
			lblIdentifierInfo.Text = TextResources.Label_CallingDoctorUserData_Identifier;
			lblEmailInfo.Text = TextResources.Label_CallingDoctorUserData_Email;
			lblBirthDateInfo.Text = TextResources.Label_CallingDoctorUserData_BirthDate;
			lblGenderInfo.Text = TextResources.Label_CallingDoctorUserData_Gender;
			lblPhoneNumberInfo.Text = TextResources.Label_CallingDoctorUserData_PhoneNumber;

			btnContiniue.Text = TextResources.ButtonLabel_Continue.ToUpper();

			pkrGender.Title = TextResources.Gender_None;

			tbxEmail.Placeholder = TextResources.PlaceHolder_Email;
			tbxPhoneNumber.Placeholder = TextResources.PlaceHolder_PhoneNumber;
			
			// Go to home page when logo icon is tapped
			imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer 
			{
				Command = new Command(() => GoToHomePage())
			});

			#region Data binding

			// Full name is shown as surname, a comma and a space, then first name; phone and email
			// start from the stored session values.
			ViewModel = new CallingDoctorUserDataViewModel
			{
				Title = string.Empty,
				FullName = SessionHelper.LoginData.apellido + ", " + SessionHelper.LoginData.nombre,
				Identifier = SessionHelper.LoginData.documento,
				Email = SessionHelper.LoginData.email,
				BirthDate = SessionHelper.LoginData.FechaNacimiento,
				PhoneNumber = SessionHelper.LoginData.telefono
			};

			// A missing stored gender selects the list entry with Id 0; FirstOrDefault leaves
			// Gender null if no entry matches.
			if (SessionHelper.LoginData.genero.HasValue)
			{
				ViewModel.Gender = ViewModel.Genders.Where(x => x.Id == SessionHelper.LoginData.genero.Value).FirstOrDefault();
			}
			else
			{
				ViewModel.Gender = ViewModel.Genders.Where(x => x.Id == 0).FirstOrDefault();
			}
			
			BindingContext = ViewModel;
			#endregion Data binding

			// Prepare microphone
			CrossOpenTok.Current.CheckPermissions();
		}

		private async void GoToHomePage()
		{
			await RootPage.GoToHomePage();
		}
		
		private async void btnContiniue_Clicked(object sender, EventArgs e)
		{
			// The loading dialog is disposed only when the using block ends, so it stays up
			// through every alert, the service call and navigation.
			using (UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage))
			{
				var model =BindingContext as CallingDoctorUserDataViewModel;

				if (model == null)
				{
					return;
				}

				// Validate phone number
				if (string.IsNullOrWhiteSpace(model.PhoneNumber))
				{
					await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_PhoneNumber_Empty, TextResources.AlertButton_Ok.ToUpper());
					return;
				}

				// The trimmed value is both validated and sent to the service, so surrounding
				// spaces never reach the update.
				string phoneNumber = model.PhoneNumber.Trim();

				if (!ValidationHelper.IsValidPhoneNumber(phoneNumber))
				{
					await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_InvalidPhoneNumber, TextResources.AlertButton_Ok.ToUpper());
					return;
				}

				// Validate email
				string email = model.Email;

				// Email is optional: a blank value skips validation and is passed on untrimmed.
				if (!string.IsNullOrWhiteSpace(email))
				{
					email = model.Email.Trim();

					if (!ValidationHelper.IsValidEmail(email))
					{
						await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_InvalidEmail, TextResources.AlertButton_Ok.ToUpper());
						return;
					}
				}

				// Only positive ids are sent. For example, a selected Id 2 sends 2, while Id 0 or
				// no selection sends null.
				int? genderId = model.Gender?.Id > 0 ? model.Gender.Id : (int?)null;

				try
				{
					await ServiceDataProvider.UpdateUserInfo(
						SessionHelper.LoginData.idcliente,
						email,
						phoneNumber,
						genderId,
						model.BirthDate);

					await SessionHelper.RefreshLoginData(force: true);
				}
				catch
				{
					// A failed update only shows an alert and does not return, so navigation below
					// still runs.
					await Application.Current.MainPage.DisplayAlert(
						TextResources.AlertTitle_Error.ToUpper(),
						TextResources.ErrorMessage_UpdateUserInfo, TextResources.AlertButton_Ok.ToUpper());
				}

				// Go to next page

				// First, check if user has accepted terms and conditions 
				if (!SessionHelper.UserHasReadVeterinarioEnLineaTerms())
				{
					// Returning here means only one page is pushed per click.
					await Navigation.PushAsync(new CallingVetTermsAndConditionsPage());
					return;
				}

				// Select pet
				await Navigation.PushAsync(new CallingVetSelectPetPage());
			}
		}

		/// <summary>
		/// Menu items are reloaded each time the page appears, under a loading dialog that closes
		/// when the load finishes.
		/// </summary>
		protected override async void OnAppearing()
		{
			using (UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage))
			{
				await RootPage.LoadMenuItems();
			}
		}
	}
}

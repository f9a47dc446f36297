/*
 * Shows the signed-in user's profile, prefilled from the session login data, and lets the user
 * correct phone, email, gender and birth date before continuing in the calling-doctor flow. The
 * constructor builds the view model from SessionHelper.LoginData and binds it. The continue
 * handler reads the bound view model back, validates it, saves it through
 * ServiceDataProvider.UpdateUserInfo and refreshes the session. It then pushes either the terms
 * page or the specialty page. OnAppearing reloads the root page's menu items behind a loading
 * dialog.
 */
using Acr.UserDialogs;
using GaldeRix.Common.Helpers;
using GaldeRix.Common.OpenTok;
using GaldeRix.Common.Resources;
using GaldeRix.Models;
using GaldeRix.Services;
using GaldeRix.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CallingDoctorUserDataPage : ContentPage
    {
        CallingDoctorUserDataViewModel ViewModel;

        /// <summary>
        /// Uses an as-cast, so this is null whenever the application's main page is not a MainPage.
        /// </summary>
        MainPage RootPage => Application.Current.MainPage as MainPage;
        public CallingDoctorUserDataPage()
        {
            InitializeComponent();

            #region Set text resources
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
            #endregion

            #region Set header title icon: redirect to HomePage when clicked
            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() => GoToHomePage())
            });
            #endregion

            #region Set Manager
            // The full name is the surname, a comma and a space, then the given name: apellido "A"
            // and nombre "B" give "A, B".
            ViewModel = new CallingDoctorUserDataViewModel()
            {
                Title = String.Empty,
                FullName = SessionHelper.LoginData.apellido + ", " + SessionHelper.LoginData.nombre,
                Identifier = SessionHelper.LoginData.documento,
                Email = SessionHelper.LoginData.email,
                BirthDate = SessionHelper.LoginData.FechaNacimiento,
                PhoneNumber = SessionHelper.LoginData.telefono
            };
            if (SessionHelper.LoginData.genero.HasValue)
            {
                // FirstOrDefault leaves Gender null if no entry in Genders has the stored id.
                ViewModel.Gender = ViewModel.Genders.Where(x => x.Id == SessionHelper.LoginData.genero.Value).FirstOrDefault();
            }
            else
            {
                // With no stored gender, the entry with id 0 is selected; the continue handler
                // sends id 0 to the service as no gender.
                ViewModel.Gender = ViewModel.Genders.Where(x => x.Id == 0).FirstOrDefault();
            }
            BindingContext = ViewModel;

            // The permission check is discarded rather than awaited, so the constructor does not
            // wait for it and does not observe its result or exceptions.
            _ = CrossOpenTok.Current.CheckPermissions();
            #endregion
        }

        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        private async void btnContiniue_Clicked(object sender, EventArgs e)
        {
            // The loading overlay is disposed when the using block exits, which covers every early
            // return and the navigation at the end.
            using (UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage, null, null, true, MaskType.Black))
            {
                CallingDoctorUserDataViewModel viewModel = BindingContext as CallingDoctorUserDataViewModel;

                if (viewModel == null)
                    return;

                // PHONE NUMBER: Validation
                if (String.IsNullOrWhiteSpace(viewModel.PhoneNumber))
                {
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_PhoneNumber_Empty, TextResources.AlertButton_Ok.ToUpper());
                    return;
                }
                // Only this trimmed copy is validated and sent; the view model keeps the text as
                // typed.
                string phoneNumber = viewModel.PhoneNumber.Trim();
                if (!ValidationHelper.IsValidPhoneNumber(phoneNumber))
                {
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_InvalidPhoneNumber, TextResources.AlertButton_Ok.ToUpper());
                    return;
                }

                // Email: Optional, but validate that have the correct format
                string email = viewModel.Email;
                // A null, empty or whitespace-only email skips validation and is passed to the
                // service unchanged.
                if (!String.IsNullOrWhiteSpace(email))
                {
                    email = viewModel.Email.Trim();
                    if (!ValidationHelper.IsValidEmail(email))
                    {
                        await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_InvalidEmail, TextResources.AlertButton_Ok.ToUpper());
                        return;
                    }
                }

                // Only a positive id is sent: id 2 gives 2, while id 0 or no selection gives null.
                int? genero = (viewModel.Gender != null && viewModel.Gender.Id > 0) ? viewModel.Gender.Id : (int?)null;
                try
                {
                    await ServiceDataProvider.UpdateUserInfo(SessionHelper.LoginData.idcliente, email, phoneNumber, genero, viewModel.BirthDate);
                    // Reloads the login data after a successful update so later pages read the
                    // saved values.
                    await SessionHelper.RefreshLoginData(true);
                }
                catch(Exception)
                {
                    // After this alert, execution falls through to the navigation below, so the
                    // user still moves on when the save fails.
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_UpdateUserInfo, TextResources.AlertButton_Ok.ToUpper());
                }

                // Continue to Tems and Conditions page if user haven't read it, otherwise continue to Select specialty page
                if (!SessionHelper.UserHasReadLlamandoAlDoctorTerms())
                {
                    await Navigation.PushAsync(new CallingDoctorTermsAndConditionsPage());
                }
                else
                {
                    await Navigation.PushAsync(new CallingDoctorSelectSpecialtyPage());
                }
            }
        }

        /// <summary>
        /// Runs each time the page becomes visible, including when returning from the pages pushed
        /// by the continue handler.
        /// </summary>
        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage, null, null, true, MaskType.Black))
            {
                await RootPage.LoadMenuItems();
            }
        }
    }
}

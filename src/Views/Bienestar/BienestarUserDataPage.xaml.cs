/*
 * Shows the logged-in user's profile, prefilled from SessionHelper.LoginData, and lets them edit
 * it before continuing into the Bienestar flow. The constructor builds a
 * CallingDoctorUserDataViewModel from the session and binds it to the page. The continue handler
 * reads the edits back from BindingContext, validates the phone and optional email, and sends the
 * update through ServiceDataProvider. It then refreshes the session and routes to the terms page
 * or the specialty page.
 */
using GaldeRix.Common.OpenTok;
using GaldeRix.Common.Resources;
using GaldeRix.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using GaldeRix.Common.Helpers;

namespace GaldeRix.Views.Bienestar
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BienestarUserDataPage : ContentPage
    {
        private MainPage RootPage { get { return Application.Current.MainPage as MainPage; } }

        private CallingDoctorUserDataViewModel ViewModel;

        #region Constructors

        public BienestarUserDataPage()
        {
            InitializeComponent();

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

            // Title Icon
            imgTitleIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(GoToHomePage)
            });

            // Values are copied from the session once, at construction, so later session changes
            // do not reach an already-built page.
            ViewModel = new CallingDoctorUserDataViewModel()
            {
                Title = string.Empty,
                FullName = SessionHelper.LoginData.apellido + ", " + SessionHelper.LoginData.nombre,
                Identifier = SessionHelper.LoginData.documento,
                Email = SessionHelper.LoginData.email,
                BirthDate = SessionHelper.LoginData.FechaNacimiento,
                PhoneNumber = SessionHelper.LoginData.telefono
            };

            // When the session has no genero, the view model's entry with Id 0 is selected; if
            // Genders has no such entry, FirstOrDefault leaves Gender null.
            if (SessionHelper.LoginData.genero.HasValue)
            {
                ViewModel.Gender = ViewModel.Genders.Where(x => x.Id == SessionHelper.LoginData.genero.Value).FirstOrDefault();
            }
            else
            {
                ViewModel.Gender = ViewModel.Genders.Where(x => x.Id == 0).FirstOrDefault();
            }

            BindingContext = ViewModel;

            // Runs on every construction, before the page is shown.
            CrossOpenTok.Current.CheckPermissions();
        }

        #endregion
        
        #region Methods

        private async void GoToHomePage()
        {
            await RootPage.GoToHomePage();
        }

        #endregion

        #region Event Handlers

        private async void btnContiniue_Clicked(object sender, EventArgs e)
        {
            // The overlay is disposed when the using block ends, so it stays up through the
            // validation alerts, the service calls and the navigation push.
            using (UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage, null, null, true, MaskType.Black))
            {
                // Reads the edited values from the bound context rather than the ViewModel field
                // and stops silently if the context is not this view model type.
                if (!(BindingContext is CallingDoctorUserDataViewModel viewModel)) return;

                if (string.IsNullOrWhiteSpace(viewModel.PhoneNumber))
                {
                    await Application.Current.MainPage.DisplayAlert(
                        TextResources.AlertTitle_Error.ToUpper(), 
                        TextResources.ErrorMessage_PhoneNumber_Empty, 
                        TextResources.AlertButton_Ok.ToUpper());
                    return;
                }

                // Only this trimmed copy is validated and sent; the view model's PhoneNumber keeps
                // any surrounding spaces.
                string sPhone = viewModel.PhoneNumber.Trim();
                if(!ValidationHelper.IsValidPhoneNumber(sPhone))
                {
                    await Application.Current.MainPage.DisplayAlert(
                        TextResources.AlertTitle_Error.ToUpper(), 
                        TextResources.ErrorMessage_InvalidPhoneNumber, 
                        TextResources.AlertButton_Ok.ToUpper());
                    return;
                }

                // Email is optional: an empty or whitespace value skips validation and is sent
                // untrimmed, so "  " goes to the service as "  ".
                string sMail = viewModel.Email;
                if(!string.IsNullOrWhiteSpace(sMail))
                {
                    sMail = viewModel.Email.Trim();
                    if (!ValidationHelper.IsValidEmail(sMail))
                    {
                        await Application.Current.MainPage.DisplayAlert(
                            TextResources.AlertTitle_Error.ToUpper(), 
                            TextResources.ErrorMessage_InvalidEmail, 
                            TextResources.AlertButton_Ok.ToUpper());
                        return;
                    }
                }

                // Id 0 is the no-gender entry, so any Id of 0 or less, or no selection, is sent as
                // null; Id 2 is sent as 2.
                int? iGender = (viewModel.Gender == null || viewModel.Gender.Id <= 0) ? (int?)null : viewModel.Gender.Id;

                try
                {
                    await Services.ServiceDataProvider.UpdateUserInfo(SessionHelper.LoginData.idcliente, sMail, sPhone, iGender, viewModel.BirthDate);
                    // Reloads the session so SessionHelper.LoginData reflects the update; it only
                    // runs if UpdateUserInfo did not throw.
                    await SessionHelper.RefreshLoginData(true);
                }
                catch
                {
                    await Application.Current.MainPage.DisplayAlert(
                        TextResources.AlertTitle_Error.ToUpper(),
                        TextResources.ErrorMessage_UpdateUserInfo,
                        TextResources.AlertButton_Ok.ToUpper());
                }

                // Users who have not yet read the terms see the terms page first; everyone else
                // goes straight to specialty selection.
                if (SessionHelper.UserHasReadLlamandoAlDoctorTerms() == false)
                {
                    await Navigation.PushAsync(new BienestarTermsAndConditionsPage());
                }
                else
                {
                    await Navigation.PushAsync(new BienestarSelectSpecialtyPage());
                }
            }
        }

        /// <summary>
        /// Reloads the root page's menu items each time this page appears, including on return from
        /// a pushed page.
        /// </summary>
        protected override async void OnAppearing()
        {
            using (UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage, null, null, true, MaskType.Black)) 
            {
                await RootPage.LoadMenuItems();
            }
        }

        #endregion

    }
}

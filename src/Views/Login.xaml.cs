/*
 * Runs the app's sign-in screen. The constructor fills in localized labels and the version label,
 * binds a LoginViewModel and records any pending notification id. The login button checks the last
 * name and identifier held in that view model, checks connectivity, and calls
 * ServiceDataProvider.ProcessLogin. When the result is usable it saves the session, registers for
 * push, flags unread notifications, loads the menu and then goes to the terms page or to Home.
 * OnAppearing hides the menu, opens a pending notification and offers a store update. Flags set
 * here are kept in Application.Current.Properties.
 */
using Plugin.Connectivity;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GaldeRix.Common.Helpers;
using Acr.UserDialogs;
using GaldeRix.Common.Resources;
using GaldeRix.ViewModels;
using GaldeRix.Services;
using Plugin.LatestVersion;
using GaldeRix.Common.DependencyServices;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        /// <summary>
        /// This is evaluated on every access, so it reflects the current MainPage; the as cast
        /// yields null when MainPage is not a MainPage.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// Set only by the constructor and read in OnAppearing to decide whether to open
        /// NotificationPage.
        /// </summary>
        private string NotificationId { get; set; }

        public Login(string statusMessage = null, string notificationId = null)
        {
            InitializeComponent();
            
            //Capture notification id
            NotificationId = notificationId;
            // OnAppearing needs both a non-blank id and this flag set to true, so a blank id never
            // sets the flag.
            if (!string.IsNullOrWhiteSpace(NotificationId))
                Application.Current.Properties["ShowNotification"] = true;

            var versionProvider = DependencyService.Get<IAppVersionProvider>();
            // If GetAppVersion returns "1.2.0", the label shows "v1.2.0".
            lblAppVersion.Text = $"v{versionProvider.GetAppVersion()}";
            //Set language resources
            lblLastName.Text = TextResources.Login_LastNameLabel.ToUpper();
            lblIdentifier.Text = TextResources.Login_IdentifierLabel.ToUpper();
            btnLogin.Text = TextResources.ButtonLabel_Login.ToUpper();
            tbxLastName.Placeholder = TextResources.Login_LastNamePlaceHolder;
            tbxIdentifier.Placeholder = TextResources.Login_IdentifierPlaceHolder;
            // This changes only the on-screen keyboard; Identifier stays a string, and the login
            // handler only checks that it is not blank.
            tbxIdentifier.Keyboard = Keyboard.Numeric;
            // BtnLogin_Clicked reads LastName and Identifier from this instance.
            BindingContext = new LoginViewModel();

            // This is not awaited, so the constructor finishes while the alert is shown through
            // MainPage rather than this page.
            if (!string.IsNullOrWhiteSpace(statusMessage))
                Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), statusMessage, TextResources.AlertButton_Ok.ToUpper());
        }

        /// <summary>
        /// The checks run in order: view model, then last name, then identifier; the first one that
        /// fails shows an error alert and stops.
        /// </summary>
        private async void BtnLogin_Clicked(object sender, EventArgs e)
        {
            var vm = BindingContext as LoginViewModel;
            if (vm == null)
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_InvalidData, TextResources.AlertButton_Ok.ToUpper());
                return;
            }

            if (string.IsNullOrWhiteSpace(vm.LastName))
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_MustInsertLastName, TextResources.AlertButton_Ok.ToUpper());
                return;
            }

            if (string.IsNullOrWhiteSpace(vm.Identifier))
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_MustInsertIdentifier, TextResources.AlertButton_Ok.ToUpper());
                return;
            }

            // The spinner stays visible while the awaited alerts inside are shown. It closes when
            // the block exits, whether by a return or after the catch.
            using (UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage))
            {
                try
                {
                    // Trim is safe here because both values were already checked for null or
                    // whitespace.
                    var lastName = vm.LastName.Trim();
                    var identifier = vm.Identifier.Trim();

                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_NoInternetConection, TextResources.AlertButton_Ok.ToUpper());
                        return;
                    }

                    var loginData = await ServiceDataProvider.ProcessLogin(lastName, identifier);

                    if (loginData == null)
                    {
                        await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_InvalidData, TextResources.AlertButton_Ok.ToUpper());
                        return;
                    }

                    // An idcliente of -1 or 0 is treated like a null result, with the same
                    // invalid-data message.
                    if (loginData.idcliente == -1)
                    {
                        await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_InvalidData, TextResources.AlertButton_Ok.ToUpper());
                        return;
                    }

                    if (loginData.idcliente == 0)
                    {
                        await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_InvalidData, TextResources.AlertButton_Ok.ToUpper());
                        return;
                    }

                    // The session is saved only after all three rejection checks have passed.
                    SessionHelper.SaveLoginData(loginData);

                    //Register to notification hub
                    var pushService = DependencyService.Get<INotificationHubRegistration>();
                    pushService.Register();

                    //Check for unread notifications
                    if (PushNotificationHelper.UserHasUnreadNotifications(loginData.idcliente))
                        Application.Current.Properties["ShowUnreadNotificationsAlert"] = true;


                    // The menu is loaded here; GoToTermsAndConditions hides it again for members sent to the terms.
                    await RootPage.LoadMenuItems();

                    //Users who have not accepted the terms
                    if (loginData.idcallcenter != null)
                    {
                        // The user goes to the terms only when idcallcenter equals BigDeal and
                        // aceptoterminos is non-null and not 1. For example, BigDeal with 0 goes
                        // to the terms, BigDeal with null goes Home, and any other call center
                        // goes Home.
                        if (loginData.idcallcenter == (int)Common.Enums.CallCenters.BigDeal)
                        {
                            if(loginData.aceptoterminos != null)
                            {
                                if(loginData.aceptoterminos != 1)
                                {
                                    RootPage.GoToTermsAndConditions();
                                    return;
                                }
                            }
                        }
                    }

                    await RootPage.NavigateFromMenu(new Models.MenuItem { ItemType = Models.MenuItemType.Home, ActionType = Common.Enums.ActionTypes.Home });
                }
                catch (Exception)
                {
                    // Any exception from the request, session save, push registration, menu load
                    // or navigation ends here with a generic message, and the exception details
                    // are dropped.
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_UnknownError, TextResources.AlertButton_Ok.ToUpper());
                    return;
                }
            }
        }

        /// <summary>
        /// Runs each time the page appears; as async void it returns to the caller at its first
        /// await.
        /// </summary>
        protected override async void OnAppearing()
        {
            // Hidden first so the menu stays hidden even when the connectivity check returns
            // early.
            RootPage.HideMenu();

            //Check for pending notification
            if ((!string.IsNullOrWhiteSpace(NotificationId) && Application.Current.Properties.ContainsKey("ShowNotification") && (bool)Application.Current.Properties["ShowNotification"]))
            {
                // This page never clears the ShowNotification flag, so the push repeats on each
                // appearance while the flag stays true.
                await Navigation.PushAsync(new NotificationPage(NotificationId, false));
            }

            // With no connection, the version check and base.OnAppearing are both skipped.
            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), TextResources.ErrorMessage_NoInternetConection, TextResources.AlertButton_Ok.ToUpper());
                return;
            }

            if (AppVersionHelper.CheckForNewVersions())
            {
                // Any failure looking up the store version or opening the store is swallowed by
                // the empty catch, so the login page stays in use.
                try
                {
                    bool isUsingLatestVersion = await CrossLatestVersion.Current.IsUsingLatestVersion();
                    if (!isUsingLatestVersion)
                    {
                        bool answer = await DisplayAlert(TextResources.AlertTitle_Message, TextResources.ConfirmMessage_UpdateNewVersion, TextResources.ConfirmMessage_Yes, TextResources.ConfirmMessage_No);

                        if (answer)
                        {
                            await CrossLatestVersion.Current.OpenAppInStore();
                        }
                    }
                }
                catch
                {

                }
            }

            // Reached only when a connection exists, after the optional update prompt.
            base.OnAppearing();
        }
    }
}

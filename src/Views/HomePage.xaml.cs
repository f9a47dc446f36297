/*
 * Builds the home screen: a grid of tappable action tiles made from the session's user actions,
 * each routed to a service page, plus a button that dials medical assistance after the user
 * confirms. The constructor stores its optional arguments and sets the shared "ShowNotification"
 * flag in Application.Current.Properties. OnAppearing later reads that flag together with
 * NotificationId. On every appearance the page reloads the root menu and login data, may open the
 * notification it was given, warns once about unread notifications, reports lost connectivity, and
 * may offer a store update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using GaldeRix.Common.Enums;
using GaldeRix.Common.Helpers;
using GaldeRix.Common.Resources;
using GaldeRix.Models;
using Plugin.Connectivity;
using Plugin.LatestVersion;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// Evaluated on each access; the as cast yields null whenever the application's main page
        /// is not a MainPage.
        /// </summary>
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        private bool OnStart { get; set; }
        private string NotificationId { get; set; }
        private string StatusMessage { get; set; }

        public HomePage(bool onStart = false, string notificationId = null, string statusMessage = null)
        {
            InitializeComponent();
            OnStart = onStart;
            NotificationId = notificationId;
            StatusMessage = statusMessage;
            lblWelcome.Text = TextResources.Home_WelcomeLabel.ToUpper();
            btnCallMedicalAssistance.Text = TextResources.ButtonLabel_CallMedicalAssistance;
            // Marks a pending notification so OnAppearing pushes NotificationPage for this id.
            if (!string.IsNullOrWhiteSpace(NotificationId))
            {
                Application.Current.Properties["ShowNotification"] = true;
            }
            imgNotificationIcon.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    GoToNotifications();
                })
            });

            // Not awaited, so the constructor continues and builds the tiles while the alert is
            // shown.
            if (!string.IsNullOrWhiteSpace(StatusMessage))
            {
                Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(), StatusMessage,
                    TextResources.AlertButton_Ok.ToUpper());
            }
            LoadActionButtons();
        }

        /// <summary>
        /// Lays tiles out two per row in grid columns 0 and 2, with column 1 holding vertical
        /// separators. A separator row sits between tile rows. Example with three actions: tiles at
        /// (0,2), (2,2) and (0,4), a vertical separator at (1,2), and horizontal separators at
        /// (0,3) and (2,3).
        /// </summary>
        private void LoadActionButtons()
        {
            List<HomePageAction> userActions = SessionHelper.GetUserActions();
            // Tile rows start at grid row 2.
            int currentRow = 2;
            int currentColumn = 0;
            int currentIndex = 0;

            // Tiles follow ListOrder, while userActions.Count checks below still count the whole
            // list to tell whether more tiles follow.
            foreach (HomePageAction action in userActions.OrderBy(x => x.ListOrder))
            {
                if (currentColumn == 0 || currentColumn == 2)
                {
                    BoxView boxView = new BoxView();
                    boxView.Style = (Style)Application.Current.Resources["HomePageIconBoxViewStyle"];
                    boxView.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(() =>
                        {
                            // The foreach variable is scoped per iteration, so each tile's command
                            // keeps its own action.
                            HandleActionTapped(action.ActionType);
                        })
                    });
                    grid1.Children.Add(boxView, currentColumn, currentRow);

                    // Added after the BoxView and input-transparent, so it draws on top while taps
                    // fall through to the BoxView's recognizer.
                    StackLayout stackLayout = new StackLayout()
                    {
                        InputTransparent = true,
                        Children =
                        {
                            new Image() { Source = action.IconSource, Style = (Style)Application.Current.Resources["HomePageActionIconImageStyle"] }
                        }
                    };

                    // Only a null LabelText skips the label; an empty string still adds an empty
                    // one.
                    if (action.LabelText != null)
                    {
                        stackLayout.Children.Add(new Label()
                        {
                            Text = action.LabelText ?? string.Empty,
                            Style = (Style)Application.Current.Resources["HomePageActionIconLabelStyle"]
                        });
                    }
                    grid1.Children.Add(stackLayout, currentColumn, currentRow);
                }

                currentIndex++;

                if (currentColumn == 2)
                {
                    // Separator row only when another action remains, so the last tile row gets no
                    // trailing separators.
                    if (currentIndex < userActions.Count)
                    {
                        currentRow++;
                        BoxView topHorizontalBoxView = new BoxView();
                        topHorizontalBoxView.Style = (Style)Application.Current.Resources["HomePageActionIconHorizontalSeparatorBoxViewStyle"];
                        grid1.Children.Add(topHorizontalBoxView, 0, currentRow);

                        BoxView bottomHorizontalBoxView = new BoxView();
                        bottomHorizontalBoxView.Style = (Style)Application.Current.Resources["HomePageActionIconHorizontalSeparatorBoxViewStyle"];
                        grid1.Children.Add(bottomHorizontalBoxView, 2, currentRow);
                    }

                    // Moves past the tile row, or past the separator row just added, to the next
                    // tile row.
                    currentRow++;
                    currentColumn = 0;
                }
                else
                {
                    currentColumn++;
                }

                // Fills column 1 with a separator and jumps to column 2 in the same iteration, but
                // only when a right-hand tile will follow.
                if (currentColumn == 1 && currentIndex < userActions.Count)
                {
                    BoxView verticalBoxView = new BoxView();
                    verticalBoxView.Style = (Style)Application.Current.Resources["HomePageActionIconVerticalSeparatorBoxViewStyle"];
                    grid1.Children.Add(verticalBoxView, currentColumn, currentRow);
                    currentColumn++;
                }
            }
        }

        /// <summary>
        /// Action types without a case here do nothing when tapped.
        /// </summary>
        private async void HandleActionTapped(ActionTypes actionType)
        {
            switch (actionType)
            {
                // The service type passed to ServicesPage selects which service it shows.
                case ActionTypes.Services_LlamandoAlDoctor:
                    // Each case pushes onto this page's navigation stack, so back returns to the
                    // home grid.
                    await Navigation.PushAsync(new CallingDoctorUserDataPage());
                    break;
                case ActionTypes.Services_SoporteTecnologico:
                    await Navigation.PushAsync(new TechnologicalSupportPage());
                    break;
                case ActionTypes.Services_Emergencias:
                    await Navigation.PushAsync(new ServicesPage((int)ServiceTypes.EMERGENCIAS));
                    break;
                case ActionTypes.Services_Odontologia:
                    await Navigation.PushAsync(new ServicesPage((int)ServiceTypes.ODONTOLOGIA));
                    break;
				case ActionTypes.Services_VeterinarioEnLinea:
					await Navigation.PushAsync(new VEL.CallingVetUserDataPage());
					break;
                case ActionTypes.Services_Bienestar:
                    await Navigation.PushAsync(new Bienestar.BienestarSelectServicePage());
                    break;
            }
        }

        private async void GoToNotifications()
        {
            await RootPage.GoToNotifications();
        }

        protected override async void OnAppearing()
        {
            // The loading dialog closes when the using block ends, after both the menu and the
            // login data are refreshed.
            using (UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage))
            {
                await RootPage.LoadMenuItems();
                await SessionHelper.RefreshLoginData(false);
            }

            // Needs both a non-blank id and the shared flag being true; this method does not reset
            // the flag.
            if (!string.IsNullOrWhiteSpace(NotificationId)
                && Application.Current.Properties.ContainsKey("ShowNotification") && (bool)Application.Current.Properties["ShowNotification"])
            {
                await Navigation.PushAsync(new NotificationPage(NotificationId, true));
            }

            if (Application.Current.Properties.ContainsKey("ShowUnreadNotificationsAlert")
                && (bool)Application.Current.Properties["ShowUnreadNotificationsAlert"])
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(),
                    TextResources.WarningMessage_UnreadNotifications, TextResources.AlertButton_Ok.ToUpper());
                // Cleared after the alert closes, so the warning appears only once until something
                // sets the flag again.
                Application.Current.Properties["ShowUnreadNotificationsAlert"] = false;
            }

            if (!CrossConnectivity.Current.IsConnected)
            {
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message.ToUpper(),
                    TextResources.ErrorMessage_NoInternetConection, TextResources.AlertButton_Ok.ToUpper());
                // Returning here skips the version check and the base.OnAppearing call below.
                return;
            }

            // The store lookup runs only when AppVersionHelper allows it.
            if (AppVersionHelper.CheckForNewVersions())
            {
                try
                {
                    if (!await CrossLatestVersion.Current.IsUsingLatestVersion())
                    {
                        if (await DisplayAlert(TextResources.AlertTitle_Message, TextResources.ConfirmMessage_UpdateNewVersion,
                            TextResources.ConfirmMessage_Yes, TextResources.ConfirmMessage_No))
                        {
                            // Opens the store listing only after the user picks yes.
                            await CrossLatestVersion.Current.OpenAppInStore();
                        }
                    }
                }
                catch
                {
                }

            }

            // Called last, after every await above has finished.
            base.OnAppearing();
        }

		private async void btnCallMedicalAssistance_Clicked(object sender, EventArgs e)
		{
            // 0 means no error, which includes the user declining the call; 1 and 2 select an
            // error alert after the try block.
            int phoneDialerErrorCode = 0;

            try
            {
                if (await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Message,
                    TextResources.ConfirmMessage_CallMedicalAssistance, TextResources.ConfirmMessage_Yes,
                    TextResources.ConfirmMessage_No))
                {
                    // Xamarin.Essentials throws FeatureNotSupportedException when the device
                    // cannot open a dialer.
                    PhoneDialer.Open("08105550100");
                }
            }
            catch (FeatureNotSupportedException)
            {
                // The more specific catch must come first, or the general Exception catch would
                // take it.
                phoneDialerErrorCode = 1;
            }
            catch (Exception)
            {
                phoneDialerErrorCode = 2;
            }

            // Error alerts are shown outside the catch blocks, once the exception handling has
            // finished.
            switch (phoneDialerErrorCode)
            {
                case 1:
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_FeatureNotSupportedForDevice,
                        TextResources.AlertButton_Ok.ToUpper());
                    break;
                case 2:
                    await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_UnknownError,
                        TextResources.AlertButton_Ok.ToUpper());
                    break;
            }
		}
	}
}

/*
 * Hosts the app's master-detail shell, with the menu in Master (cast to MenuPage) and each screen
 * shown as Detail, usually wrapped in a NavigationPage. The constructor picks the first detail
 * from session state: signed-in users get home or the terms page, and others get login, with any
 * notification id passed along. Menu choices go through NavigateFromMenu, which checks permission
 * with SessionHelper, maps the item to a page, then swaps Detail under a loading overlay and
 * closes the menu. LoadMenuItems shows and fills the menu, while HideMenu, GoToTermsAndConditions
 * and Logout hide or clear it.
 */
using GaldeRix.Common.Enums;
using GaldeRix.Common.Helpers;
using GaldeRix.Common.Resources;
using GaldeRix.Models;
using GaldeRix.Views.Bienestar;
using GaldeRix.Views.VEL;
using System;
using System.Threading.Tasks;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MenuItem = GaldeRix.Models.MenuItem;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// notificationId is only passed on, to HomePage when signed in or to Login otherwise; null
        /// or whitespace uses the plain Login constructor.
        /// </summary>
        public MainPage(string notificationId = null)
        {
            InitializeComponent();

            // DISABLE SWIPING FOR MENU POPUP
            IsGestureEnabled = false;

            // KEEP BEHAVIOUR AS SPLIT ON PORTRAIT
            MasterBehavior = MasterBehavior.SplitOnPortrait;

            if (SessionHelper.IsUserAuthenticated())
            {
                if (SessionHelper.LoginData.idcallcenter.HasValue)
                {
                    // BigDeal call-center users who have not read the terms get the terms page,
                    // and the return skips the HomePage assignment; users with no call-center id
                    // or another one go straight to home.
                    if (SessionHelper.LoginData.idcallcenter.Value == (int)CallCenters.BigDeal && !SessionHelper.UserHasReadTermsAndConditions())
                    {
                        GoToTermsAndConditions();
                        return;
                    }
                }

                Detail = new NavigationPage(new HomePage(true, notificationId));
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(notificationId))
                {
                    Detail = new NavigationPage(new Login(null, notificationId));
                }
                else
                {
                    Detail = new NavigationPage(new Login());
                }
            }
        }

        public void HideMenu()
        {
            // HIDE THE MENU PAGE
            Master.IsVisible = false;

            // DISABLE SWIPING FOR MENU POPUP
            IsGestureEnabled = false;
        }

        /// <summary>
        /// Does nothing when newPage is null or is already the Detail, so the menu stays presented
        /// in that case.
        /// </summary>
        public async Task NavigateTo(ContentPage newPage)
        {
            using (Acr.UserDialogs.UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage, maskType: Acr.UserDialogs.MaskType.Black))
            {
                if (newPage != null && Detail != newPage)
                {
                    Detail = newPage;

                    // On Android only, waits 100 ms after setting Detail before clearing
                    // IsPresented, which closes the menu.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Task.Delay(100);
                    }

                    IsPresented = false;
                }
            }
        }

        /// <summary>
        /// Reverses HideMenu by showing the master and turning swipe gestures back on, then has the
        /// MenuPage load its items; a master that is not a MenuPage makes the cast null and this
        /// call throws.
        /// </summary>
        public async Task LoadMenuItems()
        {
            Master.IsVisible = true;

            // ENABLE SWIPING FOR MENU POPUP
            IsGestureEnabled = true;

            await (Master as MenuPage).LoadMenuItems();
        }

        public async Task GoToHomePage()
        {
            await NavigateFromMenu(new MenuItem
            {
                ItemType = MenuItemType.Home,
                ActionType = ActionTypes.Home
            });
        }

        public async Task GoToNotifications()
        {
            await NavigateFromMenu(new MenuItem
            {
                ItemType = MenuItemType.Notifications,
                ActionType = ActionTypes.Notifications
            });
        }

        /// <summary>
        /// Sets Detail directly, with no loading overlay, and leaves the menu hidden until
        /// LoadMenuItems runs.
        /// </summary>
        public void GoToTermsAndConditions()
        {
            HideMenu();
            Detail = new NavigationPage(new TermsAndConditionsPage());
        }

        /// <summary>
        /// Unlike the menu's Logout item, this asks for no confirmation; statusMessage is passed to
        /// the Login page.
        /// </summary>
        public void Logout(string statusMessage = null)
        {
            SessionHelper.DoLogout();
            (Master as MenuPage).ClearMenuItems();
            Detail = new NavigationPage(new Login(statusMessage));
        }

        public async Task NavigateFromMenu(MenuItem menuItem)
        {
            if (menuItem == null)
                return;

            // VALIDATE USER CAN TAKE ACTION IF REQUIRED
            if (!SessionHelper.CanTakeAction(menuItem.ActionType))
            {
                // A disallowed action opens a modal over the current page and leaves Detail and
                // the menu unchanged.
                await Navigation.PushModalAsync(new ActionNotAllowedModal(menuItem.ActionType));
                return;
            }

            NavigationPage page = null;

            switch (menuItem.ItemType)
            {
                case MenuItemType.Login:
                    page = new NavigationPage(new Login());
                    break;

                case MenuItemType.Home:
                    page = new NavigationPage(new HomePage(false));
                    break;

                // Three service ids have their own pages; any other id opens ServicesPage only
                // when the item has a ParentId, otherwise page stays null.
                case MenuItemType.Services:
                    if (menuItem.Id == (int)ServiceTypes.LLAMANDO_AL_DOCTOR)
                    {
                        page = new NavigationPage(new CallingDoctorUserDataPage());
                    }
                    else if (menuItem.Id == (int)ServiceTypes.VETERINARIO_EN_LINEA)
                    {
                        page = new NavigationPage(new CallingVetUserDataPage());
                    }
                    else if (menuItem.Id == (int)ServiceTypes.BIENESTAR)
                    {
                        page = new NavigationPage(new BienestarSelectServicePage());
                    }
                    else if (menuItem.ParentId.HasValue)
                    {
                        page = new NavigationPage(new ServicesPage(menuItem.Id));
                    }
                    break;

                case MenuItemType.Catalogs:
                    page = new NavigationPage(new CatalogsPage());
                    break;

                case MenuItemType.MyPets:
                    page = new NavigationPage(new MyPetsPage());
                    break;

                case MenuItemType.MyFamily:
                    page = new NavigationPage(new MyFamilyPage());
                    break;

                case MenuItemType.MyCredential:
                    page = new NavigationPage(new MyCredentialPage());
                    break;

                case MenuItemType.Notifications:
                    page = new NavigationPage(new NotificationListPage());
                    break;

                case MenuItemType.Logout:
                    // If the user declines, the method returns before the overlay appears, so the
                    // session and the current page remain.
                    bool confirm = await Application.Current.MainPage.DisplayAlert(TextResources.ConfirmMessage_LogoutTitle, TextResources.ConfirmMessage_Logout, TextResources.ConfirmMessage_Yes, TextResources.ConfirmMessage_No);
                    if (confirm)
                    {
                        SessionHelper.DoLogout();
                        (Master as MenuPage).ClearMenuItems();
                        page = new NavigationPage(new Login());
                    }
                    else
                    {
                        return;
                    }
                    break;
            }

            using (Acr.UserDialogs.UserDialogs.Instance.Loading(TextResources.UserDialog_LoadingMessage, maskType: Acr.UserDialogs.MaskType.Black))
            {
                // page is always a new instance, so this check passes whenever it is not null; a
                // null page from an unmatched type or service changes nothing and leaves the menu
                // open.
                if (page != null && Detail != page)
                {
                    Detail = page;

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        await Task.Delay(100);
                    }

                    IsPresented = false;
                }
            }
        }

        protected override void OnAppearing()
        {
            // ALERT THAT INTERNET CONECTION IS NEEDED
            if (!CrossConnectivity.Current.IsConnected)
            {
                // The alert is not awaited, so base.OnAppearing runs at once; the check runs each
                // time the page appears.
                Application.Current.MainPage.DisplayAlert(
                    TextResources.AlertTitle_Message.ToUpper(),
                    TextResources.ErrorMessage_NoInternetConection,
                    TextResources.AlertButton_Ok.ToUpper()
                );
            }

            base.OnAppearing();
        }
    }
}

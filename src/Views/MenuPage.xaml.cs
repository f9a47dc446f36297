/*
 * Builds the side menu from the current session's permissions and hands a tapped entry to the main
 * page for navigation. LoadMenuItems fills the MenuItems list once and reuses it on later calls,
 * while ClearMenuItems drops it so the next load rebuilds the entries, for example after the
 * session changes. The ItemSelected handler wired in the constructor clears the selection and
 * passes the chosen item to MainPage.NavigateFromMenu. If loading fails, the list is reset and an
 * error alert is shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GaldeRix.Common.Enums;
using GaldeRix.Common.Exceptions;
using GaldeRix.Common.Helpers;
using GaldeRix.Common.Resources;
using GaldeRix.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GaldeRix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        private MainPage RootPage => Application.Current.MainPage as MainPage;
        /// <summary>
        /// Null means the menu has not been built. A non-null list makes LoadMenuItems return at
        /// once without rechecking permissions.
        /// </summary>
        List<Models.MenuItem> MenuItems;

        public MenuPage()
        {
            InitializeComponent();
            lblMenuTitle.Text = TextResources.MenuTitle;
            ListViewMenu.ItemSelected += async (sender, e) => {
                if (e.SelectedItem == null)
                    return;

                var selectedMenuItem = (Models.MenuItem)e.SelectedItem;
                if (selectedMenuItem == null)
                    return;

                // ItemSelected only fires when the selection changes. Clearing it lets the same
                // entry be tapped again right after navigating.
                ListViewMenu.SelectedItem = null;
                await RootPage.NavigateFromMenu(selectedMenuItem);
            };
        }

        public void ClearMenuItems()
        {
            // Only the cached list is dropped. ListViewMenu.ItemsSource keeps showing the old
            // entries until LoadMenuItems runs again.
            MenuItems = null;
        }

        public async Task LoadMenuItems()
        {
            if (MenuItems != null) return;
            try
            {
                // MenuItems is set before the entries are added; an exception clears it again, so
                // the next call rebuilds the menu.
                MenuItems = new List<Models.MenuItem>();
                MenuItems.Clear();

                // Add order is display order. Primary entries are top-level headings. Secondary
                // entries sit under ParentId Services and carry a ServiceTypes value as Id. If
                // only Bienestar and Odontologia are allowed, the list reads Home, Services,
                // Bienestar, Odontologia, Medical Catalog, then the remaining primary entries.
                MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.Home, Title = TextResources.MenuItemLabel_Home, IsPrimary = true, ActionType = ActionTypes.Home });
                MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.Services, Title = TextResources.MenuItemLabel_Services, IsPrimary = true });
                // Each service entry is added only when SessionHelper.CanTakeAction allows its
                // ActionType. A user with no service permissions still sees the Services heading,
                // with no children under it.
                if (SessionHelper.CanTakeAction(ActionTypes.Services_LlamandoAlDoctor))
                {
                    MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.Services, ParentId = MenuItemType.Services, Id = (int)ServiceTypes.LLAMANDO_AL_DOCTOR, Title = TextResources.ButtonLabel_CallingDoctor, IsSecondary = true, ActionType = ActionTypes.Services_LlamandoAlDoctor });
                }
                if (SessionHelper.CanTakeAction(ActionTypes.Services_VeterinarioEnLinea))
                {
                    MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.Services, ParentId = MenuItemType.Services, Id = (int)ServiceTypes.VETERINARIO_EN_LINEA, Title = TextResources.ButtonLabel_VeterinarioEnLinea, IsSecondary = true, ActionType = ActionTypes.Services_VeterinarioEnLinea });
                }
                if (SessionHelper.CanTakeAction(ActionTypes.Services_Bienestar))
                {
                    MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.Services, ParentId = MenuItemType.Services, Id = (int)ServiceTypes.BIENESTAR, Title = TextResources.ButtonLabel_Bienestar, IsSecondary = true, ActionType = ActionTypes.Services_Bienestar });
                }
                if (SessionHelper.CanTakeAction(ActionTypes.Services_SoporteTecnologico))
                {
                    MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.Services, ParentId = MenuItemType.Services, Id = (int)ServiceTypes.SOPORTE_TECNOLOGICO, Title = TextResources.ButtonLabel_SoporteTecnologico, IsSecondary = true, ActionType = ActionTypes.Services_SoporteTecnologico });
                }
                if (SessionHelper.CanTakeAction(ActionTypes.Services_Odontologia))
                {
                    MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.Services, ParentId = MenuItemType.Services, Id = (int)ServiceTypes.ODONTOLOGIA, Title = TextResources.ButtonLabel_Odontologia, IsSecondary = true, ActionType = ActionTypes.Services_Odontologia });
                }
                if (SessionHelper.CanTakeAction(ActionTypes.Services_Emergencias))
                {
                    MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.Services, ParentId = MenuItemType.Services, Id = (int)ServiceTypes.EMERGENCIAS, Title = TextResources.ButtonLabel_Emergencias, IsSecondary = true, ActionType = ActionTypes.Services_Emergencias });
                }

                MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.Catalogs, Title = TextResources.MenuItemLabel_MedicalCatalog, IsPrimary = true });
                // My Pets is gated by the same permission as the online veterinary service, so
                // both appear or neither does.
                if (SessionHelper.CanTakeAction(ActionTypes.Services_VeterinarioEnLinea))
                {
                    MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.MyPets, Title = TextResources.MenuItemLabel_MyPets, IsPrimary = true });
                }
                if (SessionHelper.UserCanAssignRelatives())
                {
                    MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.MyFamily, Title = TextResources.ButtonLabel_Familiares, IsPrimary = true });
                }
                // Credential, Notifications and Logout are added without any permission check, so
                // they always close the list.
                MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.MyCredential, Title = TextResources.ButtonLabel_MyCredential, IsPrimary = true });
                MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.Notifications, Title = TextResources.MenuItemLabel_Notifications, IsPrimary = true, ActionType = ActionTypes.Notifications });
                MenuItems.Add(new Models.MenuItem { ItemType = MenuItemType.Logout, Title = TextResources.MenuItemLabel_Logout, IsPrimary = true, ActionType = ActionTypes.Logout });

                // The list is bound only after every entry is added. If an exception is thrown
                // first, the ListView keeps whatever source it had before.
                ListViewMenu.ItemsSource = MenuItems;
            }
            catch (ServiceProviderException)
            {
                // Resetting the cache means the next LoadMenuItems call tries the whole build
                // again instead of returning early.
                MenuItems = null;
                // The alert is shown on the application's main page rather than on this menu page.
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_ServiceUnavailable, TextResources.AlertButton_Ok.ToUpper());
            }
            catch(Exception)
            {
                // Any other failure takes the same path and only the message differs.
                MenuItems = null;
                await Application.Current.MainPage.DisplayAlert(TextResources.AlertTitle_Error.ToUpper(), TextResources.ErrorMessage_UnknownError, TextResources.AlertButton_Ok.ToUpper());
            }
        }
    }
}

/*
 * Menu entries take implicit values from 0 (Home) to 8 (MyCredential), so reordering renumbers
 * them.
 */
namespace GaldeRix.Models
{
    public enum MenuItemType
    {
        Home,
        Services,
        Notifications,
        Logout,
        Login,
        Catalogs,
        MyPets,
        MyFamily,
        MyCredential
    }
}

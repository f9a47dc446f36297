/*
 * Menu entry with the action it triggers and its own MenuItemType. Its optional parent is also
 * given as a MenuItemType, not a numeric id. It also holds an id, a title, a submenu flag and
 * primary and secondary flags.
 */
using GaldeRix.Common.Enums;
using GaldeRix.Common.Resources;

namespace GaldeRix.Models
{
    public class MenuItem
    {
        public ActionTypes ActionType { get; set; }

        public MenuItemType ItemType { get; set; }

        public MenuItemType? ParentId { get; set; }

        public bool HasSubmenu { get; set; }

        public int Id { get; set; }

        public string Title { get; set; }

        public bool IsPrimary { get; set; }

        public bool IsSecondary { get; set; }
    }
}

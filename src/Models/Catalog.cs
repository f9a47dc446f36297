/*
 * Menu entry for display, with id, name, background color text and a submenu flag.
 */
using GaldeRix.Common.Resources;

namespace GaldeRix.Models
{
    public class Catalog
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string BackgroundColor { get; set; }

        public bool HasSubmenu { get; set; }
    }
}

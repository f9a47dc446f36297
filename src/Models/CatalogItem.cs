/*
 * Display item pairing a submenu id with its name.
 */
using GaldeRix.Common.Resources;

namespace GaldeRix.Models
{
    public class CatalogItem
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}

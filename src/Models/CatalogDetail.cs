/*
 * Detail entry whose content is held as an HTML string.
 */
using GaldeRix.Common.Resources;

namespace GaldeRix.Models
{
    public class CatalogDetail
    {
        public int Id { get; set; }

        public string HtmlContent { get; set; }
    }
}

/*
 * Relative of the client for display, with a computed full name.
 */
namespace GaldeRix.Models
{
    public class RelativeItem
    {
        public long Id { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Identifier { get; set; }

        /// <summary>
        /// Formats as "LastName, FirstName" with null parts as empty, so last name "Perez" with a
        /// null first name gives "Perez, ".
        /// </summary>
        public string FullName
        {
            get
            {
                return $"{this.LastName ?? string.Empty}, {this.FirstName ?? string.Empty}";
            }
        }
    }
}

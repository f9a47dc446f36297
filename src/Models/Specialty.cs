/*
 * Display item pairing a specialty's long id with its name.
 */
using GaldeRix.Common.Resources;

namespace GaldeRix.Models
{
    public class Specialty
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}

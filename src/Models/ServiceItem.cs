/*
 * Display item pairing a service entry id with its name.
 */
using GaldeRix.Common.Resources;

namespace GaldeRix.Models
{
    public class ServiceItem
    {
        public int Id { get; set; }

        public string Name { get; set; }
    }
}

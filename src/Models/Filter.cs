/*
 * Display item pairing a filter id with its text.
 */
using GaldeRix.Common.Resources;
using Xamarin.Forms;

namespace GaldeRix.Models
{
    public class Filter
    {
        public int Id { get; set; }

        public string Text { get; set; }
    }
}

/*
 * Display item pairing a gender id with its text.
 */
using GaldeRix.Common.Resources;
using Xamarin.Forms;

namespace GaldeRix.Models
{
    public class Gender
    {
        public int Id { get; set; }

        public string Text { get; set; }
    }
}

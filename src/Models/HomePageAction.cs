/*
 * Home screen action: the ActionTypes value it triggers, its icon file, its label text and an
 * integer ListOrder position.
 */
using GaldeRix.Common;
using GaldeRix.Common.Enums;
using GaldeRix.Common.Resources;
using Xamarin.Forms;

namespace GaldeRix.Models
{
    public class HomePageAction
    {
        public ActionTypes ActionType { get; set; }

        public string IconSource { get; set; }

        public string LabelText { get; set; }

        public int ListOrder { get; set; }
    }
}

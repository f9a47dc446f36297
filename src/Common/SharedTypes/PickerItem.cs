/*
 * Plain id-and-text pair with no serialization attributes.
 */
namespace GaldeRix.Common.SharedTypes
{
    public class PickerItem
    {
        public int Id {get; set;}

        public string Text { get; set; }
    }
}

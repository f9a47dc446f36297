/*
 * View model of a pet with a parsed birth date and nullable gender and type enums. Its read-only
 * display properties are computed again on every read.
 */
using System;
using GaldeRix.Common.Enums;
using GaldeRix.Common.Resources;

namespace GaldeRix.Models
{
    public class Pet
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Breed { get; set; }

        public DateTime? BirthDate { get; set; }

        /// <summary>
        /// A blank or whitespace name shows as "-"; any other name is upper-cased in the current
        /// culture, so "rex" shows as "REX".
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(this.Name))
                {
                    return "-";
                }

                return this.Name.ToUpper();
            }
        }

        public GenderTypes? Gender { get; set; }

        public PetTypes? Type { get; set; }

        /// <summary>
        /// A missing type gives an empty string. Dog and Cat map to their icon files, and any other
        /// PetTypes value also gives an empty string.
        /// </summary>
        public string TypeIconSource
        {
            get
            {
                if (!this.Type.HasValue)
                {
                    return string.Empty;
                }

                switch (this.Type.Value)
                {
                    case PetTypes.Dog:
                        return "icon_dog.png";
                    case PetTypes.Cat:
                        return "icon_cat.png";
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Reads the resource caption each time, so every pet item can bind its edit button to the
        /// same text.
        /// </summary>
        public string ButtonEditText
        {
            get
            {
                return TextResources.Label_EditData;
            }
        }
    }
}

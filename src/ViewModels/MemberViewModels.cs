using GaldeRix.Common.Enums;
using GaldeRix.Common.Helpers;
using GaldeRix.Common.Resources;
using GaldeRix.Common.SharedTypes;
using GaldeRix.Models;
using GaldeRix.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace GaldeRix.ViewModels
{
    /// <summary>
    /// The logged-in member's relatives.
    /// </summary>
    public class MyFamilyViewModel : BaseViewModel
    {
        public List<RelativeItem> Relatives { get; private set; } = new List<RelativeItem>();

        public async Task Initialize()
        {
            List<RelativeData> relatives = await ServiceDataProvider.GetRelatives(SessionHelper.LoginData.idcliente) ?? new List<RelativeData>();

            Relatives = relatives.Select(x => new RelativeItem
            {
                Id = x.Id,
                FirstName = x.FirstName,
                LastName = x.LastName,
                Identifier = x.Identifier
            }).ToList();
        }
    }

    /// <summary>
    /// The logged-in member's pets.
    /// </summary>
    public class MyPetsViewModel : BaseViewModel
    {
        public List<Pet> Pets { get; private set; } = new List<Pet>();

        public async Task Initialize()
        {
            List<PetData> pets = await VelService.GetUserPets(SessionHelper.LoginData.idcliente) ?? new List<PetData>();

            Pets = pets.Select(x => new Pet
            {
                Id = x.Id,
                Name = x.Name,
                Breed = x.Breed,
                BirthDate = DateTime.TryParse(x.BirthDateString, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime birthDate) ? birthDate : (DateTime?)null,
                Gender = x.Gender.HasValue ? (GenderTypes)x.Gender.Value : (GenderTypes?)null,
                Type = x.Type.HasValue ? (PetTypes)x.Type.Value : (PetTypes?)null
            }).ToList();
        }
    }

    /// <summary>
    /// The pet form; Initialize loads the pet types the service offers.
    /// </summary>
    public class PetViewModel : BaseViewModel
    {
        public int Id { get; set; }

        string name;
        public string Name
        {
            get => name;
            set => SetProperty(ref name, value);
        }

        string breed;
        public string Breed
        {
            get => breed;
            set => SetProperty(ref breed, value);
        }

        DateTime? birthDate;
        public DateTime? BirthDate
        {
            get => birthDate;
            set => SetProperty(ref birthDate, value);
        }

        Gender gender;
        public Gender Gender
        {
            get => gender;
            set => SetProperty(ref gender, value);
        }

        public List<Gender> Genders { get; } = new List<Gender>
        {
            new Gender { Id = (int)GenderTypes.Male, Text = TextResources.PetGenderType_Male },
            new Gender { Id = (int)GenderTypes.Female, Text = TextResources.PetGenderType_Female }
        };

        PickerItem type;
        public PickerItem Type
        {
            get => type;
            set => SetProperty(ref type, value);
        }

        public List<PickerItem> Types { get; private set; } = new List<PickerItem>();

        public async Task Initialize()
        {
            List<PetType> types = await VelService.GetAvailablePetTypes() ?? new List<PetType>();

            Types = types.Select(x => new PickerItem { Id = x.Id, Text = x.Name }).ToList();
        }
    }
}

using GaldeRix.Common.Enums;
using GaldeRix.Common.Resources;
using GaldeRix.Models;
using System;
using System.Collections.Generic;

namespace GaldeRix.ViewModels
{
    /// <summary>
    /// The member's contact data shown before a call; Genders leads with an Id 0 entry for none.
    /// </summary>
    public class CallingDoctorUserDataViewModel : BaseViewModel
    {
        public string FullName { get; set; }
        public string Identifier { get; set; }

        string email;
        public string Email
        {
            get => email;
            set => SetProperty(ref email, value);
        }

        string phoneNumber;
        public string PhoneNumber
        {
            get => phoneNumber;
            set => SetProperty(ref phoneNumber, value);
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
            new Gender { Id = 0, Text = TextResources.Gender_None },
            new Gender { Id = (int)GenderTypes.Male, Text = TextResources.Gender_Male },
            new Gender { Id = (int)GenderTypes.Female, Text = TextResources.Gender_Female }
        };
    }
}

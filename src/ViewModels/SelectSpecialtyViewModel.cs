using GaldeRix.Common.SharedTypes;
using GaldeRix.Models;
using GaldeRix.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GaldeRix.ViewModels
{
    /// <summary>
    /// The specialties one call service offers, loaded by Initialize from that service.
    /// </summary>
    public abstract class SelectSpecialtyViewModel : BaseViewModel
    {
        readonly Func<Task<List<SpecialtyData>>> loadSpecialties;

        protected SelectSpecialtyViewModel(string title, Func<Task<List<SpecialtyData>>> loadSpecialties)
        {
            Title = title;
            this.loadSpecialties = loadSpecialties;
        }

        public List<Specialty> Specialties { get; private set; } = new List<Specialty>();

        public async Task Initialize()
        {
            List<SpecialtyData> specialties = await loadSpecialties();

            Specialties = (specialties ?? new List<SpecialtyData>())
                .Select(x => new Specialty { Id = x.idespecialidad, Name = x.especialidad }).ToList();
        }
    }

    public class CallingDoctorSelectSpecialtyViewModel : SelectSpecialtyViewModel
    {
        public CallingDoctorSelectSpecialtyViewModel(string title)
            : base(title, MelService.GetMedicoEnLineaAvailableSpecialties)
        {
        }
    }

    public class CallingVetSelectSpecialtyViewModel : SelectSpecialtyViewModel
    {
        public CallingVetSelectSpecialtyViewModel(string title)
            : base(title, VelService.GetVeterinarioEnLineaAvailableSpecialties)
        {
        }
    }

    public class BienestarSelectSpecialtyViewModel : SelectSpecialtyViewModel
    {
        public BienestarSelectSpecialtyViewModel(string title)
            : base(title, BienestarService.GetMedicoEnLineaAvailableSpecialties)
        {
        }
    }
}

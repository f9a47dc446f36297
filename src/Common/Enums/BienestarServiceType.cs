/*
 * Wellbeing service kinds are numbered from 1, so the default zero matches no member.
 */
namespace GaldeRix.Common.Enums
{
    public enum BienestarServiceType
    {
        Nutrition = 1,
        Psychology = 2,
        PersonalTrainer = 3
    }
}

/*
 * Two pet kinds are coded 1 and 2, and the default zero matches neither.
 */
namespace GaldeRix.Common.Enums
{
    public enum PetTypes
    {
        Dog = 1,
        Cat = 2
    }
}

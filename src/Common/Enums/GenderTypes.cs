/*
 * Two values are numbered from 1, so an unset field holds zero, which is neither.
 */
namespace GaldeRix.Common.Enums
{
    public enum GenderTypes
    {
        Male = 1,
        Female = 2
    }
}

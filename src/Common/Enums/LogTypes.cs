/*
 * Two log categories have explicit codes 1 and 2, and zero matches neither.
 */
namespace GaldeRix.Common.Enums
{
    public enum LogTypes
    {
        MEDICO_NO_DISPONIBLE = 1,
        LLAMADA_FALLIDA = 2
    }
}

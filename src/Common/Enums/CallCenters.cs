/*
 * Call center identifiers are numbered 1 through 7, and the enum default, zero, names none of
 * them.
 */
namespace GaldeRix.Common.Enums
{
    public enum CallCenters
    {
        CallCenter1 = 1,
        CallCenter2 = 2,
        BigDeal = 3,
        CAT = 4,
        SKT = 5,
        CCFIN = 6,
        AltasCordialCapitado = 7
    }
}

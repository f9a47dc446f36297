/*
 * Service codes here differ from ActionTypes (EMERGENCIAS is 2 here but 3 there), so casting
 * between them changes meaning.
 */
namespace GaldeRix.Common.Enums
{
    public enum ServiceTypes
    {
        SOPORTE_TECNOLOGICO = 1,
        EMERGENCIAS = 2,
        ODONTOLOGIA = 3,
        LLAMANDO_AL_DOCTOR = 99,
        VETERINARIO_EN_LINEA = 100,
        BIENESTAR = 101
    }
}

/*
 * Codes for service and navigation actions, with explicit, non-contiguous integer values.
 */
namespace GaldeRix.Common.Enums
{
    public enum ActionTypes
    {
        Services_LlamandoAlDoctor = 1,
        Services_SoporteTecnologico = 2,
        Services_Emergencias = 3,
        Services_Odontologia = 4,
        /// <summary>
        /// The values jump from 4 to 16, and explicit numbers keep each member's value fixed if
        /// members are reordered.
        /// </summary>
        Services_VeterinarioEnLinea = 16,
        Services_Bienestar = 20,
        Home = 30,
        Services = 31,
        Notifications = 32,
        Logout = 33,
        Login = 34

    }
}

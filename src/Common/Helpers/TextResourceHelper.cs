/*
 * Maps a numeric service id to its display name by casting it to ActionTypes and picking the
 * matching TextResources string.
 */
using GaldeRix.Common.Enums;
using GaldeRix.Common.Resources;
using System.Net.Mail;

namespace GaldeRix.Common.Helpers
{
    public class TextResourceHelper
    {
        public static string GetServiceName(int serviceId)
        {
            switch ((ActionTypes)serviceId)
            {
                case ActionTypes.Services_LlamandoAlDoctor:
                    return TextResources.Services_LlamandoAlDoctor;
                case ActionTypes.Services_SoporteTecnologico:
                    return TextResources.Services_SoporteTecnologico;
                case ActionTypes.Services_Emergencias:
                    return TextResources.Services_Emergencias;
                case ActionTypes.Services_Odontologia:
                    return TextResources.Services_Odontologia;
                // Any other id gives an empty string, including VeterinarioEnLinea, Bienestar and
                // values that are not in the enum.
                default:
                    return string.Empty;
            }
        }
    }
}

/*
 * Fire-and-forget wrappers that forward session log entries to the service classes. Each method is
 * async void and swallows every exception, so callers cannot await the write or learn that it
 * failed, and logging never interrupts the caller.
 */
using GaldeRix.Common.Enums;
using GaldeRix.Common.Settings;
using GaldeRix.Services;
using System;

namespace GaldeRix.Common.Logging
{
    public class LogManager
    {
        public static async void SaveMedicoEnLineaLog(long userId, string appId, string firstName, string lastName, string identifier,
            string reason, long specialtyId, LogTypes logType)
        {
            try
            {
                await MelService.SaveMedicoEnLineaLog(userId, appId, firstName, lastName,
                    identifier, reason, specialtyId, logType);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Forwards to BienestarService.SaveMedicoEnLineaLog with the same argument list.
        /// </summary>
        public static async void SaveBienestarLog(long userId, string appId, string firstName, string lastName, string identifier,
            string reason, long specialtyId, LogTypes logType)
        {
            try
            {
                await BienestarService.SaveMedicoEnLineaLog(userId, appId, firstName, lastName,
                    identifier, reason, specialtyId, logType);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends to VelService with the same argument list; specialtyId and logType pass through
        /// unchanged.
        /// </summary>
        public static async void SaveVeterinarioEnLineaLog(long userId, string appId, string firstName, string lastName, string identifier,
            string reason, long specialtyId, LogTypes logType)
        {
            try
            {
                await VelService.SaveVeterinarioEnLineaLog(userId, appId, firstName, lastName,
                    identifier, reason, specialtyId, logType);
            }
            catch
            {
            }
        }
    }
}

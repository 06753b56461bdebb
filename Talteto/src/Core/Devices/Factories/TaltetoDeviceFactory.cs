/*
 * Looks for the Talteto audio device among the active playback endpoints reported by the Windows
 * Core Audio API. IsDriverAvailable only reports whether an endpoint whose friendly name contains
 * the device text exists. GetTaltetoDevice returns that endpoint, or the default multimedia
 * playback endpoint when none matches. Each call builds its own enumerator and takes a fresh list,
 * so results follow the current device state.
 */
using AbLog.Commons.Interfaces;
using CSCore.CoreAudioAPI;
using System;
using System.Linq;

namespace Talteto.Core.Devices.Factories
{
    public class TaltetoDeviceFactory
    {
        public static bool IsDriverAvailable(IAbLog log = null)
        {
            var deviceEnumerator = new MMDeviceEnumerator();
            var devices = deviceEnumerator.EnumAudioEndpoints(DataFlow.Render, DeviceState.Active);
            // string.Contains is ordinal and case-sensitive, so only a friendly name holding
            // exactly this text counts as a match.
            return devices.Where(p => p.FriendlyName.Contains("Obrotia Talteto Audio Device")).Any();
        }

        public static MMDevice GetTaltetoDevice(IAbLog log = null)
        {
            var deviceEnumerator = new MMDeviceEnumerator();
            var devices = deviceEnumerator.EnumAudioEndpoints(DataFlow.Render, DeviceState.Active);

            // The Talteto device, found as IsDriverAvailable finds it; the default endpoint only
            // when it is missing.
            return devices.FirstOrDefault(p => p.FriendlyName.Contains("Obrotia Talteto Audio Device"))
                ?? deviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
        }
    }
}

/*
 * Maps Unity's runtime platform to the online service the networking code targets. Desktop players
 * and editors map to Steam, Switch to Nintendo and PS4 to PSN, while any other platform maps to
 * Unsupported.
 */
using UnityEngine;

namespace Torviza.Networking
{   /// <summary>
    /// A static class that abstracts platform identification into simpler terms.
    /// </summary>
    static class PlatformHelper
    {
        public static ServicePlatform GetServicePlatform()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.LinuxPlayer:
                case RuntimePlatform.LinuxEditor: return ServicePlatform.Steam;
                case RuntimePlatform.Switch: return ServicePlatform.Nintendo;
                case RuntimePlatform.PS4: return ServicePlatform.PSN;
                default:
                    return ServicePlatform.Unsupported;
            }
        }
    }
}

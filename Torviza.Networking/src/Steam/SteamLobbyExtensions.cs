using Steamworks.Data;
using System;
using System.Globalization;

namespace Torviza.Networking.Steam
{
    internal static class SteamLobbyExtensions
    {
        /// <summary>
        /// Sets metadata for this Lobby, available to be read by anyone browsing for lobbies.
        /// <br/><see href="https://partner.steamgames.com/doc/api/ISteamMatchmaking#SetLobbyData">Reference</see>
        /// </summary>
        /// <param name="lobby">The lobby instance to set the data on.</param>
        /// <param name="key">Max length of 255 chars. ALL_UPPERCASE recommended.</param>
        /// <param name="value">Max length of 8,192 chars. Use JSON if you need to store more complexity.</param>
        internal static bool SetData<T>(this Lobby lobby, string key, T value) => lobby.SetData(key, Convert.ToString(value, CultureInfo.InvariantCulture));

        /// <summary>
        /// Tells whether this lobby instance has metadata that would be readable by anyone browsing for lobbies.
        /// </summary>
        /// <param name="lobby">The lobby instance to check the data on.</param>
        /// <param name="key">The key to check.</param>
        /// <returns>True if the lobby has data stored under the given key.</returns>
        internal static bool HasDataForKey(this Lobby lobby, string key)
        {
            bool hasData = false;

            foreach (var kvp in lobby.Data)
                if (kvp.Key == key)
                {
                    hasData = true;
                    break;
                }

            return hasData;
        }

        /// <summary>
        /// Returns metadata that would be readable by anyone browsing for lobbies.
        /// </summary>
        /// <param name="lobby">The lobby instance to read the data from.</param>
        /// <param name="key">The key to read.</param>
        /// <returns>An instance of type T that corresponds to the data found with the given key.</returns>
        internal static T GetData<T>(this Lobby lobby, string key)
        {
            string dataString = lobby.GetData(key);
            T finalData = (dataString.Length > 0)
                            ? (T) Convert.ChangeType(dataString, typeof(T), CultureInfo.InvariantCulture)
                            : default;

            return finalData;
        }
    }
}

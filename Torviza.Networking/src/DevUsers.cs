/*
 * Maps a fixed list of Steam user ids to TorvizaDevUser values in both directions, using the
 * enum's integer value as the list index. Only Steam has a list. On Nintendo, PSN or unsupported
 * platforms, lookup by enum yields the default id and lookup by id yields TorvizaDevUser.None.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Networking
{
    public static class DevUsers
    {
        private static NetworkUserId GetDevId(int index)
        {
            switch (PlatformHelper.GetServicePlatform())
            {
                // The enum value indexes the list directly, so an enum value of 3 reads the fourth
                // entry.
                case ServicePlatform.Steam: return steamDevIds[index];
                case ServicePlatform.Nintendo: return default;
                case ServicePlatform.PSN: return default; 
            }

            return default;
        }

        public static NetworkUserId GetDevUserId(TorvizaDevUser user) => GetDevId((int)user);

        public static TorvizaDevUser GetDevUser(NetworkUserId id)
        {
            List<NetworkUserId> platformDevs = null;

            switch (PlatformHelper.GetServicePlatform())
            {
                case ServicePlatform.Steam: platformDevs = steamDevIds; break;
                case ServicePlatform.Nintendo: break;
                case ServicePlatform.PSN: break;
            }

            if (platformDevs != null)
            {
                // The matching position becomes the enum value, so a match at index 2 returns
                // (TorvizaDevUser)2.
                int index = platformDevs.IndexOf(id);
                if (index > -1)
                    return (TorvizaDevUser)index;
            }

            return TorvizaDevUser.None;
        }

        private static List<NetworkUserId> steamDevIds;

        static DevUsers()
        {
            steamDevIds = new List<NetworkUserId>();

            steamDevIds.Add((NetworkUserId)0);
            steamDevIds.Add((NetworkUserId)76561198958738167);
            steamDevIds.Add((NetworkUserId)76561198958996101);
            steamDevIds.Add((NetworkUserId)76561199061868153);
            steamDevIds.Add((NetworkUserId)76561199061807858);
        }
    }
}

/*
 * An immutable record of a user's index and whether that user is local and is the host; IsRemote
 * is the inverse of IsLocal.
 */
using System;

namespace SBM.Shared.Networking
{
    [Serializable]
    public readonly struct NetworkUserInfo
    {
        public readonly int UserIndex;
        public readonly bool IsLocal;
        public readonly bool IsHost;

        public bool IsRemote => !IsLocal;

        public NetworkUserInfo(int userIndex, bool isLocal, bool isHost)
        {
            UserIndex = userIndex;
            IsLocal = isLocal;
            IsHost = isHost;
        }
    }
}

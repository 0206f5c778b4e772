/*
 * Keeps a network copy of the player roster plus a list of roster changes this user asks for.
 * WriteCurrentRoster snapshots the local PlayerRoster into pooled ProfileData entries, and the
 * Request methods add or update pooled ChangeRequest entries. Serialize sends both lists, each
 * preceded by a byte count. Deserialize empties both lists back into their pools and rebuilds them
 * from the wire. RefreshChangeRequests compares each request with the local PlayerRoster and drops
 * those that are satisfied or invalid, so a request keeps being sent until the roster reflects it.
 */
using Torviza.Networking;
using SBM.Shared.Utilities.Pool;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace SBM.Shared.Networking.Data
{
    public class PlayerRosterData : NetworkData
    {
        /// <summary>
        /// Both lists hold objects taken from the pools below, and every path here that removes an
        /// entry hands it back to its pool.
        /// </summary>
        [SerializeField] private List<ProfileData> roster;
        [SerializeField] private List<ChangeRequest> changeRequests;

        /// <summary>
        /// One roster entry as sent over the network. Write fills it from a PlayerRoster.Profile,
        /// and Clear resets it before it goes back to the pool.
        /// </summary>
        [Serializable]
        public class ProfileData : ISerializable, IPoolable
        {
            public int PlayerNumber;
            public int LocalPlayerIndex;
            public int InputDeviceIndex;
            public Team Team;
            public NetworkUserId NetworkUserId;

            #region ISerializable interface
            void ISerializable.Serialize(ISerializer ser)
            {
                // Each int goes out as one byte, so values wrap modulo 256. For example, a cleared
                // entry with PlayerNumber -1 is written as 255 and read back as 255, not -1.
                ser.Write<byte>((byte)PlayerNumber);
                ser.Write<byte>((byte)LocalPlayerIndex);
                ser.Write<byte>((byte)InputDeviceIndex);
                ser.Write<byte>((byte)Team);
                ser.Write<NetworkUserId>(NetworkUserId);
            }

            void ISerializable.Deserialize(IDeserializer deser)
            {
                PlayerNumber = deser.Read<byte>();
                LocalPlayerIndex = deser.Read<byte>();
                InputDeviceIndex = deser.Read<byte>();
                Team = (Team)deser.Read<byte>();
                NetworkUserId = deser.Read<NetworkUserId>();
            }
            #endregion

            #region IPoolable interface
            public void Clear()
            {
                // Cleared entries use -1 for the three indices, unlike ChangeRequest.Clear, which
                // uses 0.
                PlayerNumber = -1;
                LocalPlayerIndex = -1;
                InputDeviceIndex = -1;
                Team = Team.Red;
                NetworkUserId = default;
            }
            #endregion

            /// <summary>
            /// Copies one live profile into this pooled entry. WriteCurrentRoster calls it once for
            /// each local profile.
            /// </summary>
            public void Write(PlayerRoster.Profile profile)
            {
                PlayerNumber = profile.PlayerNumber;
                LocalPlayerIndex = profile.LocalPlayerIndex;
                InputDeviceIndex = profile.InputDeviceIndex;
                Team = profile.Team;
                NetworkUserId = profile.NetworkUserId;
            }
        }

        /// <summary>
        /// A request to register a player, deregister one, or move one to another team, identified
        /// by player number and type. The Request methods below keep at most one request per pair.
        /// </summary>
        [Serializable]
        public class ChangeRequest : ISerializable, IPoolable
        {
            [Serializable]
            public enum ChangeRequestType { Register, Deregister, ChangeTeam }

            public ChangeRequestType ChangeType;
            public int PlayerNumber;
            public int LocalPlayerIndex;
            public int InputDeviceIndex;
            public Team ChangeToTeam;

            #region ISerializable interface
            /// <summary>
            /// Only the fields a type needs go on the wire. Register sends the type, player number
            /// and both indices, ChangeTeam sends the type, number and team, and Deregister sends
            /// just the type and number, each as one byte.
            /// </summary>
            public void Serialize(ISerializer ser)
            {
                ser.Write((byte)ChangeType);
                ser.Write((byte)PlayerNumber);

                switch (ChangeType)
                {
                    case ChangeRequestType.Register:
                        ser.Write((byte)LocalPlayerIndex);
                        ser.Write((byte)InputDeviceIndex);
                        break;

                    case ChangeRequestType.ChangeTeam:
                        ser.Write((byte)ChangeToTeam);
                        break;
                }
            }

            /// <summary>
            /// Mirrors Serialize by branching on the type just read. Fields that type does not
            /// carry keep whatever this instance already held.
            /// </summary>
            public void Deserialize(IDeserializer deser)
            {
                ChangeType = (ChangeRequestType)deser.Read<byte>();
                PlayerNumber = deser.Read<byte>();

                switch (ChangeType)
                {
                    case ChangeRequestType.Register:
                        LocalPlayerIndex = deser.Read<byte>();
                        InputDeviceIndex = deser.Read<byte>();
                        break;

                    case ChangeRequestType.ChangeTeam:
                        ChangeToTeam = (Team)deser.Read<byte>();
                        break;
                }
            }
            #endregion

            #region IPoolable interface
            /// <summary>
            /// PlayerRosterData.Clear calls this before returning the object to its pool, leaving a
            /// Register request with zeroed fields.
            /// </summary>
            public void Clear()
            {
                ChangeType = ChangeRequestType.Register;
                PlayerNumber = 0;
                LocalPlayerIndex = 0;
                InputDeviceIndex = 0;
                ChangeToTeam = Team.Red;
            }
            #endregion

            /// <summary>
            /// Judges the request against the local PlayerRoster. A profile under this number owned
            /// by another user makes any type Invalid. Otherwise Register is Satisfied once a
            /// profile exists, Deregister once none exists, and ChangeTeam once the profile's team
            /// equals ChangeToTeam; anything else stays Pending. Example: a ChangeTeam to Blue for
            /// player 2 whose profile is still Red returns Pending, and returns Satisfied once that
            /// profile turns Blue.
            /// </summary>
            public State GetState()
            {
                var profile = PlayerRoster.GetProfile(PlayerNumber);

                // remote host and profiles don't match; invalid
                if (profile != null && profile.NetworkUserId != NetworkSystem.LocalUserId)
                {
                    return State.Invalid;
                }

                // host and profiles match; all good
                switch (ChangeType)
                {
                    case ChangeRequestType.Register:
                        if (profile != null) { return State.Satisfied; }
                        break;

                    case ChangeRequestType.Deregister:
                        if (profile == null) { return State.Satisfied; }
                        break;

                    case ChangeRequestType.ChangeTeam:
                        if (profile != null && profile.Team == ChangeToTeam) { return State.Satisfied; }
                        break;
                }

                return State.Pending;
            }

            /// <summary>
            /// A player number paired with its owner's id. The number travels as one byte, so it
            /// wraps past 255 like the profile fields.
            /// </summary>
            [Serializable] public struct Info : ISerializable
            {
                public int Number;
                public NetworkUserId NetworkUserId;

                #region ISerializable interface
                void ISerializable.Serialize(ISerializer ser)
                {
                    ser.Write((byte)Number);
                    ser.Write(NetworkUserId);
                }

                void ISerializable.Deserialize(IDeserializer deser)
                {
                    Number = deser.Read<byte>();
                    NetworkUserId = deser.Read<NetworkUserId>();
                }
                #endregion
            }

            public enum State { Pending, Satisfied, Invalid }
        }

        /// <summary>
        /// Read-only wrappers over the live lists: they show later changes but cannot add or remove
        /// entries.
        /// </summary>
        public ReadOnlyCollection<ProfileData> RosterEntries { get { return roster.AsReadOnly(); } }
        public ReadOnlyCollection<ChangeRequest> ChangeRequests { get { return changeRequests.AsReadOnly(); } }

        private Utilities.Pool.Pool<ProfileData> pool_ProfileData;
        private Utilities.Pool.Pool<ChangeRequest> pool_ChangeRequests;

        #region Lifetime methods
        /// <summary>
        /// Creates the lists and pools. The other methods here use them without null checks, so
        /// Awake must have run before any of them is called.
        /// </summary>
        private void Awake()
        {
            roster = new();
            changeRequests = new();
            pool_ProfileData = new();
            pool_ChangeRequests = new();
        }
        #endregion

        #region Network
        private void Clear()
        {
            // Walks backwards so that RemoveAt never shifts an entry that has not been visited
            // yet. Each entry is reset before it returns to its pool.
            for (int i = roster.Count - 1; i >= 0; i--)
            {
                var profile = roster[i];
                profile.Clear();
                roster.RemoveAt(i);
                pool_ProfileData.ReturnToPool(profile);
            }

            for (int i = changeRequests.Count - 1; i >= 0; i--)
            {
                var changeRequest = changeRequests[i];
                changeRequest.Clear();
                changeRequests.RemoveAt(i);
                pool_ChangeRequests.ReturnToPool(changeRequest);
            }
        }

        protected override void Serialize(ISerializer ser)
        {
            // Each count goes out as one byte, so a list is sent correctly only up to 255 entries.
            // Entries follow in list order.
            ser.Write((byte)roster.Count);
            for (int i = 0; i < roster.Count; i++) { ser.Serialize(roster[i]); }

            ser.Write((byte)changeRequests.Count);
            for (int i = 0; i < changeRequests.Count; i++) { ser.Serialize(changeRequests[i]); }
        }

        protected override void Deserialize(IDeserializer deser)
        {
            // Clearing first makes each received packet replace both lists rather than append to
            // them.
            Clear();

            var rosterCount = deser.Read<byte>();
            for (int i = 0; i < rosterCount; i++)
            {
                var profile = pool_ProfileData.GetNew();
                deser.Deserialize(profile);
                roster.Add(profile);
            }

            var changeRequestCount = deser.Read<byte>();
            for (int i = 0; i < changeRequestCount; i++)
            {
                var changeRequest = pool_ChangeRequests.GetNew();
                deser.Deserialize(changeRequest);
                changeRequests.Add(changeRequest);
            }
        }
        #endregion

        #region Tests

        /// <summary>
        /// A linear scan of this network copy, not of the local PlayerRoster.
        /// </summary>
        public bool ContainsProfileFor(int playerNumber)
        {
            for (int i = 0; i < roster.Count; i++)
            {
                if (roster[i].PlayerNumber == playerNumber) { return true; }
            }

            return false;
        }

        /// <summary>
        /// Replaces the network copy with a snapshot of PlayerRoster.Profiles, reusing pooled
        /// entries. Serialize sends whatever the most recent call captured.
        /// </summary>
        public void WriteCurrentRoster()
        {
            // clear current roster
            for (int i = roster.Count - 1; i >= 0; i--)
            {
                var profile = roster[i];
                profile.Clear();
                roster.RemoveAt(i);
                pool_ProfileData.ReturnToPool(profile);
            }

            // re-fill roster
            var profiles = PlayerRoster.Profiles;
            for (int i = 0; i < profiles.Count; i++)
            {
                var profile = pool_ProfileData.GetNew();
                var profileData = profiles[i];
                profile.Write(profileData);
                roster.Add(profile);
            }
        }
        #endregion

        #region Change requests
        /// <summary>
        /// Runs backwards because CancelChangeRequest removes entries from the list being walked.
        /// Satisfied and Invalid requests are both dropped, and only a granted team change is
        /// logged.
        /// </summary>
        public void RefreshChangeRequests()
        {
            for (int i = changeRequests.Count - 1; i >= 0; i--)
            {
                var cr = changeRequests[i];

                var state = cr.GetState();

                if (state == ChangeRequest.State.Satisfied)
                {
                    CancelChangeRequest(cr);

                    if (cr.ChangeType == ChangeRequest.ChangeRequestType.ChangeTeam)
                    {
                        Debug.Log($"NetworkSystem: Team-change request granted by remote host (PlayerNumber = {cr.PlayerNumber}, Team = {cr.ChangeToTeam})");
                    }
                }

                if (state == ChangeRequest.State.Invalid)
                {
                    CancelChangeRequest(cr);
                }
            }
        }

        public void CancelAllChangeRequests()
        {
            for (int i = changeRequests.Count - 1; i >= 0; i--)
            {
                var request = changeRequests[i];
                CancelChangeRequest(request);
            }
        }

        /// <summary>
        /// Removes by reference, since ChangeRequest does not override equality. The object goes
        /// back to the pool without being reset.
        /// </summary>
        private void CancelChangeRequest(ChangeRequest request)
        {
            changeRequests.Remove(request);
            pool_ChangeRequests.ReturnToPool(request);
        }

        /// <summary>
        /// Returns the first request matching both player number and type, or null. Because the
        /// Request methods reuse any match, there is at most one request per pair.
        /// </summary>
        private ChangeRequest GetChangeRequest(int playerNumber, ChangeRequest.ChangeRequestType type)
        {
            for (int i = 0; i < changeRequests.Count; i++)
            {
                var request = changeRequests[i];

                if (request.PlayerNumber == playerNumber && request.ChangeType == type) { return request; }
            }

            return null;
        }

        /// <summary>
        /// Does nothing for players already registered locally. A repeated call for the same player
        /// reuses the existing request and only updates its indices, so no duplicate is queued.
        /// </summary>
        public void RequestRegisterPlayer(int playerNumber, int localPlayerIndex, int inputDeviceIndex)
        {
            if (PlayerRoster.PlayerIsRegistered(playerNumber)) { return; }

            var request = GetChangeRequest(playerNumber, ChangeRequest.ChangeRequestType.Register);

            if (request == null)
            { 
                request = pool_ChangeRequests.GetNew();
                changeRequests.Add(request);
            }

            request.ChangeType = ChangeRequest.ChangeRequestType.Register;
            request.PlayerNumber = playerNumber;
            request.LocalPlayerIndex = localPlayerIndex;
            request.InputDeviceIndex = inputDeviceIndex; 
        }

        /// <summary>
        /// Only a player whose profile exists and is owned by the local user can be deregistered;
        /// otherwise the call does nothing.
        /// </summary>
        public void RequestDeregisterPlayer(int playerNumber)
        {
            var profile = PlayerRoster.GetProfile(playerNumber);
            if (profile == null) { return; }
            if (profile.NetworkUserId != NetworkSystem.LocalUserId) { return; }

            var request = GetChangeRequest(playerNumber, ChangeRequest.ChangeRequestType.Deregister);

            if (request == null)
            {
                request = pool_ChangeRequests.GetNew();
                changeRequests.Add(request);
            }

            request.ChangeType = ChangeRequest.ChangeRequestType.Deregister;
            request.PlayerNumber = playerNumber;
        }

        /// <summary>
        /// Applies the same ownership checks as deregistering. Calling again overwrites the target,
        /// so asking for Blue and then Red leaves one request, for Red.
        /// </summary>
        public void RequestPlayerTeamChange(int playerNumber, Team changeToTeam)
        {
            var profile = PlayerRoster.GetProfile(playerNumber);
            if (profile == null) { return; }
            if (profile.NetworkUserId != NetworkSystem.LocalUserId) { return; }

            var request = GetChangeRequest(playerNumber, ChangeRequest.ChangeRequestType.ChangeTeam);

            if (request == null)
            {
                request = pool_ChangeRequests.GetNew();
                changeRequests.Add(request);
            }

            request.ChangeType = ChangeRequest.ChangeRequestType.ChangeTeam;
            request.PlayerNumber = profile.PlayerNumber;
            request.ChangeToTeam = changeToTeam;
        }
        #endregion
    }
}

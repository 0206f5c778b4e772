using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using UnityEngine;

namespace Torviza.Networking
{
    /// <summary>
    /// Serves as the main interface between the user of the network system,
    /// and whichever service is running in the build platform (Steam/PSN/Switch)
    /// </summary>
    abstract class ServiceBase : MonoBehaviour
    {
        protected void Log(string msg) => Debug.Log(GetType().Name + ": " + msg, gameObject);
        private static Serializer ser = new Serializer();

        internal static ServiceBase Instance;

        internal event Action OnSessionInvitationReceived
        {
            add { OnSessionInviteReceived += value; }
            remove { OnSessionInviteReceived -= value; }
        }

        public NetworkUserId Id { get; protected set; }

        internal abstract bool IsConnected();
        internal abstract string GetServiceName();

        private void Awake()
        {
            if (Instance != null)
            {
                Debug.Log($"Only one instance of {GetType().Name} may exist!");
                DestroyImmediate(this);
                return;
            }

            Instance = this;
            OnServiceAwake();
        }

        private void OnDestroy()
        {
            if (Instance != this)
                return;

            if (Network.Session.Exists)
                Destroy(SessionBase.Instance);

            OnServiceDestroyed();
            Instance = null;
        }

        private void Update()
        {
            BeginReceive(); // Call all receivers BeginReceive(), which sets 
                            // their 'ReceivedDataThisFrame' value to false.
            ReceivePackets(); // Deserialze packets, and assign their value to
                              // the corresponding receiver
            EndReceive(); // If a singlePacketPerFrame receiver received any new
                          // data in ReceivePackets(), it'll still invoke here.

            OnServiceUpdate();
        }

        private void BeginReceive()
        {
            for (int i = 0; i < Receiver.Count; i++)
                Receiver.Get(i).BeginReceive();
        }

        protected void Receive(NetworkUserId sender, byte[] bytes, int count)
        {
            if (!Network.Session.Exists)
                return;

            if (Network.Session.IsDisconnecting)
                return;

            ser.SetTarget(bytes, 0);
            PacketHeader header = ((IDeserializer)ser).Read<PacketHeader>();
            if (header.SessionId != Network.Session.Id)
                return;

            for (int i = 0; i < Receiver.Count; i++)
            {
                Receiver receiver = Receiver.Get(i);
                if (receiver.Sender == sender && receiver.Channel == header.Channel)
                {
                    receiver.ReceiveBytes(header.TickNumber, bytes, ser.Index);
                    break;
                }
            }
        }

        protected void EndReceive()
        {
            for (int i = 0; i < Receiver.Count; i++)
                Receiver.Get(i).EndReceive();
        }

        // If a player accepts a Steam invite through Steam's friend list, it will
        // automatically launch the game, then accept the invitation after the game
        // is launched. Because of this, we want to hold the invite data until the
        // game is finished launching, otherwise there may be significant performance
        // problems when joining a session.
        private static bool preLaunchInvitationAccepted = false;
        internal void AcceptPreLaunchInvitation()
        {
            if (!preLaunchInvitationAccepted)
            {
                preLaunchInvitationAccepted = true;
                OnPreLaunchInvitationAccepted();
            }
        }

        protected abstract void OnServiceAwake();
        protected abstract void OnServiceDestroyed();
        protected abstract void OnServiceUpdate();
        internal abstract bool OverlayIsActive();
        internal abstract void SendBytes(NetworkUserId recipient, byte[] bytes, int count);
        protected abstract void ReceivePackets();
        internal abstract string GetUsername();
        internal abstract string GetUsernameById(NetworkUserId id);
        internal abstract void GetNetworkFriends(List<NetworkUserId> friendsOutput, bool includeOffline = false);
        protected abstract void OnPreLaunchInvitationAccepted();
        protected abstract event Action OnSessionInviteReceived;
        internal abstract void AcceptLastInvitation();
        internal abstract Task<NetworkSessionId[]> FetchSessionList(Region region, bool ignoreFullSessions, params SessionQueryFilter[] filters);
    }
}

using UnityEngine;

namespace Torviza.Networking
{
    /// <summary>
    /// A message containg the owner of the ping, and the time at which the ping
    /// was sent. Received by the session so that it is calculate latency.
    /// </summary>
    internal class PingData : NetworkData
    {
        [SerializeField] private NetworkUserId ownerId = default;
        [SerializeField] private float timestamp = 0f;

        public NetworkUserId OwnerId { get => ownerId; set => ownerId = value; }
        public float Timestamp { get => timestamp; set => timestamp = value; }

        protected override void Serialize(ISerializer ser)
        {
            ser.Write(ownerId);
            ser.Write(timestamp);
        }

        protected override void Deserialize(IDeserializer deser)
        {
            OwnerId = deser.Read<NetworkUserId>();
            Timestamp = deser.Read<float>();
        }
    }
}

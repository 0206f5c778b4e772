/*
 * Serializes a header and a message into one reused buffer, then sends only the bytes written;
 * each Write restarts at index 0, so call Write before Send.
 */
namespace Torviza.Networking
{
    class PacketSender
    {
        private Serializer serializer = new Serializer();
        private byte[] buffer = new byte[204800];

        public void Write(PacketHeader header, ISerializable obj)
        {
            serializer.SetTarget(buffer, 0);
            ISerializer ser = serializer;
            ser.Write(header);
            ser.Serialize(obj);
        }

        public void Send(NetworkUserId recipient) => Network.Service.Send(recipient, buffer, serializer.Index);
    }
}

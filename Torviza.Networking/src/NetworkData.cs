using System.Runtime.InteropServices;
using UnityEngine;

namespace Torviza.Networking
{
    /// <summary>
    /// An object which can be serialized, and which represents a type of message that
    /// can be sent between session members.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1), System.Serializable]
    public abstract class NetworkData : ScriptableObject, ISerializable
    {
        protected abstract void Serialize(ISerializer ser);
        protected abstract void Deserialize(IDeserializer deser);
        void ISerializable.Serialize(ISerializer ser) => Serialize(ser);
        void ISerializable.Deserialize(IDeserializer deser) => Deserialize(deser);
    }
}

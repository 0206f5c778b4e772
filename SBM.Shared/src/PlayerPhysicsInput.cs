/*
 * One tick's player controls for the network: tick number, roll amount and the leg and grab flags,
 * written to and read from the serializer in a fixed order.
 */
using System.Runtime.InteropServices;
using Torviza.Networking;
using UnityEngine;

namespace SBM.Shared
{
    [System.Serializable] [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PlayerPhysicsInput : ISerializable
    {
        [SerializeField] private uint executionTickNumber;
        [SerializeField] private float rollAmount;
        [SerializeField] private bool legsExtended;
        [SerializeField] private bool grabbing;

        public uint ExecutionTickNumber { get => executionTickNumber; set => executionTickNumber = value; }
        public float RollAmount { get => rollAmount; set => rollAmount = value; }
        public bool LegsExtended { get => legsExtended; set => legsExtended = value; }
        public bool Grabbing { get => grabbing; set => grabbing = value; }
        
        void ISerializable.Serialize(ISerializer ser)
        {
            ser.Write(executionTickNumber);
            ser.Write(rollAmount);

            // Both bools share one byte, with bit 0 for legsExtended and bit 1 for grabbing;
            // extended but not grabbing writes 1.
            byte flags = 0;
            flags.SetBit(0, legsExtended);
            flags.SetBit(1, grabbing);
            ser.Write(flags);
        }

        /// <summary>
        /// Must read in the exact order Serialize writes: uint, float, then the flag byte.
        /// </summary>
        void ISerializable.Deserialize(IDeserializer deser)
        {
            executionTickNumber = deser.Read<uint>();
            rollAmount = deser.Read<float>();
            
            byte flags = deser.Read<byte>();
            legsExtended = flags.BitIsSet(0);
            grabbing = flags.BitIsSet(1);
        }
    }
}

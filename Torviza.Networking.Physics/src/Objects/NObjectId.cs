/*
 * Wraps a ushort object id in a struct with one-byte packing. Implicit conversions let it be used
 * directly as a ushort, for example as an array index in NRegistry. Zero is None, and the real ids
 * range from 1 to 65535.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Torviza.Networking.Physics.Objects {
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct NObjectId {
        [SerializeField] ushort value;

        public const ushort Min = 1;
        public const ushort Max = 65535;

        /// <summary>
        /// Id 0 means no object; NRegistry builds its candidate ids starting at 1.
        /// </summary>
        public static NObjectId None = (ushort)0;

        public NObjectId(ushort value) {
            this.value = value;
        }

        public static implicit operator NObjectId(ushort u) => new NObjectId(u);

        public static implicit operator ushort(NObjectId t) => t.value;

        public override string ToString() => value.ToString();
    }
}

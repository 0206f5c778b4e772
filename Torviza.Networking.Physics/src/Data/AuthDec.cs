/*
 * Pairs an NObject id with its state for one auth chain, and writes them to and reads them from
 * the wire. The chain index is not written, since the PhysicsData header carries it and sets it on
 * each entry it reads.
 */
using System;
using Torviza.Networking.Physics.Objects;
using UnityEngine;

namespace Torviza.Networking.Physics.Data
{
    /// <summary> An authority declaration: the sending agent simulates this NObject, and this is its state. </summary>
    [Serializable]
    internal class AuthDec : IResettable, ICopyable<AuthDec>
    {
        private const SyncAxes AllAxes = SyncAxes.X | SyncAxes.Y | SyncAxes.Z;

        [SerializeField] private NObjectId nObjectId;
        [SerializeField] private byte authChainIndex;
        /// <summary>
        /// Owned here and only changed in place by Reset, CopyFrom and Deserialize, so a reference
        /// taken from State stays in use.
        /// </summary>
        [SerializeField] private NObjectState state = new NObjectState();

        public NObjectId NObjectId { get => nObjectId; set => nObjectId = value; }
        public byte AuthChainIndex { get => authChainIndex; set => authChainIndex = value; }
        public NObjectState State => state;

        public void Reset()
        {
            // None marks the entry as holding no NObject.
            nObjectId = NObjectId.None;
            authChainIndex = 0;
            state.Reset();
        }

        public void CopyFrom(AuthDec other)
        {
            nObjectId = other.nObjectId;
            authChainIndex = other.authChainIndex;
            state.CopyFrom(other.state);
        }

        // Both sides read the sync axes from their own copy of the NObject; an unknown id syncs every axis.
        public void Serialize(ISerializer ser)
        {
            // The id goes first so the reader can look up the NObject, and with it the sync axes,
            // before it reads the state.
            ser.Write(nObjectId);
            NObject n = NObject.GetById(nObjectId);
            if (n != null)
                state.Serialize(ser, n.PositionSync, n.RotationSync, n.VelocitySync, n.AngularVelocitySync);
            else
                state.Serialize(ser, AllAxes, AllAxes, AllAxes, AllAxes);
        }

        public void Deserialize(IDeserializer deser)
        {
            nObjectId = deser.Read<NObjectId>();
            NObject n = NObject.GetById(nObjectId);
            if (n != null)
                state.Deserialize(deser, n.PositionSync, n.RotationSync, n.VelocitySync, n.AngularVelocitySync);
            else
                state.Deserialize(deser, AllAxes, AllAxes, AllAxes, AllAxes);
        }
    }
}

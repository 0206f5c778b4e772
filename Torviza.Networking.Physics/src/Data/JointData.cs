/*
 * Holds one joint's anchors and connected NObject id and copies them between instances. It writes
 * and reads them in a fixed order (anchor, connected anchor, then id), and Serialize and
 * Deserialize must keep matching.
 */
using System;
using Torviza.Networking.Physics.Objects;
using UnityEngine;

namespace Torviza.Networking.Physics.Data
{
    /// <summary> The network state of one ConfigurableJoint: its anchors and the NObject it is connected to. </summary>
    [Serializable]
    public class JointData : IResettable, ICopyable<JointData>, ISerializable
    {
        [SerializeField] private Vector3 anchor;
        [SerializeField] private Vector3 connectedAnchor;
        [SerializeField] private NObjectId connectedBodyId;

        public Vector3 Anchor { get => anchor; set => anchor = value; }
        public Vector3 ConnectedAnchor { get => connectedAnchor; set => connectedAnchor = value; }
        public NObjectId ConnectedBodyId { get => connectedBodyId; set => connectedBodyId = value; }
        /// <summary>
        /// A joint that was reset, or copied from an unconnected one, reports no connected body.
        /// </summary>
        public bool HasConnectedBody => connectedBodyId != NObjectId.None;

        public void Reset()
        {
            anchor = Vector3.zero;
            connectedAnchor = Vector3.zero;
            // None stands for no connected body, as HasConnectedBody reads it.
            connectedBodyId = NObjectId.None;
        }

        public void CopyFrom(JointData other)
        {
            anchor = other.anchor;
            connectedAnchor = other.connectedAnchor;
            connectedBodyId = other.connectedBodyId;
        }

        public void Serialize(ISerializer ser)
        {
            ser.Write(anchor);
            ser.Write(connectedAnchor);
            ser.Write(connectedBodyId);
        }

        public void Deserialize(IDeserializer deser)
        {
            // Reads in the order Serialize writes; changing one without the other shifts every
            // later field.
            anchor = deser.Read<Vector3>();
            connectedAnchor = deser.Read<Vector3>();
            connectedBodyId = deser.Read<NObjectId>();
        }
    }
}

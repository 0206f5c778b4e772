/*
 * Carries one auth chain of one agent. It has a header of scene, physics session, agent id and
 * chain index, then a count and that many AuthDec entries, each written without its own chain
 * index.
 */
using Torviza.Networking.Physics.Objects;
using UnityEngine;

namespace Torviza.Networking.Physics.Data
{
    /// <summary> One auth chain of one agent, with the states of its NObjects, sent every physics step. </summary>
    internal class PhysicsData : NetworkData
    {
        [SerializeField] private SceneIndex sceneIndex;
        [SerializeField] private PhysicsSessionId physicsSessionId;
        [SerializeField] private NObjectId agentId;
        [SerializeField] private byte authChainIndex;
        [SerializeField] private AuthDecList authDecs = new AuthDecList(8);

        public SceneIndex SceneIndex { get => sceneIndex; set => sceneIndex = value; }
        public PhysicsSessionId PhysicsSessionId { get => physicsSessionId; set => physicsSessionId = value; }
        public NObjectId AgentId { get => agentId; set => agentId = value; }
        public byte AuthChainIndex { get => authChainIndex; set => authChainIndex = value; }
        public AuthDecList AuthDecs => authDecs;

        protected override void Serialize(ISerializer ser)
        {
            ser.Write(sceneIndex);
            ser.Write(physicsSessionId);
            ser.Write(agentId);
            ser.Write(authChainIndex);
            // The count is sent as a ushort, so one message holds at most 65535 entries.
            ser.Write((ushort)authDecs.Count);
            for (int i = 0; i < authDecs.Count; i++)
            {
                authDecs[i].Serialize(ser);
            }
        }

        protected override void Deserialize(IDeserializer deser)
        {
            sceneIndex = deser.Read<SceneIndex>();
            physicsSessionId = deser.Read<PhysicsSessionId>();
            agentId = deser.Read<NObjectId>();
            authChainIndex = deser.Read<byte>();
            // Read into an int before the loop; a count of 0 leaves the list empty.
            int count = deser.Read<ushort>();
            // Cleared first so no entry from an earlier message remains.
            authDecs.Clear();
            for (int i = 0; i < count; i++)
            {
                AuthDec authDec = authDecs.Add();
                authDec.Deserialize(deser);
                // Each entry takes the header's chain index, which the wire format does not repeat
                // per entry.
                authDec.AuthChainIndex = authChainIndex;
            }
        }
    }
}

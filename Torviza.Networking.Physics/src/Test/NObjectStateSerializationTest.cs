/*
 * Round-trips an NObjectState through the Serializer inside the editor so the result can be
 * inspected beside the input. RunTest fills input, writes it into a shared byte buffer, then reads
 * that buffer back into output with a second Serializer using the same four SyncAxes settings. It
 * runs once from the context menu, or on every Update while runTest is ticked.
 */
using UnityEngine;
using Torviza.Networking.Physics.Objects;

namespace Torviza.Networking.Physics.Test
{
    [ExecuteInEditMode]
    public class NObjectStateSerializationTest : MonoBehaviour
    {
        [SerializeField]
        private bool runTest;
        [SerializeField]
        private NObjectState input = new NObjectState();
        [SerializeField]
        private NObjectState output = new NObjectState();

        [SerializeField]
        private SyncAxes positionSync;
        [SerializeField]
        private SyncAxes rotationSync;
        [SerializeField]
        private SyncAxes velocitySync;
        [SerializeField]
        private SyncAxes angularVelocitySync;

        [SerializeField]
        private NObject objToSend;

        private Serializer ser = new Serializer();
        private Serializer deser = new Serializer();
        private byte[] bytes = new byte[2048];

        [ContextMenu("RUN TEST")]
        public void RunTest()
        {
            // Without an assigned object, whatever was last edited into input in the inspector is
            // what gets serialized.
            if (objToSend != null)
            {
                objToSend.GetState(input);
            }

            ser.SetTarget(bytes, 0);
            input.Serialize(ser, positionSync, rotationSync, velocitySync, angularVelocitySync);

            // Both serializers start at offset 0 of the same buffer and get the same axes, so the
            // reader decodes exactly the bytes the writer just produced.
            deser.SetTarget(bytes, 0);
            output.Deserialize(deser, positionSync, rotationSync, velocitySync, angularVelocitySync);
        }

        void Update()
        {
            if (runTest)
            {
                RunTest();
            }
        }
    }
}

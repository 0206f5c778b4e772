/*
 * Runs in edit mode as well as play mode. Every frame it serializes input into a byte buffer and
 * deserializes output from that same buffer, so output mirrors input in the inspector after a
 * round trip.
 */
using Torviza.Networking;
using SBM.Shared.Networking.Data;
using UnityEngine;

namespace SBM.Shared.Networking.Tests
{
    [ExecuteInEditMode]
    public class PlayersDataTest : MonoBehaviour
    {
        [SerializeField] private PlayersData input;
        [SerializeField] private PlayersData output;
        [SerializeField] private byte[] bytes = new byte[1024];
        Serializer inputSer;
        Serializer outputSer;

        private void OnEnable()
        {   
            input = ScriptableObject.CreateInstance<PlayersData>();
            output = ScriptableObject.CreateInstance<PlayersData>();

            inputSer = new();
            outputSer = new();
        }

        private void OnDisable()
        {
            // DestroyImmediate is used because Destroy is not allowed in edit mode.
            if (input != null) DestroyImmediate(input);
            if (output != null) DestroyImmediate(output);
        }

        private void Update()
        {
            // Both serializers start at offset 0 of the same 1024-byte array, so the serialized
            // PlayersData must fit in it.
            inputSer.SetTarget(bytes, 0);
            ((ISerializer)inputSer).Serialize(input);
            outputSer.SetTarget(bytes, 0);
            ((IDeserializer)outputSer).Deserialize(output);
        }
    }
}

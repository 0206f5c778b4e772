/*
 * Checks in the editor that a PhysicsData survives a Serializer round trip field by field. Each
 * Update keeps the byte buffer at the inspector size and can fill inputData with random values.
 * When runTests is set, it serializes inputData into the buffer, deserializes it into outputData
 * and records one pass flag per field group. TestAuthDecs walks the AuthDec lists and stops at the
 * first mismatch, leaving its description in testFailReason.
 */
using System;
using UnityEngine;
using Torviza.Networking.Physics.Objects;
using Torviza.Networking.Physics.Authority;
using Torviza.Networking.Physics.Data;

namespace Torviza.Networking.Physics.Test
{
    [ExecuteInEditMode]
    public class PhysicsDataSerializationTest : MonoBehaviour
    {
        [Header("Input")]
        [SerializeField]
        private bool randomize;
        [SerializeField]
        private bool randomizeAuthDecCount;
        [SerializeField]
        private bool randomizeJointCount;
        [SerializeField]
        private PhysicsData inputData;
        /// <summary>
        /// Starts at 0 while byteCount defaults to 1024, so the first Update replaces the 128-byte
        /// initial buffer with a 1024-byte one.
        /// </summary>
        private int prevByteCount = 0;

        [Header("Serialization")]
        [SerializeField]
        private int byteCount = 1024;
        private byte[] bytes = new byte[128];
        private Serializer inputSerializer = new Serializer();
        private Serializer outputSerializer = new Serializer();

        [Header("Output")]
        [SerializeField]
        private PhysicsData outputData;

        [Header("Test results")]
        [SerializeField]
        private bool runTests;
        [SerializeField]
        private bool autoRunTests;
        [SerializeField]
        private bool testPassed_sceneIndex;
        [SerializeField]
        private bool testPassed_physicsSessionId;
        [SerializeField]
        private bool testPassed_agentId;
        [SerializeField]
        private bool testPassed_authChainIndex;
        [SerializeField]
        private bool testPassed_authDecs;
        [SerializeField]
        private string testFailReason;

        /// <summary>
        /// Fresh instances are created on every enable, replacing whatever objects these fields
        /// referenced before.
        /// </summary>
        void OnEnable()
        {
            inputData = ScriptableObject.CreateInstance<PhysicsData>();
            outputData = ScriptableObject.CreateInstance<PhysicsData>();
        }

        void Update()
        {
            // Reallocates only when the inspector size differs from last frame's, so the buffer
            // isn't recreated every frame.
            if (prevByteCount != byteCount)
                bytes = new byte[byteCount];
            prevByteCount = byteCount;

            if (randomize)
            {
                // Cleared first so randomization happens once per tick of the checkbox, not on
                // every frame.
                randomize = false;
                RandomizeInputData();
            }

            testFailReason = "";
            // Zeroing the buffer each frame keeps bytes left by an earlier, longer serialization
            // from being read back as if the current run had written them.
            Array.Clear(bytes, 0, bytes.Length);
            for (int i = 0; i < inputData.AuthDecs.Count; i++) // Update in case the AuthChainIndex was edited in the inspector.
                inputData.AuthDecs[i].AuthChainIndex = inputData.AuthChainIndex;

            if (runTests)
            {
                // Without autoRunTests the flag acts as a one-shot button; with it the round trip
                // repeats every frame and picks up inspector edits live.
                if (!autoRunTests)
                    runTests = false;
                inputSerializer.Serialize(inputData, bytes, 0);
                outputSerializer.Deserialize(bytes, 0, outputData);
                // The casts compare the underlying byte and ushort values of the id types, so a
                // pass means the raw number survived, e.g. SceneIndex 42 in gives 42 out.
                testPassed_sceneIndex = (byte)outputData.SceneIndex == (byte)inputData.SceneIndex;
                testPassed_physicsSessionId = (ushort)outputData.PhysicsSessionId == (ushort)inputData.PhysicsSessionId;
                testPassed_agentId = (ushort)outputData.AgentId == (ushort)inputData.AgentId;
                testPassed_authChainIndex = outputData.AuthChainIndex == inputData.AuthChainIndex;
                testPassed_authDecs = TestAuthDecs();
            }
        }

        private void RandomizeInputData()
        {
            inputData.SceneIndex = (SceneIndex)RandomValues.Byte();
            inputData.PhysicsSessionId = (PhysicsSessionId)RandomValues.UShort();
            inputData.AgentId = (NObjectId)RandomValues.UShort();
            inputData.AuthChainIndex = RandomValues.Byte();

            if (randomizeAuthDecCount)
            {
                inputData.AuthDecs.Clear();
                // The count comes from RandomValues.Byte, so there are 0 to 254 AuthDecs, and an
                // empty list is one of the cases covered.
                byte count = RandomValues.Byte();
                for (int i = 0; i < count; i++)
                    inputData.AuthDecs.Add();
            }

            // Every AuthDec, new or existing, gets the parent AuthChainIndex, so the chain-index
            // check in TestAuthDecs compares against one consistent value.
            for (int i = 0; i < inputData.AuthDecs.Count; i++)
            {
                var authDec = inputData.AuthDecs[i];
                authDec.NObjectId = (NObjectId)RandomValues.UShort();
                authDec.AuthChainIndex = inputData.AuthChainIndex;

                authDec.State.Position = RandomValues.UnitVector3();
                authDec.State.Rotation = RandomValues.Quaternion();
                authDec.State.Velocity = RandomValues.UnitVector3();
                authDec.State.AngularVelocity = RandomValues.UnitVector3();

                if (randomizeJointCount)
                {
                    authDec.State.Joints.Clear();
                    byte jntCount = RandomValues.Byte();
                    for (int j = 0; j < jntCount; j++)
                        authDec.State.Joints.Add();
                }
                for (int j = 0; j < authDec.State.Joints.Count; j++)
                {
                    var jntData = authDec.State.Joints[j];
                    jntData.Anchor = RandomValues.UnitVector3();
                    jntData.ConnectedAnchor = RandomValues.UnitVector3();
                }
            }
        }

        /// <summary>
        /// Checks run in a fixed order and return at the first failure, so testFailReason names
        /// only the earliest mismatched field; PASS! is written only when every check holds.
        /// </summary>
        private bool TestAuthDecs()
        {
            AuthDecList inAuthDecs = inputData.AuthDecs;
            AuthDecList outAuthDecs = outputData.AuthDecs;

            // Counts are compared first so the later loops can index outAuthDecs with input
            // indices without running past its end.
            if (inAuthDecs.Count != outAuthDecs.Count)
            {
                testFailReason = "AuthDec count wrong";
                return false;
            }
            for (int i = 0; i < inAuthDecs.Count; i++)
            {
                var inAuthDec = inAuthDecs[i];
                var outAuthDec = outAuthDecs[i];
                if ((ushort)inAuthDec.NObjectId != (ushort)outAuthDec.NObjectId)
                {
                    testFailReason = "AuthDec[" + i + "].NObjectId wrong";
                    return false;
                }
            }
            // Each deserialized AuthDec must carry the top-level AuthChainIndex of inputData.
            for (int i = 0; i < outAuthDecs.Count; i++)
            {
                if (outAuthDecs[i].AuthChainIndex != inputData.AuthChainIndex)
                {
                    testFailReason = "AuthDec[" + i + "].AuthChainIndex wrong";
                    return false;
                }
            }
            for (int i = 0; i < inAuthDecs.Count; i++)
            {
                var inState = inAuthDecs[i].State;
                var outState = outAuthDecs[i].State;
                // Unity's Vector3 inequality is approximate, so tiny float differences in
                // Position, Velocity and AngularVelocity still pass, unlike the exact rotation
                // check below.
                if (outState.Position != inState.Position)
                {
                    testFailReason = "AuthDec[" + i + "].State.Position wrong";
                    return false;
                }
                // Quaternion.Equals compares components exactly; on failure the first differing
                // component and its input-minus-output difference are reported, e.g. x of 0.5 in
                // and 0.4999 out gives a dif of about 0.0001.
                if (!outState.Rotation.Equals(inState.Rotation))
                {
                    if (!outState.Rotation.x.Equals(inState.Rotation.x))
                    {
                        float dif = (inState.Rotation.x - outState.Rotation.x);
                        testFailReason = string.Format("AuthDec[{0}].State.Rotation.x wrong (dif = {1})", i, dif);
                        return false;
                    }
                    if (!outState.Rotation.y.Equals(inState.Rotation.y))
                    {
                        float dif = (inState.Rotation.y - outState.Rotation.y);
                        testFailReason = string.Format("AuthDec[{0}].State.Rotation.y wrong (dif = {1})", i, dif);
                        return false;
                    }
                    if (!outState.Rotation.z.Equals(inState.Rotation.z))
                    {
                        float dif = (inState.Rotation.z - outState.Rotation.z);
                        testFailReason = string.Format("AuthDec[{0}].State.Rotation.z wrong (dif = {1})", i, dif);
                        return false;
                    }
                    if (!outState.Rotation.w.Equals(inState.Rotation.w))
                    {
                        float dif = (inState.Rotation.w - outState.Rotation.w);
                        testFailReason = string.Format("AuthDec[{0}].State.Rotation.w wrong (dif = {1})", i, dif);
                        return false;
                    }
                    // Reached only when Quaternion.Equals fails while float.Equals holds for each
                    // of the four components.
                    testFailReason = "AuthDec[" + i + "].State.Rotation (unknown reason)";
                    return false;
                }
                if (outState.Velocity != inState.Velocity)
                {
                    testFailReason = "AuthDec[" + i + "].State.Velocity wrong";
                    return false;
                }
                if (outState.AngularVelocity != inState.AngularVelocity)
                {
                    testFailReason = "AuthDec[" + i + "].State.AngularVelocity wrong";
                    return false;
                }
                if (outState.Joints.Count != inState.Joints.Count)
                {
                    testFailReason = "AuthDec[" + i + "].State.JointCount wrong";
                    return false;
                }
                for (int j = 0; j < inState.Joints.Count; j++)
                {
                    var inJoint = inState.Joints[j];
                    var outJoint = outState.Joints[j];
                    // Joints are matched by position in the list: input joint j is compared only
                    // with output joint j.
                    if ((ushort)outJoint.ConnectedBodyId != (ushort)inJoint.ConnectedBodyId)
                    {
                        testFailReason = "AuthDec[" + i + "].State.Joints[" + j + "].ConnectedBody wrong";
                        return false;
                    }
                    if (outJoint.Anchor != inJoint.Anchor)
                    {
                        testFailReason = "AuthDec[" + i + "].State.Joints[" + j + "].Anchor wrong";
                        return false;
                    }
                    if (outJoint.ConnectedAnchor != inJoint.ConnectedAnchor)
                    {
                        testFailReason = "AuthDec[" + i + "].State.Joints[" + j + "].ConnectedAnchor wrong";
                        return false;
                    }
                }
            }
            testFailReason = "PASS!";
            return true;
        }
    }
}

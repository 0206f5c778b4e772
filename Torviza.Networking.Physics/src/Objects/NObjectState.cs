/*
 * Holds one networked body's snapshot (parent id, position, rotation, velocity, angular velocity
 * and joints) and writes or reads it in a compact form. The order is a header byte, the parent id,
 * one bit-packed block holding only the synced axes, then the joints. The packed block has no
 * field markers, so the reader must pass the same SyncAxes as the writer to unpack the fields in
 * the same order. Reset and CopyFrom let an instance be reused instead of reallocated.
 */
using System;
using UnityEngine;
using Torviza.Networking.Physics.Data;

namespace Torviza.Networking.Physics.Objects {
    /// <summary>
    /// Encapsulates the velocity, angular velocity, and (conditionally) position and/or rotation of a (<see cref="NObject"/>, <see cref="Rigidbody"/>)pair.
    /// </summary>
    /// <remarks>
    /// A header byte holds the joint count in its lower bits, and bit 5 flags whether the joint data should be read when deserializing.
    /// </remarks>
    [Serializable]
    internal class NObjectState : IResettable, ICopyable<NObjectState> {
        
        // NObject
        [Header("Transform")]
        [SerializeField] NObjectId parentId;
        [SerializeField] Vector3 position;
        [SerializeField] Quaternion rotation;

        // Rigidbody
        [Header("Rigidbody")]
        [SerializeField] Vector3 velocity;
        [SerializeField] Vector3 angularVelocity;

        // Joints
        [SerializeField] bool containsJointData;
        [SerializeField] JointDataList joints;

        /// <summary>
        /// One packer shared by every instance, so Serialize and Deserialize calls on different
        /// states use the same buffer and index.
        /// </summary>
        static BitPacker bitPacker = new BitPacker();
        static BitPacker.CompressionConfig compression_pos = new BitPacker.CompressionConfig(16, -500f, 500f);
        /// <summary>
        /// Used only when all three rotation axes are synced and the rotation is packed as a whole
        /// quaternion.
        /// </summary>
        static int compression_rot_bits = 10;
        /// <summary>
        /// Matches the range of Unity's eulerAngles, which reports each angle between 0 and 360.
        /// </summary>
        static BitPacker.CompressionConfig compression_angle = new BitPacker.CompressionConfig(10, 0f, 360f);
        static BitPacker.CompressionConfig compression_velocity = new BitPacker.CompressionConfig(16, -500f, 500f);
        static BitPacker.CompressionConfig compression_angVelocity = new BitPacker.CompressionConfig(16, -500f, 500f);

        public NObjectId ParentId { get => parentId; set => parentId = value; }
        public Vector3 Position { get => position; set => position = value; }
        public Quaternion Rotation { get => rotation; set => rotation = value; }
        public Vector3 Velocity { get => velocity; set => velocity = value; }
        public Vector3 AngularVelocity { get => angularVelocity; set => angularVelocity = value; }
        public bool ContainsJointData { get => containsJointData; set => containsJointData = value; }
        public RecycledList<JointData> Joints => joints;

        public NObjectState() {
            // Created once; Reset and CopyFrom clear and refill this list rather than replace it.
            joints = new JointDataList(4);
        }

        public void Reset() {
            parentId = NObjectId.None;
            position = Vector3.zero;
            rotation = Quaternion.identity;
            velocity = Vector3.zero;
            angularVelocity = Vector3.zero;

            containsJointData = false;
            joints.Clear();
        }

        public void CopyFrom(NObjectState other) {
            parentId = other.ParentId;
            position = other.Position;
            rotation = other.Rotation;
            velocity = other.Velocity;
            angularVelocity = other.AngularVelocity;
            containsJointData = other.containsJointData;
            // Cleared first so the result holds exactly the other state's joints; AddCloneOf fills
            // each entry from the other state's joint.
            joints.Clear();
            for (int i = 0; i < other.Joints.Count; i++) {
                joints.AddCloneOf(other.joints[i]);
            }
        }

        public void Serialize(ISerializer ser, SyncAxes positionSync, SyncAxes rotationSync, SyncAxes velocitySync, SyncAxes angularVelocitySync) {
            // The joint count goes in the low bits and the flag in bit 5. Example: 3 joints with
            // the flag set gives 3 + 32 = 35.
            byte propCountAndIsSleeping = (byte)joints.Count;
            propCountAndIsSleeping.SetBit(5, containsJointData);
            ser.Write(propCountAndIsSleeping);

            ser.Write(parentId);

            // Rewinds the shared packer so the block holds only this state's fields.
            bitPacker.WriteIndex = 0;

            if (0 != (positionSync & SyncAxes.X))
                bitPacker.PackFloat(position.x, compression_pos);

            if (0 != (positionSync & SyncAxes.Y))
                bitPacker.PackFloat(position.y, compression_pos);

            if (0 != (positionSync & SyncAxes.Z))
                bitPacker.PackFloat(position.z, compression_pos);

            // With X, Y and Z all set, the whole quaternion is packed. Otherwise only the selected
            // Euler angles are packed, each one on its own.
            bool allSyncRot = (rotationSync & SyncAxes.X) != 0 && (rotationSync & SyncAxes.Y) != 0 && (rotationSync & SyncAxes.Z) != 0;
            if (allSyncRot) {
                bitPacker.PackQuaternion(rotation, compression_rot_bits);
            }
            else {
                if (0 != (rotationSync & SyncAxes.X))
                    bitPacker.PackFloat((rotation).eulerAngles.x, compression_angle);
                if (0 != (rotationSync & SyncAxes.Y))
                    bitPacker.PackFloat((rotation).eulerAngles.y, compression_angle);
                if (0 != (rotationSync & SyncAxes.Z))
                    bitPacker.PackFloat((rotation).eulerAngles.z, compression_angle);
            }

            if (0 != (velocitySync & SyncAxes.X))
                bitPacker.PackFloat(velocity.x, compression_velocity);
            if (0 != (velocitySync & SyncAxes.Y))
                bitPacker.PackFloat(velocity.y, compression_velocity);
            if (0 != (velocitySync & SyncAxes.Z))
                bitPacker.PackFloat(velocity.z, compression_velocity);

            if (0 != (angularVelocitySync & SyncAxes.X))
                bitPacker.PackFloat(angularVelocity.x, compression_angVelocity);
            if (0 != (angularVelocitySync & SyncAxes.Y))
                bitPacker.PackFloat(angularVelocity.y, compression_angVelocity);
            if (0 != (angularVelocitySync & SyncAxes.Z))
                bitPacker.PackFloat(angularVelocity.z, compression_angVelocity);

            // The packed block is written after the header and parent id, and before the joints,
            // the same order Deserialize reads.
            ser.Serialize(bitPacker);

            for (int i = 0; i < joints.Count; i++) {
                ser.Serialize(joints[i]);
            }
        }

        public void Deserialize(IDeserializer deser, SyncAxes positionSync, SyncAxes rotationSync, SyncAxes velocitySync, SyncAxes angularVelocitySync) {
            // Reset first, so unsynced axes stay zero and rotation stays identity. Example:
            // position sync X only gives (x, 0, 0).
            Reset();

            byte propCountAndIsSleeping = deser.Read<byte>();
            containsJointData = propCountAndIsSleeping.BitIsSet(5);

            parentId = deser.Read<NObjectId>();

            deser.Deserialize(bitPacker);

            if (0 != (positionSync & SyncAxes.X))
                position.x = bitPacker.UnpackFloat(compression_pos);

            if (0 != (positionSync & SyncAxes.Y))
                position.y = bitPacker.UnpackFloat(compression_pos);

            if (0 != (positionSync & SyncAxes.Z))
                position.z = bitPacker.UnpackFloat(compression_pos);

            // Must make the same choice as Serialize, or the reader would misread the block.
            bool allSyncRot = (rotationSync & SyncAxes.X) != 0 && (rotationSync & SyncAxes.Y) != 0 && (rotationSync & SyncAxes.Z) != 0;
            if (allSyncRot) {
                rotation = bitPacker.UnpackQuaternion(compression_rot_bits);
            }
            else {
                float rotX = 0f, rotY = 0f, rotZ = 0f;
                if (0 != (rotationSync & SyncAxes.X))
                    rotX = bitPacker.UnpackFloat(compression_angle);
                if (0 != (rotationSync & SyncAxes.Y))
                    rotY = bitPacker.UnpackFloat(compression_angle);
                if (0 != (rotationSync & SyncAxes.Z))
                    rotZ = bitPacker.UnpackFloat(compression_angle);
                // Unsynced angles are treated as 0 degrees before the Euler angles are turned into
                // a quaternion.
                rotation = Quaternion.Euler(rotX, rotY, rotZ);
            }

            if (0 != (velocitySync & SyncAxes.X))
                velocity.x = bitPacker.UnpackFloat(compression_velocity);
            if (0 != (velocitySync & SyncAxes.Y))
                velocity.y = bitPacker.UnpackFloat(compression_velocity);
            if (0 != (velocitySync & SyncAxes.Z))
                velocity.z = bitPacker.UnpackFloat(compression_velocity);

            if (0 != (angularVelocitySync & SyncAxes.X))
                angularVelocity.x = bitPacker.UnpackFloat(compression_angVelocity);
            if (0 != (angularVelocitySync & SyncAxes.Y))
                angularVelocity.y = bitPacker.UnpackFloat(compression_angVelocity);
            if (0 != (angularVelocitySync & SyncAxes.Z))
                angularVelocity.z = bitPacker.UnpackFloat(compression_angVelocity);

            if (containsJointData) {
                // Reads only the lower five bits, so joint counts 0 to 31 come back. Example:
                // header 35 gives the flag set and a count of 3.
                byte propCount = propCountAndIsSleeping.GetLowerBits(5);
                for (int i = 0; i < propCount; i++) {
                    JointData newProp = joints.Add();
                    deser.Deserialize(newProp);
                }
            }
        }
    }
}

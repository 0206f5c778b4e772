/*
 * Runs inspector-driven round-trip checks for BitPacker. RunTests packs a float, a series of
 * schema-described floats and a quaternion. The mixed and quaternion packers, and optionally the
 * float one, go through Serializer into a shared byte array and back. They are then unpacked into
 * output fields for comparison in the inspector. OnValidate recomputes each input's Resolution
 * and, if runTestOnValidate is set, reruns everything on every inspector edit.
 */
using System;
using UnityEngine;
using Torviza.Networking;
using Torviza.Networking.Steam;
using Steamworks;
using Steamworks.Data;
using UnityEngine.Serialization;



namespace Torviza.Networking.Tests {
    public class BitPackerTest : MonoBehaviour {

        [SerializeField] private bool                       runTestOnValidate;
        /// <summary>
        /// Resolution is the step size of the packed range: ScalingMin 0, ScalingMax 10 and 8 bits
        /// give 10 / 256 ≈ 0.039.
        /// </summary>
        private void OnValidate() { for (int i=0; i<inputs.Length; i++) { var s = inputs[i];    s.Resolution = (s.ScalingMax - s.ScalingMin) / Mathf.Pow(2, s.PackingBitCount);   }   
                                    if (runTestOnValidate) RunTests();   }

        /// <summary>
        /// Describes one packed float: its value, its bit count, and the min/max range passed to
        /// PackFloat and UnpackFloat.
        /// </summary>
        [System.Serializable] public class BitPackingSchema {
                                            public float    FloatValue;
                                            public int      PackingBitCount;
                                            public float    ScalingMin, ScalingMax;

                                            [Header("Calculated")]
                                            public float    Resolution;

                                            public float    Range => ScalingMax - ScalingMin;
                                        }

        /// <summary>
        /// Static scratch array shared by all instances and all three tests; each test serializes
        /// at index 0, overwriting the previous test's bytes.
        /// </summary>
        private static byte[]               tmp_bytes = new byte[12000];
        private Serializer                  ser = new Serializer();


        [Header("Float Test")]
        [SerializeField] private float      inputFloat;
        [SerializeField] private float      outputFloat;
        [SerializeField] private float      floatTest_min, floatTest_max;
        [FormerlySerializedAs("floatTestBits")]
        [SerializeField] private int        floatTest_bits = 32;
                         private BitPacker  float_bp = new BitPacker();
        [SerializeField] private bool       serializeFloatTest;


        [Header("Mixed input/output Test")]
        [SerializeField] private         BitPackingSchema[]  inputs;
        [SerializeField] private         BitPackingSchema[]  outputs;
                                         BitPacker           mio_bp = new BitPacker();


        [Header("Quaternion Test")]
        [SerializeField] private Quaternion inputQuat;
        [SerializeField] private Quaternion outputQuat;
        [SerializeField] private int        quatTest_BitCount = 16;
                         private BitPacker  quat_bp = new BitPacker();



        [ContextMenu("RUN TESTS")] public void RunTests() { RunTest_Float();    RunTest_MixedInputOutput(); RunTest_Quaternion(); }



        private void RunTest_Float() {
            // Rewinding WriteIndex makes each run pack from the start instead of appending to the
            // previous run.
            float_bp.WriteIndex = 0;
            float_bp.PackFloat(inputFloat, floatTest_min, floatTest_max, floatTest_bits);

            if (serializeFloatTest) {
                ser.Serialize(float_bp, tmp_bytes, 0);
                ser.Deserialize(tmp_bytes, 0, float_bp);
            }

            // ReadIndex is rewound so unpacking starts at the first packed value.
            float_bp.ReadIndex = 0;
            outputFloat = float_bp.UnpackFloat(floatTest_min, floatTest_max, floatTest_bits);
        }



        void RunTest_MixedInputOutput() {
            mio_bp.WriteIndex = 0;
            for (int i=0; i<inputs.Length; i++) {
                BitPackingSchema sch = inputs[i];
                sch.Resolution = sch.Range / Mathf.Pow(2, sch.PackingBitCount);
                mio_bp.PackFloat(sch.FloatValue, sch.ScalingMin, sch.ScalingMax, sch.PackingBitCount);
            }

            ser.Serialize(mio_bp, tmp_bytes, 0);

            // Each output copies its input's range, bit count and Resolution but not FloatValue,
            // which is filled only by unpacking.
            outputs = new BitPackingSchema[inputs.Length];
            for (int i=0; i<outputs.Length; i++) {
                BitPackingSchema i_sch = inputs[i];
                outputs[i] = new BitPackingSchema() {
                                    ScalingMin   = i_sch.ScalingMin,
                                    ScalingMax   = i_sch.ScalingMax,
                                    PackingBitCount = i_sch.PackingBitCount,
                                    Resolution  = i_sch.Resolution
                                };
            }

            ser.Deserialize(tmp_bytes, 0, mio_bp);

            // Values must be unpacked in the same order, range and bit count as they were packed,
            // which the index-aligned outputs provide.
            for (int i=0; i<outputs.Length; i++) {
                BitPackingSchema o_sch = outputs[i];
                o_sch.FloatValue = mio_bp.UnpackFloat(o_sch.ScalingMin, o_sch.ScalingMax, o_sch.PackingBitCount);
            }
        }
        


        private void RunTest_Quaternion() {
            quat_bp.WriteIndex = 0;
            quat_bp.PackQuaternion(inputQuat, quatTest_BitCount);

            ser.Serialize(quat_bp, tmp_bytes, 0);
            ser.Deserialize(tmp_bytes, 0, quat_bp);

            // Must use the same bit count as PackQuaternion so the read lines up with what was
            // written.
            outputQuat = quat_bp.UnpackQuaternion(quatTest_BitCount);
        }
    }
}

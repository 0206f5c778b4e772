/*
 * Runs inspector-driven tests of PacketSplitter and PacketJoiner. A splitter breaks dataToSend
 * into pieces, each piece is read into a scratch array and fed to a joiner, and the reassembled
 * bytes are compared with the input. Boolean fields act as one-shot triggers polled in Update,
 * which also runs in the editor through OnDrawGizmos. Other modes randomize sizes over many
 * iterations, repeat the round trip every frame for timing, or drop pieces before calling
 * DiscardOldPackets.
 */
using UnityEngine;
using Torviza.Networking;



namespace Torviza.Networking.Tests {
    public class PacketSplitterTest : MonoBehaviour {

        [Header("RUNTIME")]
        [SerializeField] private bool   debugLogging = true;

        [SerializeField] private bool   updateInEditor;
        [Header("SETUP")]
        [SerializeField] private int    maxPacketSize;



        [Header("DATA TO SEND")]
        [SerializeField] private byte[] dataToSend;
        [SerializeField] private int    dataToSendLength;
        [SerializeField] private bool   autoPopulate;
        /// <summary>
        /// Scratch array that each split is read into before being handed to the joiner.
        /// </summary>
        private byte[] tmp = new byte[1000000];
        

        [Header("RECEIVED DATA")]
        [SerializeField] private byte[] outputBytes;



        [SerializeField] private bool   test;
        [SerializeField] private bool   reset;

        [SerializeField] private bool   bigTest;
        [SerializeField] private int    bigTestIterations;

        [Header("PERFORMANCE TEST")]
        [SerializeField] private bool   perfTest;
        [SerializeField] private int    sendJoinPerFrame;


        [Header("AGE LIMIT TEST")]
        [SerializeField] private bool   ageLimitTest;
        [SerializeField] private float  ageLimitSeconds = 3f;



        private PacketSplitter          splitter;
        private PacketJoiner            joiner;


        private void Log(string s) {    if (debugLogging) Debug.Log(s);     }

        private void Awake() { ResetTest(); }
        /// <summary>
        /// Recreating both ends with the current maxPacketSize keeps them matched, and outputBytes
        /// is sized to dataToSend for the comparison in JoinerTest.
        /// </summary>
        private void ResetTest() {
            splitter = new PacketSplitter(maxPacketSize);
            joiner = new PacketJoiner(maxPacketSize);
            outputBytes = new byte[dataToSend.Length];
        }

        /// <summary>
        /// Gizmo drawing runs in the editor outside play mode, so this lets the trigger checkboxes
        /// work there too.
        /// </summary>
        private void OnDrawGizmos() { if (updateInEditor && !Application.isPlaying) Update();      }
        private void Update() {
            if (reset) {    reset = false;  ResetTest();    }



            if (test) {
                test = false;
                Log("PACKET JOIN " + (Test() ? "SUCCESS" : "FAILED"));
            }

            if (autoPopulate) {
                autoPopulate = false;
                AutopopulateDataToSend();
                outputBytes = new byte[dataToSend.Length];
            }



            if (bigTest) {
                bigTest = false;
                bool passed = true;


                // Stops at the first failing iteration, so passed reports success only if every
                // iteration matched.
                for (int i=0; i<bigTestIterations; i++) {
                    RandomizeInputs();

                    if (!Test()) {
                        Log("BIG PACKET JOIN TEST: FAILED!");
                        passed = false;
                        break;                        
                    }
                }
                if (passed) Log("BIG PACKET JOIN TEST: SUCCESS");
            }



            if (perfTest && Application.isPlaying) {
                // Random.Range with ints excludes the upper bound, so the bytes range from 0 to
                // 254.
                for(int i=0; i<dataToSend.Length; i++) dataToSend[i] = (byte) Random.Range(0, 255);

                for (int i=0; i<sendJoinPerFrame; i++)
                    Test();
            }



            if (ageLimitTest && Application.isPlaying) {
                AgeLimitTest();
            }
        }


        private void RandomizeInputs() {
            // The integer ranges exclude the maximum, giving packet sizes of 16 to 2399 and data
            // lengths of 1 to 999; ResetTest then rebuilds the splitter and joiner for the new
            // size.
            maxPacketSize = Random.Range(16, 2400);
            dataToSendLength = Random.Range(1, 1000);
            AutopopulateDataToSend();
            ResetTest();
        }

        private void AutopopulateDataToSend() {
            dataToSend = new byte[dataToSendLength];
            // Values wrap at 256, so index 300 stores 44.
            for (int i=0; i<dataToSendLength; i++)  dataToSend[i] = (byte) i;
        }



        private bool Test() {
            DoSplit();

            return JoinerTest();
        }



        private void DoSplit() {
            splitter.SplitPacket(dataToSend, dataToSendLength);

            if (debugLogging) {
                Log("Split into " + splitter.SplitCount + " parts.");
                for (int i=0; i<splitter.SplitCount; i++)
                {
                    var split       = splitter.GetSplit(i);
                    // The first two bytes of a split are read as a big-endian id, byte 2 as the
                    // piece index and byte 3 as the piece total; bytes 1 and 2 give id 258.
                    ushort id       = (ushort)((split[0] << 8) | split[1]);
                    byte currentIdx = split[2];
                    byte totalSplit = split[3];
                    string str = "";
                    for (int j=0; j<split.Length; j++) {
                        byte val = split[j];
                        // Values below 10 get a leading zero so they print as 07; larger values
                        // print unpadded.
                        if (val < 10) str += "0";
                        str += val;
                        if (j+1 < split.Length) str += "-";
                    }
                    Log(str + "              Id = " + id + ",     Split " + currentIdx + " of " + totalSplit);
                }
            }
        }
        
        private bool JoinerTest() {
            bool match = true;
            for (int i=0; i<splitter.SplitCount; i++) {
                splitter.GetSplit(i).Read(tmp, 0, out int length);
                // The length read from each split is passed along, so only the filled part of tmp
                // is processed.
                joiner.ProcessReceivedBytes(tmp, length, outputBytes, out int _, out bool packetComplete);
                if (packetComplete) {
                    // match starts true and is cleared only when a completed packet differs from
                    // dataToSend at some byte.
                    for (int j=0; j<dataToSend.Length; j++) {
                        if (dataToSend[j] != outputBytes[j]) {
                            match = false;
                            break;
                        }
                    }
                }
            }

            return match;
        }



        private void AgeLimitTest() {            
            splitter.SplitPacket(dataToSend, dataToSendLength);

            for (int i=0; i<splitter.SplitCount; i++) {
                // Random.Range(1, 11) yields 1 to 10, so each piece is kept with probability 8 in
                // 10.
                bool keep = (Random.Range(1,11) <= 8);
                if (keep) {
                    splitter.GetSplit(i).Read(tmp, 0, out int length);
                    joiner.ProcessReceivedBytes(tmp, length, outputBytes, out _, out bool _);
                }
            }

            // Runs after feeding, so packets still incomplete are checked against the
            // ageLimitSeconds cutoff.
            joiner.DiscardOldPackets(ageLimitSeconds);
        }
    }
}

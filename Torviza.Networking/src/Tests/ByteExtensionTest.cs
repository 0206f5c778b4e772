/*
 * Runs in edit mode on every Update to exercise the byte bit extensions. It builds a byte from
 * inputBits, optionally masks it to lower then upper bits, and mirrors the result into outputBits
 * and a bit string.
 */
using UnityEngine;



namespace Torviza.Networking.Tests {
    [ExecuteInEditMode] public class ByteExtensionTest : MonoBehaviour {

        [Header("Input")]
        [SerializeField] bool[] inputBits = new bool[8];

        [SerializeField] bool[] outputBits = new bool[8];
        [SerializeField] string outputString = "00000000";



        [Header("Upper/Lower masking")]
        [SerializeField] bool getLower = false;
        [SerializeField] int  getLowerCount = 0;
        [SerializeField] bool getUpper = false;
        [SerializeField] int  getUpperCount = 0;

        [Header("Output")]
        [SerializeField] byte output;



        private void Update() {
            output = 0;
            // output is reset to 0 first, so bits cleared in the inspector do not linger from the
            // previous frame.
            for (int i=0; i<8; i++) output.SetBit(i, inputBits[i]);

            if (getLower)   output = output.GetLowerBits(getLowerCount);
            // When both flags are set, the upper mask is applied to the already lower-masked
            // value.
            if (getUpper)   output = output.GetUpperBits(getUpperCount);


            for (int i=0; i<8; i++)   outputBits[i] = output.BitIsSet(i);

            outputString = output.ToBitString();
        }
    }
}

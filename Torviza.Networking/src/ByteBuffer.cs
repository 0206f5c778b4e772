/*
 * Wraps a fixed-size byte array whose Length is the high-water mark of writes, not a count of
 * bytes written. Read copies bytes 0 to Length out, and Reset rewinds Length without clearing, so
 * the pool can reuse the array.
 */
using System;



namespace Torviza.Networking {
    internal class ByteBuffer {

        private byte[]  bytes;
        public int      Length { get; private set; }



        public byte     this[int index]
                        {
                            get => bytes[index];

                            set {
                                    bytes[index] = value;
                                    // Writing index 5 into an empty buffer makes Length 6, and the
                                    // unwritten slots before it keep whatever they held.
                                    Length = Math.Max(Length, index + 1);
                                }
                        }



        public          ByteBuffer(int maxSize) {
                                        bytes = new byte[maxSize];
                                        Length = 0;
                                    }

        public void     Write(byte[] source, int sourceStartIndex, int count, int bufferStartIndex) {
                                    Array.ConstrainedCopy(source, sourceStartIndex, bytes, bufferStartIndex, count);
                                    // ConstrainedCopy throws if either range is out of bounds;
                                    // writing 4 bytes at index 10 raises Length to 14.
                                    Length = Math.Max(Length, bufferStartIndex + count);
                                }

        public void Read(byte[] output, int outputStartIndex, out int length) {
                                Array.ConstrainedCopy(bytes, 0, output, outputStartIndex, Length);
                                length = Length;
                            }

        public void Reset() {   Length = 0;   }
    }
}

using System;



namespace Torviza.Networking {
    public class Serializer : ISerializer, IDeserializer {
        /// <summary> Current index of the write/readhead within the target byte array </summary>
        internal int Index {  get;   private set;    }

        private byte[] target;



        // This function copies the current size (in bytes) of struct of type T
        // from the given source struct, to the given target index within the target byte array.
        // It returns the size of the copied struct.
        private unsafe int WriteStructToBytes<T>(T str, byte[] bytes, int startIndex) where T : unmanaged {
            int structSize = sizeof(T);

            if (startIndex < 0 || startIndex > bytes.Length - structSize)
                throw new ArgumentOutOfRangeException(nameof(startIndex));

            fixed (byte* output = bytes) {
                byte* input = (byte*) &str;
                for(int i=0; i<structSize; i++)    output[i + startIndex] = input[i];
            }

            return structSize;
        }


        // This function piece-by-piece copies the given byte array to write it back out as the given struct type
        private unsafe T ReadStructFromBytes<T>(byte[] bytes, int startIndex, out int size) where T : unmanaged {
            T			str = new T();
            size			= sizeof(T);

            if (startIndex < 0 || startIndex > bytes.Length - size)
                throw new ArgumentOutOfRangeException(nameof(startIndex));

            fixed (byte* src = bytes) {
                byte* dest = (byte*) &str;
                for (int i=0; i<size; i++)    dest[i] = src[i + startIndex];
            }

            return str;
        }



        public void SetTarget(byte[] bytes, int startIndex) {   target = bytes;     Index = startIndex;   }
        


        internal void Serialize(ISerializable obj, byte[] bytes, int startIndex) {
            SetTarget(bytes, startIndex);
            obj.Serialize(this);
        }


        internal void Deserialize(byte[] bytes, int startIndex, ISerializable obj) {
            SetTarget(bytes, startIndex);
            obj.Deserialize(this);
        }



        #region Explicit Interface members
        void ISerializer.Write<T>(T str) { Index += WriteStructToBytes(str, target, Index); }

        T IDeserializer.Read<T>() {
            T str = ReadStructFromBytes<T>(target, Index, out int size);
            Index += size;
            return str;
        }

        void ISerializer.Serialize<T>(T obj) {
            obj.Serialize(this);
        }

        void IDeserializer.Deserialize<T>(ref T obj) {
            obj.Deserialize(this);
        }

        void IDeserializer.Deserialize<T>(T obj) {
            obj.Deserialize(this);
        }
        #endregion
    }
}

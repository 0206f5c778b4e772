/*
 * Gathers the payload parts of one split packet, holding one pooled ByteBuffer per part, and joins
 * them once every part has data. Initialize sizes the buffer list and starts the age clock.
 * WriteBytesForSplit fills one part, IsComplete checks whether all parts are present, and Read
 * copies them out in part order.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Torviza.Networking
{
    internal class JoinedPacket
    {
        public int PacketId { get; private set; }
        private ByteBufferPool pool;

        private float timeAtCreation;
        /// <summary>
        /// realtimeSinceStartup is not affected by Time.timeScale, so the age keeps counting while
        /// the game is paused or slowed.
        /// </summary>
        public float AgeInSeconds => Time.realtimeSinceStartup - timeAtCreation;

        private List<ByteBuffer> buffers = new List<ByteBuffer>();

        public JoinedPacket(ByteBufferPool byteBufferPool)
        {
            this.pool = byteBufferPool;
        }
        
        public void Initialize(ushort packetId, int splitCount)
        {
            this.timeAtCreation = Time.realtimeSinceStartup;
            PacketId = (int)packetId;
            // Takes buffers from the pool or hands surplus ones back, so the Initialize(0, 0) call
            // in Reset returns every buffer.
            while (this.buffers.Count < splitCount)
            {
                ByteBuffer tmp = this.pool.GetNewBuffer();
                this.buffers.Add(tmp);
            }
            while (this.buffers.Count > splitCount)
            {
                ByteBuffer tmp = this.buffers[0];
                this.buffers.RemoveAt(0);
                this.pool.ReturnToPool(tmp);
            }
        }

        public void WriteBytesForSplit(int splitNumber, byte[] source, int sourceStartIndex, int count)
        {
            // Split numbers are 1-based; numbers out of range are ignored.
            if (splitNumber < 1 || splitNumber > this.buffers.Count)
                return;
            this.buffers[splitNumber - 1].Write(source, sourceStartIndex, count, 0);
        }
        
        public void Read(byte[] output, out int length)
        {
            length = 0;
            for (int i = 0; i < this.buffers.Count; i++)
            {
                this.buffers[i].Read(output, length, out var l2);
                length += l2;
            }
        }

        public void Reset()
        {
            this.Initialize(0, 0);
        }

        public bool IsComplete()
        {
            for (int i = 0; i < this.buffers.Count; i++)
            {
                // A zero-length buffer counts as a part that has not arrived yet.
                if (this.buffers[i].Length == 0)
                {
                    return false;
                }
            }
            return true;
        }
    }
}

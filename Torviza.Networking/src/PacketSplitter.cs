/*
 * Cuts one outgoing packet into pooled buffers, each carrying a header and as much payload as fits
 * in maxPacketSize, in the layout PacketJoiner reads. After SplitPacket runs, SplitCount and
 * GetSplit give the parts for the caller to send.
 */
using System;
using System.Collections.Generic;

namespace Torviza.Networking
{
    internal class PacketSplitter
    {
        private readonly int maxPacketSize;

        private List<ByteBuffer> buffers;
        private ByteBufferPool byteBufferPool;

        /// <summary>
        /// Splits are prefixed with -> Uint16 (1 byte + 1 byte): Packet ID (incremental for each packet), uint8 (1 byte):
        /// Split number and uint8 (1 byte): number of splits
        /// </summary>
        public const int PacketIdSize = 4;
        private uint nextPacketId = 0;
        
        public PacketSplitter(int maxPacketSize)
        {
            this.maxPacketSize = maxPacketSize;
            this.buffers = new List<ByteBuffer>();
            this.byteBufferPool = new ByteBufferPool(maxPacketSize);
        }

        public int SplitCount { get; private set; }

        public ByteBuffer GetSplit(int index)
        {
            return buffers[index];
        }

        public void SplitPacket(byte[] bytes, int count)
        {
            // Only the low 16 bits of the id are written, so the receiver sees ids wrap from 65535
            // to 0.
            uint packetId = this.nextPacketId;
            this.nextPacketId = this.nextPacketId + 1U;
            
            // Six header bytes are kept out of every part; e.g. a maxPacketSize of 1200 leaves
            // 1194 payload bytes per part.
            int numBytesToSendPerPacket = this.maxPacketSize - 4 - 2;
            
            // Calculate how many packets we need:
            this.SplitCount = (int)Math.Ceiling((double)count / (double)numBytesToSendPerPacket);
            
            // Allocate packets all ready:
            while (this.buffers.Count < this.SplitCount)
            {
                // The buffer list only grows, so buffers left over from an earlier, larger packet
                // stay in it; only the first SplitCount are current.
                ByteBuffer tmp = byteBufferPool.GetNewBuffer();
                this.buffers.Add(tmp);
            }
            
            int numBytesLeftToBeWritten = count;
            for (int i = 0; i < this.SplitCount; i++)
            {
                ByteBuffer currentBuffer = this.buffers[i];
                // Byte 2 holds the 1-based part number and byte 3 the total, one byte each.
                currentBuffer[0] = (byte)(packetId >> 8);
                currentBuffer[1] = (byte)packetId;
                currentBuffer[2] = (byte)(i + 1);
                currentBuffer[3] = (byte)this.SplitCount;

                // Payload goes in from offset 6, where PacketJoiner starts reading. For example,
                // 3000 bytes at 1194 per part make 3 parts of 1194, 1194 and 612 bytes.
                int localBytesToBeWritten = Math.Min(numBytesLeftToBeWritten, numBytesToSendPerPacket);
                
                // Write what we can:
                currentBuffer.Write(bytes, count - numBytesLeftToBeWritten, localBytesToBeWritten, 6);
                numBytesLeftToBeWritten -= localBytesToBeWritten;
            }
        }
    }
}

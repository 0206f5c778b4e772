/*
 * Reassembles packets that arrive in parts. Each part starts with a 6-byte header: the packet id
 * in bytes 0 and 1 (high byte first), the 1-based part number in byte 2 and the part total in byte
 * 3, with the payload from byte 6 on. Single-part packets are copied straight to the output.
 * Multi-part packets are gathered in a JoinedPacket looked up by id, which moves to a reuse pool
 * once it is complete or once DiscardOldPackets finds it too old. Pooled JoinedPackets are reset
 * when they are taken out again, not when they are put back.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Torviza.Networking
{
    internal class PacketJoiner
    {
        private List<JoinedPacket> packets;
        private List<JoinedPacket> pool;
        private ByteBufferPool byteBufferPool;
        
        private JoinedPacket GetNewJoinedPacket()
        {
            JoinedPacket joinedPacket;
            if (pool.Count > 0)
            {
                joinedPacket = pool[0];
                pool.RemoveAt(0);
                joinedPacket.Reset();
            }
            else
            {
                joinedPacket = new JoinedPacket(this.byteBufferPool);
            }
            return joinedPacket;
        }

        private JoinedPacket GetPacketWithId(ushort id, out int index)
        {
            for (int i = 0; i < this.packets.Count; i++)
            {
                JoinedPacket joinedPacket = this.packets[i];
                if (joinedPacket.PacketId == id)
                {
                    index = i;
                    return joinedPacket;
                }
            }
            index = -1;
            return null;
        }

        public PacketJoiner(int maxPacketSize)
        { 
            this.packets = new List<JoinedPacket>();
            this.pool = new List<JoinedPacket>();
            this.byteBufferPool = new ByteBufferPool(maxPacketSize);
        }

        public void ProcessReceivedBytes(byte[] bytes, int count, byte[] output, out int outputCount,out bool packetReady)
        {
            outputCount = 0;
            packetReady = false;
            // Fewer than 6 bytes cannot hold a header; bytes 4 and 5 are not read here.
            if (bytes == null || count < 6 || count > bytes.Length)
                return;
            ushort packetIdRead = (ushort)((bytes[0] << 8) | bytes[1]);
            byte splitNumberRead = bytes[2];
            byte splitTotalRead = bytes[3];
            int sourceLength = count - 6;
            
            // Part numbers must lie in 1..total; anything else is dropped without output.
            if (splitTotalRead == 0 || splitNumberRead == 0 || splitNumberRead > splitTotalRead)
                return;
            
            if (splitTotalRead == 1)
            {
                // The output array must be large enough for the whole payload.
                if (output == null || sourceLength > output.Length)
                    return;
                Array.ConstrainedCopy(bytes, 6, output, 0, sourceLength);
                outputCount = sourceLength;
                packetReady = true;
                return;
            }
            
            int num;
            JoinedPacket joinedPacket = this.GetPacketWithId(packetIdRead, out num);
            // The first part seen for an id decides the part total, and later parts with that id
            // reuse it.
            if (joinedPacket == null)
            {
                joinedPacket = this.GetNewJoinedPacket();
                joinedPacket.Initialize(packetIdRead, (int)splitTotalRead);
                this.packets.Add(joinedPacket);
                num = this.packets.Count - 1;
            }
            
            joinedPacket.WriteBytesForSplit((int)splitNumberRead, bytes, 6, count - 6);
            if (joinedPacket.IsComplete())
            {
                // Parts are joined in part order, whatever order they arrived in. The index from
                // the lookup is still valid because the list has not changed since.
                joinedPacket.Read(output, out outputCount);
                packetReady = true;
                this.packets.RemoveAt(num);
                this.pool.Add(joinedPacket);
            }
        }

        public void DiscardOldPackets(float ageLimitSeconds)
        {
            // Walks backwards so that RemoveAt does not skip the next entry.
            for (int i = this.packets.Count - 1; i >= 0; i--)
            {
                JoinedPacket joinedPacket = this.packets[i];
                if (joinedPacket.AgeInSeconds >= ageLimitSeconds)
                {
                    this.packets.RemoveAt(i);
                    this.pool.Add(joinedPacket);
                }
            }
        }
    }
}

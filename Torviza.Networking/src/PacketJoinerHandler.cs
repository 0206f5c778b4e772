/*
 * Keeps one PacketJoiner per sender, so parts from different senders that share a packet id are
 * never mixed. senderIds and joiners are parallel lists: a sender's joiner sits at the same index
 * as its id, so every add and remove has to touch both lists.
 */
using System;
using System.Collections.Generic;

namespace Torviza.Networking
{
    internal class PacketJoinerHandler
    {
        private int maxPacketSize;
        private List<NetworkUserId> senderIds;
        private List<PacketJoiner> joiners;
        
        public PacketJoinerHandler(int maxPacketSize)
        {
            this.maxPacketSize = maxPacketSize;
            senderIds = new List<NetworkUserId>();
            joiners = new List<PacketJoiner>();
        }

        public void DestroyPacketJoinerForSender(NetworkUserId senderId)
        {
            int pIdx = this.senderIds.IndexOf(senderId);
            if (pIdx < 0) return;
            this.senderIds.RemoveAt(pIdx);
            this.joiners.RemoveAt(pIdx);
        }
        
        public void ProcessReceivedBytes(NetworkUserId senderId, byte[] bytes, int count, byte[] output, out int outputCount, out bool packetReady)
        {
            PacketJoiner joiner = null;
            for (int i = 0; i < this.senderIds.Count; i++)
            {
                if (this.senderIds[i] == senderId)
                {
                    joiner = this.joiners[i];
                    break;
                }
            }
            
            // A sender's joiner, with its own buffer pool, is created when the first bytes arrive
            // from that sender and lasts until DestroyPacketJoinerForSender is called for it.
            if (joiner == null)
            {
                joiner = new PacketJoiner(this.maxPacketSize);
                this.senderIds.Add(senderId);
                this.joiners.Add(joiner);
            }
            
            joiner.ProcessReceivedBytes(bytes, count, output, out outputCount, out packetReady);
        }

        public void DiscardOldPackets(float timeout)
        {
            foreach (PacketJoiner packetJoiner in this.joiners)
            {
                // Each joiner applies the same age limit to its own unfinished packets.
                packetJoiner.DiscardOldPackets(timeout);
            }
        }
    }
}

// Stand-in part of Unity's player loop: the main-thread SynchronizationContext whose posted continuations run each frame.
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    internal sealed partial class MainThreadContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> m_Queue = new Queue<(SendOrPostCallback, object)>();
        public override void Post(SendOrPostCallback d, object state) { lock (m_Queue) m_Queue.Enqueue((d, state)); }
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;
        internal void Clear() { lock (m_Queue) m_Queue.Clear(); }

        // Runs what was posted before this call; continuations posted while running wait for the next frame.
        internal void RunPending()
        {
            int n;
            lock (m_Queue) n = m_Queue.Count;
            for (int i = 0; i < n; i++)
            {
                (SendOrPostCallback d, object s) item;
                lock (m_Queue) item = m_Queue.Dequeue();
                try { item.d(item.s); } catch (System.Exception e) { Debug.LogException(e); }
            }
        }
    }
}

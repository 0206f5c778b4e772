// Stand-in for Unity's AsyncOperation: completed by the host loop on a later frame (scene loads).
using System;

namespace UnityEngine
{
    public partial class AsyncOperation : YieldInstruction
    {
        internal Action m_Work;
        Action<AsyncOperation> m_Completed;
        public bool isDone { get; internal set; }
        /// <summary>
        /// Stays 0.9 until done here; Unity's value rises from 0 during loading.
        /// </summary>
        public float progress => isDone ? 1f : 0.9f;
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;
        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_Completed += value; }
            remove => m_Completed -= value;
        }
        internal void Complete()
        {
            m_Work?.Invoke();
            isDone = true;
            m_Completed?.Invoke(this);
        }
    }
}

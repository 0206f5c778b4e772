// Stand-in for Unity's Coroutine: a stack of IEnumerators stepped by the host loop at the yield point it waits for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Coroutine : YieldInstruction
    {
        /// <summary>
        /// Each coroutine keeps a stack of nested enumerators; Step runs to the next yield and
        /// records its wait, and Ready lets the host resume it in the matching phase. Frame,
        /// seconds and async waits need a later frame, so none resumes in the frame it yielded.
        /// </summary>
        internal enum Wait { Frame, Seconds, Fixed, EndOfFrame, Routine, Async }
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal bool m_Done;
        internal Wait m_Wait;
        internal float m_Until;
        internal int m_Frame;
        internal Coroutine m_WaitFor;
        internal AsyncOperation m_Op;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            EngineHost.s_Coroutines.Add(c);
            c.Step();
            return c;
        }

        internal bool Ready(Wait phase)
        {
            if (m_Done) return false;
            switch (m_Wait)
            {
                case Wait.Frame: return phase == Wait.Frame && m_Frame < Time.frameCount;
                case Wait.Seconds: return phase == Wait.Frame && m_Frame < Time.frameCount && Time.time >= m_Until;
                case Wait.Routine: return phase == Wait.Frame && m_WaitFor.m_Done;
                case Wait.Async: return phase == Wait.Frame && m_Frame < Time.frameCount && m_Op.isDone;
                default: return phase == m_Wait;
            }
        }

        internal void Step()
        {
            while (!m_Done)
            {
                var top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, m_Owner); Stop(); return; }
                if (m_Done) return;
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Stop(); return; }
                    continue;
                }
                m_Frame = Time.frameCount;
                switch (top.Current)
                {
                    case WaitForSeconds w: m_Wait = Wait.Seconds; m_Until = Time.time + w.m_Seconds; return;
                    case WaitForFixedUpdate _: m_Wait = Wait.Fixed; return;
                    case WaitForEndOfFrame _: m_Wait = Wait.EndOfFrame; return;
                    case Coroutine co:
                        if (co.m_Done) continue;
                        m_Wait = Wait.Routine; m_WaitFor = co; return;
                    case AsyncOperation op:
                        if (op.isDone) continue;
                        m_Wait = Wait.Async; m_Op = op; return;
                    case IEnumerator e: m_Stack.Push(e); continue;
                    default: m_Wait = Wait.Frame; return;
                }
            }
        }

        internal void Stop()
        {
            if (m_Done) return;
            m_Done = true;
            EngineHost.s_Coroutines.Remove(this);
            foreach (var c in EngineHost.s_Coroutines.ToArray())
                if (c.m_Wait == Wait.Routine && c.m_WaitFor == this && !c.m_Done) c.Step();
        }
    }

    public partial class YieldInstruction { }
}

// Stand-in for Unity's MonoBehaviour: coroutines and Invoke, run by the host loop (EngineHost).
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class MonoBehaviour : Behaviour
    {

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!IsLive) { Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!", this); return null; }
            return Coroutine.Start(this, routine, null);
        }
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.Find(GetType(), methodName, value);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!", this); return null; }
            if (!IsLive) { Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!", this); return null; }
            var e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            return Coroutine.Start(this, e, methodName);
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();
        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in EngineHost.s_Coroutines.ToArray()) if (c.m_Owner == this && c.m_Root == routine) c.Stop();
        }
        public void StopCoroutine(string methodName)
        {
            foreach (var c in EngineHost.s_Coroutines.ToArray()) if (c.m_Owner == this && c.m_MethodName == methodName) c.Stop();
        }
        public void StopAllCoroutines()
        {
            foreach (var c in EngineHost.s_Coroutines.ToArray()) if (c.m_Owner == this) c.Stop();
        }

        public void Invoke(string methodName, float time) => AddInvoke(methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            if (repeatRate <= 0.00001f && repeatRate != 0f) throw new UnityException("Invoke repeat rate has to be larger than 0.00001F");
            AddInvoke(methodName, time, repeatRate);
        }
        void AddInvoke(string methodName, float time, float repeat)
        {
            // The lookup passes a null argument, so a method with one reference-typed parameter
            // also passes this check, while Unity's Invoke takes only methods without parameters.
            if (Messages.Find(GetType(), methodName, null) == null) { Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + methodName + " couldn't be called.", this); return; }
            EngineHost.s_Invokes.Add(new EngineHost.PendingInvoke { owner = this, method = methodName, time = Time.time + time, repeat = repeat });
        }
        public void CancelInvoke() => EngineHost.s_Invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => EngineHost.s_Invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        public bool IsInvoking() => EngineHost.s_Invokes.Any(i => i.owner == this);
        public bool IsInvoking(string methodName) => EngineHost.s_Invokes.Any(i => i.owner == this && i.method == methodName);

    }
}

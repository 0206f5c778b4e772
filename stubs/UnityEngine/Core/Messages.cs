// Stand-in part of Unity's message system: finds message methods by name on a component type, whatever their access.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static partial class Messages
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();
        static readonly Dictionary<Type, int> s_Order = new Dictionary<Type, int>();

        // Methods named `name` with at most one parameter, most derived first.
        static MethodInfo[] Candidates(Type type, string name)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue((type, name), out var ms)) return ms;
                var list = new List<MethodInfo>();
                for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                    foreach (var m in t.GetMethods(Flags))
                        if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition
                            && !list.Any(x => x.GetBaseDefinition() == m.GetBaseDefinition())) list.Add(m);
                return s_Cache[(type, name)] = list.ToArray();
            }
        }

        internal static MethodInfo Find(Type type, string name, object arg)
        {
            foreach (var m in Candidates(type, name))
            {
                var ps = m.GetParameters();
                if (ps.Length == 0 || arg == null && !ps[0].ParameterType.IsValueType || ps[0].ParameterType.IsInstanceOfType(arg)) return m;
            }
            return null;
        }

        // Loop messages (Awake, Update, ...) are parameterless.
        internal static bool Has(Type type, string name) => Array.Exists(Candidates(type, name), m => m.GetParameters().Length == 0);

        internal static bool Invoke(Object c, string name) => Invoke(c, name, null, true);

        internal static bool Invoke(Object c, string name, object arg, bool parameterless = false)
        {
            var m = parameterless ? Array.Find(Candidates(c.GetType(), name), x => x.GetParameters().Length == 0) : Find(c.GetType(), name, arg);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
                // Any message that returns an IEnumerator is started as a coroutine here, Awake
                // and Update included, while Unity runs only some messages, such as Start and the
                // collision and trigger calls, as coroutines.
                if (r is System.Collections.IEnumerator e && c is MonoBehaviour mb && mb.IsLive) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, c); }
            return true;
        }

        internal static bool Send(GameObject go, string name, object arg)
        {
            bool any = false;
            foreach (var c in go.m_Components.ToArray())
                if (!c.m_Destroyed && c is MonoBehaviour) any |= Invoke(c, name, arg);
            return any;
        }

        internal static int ExecutionOrder(Type t)
        {
            lock (s_Order)
            {
                if (!s_Order.TryGetValue(t, out var o))
                    s_Order[t] = o = t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
                return o;
            }
        }
    }
}

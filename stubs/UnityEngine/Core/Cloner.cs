// Stand-in part of Unity's serializer: serialization defaults on creation, and Instantiate's field-by-field copy
// with references into the copied hierarchy pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static partial class Cloner
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly s_Engine = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        static bool IsEngine(Type t) => t.Assembly == s_Engine;

        // Fields that Unity would serialize (public or [SerializeField]); engine types keep all their state.
        internal static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(Flags))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute)) || f.IsLiteral || f.IsDefined(typeof(CompilerGeneratedAttribute)) && !IsEngine(t)) continue;
                        if (IsEngine(t) ? f.IsInitOnly && f.FieldType.IsClass && !typeof(Object).IsAssignableFrom(f.FieldType) : (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) || f.IsInitOnly || !IsSerializable(f.FieldType)) continue;
                        list.Add(f);
                    }
                return s_Fields[type] = list.ToArray();
            }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableElement(t.GetGenericArguments()[0]);
            return IsSerializableElement(t);
        }
        static bool IsSerializableElement(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsEngine(t) && !typeof(Delegate).IsAssignableFrom(t)
            || !t.IsAbstract && !t.IsInterface && !t.IsGenericTypeDefinition && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System") && !(t.IsGenericType && t.Namespace == "System.Collections.Generic");

        static bool IsPlainClass(Type t) => t.IsClass && t != typeof(string) && !t.IsArray && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);

        // Serialization defaults: null arrays, lists, strings and serializable class instances get what the deserializer gives.
        internal static void ApplyDefaults(object obj, int depth = 0)
        {
            if (obj == null || depth > 7) return;
            foreach (var f in Fields(obj.GetType()))
            {
                if (IsEngine(f.DeclaringType)) continue;
                var v = f.GetValue(obj);
                var t = f.FieldType;
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                    else if (IsPlainClass(t) && !t.IsAbstract && IsSerializableElement(t)) v = CreateUninitialized(t);
                    else continue;
                    f.SetValue(obj, v);
                }
                if (IsPlainClass(t) && !t.IsGenericType && !IsEngine(t)) ApplyDefaults(v, depth + 1);
            }
        }

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)CreateUninitialized(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) ScriptableObject.Init(so, false);
                return copy;
            }
            var srcGo = original as GameObject ?? ((Component)original).gameObject;
            var root = CloneTree(srcGo, map);
            root.name = srcGo.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
                else if (pair.Key is Transform t) CopyFields(t, pair.Value, map);
            var rt = root.transform;
            var srcT = srcGo.transform;
            if (parent != null) rt.SetParentSilently(parent);
            if (position.HasValue) { rt.position = position.Value; rt.rotation = rotation.Value; }
            else if (parent == null || worldSpace) { rt.position = srcT.position; rt.rotation = srcT.rotation; }
            if (root.activeInHierarchy) EngineHost.Activate(root);
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name, true) { layer = src.layer, tag = src.tag, isStatic = src.isStatic };
            go.m_ActiveSelf = src.m_ActiveSelf;
            map[src] = go;
            if (src.transform.GetType() != typeof(Transform))
            {
                go.ReplaceTransform((Transform)CreateUninitializedComponent(src.transform.GetType()));
                EngineHost.Attach(go, go.transform);
            }
            map[src.transform] = go.transform;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)CreateUninitializedComponent(c.GetType());
                EngineHost.Attach(go, copy);
                map[c] = copy;
            }
            foreach (Transform child in src.transform)
            {
                var cg = CloneTree(child.gameObject, map);
                cg.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(cg.transform);
            }
            return go;
        }

        static object CreateUninitializedComponent(Type t) => Activator.CreateInstance(t, true);
        static object CreateUninitialized(Type t) => t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
        }

        static object CloneValue(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || depth > 10) return v;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = copy;
                for (int i = 0; i < a.Length; i++) copy.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (var e in (IList)v) copy.Add(CloneValue(e, map, depth + 1));
                return copy;
            }
            if (t.IsGenericType && t.Namespace == "System.Collections.Generic")
            {
                var args = t.GetGenericArguments();
                var ctor = t.GetConstructor(new[] { args.Length == 2 ? typeof(IDictionary<,>).MakeGenericType(args) : typeof(IEnumerable<>).MakeGenericType(args) });
                if (ctor == null) return v;
                return map[v] = ctor.Invoke(new[] { v });
            }
            if (t.IsValueType)
            {
                if (t.Namespace == "System" || IsEngine(t) && Fields(t).All(f => f.FieldType.IsPrimitive)) return v;
                var boxed = RuntimeHelpers.GetUninitializedObject(t);
                foreach (var f in Fields(t)) f.SetValue(boxed, CloneValue(f.GetValue(v), map, depth + 1));
                return boxed;
            }
            if (!IsSerializableElement(t) || t.Namespace != null && t.Namespace.StartsWith("System")) return v;
            var obj = CreateUninitialized(t);
            map[v] = obj;
            foreach (var f in Fields(t)) f.SetValue(obj, CloneValue(f.GetValue(v), map, depth + 1));
            return obj;
        }
    }
}

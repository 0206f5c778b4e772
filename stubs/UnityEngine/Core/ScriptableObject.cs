// Stand-in for Unity's ScriptableObject: CreateInstance gives serialization defaults and runs Awake and OnEnable.
using System;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) { Debug.LogError("Instance of " + type + " couldn't be created."); return null; }
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Init(so, true);
            return so;
        }
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in a.GetTypes()) if (t.Name == className && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            return null;
        }

        internal static void Init(ScriptableObject so, bool defaults)
        {
            if (defaults) Cloner.ApplyDefaults(so);
            Messages.Invoke(so, "Awake");
            Messages.Invoke(so, "OnEnable");
        }

        internal override void DestroyNow()
        {
            Messages.Invoke(this, "OnDisable");
            Messages.Invoke(this, "OnDestroy");
            base.DestroyNow();
        }
    }
}

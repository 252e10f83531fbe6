// Stand-in for Unity's UnityEngine.Object (not Unity's code): names, instance ids, Unity's null rules
// (a destroyed object equals null and is false), Destroy at end of frame, DontDestroyOnLoad, Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;
        string objName = "";

        public virtual string name { get { return objName; } set { objName = value; } }
        public int GetInstanceID() { return id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override int GetHashCode() { return id; }
        public override bool Equals(object o) { return (o == null || o is Object) && this == (Object)o; }

        static bool Dead(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool da = Dead(a), db = Dead(b);
            return da || db ? da && db : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !Dead(o); }

        // Takes effect at the end of the frame: OnDisable then OnDestroy, children too.
        public static void Destroy(Object obj)
        {
            if (Dead(obj)) return;
            if (obj is GameObject || obj is Component) { if (!Host.pendingDestroy.Contains(obj)) Host.pendingDestroy.Add(obj); }
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object marks its whole root hierarchy to survive a load here, whereas
            // Unity's DontDestroyOnLoad only accepts root objects (or components on them) and
            // otherwise warns and does nothing.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Host.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.comps).OfType<T>().ToArray();
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, position, rotation); }

        // Clones a GameObject hierarchy (or a component's object): new components of the same types (field
        // initialisers run), serialized fields copied, references into the cloned hierarchy pointed at the clones.
        static Object Clone(Object original, Vector3 pos, Quaternion rot)
        {
            if (Dead(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                // Non-GameObject objects are copied memberwise, so reference fields such as lists
                // and arrays stay shared with the original, whereas Unity's Instantiate copies
                // serialized data by value.
                Object c = (Object)original.MemberwiseClone();
                c.id = ++nextId; c.name = original.name + "(Clone)";
                return c;
            }
            var map = new Dictionary<Object, Object>();
            Host.defer++;
            GameObject root;
            try
            {
                root = CloneTree(src, null, map);
                root.name = src.name + "(Clone)";
                root.transform.localPosition = pos; root.transform.localRotation = rot;
                foreach (var kv in map)
                    if (kv.Key is Component && !(kv.Key is Transform))
                    {
                        CopyFields(kv.Key, kv.Value, map);
                        if (kv.Key is Behaviour b) ((Behaviour)kv.Value).enabled = b.enabled;
                    }
            }
            finally { Host.defer--; }
            if (Host.defer == 0) root.ActivateTree();
            return map[original];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name);
            go.activeSelf = src.activeSelf; go.tag = src.tag; go.layer = src.layer;
            Transform st = src.transform, t = go.transform;
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            map[src] = go; map[st] = t;
            foreach (Component c in src.comps)
                if (!(c is Transform)) map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform ch in st.children) CloneTree(ch.gameObject, t, map);
            return go;
        }

        static readonly HashSet<Type> baseTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        // Unity's serialized fields: public ones of a serializable type in the game's classes; in the
        // stand-ins' own components every field of a serializable type ([NonSerialized] ones excepted).
        static FieldInfo[] SerializedFields(Type type)
        {
            FieldInfo[] r;
            if (fieldCache.TryGetValue(type, out r)) return r;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && !baseTypes.Contains(t); t = t.BaseType)
            {
                bool stub = t.Assembly == typeof(Object).Assembly;
                // Private fields of the game's classes are never copied, even when marked with
                // SerializeField, which Unity does serialize and copy on Instantiate.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (stub || f.IsPublic) && Serializable(f.FieldType))
                        list.Add(f);
            }
            return fieldCache[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
            if (t.IsValueType) return t.Namespace == "UnityEngine" || t.IsDefined(typeof(SerializableAttribute), false);
            return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && t.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(t);
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            // A null field of a serializable plain class stays null in the clone, whereas Unity's
            // serializer puts a new instance there.
            if (v == null || v is string || v.GetType().IsValueType) return v;
            Object o = v as Object;
            if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            if (v is Array a)
            {
                Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                return na;
            }
            if (v is IList l)
            {
                var nl = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in l) nl.Add(CopyValue(e, map, depth));
                return nl;
            }
            if (depth > 7) return null;
            object n = v.GetType().GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(v.GetType(), true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(v.GetType());
            CopyFields(v, n, map, depth + 1);
            return n;
        }
    }
}

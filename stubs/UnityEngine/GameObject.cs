// Stand-in for Unity's UnityEngine.GameObject (not Unity's code): components, activation (Awake/OnEnable/OnDisable),
// tag, layer, Find (active objects only), SendMessage by reflection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool keepOnLoad, isAsset;
        readonly Transform trans;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            tag = "Untagged";
            trans = new Transform();
            Attach(trans);
            Host.objects.Add(this);
        }

        public Transform transform { get { return trans; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; }
        public int layer { get; set; }

        public bool activeSelf { get; internal set; }
        public bool activeInHierarchy
        {
            get { return activeSelf && !isAsset && (trans.parentT == null || trans.parentT.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy) ActivationChanged(was);
        }

        // Called after activeInHierarchy may have changed from 'was' (SetActive, reparenting).
        internal void ActivationChanged(bool was)
        {
            if (activeInHierarchy == was || Host.defer > 0) return;
            if (was) DeactivateTree(); else ActivateTree();
        }

        internal void ActivateTree()
        {
            if (destroyed || !activeInHierarchy) return;
            foreach (var mb in comps.OfType<MonoBehaviour>().ToArray()) mb.Activate();
            foreach (Transform c in trans.children.ToArray()) c.gameObject.ActivateTree();
        }

        internal void DeactivateTree()
        {
            foreach (var mb in comps.OfType<MonoBehaviour>().ToArray()) { mb.Deactivate(); Host.StopCoroutines(mb); }
            foreach (Transform c in trans.children.ToArray()) if (c.gameObject.activeSelf) c.gameObject.DeactivateTree();
        }

        internal Component Attach(Component c)
        {
            c.go = this;
            comps.Add(c);
            if (c is MonoBehaviour mb) { Host.behaviours.Add(mb); if (Host.defer == 0 && activeInHierarchy) mb.Activate(); }
            return c;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
            return Attach((Component)Activator.CreateInstance(type, true));
        }

        public T GetComponent<T>() { foreach (Component c in comps) if (c is T r) return r; return default(T); }
        public Component GetComponent(Type type) { return comps.FirstOrDefault(type.IsInstanceOfType); }
        public Component GetComponent(string type) { return comps.FirstOrDefault(c => c.GetType().Name == type); }
        public T[] GetComponents<T>() { return comps.OfType<T>().ToArray(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            list.AddRange(comps.OfType<T>());
            foreach (Transform c in trans.children) c.gameObject.Collect(list, includeInactive);
        }

        public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options, false); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver, true); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { SendMessage(methodName, value, options, true); }
        void SendMessage(string methodName, object value, SendMessageOptions options, bool hasArg)
        {
            bool received = false;
            if (!destroyed && activeInHierarchy)
                foreach (var mb in comps.OfType<MonoBehaviour>().ToArray())
                    received |= Host.Send(mb, methodName, value, hasArg);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            // Only whole names are compared here, while Unity's GameObject.Find treats a name
            // containing '/' as a path through the hierarchy.
            foreach (GameObject g in Host.objects) if (g.name == name && !g.destroyed && g.activeInHierarchy) return g;
            return null;
        }
    }
}

// Stand-in for Unity's UnityEngine.Component and Behaviour (not Unity's code): the parts attached to a GameObject.
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.transform; } }
        public override string name { get { return go.name; } set { go.name = value; } }
        /// <summary>
        /// The tag here can only be read, unlike Unity, where Component.tag can also be set.
        /// </summary>
        public string tag { get { return go.tag; } }
        public bool CompareTag(string t) { return go.tag == t; }

        public T GetComponent<T>() { return go.GetComponent<T>(); }
        public T[] GetComponents<T>() { return go.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return go.GetComponentsInChildren<T>(includeInactive); }

        public Rigidbody2D rigidbody2D { get { return go.GetComponent<Rigidbody2D>(); } }
        public Renderer renderer { get { return go.GetComponent<Renderer>(); } }
        public Camera camera { get { return go.GetComponent<Camera>(); } }
        public ConstantForce constantForce { get { return go.GetComponent<ConstantForce>(); } }

        public void SendMessage(string methodName, SendMessageOptions options) { go.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { go.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        bool on = true;
        public bool enabled
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                if (this is MonoBehaviour mb && go != null && Host.defer == 0)
                {
                    if (value) { if (go.activeInHierarchy) mb.Activate(); }
                    else mb.Deactivate();
                }
            }
        }
    }
}

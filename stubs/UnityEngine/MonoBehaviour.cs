// Stand-in for Unity's UnityEngine.MonoBehaviour, coroutines and yield instructions (not Unity's code).
// Messages (Awake, Start, Update, ...) are found by reflection; the Host's player loop calls them.
using System.Collections;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;

        // Becoming live (object active in hierarchy): Awake once, then OnEnable if enabled.
        internal void Activate()
        {
            if (destroyed) return;
            if (!awoken) { awoken = true; Host.Send(this, "Awake"); }
            if (enabled && !onEnabled && !destroyed && go.activeInHierarchy) { onEnabled = true; Host.Send(this, "OnEnable"); }
        }

        internal void Deactivate()
        {
            if (onEnabled) { onEnabled = false; Host.Send(this, "OnDisable"); }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Host.coroutines.Add(c);
            c.Step();
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var m = Host.FindMethod(GetType(), methodName, null, false);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Fixed, Child }
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        internal Wait wait;
        internal int frame;       // frame in which it last yielded
        internal double until;    // scaled time to resume at (WaitForSeconds)
        Coroutine parent;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        // Runs to the next yield and notes what it waits for.
        internal void Step()
        {
            while (true)
            {
                if (done) return;
                if (!owner || !owner.go.activeInHierarchy) { done = true; return; }
                bool more;
                try { more = routine.MoveNext(); }
                catch (System.Exception e) { Host.LogException(e); more = false; }
                if (!more)
                {
                    done = true;
                    if (parent != null && parent.wait == Wait.Child) { parent.wait = Wait.Frame; parent.Step(); }
                    return;
                }
                // Only the yield types below are told apart; any other value, an IEnumerator too,
                // waits one frame here, whereas Unity runs a yielded IEnumerator as a nested
                // coroutine.
                object y = routine.Current;
                frame = Time.frameCount;
                if (y is WaitForSeconds ws) { wait = Wait.Seconds; until = Host.time + ws.seconds; }
                else if (y is WaitForEndOfFrame) wait = Wait.EndOfFrame;
                else if (y is WaitForFixedUpdate) wait = Wait.Fixed;
                else if (y is Coroutine child)
                {
                    if (child.done) continue;
                    wait = Wait.Child; child.parent = this;
                }
                else wait = Wait.Frame;
                return;
            }
        }
    }
}

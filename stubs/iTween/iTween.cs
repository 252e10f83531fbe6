// Stand-in for the iTween tweening library (not iTween's code): each tween is an iTween component on its
// object that changes it over its time on the game clock (delay, islocal, ignoretimescale, easetype) and
// removes itself when done; ValueTo reports values with onupdate; the camera fade calls do nothing.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only these ease types exist here, while iTween also has sine, cubic, bounce, elastic, spring
    /// and others; an "easetype" string naming one of those makes Enum.Parse in Launch throw.
    /// </summary>
    public enum EaseType { linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInExpo, easeOutExpo, easeInOutExpo, easeInCirc, easeOutCirc, easeInOutCirc }

    enum Kind { Move, MoveBy, Rotate, Scale, ShakePosition, ShakeRotation, Value }

    Kind kind;
    Dictionary<string, object> args;
    float time, delay, elapsed, lastReal, applied;
    bool isLocal, ignoreTimeScale, begun, done;
    EaseType ease;
    Vector3 from, to;
    Quaternion baseRotation;

    public static Hashtable Hash(params object[] args)
    {
        var h = new Hashtable();
        // An unpaired last argument is simply dropped here, whereas iTween's Hash reports an error
        // for an odd number of arguments.
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.Move, args); }

    public static void MoveFrom(GameObject target, Hashtable args)
    {
        iTween tw = Launch(target, Kind.Move, args);
        Vector3 start = tw.Position;
        tw.Position = tw.Target(start);
        tw.args["position"] = start;            // then it travels back to where it stood
    }

    public static void MoveBy(GameObject target, Vector3 amount, float time) { MoveBy(target, Hash("amount", amount, "time", time)); }
    public static void MoveBy(GameObject target, Hashtable args) { Launch(target, Kind.MoveBy, args); }
    /// <summary>Amounts are whole turns around each axis.</summary>
    public static void RotateBy(GameObject target, Hashtable args) { Launch(target, Kind.Rotate, args); }
    public static void ScaleBy(GameObject target, Hashtable args) { Launch(target, Kind.Scale, args); }
    public static void ShakePosition(GameObject target, Vector3 amount, float time) { Launch(target, Kind.ShakePosition, Hash("amount", amount, "time", time)); }
    public static void ShakeRotation(GameObject target, Hashtable args) { Launch(target, Kind.ShakeRotation, args); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, Kind.Value, args); }

    /// <summary>
    /// The colour is ignored and a blank 1x1 texture comes back, unlike iTween, whose CameraTexture
    /// returns a texture filled with the given colour.
    /// </summary>
    public static Texture2D CameraTexture(Color colour) { return new Texture2D(1, 1); }

    public static void CameraFadeAdd(Texture2D texture) { }
    public static void CameraFadeFrom(float amount, float time) { }
    public static void CameraFadeTo(float amount, float time) { }

    static iTween Launch(GameObject target, Kind kind, Hashtable table)
    {
        iTween tw = target.AddComponent<iTween>();
        tw.kind = kind;
        tw.args = new Dictionary<string, object>();
        foreach (DictionaryEntry e in table) tw.args[e.Key.ToString().ToLowerInvariant()] = e.Value;
        tw.time = tw.Float("time", 1f);
        tw.delay = tw.Float("delay", 0f);
        tw.isLocal = tw.args.ContainsKey("islocal") && (bool)tw.args["islocal"];
        tw.ignoreTimeScale = tw.args.ContainsKey("ignoretimescale") && (bool)tw.args["ignoretimescale"];
        object e2;
        tw.ease = !tw.args.TryGetValue("easetype", out e2) ? EaseType.easeOutExpo
            : e2 is EaseType ? (EaseType)e2 : (EaseType)System.Enum.Parse(typeof(EaseType), e2.ToString());
        tw.lastReal = Time.realtimeSinceStartup;
        return tw;
    }

    float Float(string key, float fallback)
    {
        object v;
        return args.TryGetValue(key, out v) ? System.Convert.ToSingle(v) : fallback;
    }

    Vector3 Vector(string key)
    {
        object v = args[key];
        return v is Transform ? ((Transform)v).position : (Vector3)v;
    }

    Vector3 Position
    {
        get { return isLocal ? transform.localPosition : transform.position; }
        set { if (isLocal) transform.localPosition = value; else transform.position = value; }
    }

    Vector3 Target(Vector3 fallback) { return args.ContainsKey("position") ? Vector("position") : fallback; }

    void Update()
    {
        if (done || args == null) return;   // a copy made by Instantiate carries no tween
        float now = Time.realtimeSinceStartup;
        float dt = ignoreTimeScale ? now - lastReal : Time.deltaTime;
        lastReal = now;
        if (!begun)
        {
            delay -= dt;
            if (delay > 0) return;
            dt = -delay;
            Begin();
        }
        elapsed += dt;
        float p = time <= 0 ? 1f : Mathf.Clamp01(elapsed / time);
        Apply(p);
        if (p >= 1f) Finish();
    }

    // The tween starts: it takes over from running tweens of the same kind and notes where it starts from.
    void Begin()
    {
        begun = true;
        foreach (iTween other in GetComponents<iTween>())
            if (other != this && other.kind == kind && other.begun && !other.done) other.Stop();
        switch (kind)
        {
            case Kind.Move: from = Position; to = Target(from); break;
            case Kind.Scale: from = transform.localScale; to = Vector3.Scale(from, Vector("amount")); break;
            case Kind.ShakePosition: from = Position; break;
            case Kind.ShakeRotation: baseRotation = transform.localRotation; break;
            case Kind.Value: from = new Vector3(Float("from", 0f), 0, 0); to = new Vector3(Float("to", 0f), 0, 0); break;
        }
    }

    void Apply(float p)
    {
        float e = Ease(ease, p);
        switch (kind)
        {
            case Kind.Move: Position = from + (to - from) * e; break;
            case Kind.MoveBy:   // in the object's own axes
                transform.position += transform.rotation * (Vector("amount") * (e - applied)); break;
            case Kind.Rotate:
                transform.localRotation = transform.localRotation * Quaternion.Euler(Vector("amount") * (360f * (e - applied))); break;
            case Kind.Scale: transform.localScale = from + (to - from) * e; break;
            case Kind.ShakePosition:    // random offsets within the amount, dying away, back to the start at the end
                Position = from + (p >= 1f ? Vector3.zero : Shake(1f - p)); break;
            case Kind.ShakeRotation:
                transform.localRotation = baseRotation * Quaternion.Euler(p >= 1f ? Vector3.zero : Shake(1f - p)); break;
            case Kind.Value:
                {
                    object target;
                    GameObject receiver = args.TryGetValue("onupdatetarget", out target) ? (GameObject)target : gameObject;
                    object name;
                    if (args.TryGetValue("onupdate", out name) && receiver != null)
                        receiver.SendMessage((string)name, from.x + (to.x - from.x) * e, SendMessageOptions.DontRequireReceiver);
                    break;
                }
        }
        applied = e;
    }

    Vector3 Shake(float strength)
    {
        Vector3 a = Vector("amount");
        return new Vector3(Random.Range(-a.x, a.x), Random.Range(-a.y, a.y), Random.Range(-a.z, a.z)) * strength;
    }

    // Taken over by a newer tween of the same kind: a shake puts its object back first.
    void Stop()
    {
        if (kind == Kind.ShakePosition) Position = from;
        if (kind == Kind.ShakeRotation) transform.localRotation = baseRotation;
        done = true;
        Destroy(this);
    }

    void Finish()
    {
        done = true;
        Destroy(this);
        object name;
        if (!args.TryGetValue("oncomplete", out name)) return;
        object target, param;
        GameObject receiver = args.TryGetValue("oncompletetarget", out target) ? (GameObject)target : gameObject;
        if (receiver == null) return;
        if (args.TryGetValue("oncompleteparams", out param)) receiver.SendMessage((string)name, param, SendMessageOptions.DontRequireReceiver);
        else receiver.SendMessage((string)name, SendMessageOptions.DontRequireReceiver);
    }

    static float Ease(EaseType type, float p)
    {
        if (p >= 1f) return 1f;
        switch (type)
        {
            case EaseType.easeInQuad: return p * p;
            case EaseType.easeOutQuad: return 1f - (1f - p) * (1f - p);
            case EaseType.easeInOutQuad: return p < 0.5f ? 2f * p * p : 1f - 2f * (1f - p) * (1f - p);
            case EaseType.easeInExpo: return p <= 0f ? 0f : System.MathF.Pow(2f, 10f * (p - 1f));
            case EaseType.easeOutExpo: return 1f - System.MathF.Pow(2f, -10f * p);
            case EaseType.easeInOutExpo: return p <= 0f ? 0f : p < 0.5f ? System.MathF.Pow(2f, 20f * p - 10f) / 2f : (2f - System.MathF.Pow(2f, -20f * p + 10f)) / 2f;
            case EaseType.easeInCirc: return 1f - System.MathF.Sqrt(1f - p * p);
            case EaseType.easeOutCirc: return System.MathF.Sqrt(1f - (p - 1f) * (p - 1f));
            case EaseType.easeInOutCirc: return p < 0.5f ? (1f - System.MathF.Sqrt(1f - 4f * p * p)) / 2f : (System.MathF.Sqrt(1f - (2f * p - 2f) * (2f * p - 2f)) + 1f) / 2f;
            default: return p;
        }
    }
}

// Stand-in for 2D Toolkit's tk2dSpriteAnimator and tk2dSpriteAnimationClip (not 2D Toolkit's code):
// plays clips from a library the host fills (name, frame count, fps, loop or once) on the game clock.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteAnimationFrame { }

public class tk2dSpriteAnimationClip
{
    public enum WrapMode { Loop, Once }
    public string name;
    public tk2dSpriteAnimationFrame[] frames;
    public float fps;
    public WrapMode wrapMode;
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    static readonly Dictionary<string, tk2dSpriteAnimationClip> library = new Dictionary<string, tk2dSpriteAnimationClip>();
    static readonly HashSet<string> reported = new HashSet<string>();
    static tk2dSpriteAnimator() { Host.OnReset += () => { library.Clear(); reported.Clear(); }; }

    /// <summary>Host: adds a clip to the library shared by all animators (cleared by Host.Reset).</summary>
    public static void HostAddClip(string name, int frames, float fps, bool loop)
    {
        var clip = new tk2dSpriteAnimationClip { name = name, fps = fps, frames = new tk2dSpriteAnimationFrame[frames],
            wrapMode = loop ? tk2dSpriteAnimationClip.WrapMode.Loop : tk2dSpriteAnimationClip.WrapMode.Once };
        library[name] = clip;
    }

    /// <summary>Host (set on the prefab or object): the clip shown before any Play, and whether it plays on Start.</summary>
    public string HostDefaultClip;
    public bool playAutomatically;

    tk2dSpriteAnimationClip current;
    float clipTime;     // in frames
    bool playing, paused;

    public System.Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted { get; set; }   // not copied by Instantiate

    public tk2dSpriteAnimationClip CurrentClip
    {
        get { return current ?? (current = Find(HostDefaultClip)); }
    }

    public float ClipFps { get; set; }
    public bool Playing { get { return playing; } }
    /// <summary>Host: the frame shown now.</summary>
    public int CurrentFrame { get; private set; }

    static tk2dSpriteAnimationClip Find(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        tk2dSpriteAnimationClip clip;
        if (library.TryGetValue(name, out clip)) return clip;
        if (reported.Add(name)) Debug.LogError("tk2dSpriteAnimator: no clip named " + name);
        return null;
    }

    void Start()
    {
        if (playAutomatically && CurrentClip != null) Play(CurrentClip.name);
    }

    void LateUpdate()
    {
        UpdateAnimation(Time.deltaTime);
    }

    /// <summary>Plays the named clip from its start; a clip that is already playing carries on.</summary>
    public void Play(string name)
    {
        tk2dSpriteAnimationClip clip = Find(name);
        if (clip == null) return;
        if (playing && clip == current) return;
        Begin(clip, 0);
    }

    public void PlayFromFrame(int frame)
    {
        if (CurrentClip != null) Begin(CurrentClip, frame);
    }

    void Begin(tk2dSpriteAnimationClip clip, int frame)
    {
        current = clip;
        ClipFps = clip.fps;
        playing = true;
        paused = false;
        SetFrame(frame);
    }

    public void Pause() { paused = true; }
    public void Resume() { paused = false; }
    public void Stop() { playing = false; paused = false; }

    public void SetFrame(int frame)
    {
        if (CurrentClip == null) return;
        int n = current.frames.Length;
        CurrentFrame = n == 0 ? 0 : System.Math.Clamp(frame, 0, n - 1);
        clipTime = CurrentFrame;
    }

    /// <summary>Advances a playing, unpaused clip by dt seconds; a once-clip stops at its last frame and reports completion.</summary>
    public void UpdateAnimation(float dt)
    {
        if (!playing || paused || current == null || current.frames.Length == 0) return;
        clipTime += dt * ClipFps;
        int n = current.frames.Length;
        if (current.wrapMode == tk2dSpriteAnimationClip.WrapMode.Loop)
        {
            clipTime %= n;
            CurrentFrame = (int)clipTime;
        }
        else if (clipTime >= n)
        {
            CurrentFrame = n - 1;
            playing = false;
            if (AnimationCompleted != null) AnimationCompleted(this, current);
        }
        else CurrentFrame = (int)clipTime;
    }
}

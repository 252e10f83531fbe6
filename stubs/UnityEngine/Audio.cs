// Stand-in for Unity's audio (not Unity's code): AudioClip, AudioSource, AudioRolloffMode. Nothing is heard;
// a source knows whether it is playing from the real time since Play and its clip's length.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        // Hosts make placeholder clips: a name and a length in seconds.
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float dopplerLevel = 1f, pan, panLevel = 1f, minDistance = 1f, maxDistance = 500f;
        public AudioRolloffMode rolloffMode;

        bool playing, paused;
        float startedAt, pausedAt; // real time; pausedAt is the position kept by Pause

        float Now => Time.realtimeSinceStartup;
        float Position => (paused ? pausedAt : Now - startedAt) * pitch;

        public bool isPlaying => playing && !paused && clip != null && (loop || Position < clip.length);

        // Starts from the beginning, or resumes where Pause left off.
        public void Play()
        {
            if (paused && playing) { startedAt = Now - pausedAt; paused = false; return; }
            playing = true; paused = false; startedAt = Now;
        }
        public void Pause() { if (isPlaying) { pausedAt = Now - startedAt; paused = true; } }
        public void Stop() { playing = false; paused = false; }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            Host.Out.WriteLine("[Audio] " + (clip != null ? clip.name : "null") + " @ " + position + ", " + volume);
        }
    }
}

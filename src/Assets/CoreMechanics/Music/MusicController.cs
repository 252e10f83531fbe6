/*
 * Plays level music and boss music on two AudioSources added to its own GameObject, switching
 * between them with coroutine fades timed on real time, so the fades continue while game time is
 * paused. Play fades the main track out and starts a new one. PlayBossMusic pauses the main track,
 * plays the boss clip until EndBossMusic clears boss_music_play, fades the boss clip out and
 * resumes the main track with a fade-in. The M key toggles mute, which zeroes both volumes and
 * remembers the old ones; the fades also check the muted flag.
 */
using UnityEngine;
using System.Collections;

public class MusicController : MonoBehaviour
{
    AudioSource main_music_source = null;
    AudioSource boss_music_source = null;
    bool muted = false;
    /// <summary>
    /// Volumes restored on unmute; starting a clip while muted sets these to 1, so unmuting then
    /// gives full volume.
    /// </summary>
    float orig_vol_main = 0f;
    float orig_vol_boss = 0f;

    void Awake()
    {
        main_music_source = gameObject.AddComponent<AudioSource>();
        boss_music_source = gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// Set once the boss clip starts; the boss coroutine polls it every frame, and EndBossMusic
    /// clears it to end the boss track.
    /// </summary>
    bool boss_music_play = false;

    void OnGUI()
    {
        Event e = Event.current;
        // Only the KeyDown event toggles, so releasing M does not flip the state back.
        if (e.isKey && e.keyCode == KeyCode.M && e.type == EventType.KeyDown)
        {
            muted = !muted;
            if (muted)
            {
                orig_vol_main = main_music_source.volume;
                main_music_source.volume = 0f;

                orig_vol_boss = boss_music_source.volume;
                boss_music_source.volume = 0f;
            }
            else
            {
                main_music_source.volume = orig_vol_main;
                boss_music_source.volume = orig_vol_boss;
            }
        }
    }

    public void Play(AudioClip audio_clip)
    {
        StartCoroutine(FadeOutOldInNew(audio_clip));
    }

    public void PlayBossMusic(AudioClip audio_clip, bool immediate)
    {
        StartCoroutine(BossMusic(audio_clip, immediate));
    }

    public void EndBossMusic()
    {
        boss_music_play = false;
    }

    #region Coroutines
    IEnumerator FadeOutOldInNew(AudioClip new_clip)
    {
        // The old track finishes fading before the clip is swapped; a null clip leaves the main
        // source paused and silent.
        yield return StartCoroutine(FadeOutAudioSource(main_music_source));

        if (new_clip != null)
        {
            main_music_source.clip = new_clip;
            main_music_source.loop = true;

            if (!muted)
            {
                main_music_source.volume = 1f;
            }
            else
            {
                main_music_source.volume = 0f;
                orig_vol_main = 1f;
            }

            main_music_source.Play();
        }
    }

    IEnumerator BossMusic(AudioClip new_clip, bool immediate)
    {
        yield return null;

        yield return StartCoroutine(FadeOutAudioSource(main_music_source, immediate));

        if (new_clip != null)
        {
            boss_music_source.clip = new_clip;
            boss_music_source.loop = true;

            if (!muted)
            {
                boss_music_source.volume = 1f;
            }
            else
            {
                boss_music_source.volume = 0f;
                orig_vol_boss = 1f;
            }

            boss_music_source.Play();
        }

        boss_music_play = true;
        // Yields every frame until EndBossMusic; Unity treats a yielded false like null and waits
        // one frame.
        while (boss_music_play)
            yield return false;

        yield return StartCoroutine(FadeOutAudioSource(boss_music_source));

        // The earlier fade-out only paused the main track, so Play resumes it from where it
        // stopped, followed by a fade back up.
        if (!main_music_source.isPlaying)
        {
            main_music_source.Play();
            yield return StartCoroutine(FadeInAudioSource(main_music_source));
        }
    }

    /// <summary>
    /// Lowers volume by 0.1 every 0.1 seconds of real time, so a fade from 1 takes about a second,
    /// then pauses the source. When muted or immediate it pauses straight away; a source that is
    /// not playing is left alone.
    /// </summary>
    IEnumerator FadeOutAudioSource(AudioSource audio_source, bool immediate = false)
    {
        if (muted)
            immediate = true;

        if (audio_source.isPlaying)
        {
            Debug.Log("FadeOutAudioSource: Start");

            if (!immediate)
            {
                while (audio_source.volume > 0f)
                {
                    float end_time = Time.realtimeSinceStartup + 0.1f;
                    while (Time.realtimeSinceStartup < end_time)
                        yield return null;

                    audio_source.volume -= 0.1f;
                }
            }
            
            audio_source.Pause();

            Debug.Log("FadeOutAudioSource: End");
        }
    }

    /// <summary>
    /// Raises volume by 0.1 every 0.1 seconds of real time until it reaches 1; it does nothing
    /// while muted or when the source is not playing.
    /// </summary>
    IEnumerator FadeInAudioSource(AudioSource audio_source)
    {
        if (muted)
            yield break;

        if (audio_source.isPlaying)
        {
            Debug.Log("FadeInAudioSource: Start");

            while (audio_source.volume < 1f)
            {
                float end_time = Time.realtimeSinceStartup + 0.1f;
                while (Time.realtimeSinceStartup < end_time)
                    yield return null;

                if (!muted)
                    audio_source.volume += 0.1f;
            }

            Debug.Log("FadeInAudioSource: Start");
        }
    }
    #endregion

    /// <summary>
    /// The sound manager keeps this object across scene loads, so both tracks are stopped here on
    /// each new level.
    /// </summary>
    void OnLevelWasLoaded(int i)
    {
        main_music_source.Stop();
        boss_music_source.Stop();
    }
}

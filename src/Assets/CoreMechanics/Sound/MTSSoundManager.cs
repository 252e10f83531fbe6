/*
 * Holds a single shared instance that loads sound clips from Resources once and plays them on a
 * pool of 16 AudioSources kept on a GameObject that survives scene loads. That container, which
 * also carries the MusicController, and the pool are created lazily the first time either is read.
 * One-shot effects take a free source, or stop one that is quieter than the new sound. Looping
 * sounds run a coroutine per caller that claims a source under the caller's instance ID and claims
 * another when someone else takes it. Music requests are mapped to clips here and passed to
 * MusicController.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MTSSoundManager
{
    /// <summary>
    /// Created when the class is first used, which runs the constructor's Resources.Load calls
    /// then; a clip that is not found leaves its field null.
    /// </summary>
    public static readonly MTSSoundManager instance = new MTSSoundManager();
    
    AudioClip shipDamageAlert, explode, explodeMassive, laser, baddieBullet, missile, goodieBullet;
    AudioClip bleep1, bleep2, bleep3, denied1, denied2, denied3, explosion1, explosion2,
            explosion3, explosion4, explosion5, explosion6, explosion7, explosion8, explosion9, explosion10,
            pewpew1, pewpew2, pewpew3, pewpew4, pewpew5, pewpew6, pewpew7, pewpew8, pewpew9, pewpew10, pewpew11, pewpew12;
    AudioClip music_clip;

    MTSSoundManager()
    {
        shipDamageAlert = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Denied3");
        explode = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Explosion7");
        explodeMassive = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Explosion2");
        laser = (AudioClip)Resources.Load("Sound" + "/" + "23");
        baddieBullet = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew3");
        goodieBullet = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew10");
        missile = (AudioClip)Resources.Load("Sound" + "/" + "gausshit");

        bleep1 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Bleep1");
        bleep2 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Bleep2");
        bleep3 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Bleep3");

        denied1 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Denied1");
        denied2 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Denied2");
        denied3 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Denied3");

        explosion1 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Explosion1");
        explosion2 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Explosion2");
        explosion3 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Explosion3");
        explosion4 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Explosion4");
        explosion5 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Explosion5");
        explosion6 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Explosion6");
        explosion7 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Explosion7");
        explosion8 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Explosion8");
        explosion9 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Explosion9");
        explosion10 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "Explosion10");

        pewpew1 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew1");
        pewpew2 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew2");
        pewpew3 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew3");
        pewpew4 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew4");
        pewpew5 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew5");
        pewpew6 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew6");
        pewpew7 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew7");
        pewpew8 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew8");
        pewpew9 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew9");
        pewpew10 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew10");
        pewpew11 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew11");
        pewpew12 = (AudioClip)Resources.Load("SoundsNOYJ" + "/" + "PewPew12");
    }

    GameObject _audioSourceContainer;
    /// <summary>
    /// The field is set before the pool loop, so the audioSourceContainer read inside the loop
    /// returns this same object instead of building another. Unity reports a destroyed object as
    /// null, so a destroyed container is rebuilt with a new pool.
    /// </summary>
    GameObject audioSourceContainer
    {
        get
        {
            if (_audioSourceContainer == null)
            {
                _audioSourceContainer = new GameObject();
                _audioSourceContainer.AddComponent<MusicController>();

                GameObject.DontDestroyOnLoad(_audioSourceContainer);
                _audioSourceContainer.name = "MTSSoundManager: Audio Source Container";

                _audioSources = new List<OwnedAudioSource>();
                for (int i = 0; i < num_audio_source; ++i)
                {
                    AudioSource s = audioSourceContainer.AddComponent<AudioSource>();
                    s.dopplerLevel = doppler_level;
                    s.maxDistance = max_distance;
                    // A panLevel of 0 plays the source in 2D, ignoring where it sits.
                    s.panLevel = 0f;
                    s.playOnAwake = false;

                    _audioSources.Add(new OwnedAudioSource(0, s));
                }
            }

            return _audioSourceContainer;
        }
    }

    /// <summary>
    /// Pairs a pooled source with the instance ID of whoever last claimed it; one-shot sounds claim
    /// with 0.
    /// </summary>
    class OwnedAudioSource
    {
        int _owner = 0;
        public int claimed_at_frame = 0;
        public AudioSource audioSource;
        
        public OwnedAudioSource(int owner, AudioSource audioSource)
        {
            this.owner = owner;
            this.audioSource = audioSource;
        }

        public int owner
        {
            get { return _owner; }
            // Every claim records the frame it happened on.
            set { claimed_at_frame = Time.frameCount; _owner = value; }
        }

        public bool OwnedByMe(int inst_id)
        {
            return inst_id == this.owner;
        }
    }

    List<OwnedAudioSource> _audioSources;
    List<OwnedAudioSource> audioSources
    {
        get
        {
            // Reading the container in the condition builds it when needed, which fills
            // _audioSources as a side effect, so both returns give the filled list.
            if (_audioSources == null && audioSourceContainer)
            {
                return _audioSources;
            }

            return _audioSources;
        }
    }

    const int num_audio_source = 16;
    const float max_distance = 5000f;
    const float doppler_level = 0f;

    /// <summary>
    /// Plays the clip once under owner 0; when GetAudioSource finds nothing, the sound is dropped.
    /// </summary>
    void PlayAt(AudioClip clip, float volume = 1f)
    {
        OwnedAudioSource source = GetAudioSource(0, volume);
        if (source != null)
        {
            source.audioSource.pitch = 1f;
            source.audioSource.clip = clip;
            source.audioSource.volume = volume;
            source.audioSource.Play();
        }
    }

    /// <summary>
    /// Takes the first source that is not playing. Failing that, it stops and takes the first
    /// playing source whose volume is below vol_thresh. For example, ExplosionSmall passes 0.15 and
    /// can only take over sources playing below 0.15, while a 1.0 request can take any source not
    /// at full volume. A claimed source gets its settings reset and volume 1 until the caller sets
    /// it. Null means every source is playing at or above the threshold.
    /// </summary>
    OwnedAudioSource GetAudioSource(int ownerid, float vol_thresh)
    {
        foreach (OwnedAudioSource s in audioSources)
        {
            if (!s.audioSource.isPlaying)
            {
                s.owner = ownerid;
                s.audioSource.dopplerLevel = doppler_level;
                s.audioSource.maxDistance = max_distance;
                s.audioSource.panLevel = 0f;
                s.audioSource.playOnAwake = false;
                s.audioSource.volume = 1f;
                return s;
            }
        }

        foreach (OwnedAudioSource s in audioSources)
        {
            if (s.audioSource.volume < vol_thresh)
            {
                s.audioSource.Stop();
                
                s.owner = ownerid;
                s.audioSource.dopplerLevel = doppler_level;
                s.audioSource.maxDistance = max_distance;
                s.audioSource.panLevel = 0f;
                s.audioSource.playOnAwake = false;
                s.audioSource.volume = 1f;

                return s;
            }
        }

        return null;
    }

    /// <summary>
    /// Runs once per frame, at its end, for as long as the surrogate keeps running it. While game
    /// time runs, it holds a source for inst_id, claims another if a different claim changed the
    /// owner, sets pitch to the time scale and restarts the clip whenever it has stopped. While
    /// time is stopped, it stops the source only if it still owns it, so a source taken by another
    /// sound is not cut off.
    /// </summary>
    IEnumerator _LoopingSoundCo(MonoBehaviour coroutineSurrogate, AudioClip clip, float volume = 1f)
    {
        int inst_id = coroutineSurrogate.GetInstanceID();
        OwnedAudioSource ownedAudioSource = null;

        while (true)
        {
            if (Time.timeScale > 0)
            {
                if (ownedAudioSource == null)
                {
                    // Stays null while every source is busy; the next frame tries again.
                    ownedAudioSource = GetAudioSource(inst_id, volume);
                }
                else if (!ownedAudioSource.OwnedByMe(inst_id))
                {
                    ownedAudioSource = GetAudioSource(inst_id, volume);
                }

                if (ownedAudioSource != null)
                {
                    // With a time scale of 0.5, the clip plays at half speed and a lower pitch.
                    ownedAudioSource.audioSource.pitch = Time.timeScale;

                    if (!ownedAudioSource.audioSource.isPlaying)
                    {
                        ownedAudioSource.audioSource.clip = clip;
                        ownedAudioSource.audioSource.volume = volume;
                        ownedAudioSource.audioSource.Play();
                    }
                }
            }
            else
            {
                if (ownedAudioSource != null && ownedAudioSource.OwnedByMe(inst_id))
                {
                    ownedAudioSource.audioSource.Stop();
                }
            }

            yield return new WaitForEndOfFrame();
        }
    }

    public void BaddieBullet() { PlayAt(baddieBullet, 1f); }
    public void GoodieBullet() { PlayAt(goodieBullet, 1f); }
    public void ShipDamageAlert() { PlayAt(shipDamageAlert, 1f); }
    public void ShipExplode() { PlayAt(explodeMassive, 1f); }
    public void ExplosionSmall() { PlayAt(explode, 0.15f); }
    public void ExplosionMedium() { PlayAt(explode, 0.5f); }
    public void ExplosionLarge() { PlayAt(explode, 1f); }
    public void ExplosionMassive() { PlayAt(explodeMassive, 1f); }
    public void MissileLaunch() { PlayAt(pewpew12, 1f); }
    /// <summary>
    /// Each call starts another looping coroutine tied to the caller.
    /// </summary>
    public void Laser(MonoBehaviour coroutineSurrogate) { coroutineSurrogate.StartCoroutine(_LoopingSoundCo(coroutineSurrogate, laser, 1f)); }
    public void Missile(MonoBehaviour coroutineSurrogate) { coroutineSurrogate.StartCoroutine(_LoopingSoundCo(coroutineSurrogate, missile, 0.05f)); }
    public void MetallicClang() { PlayAt(explosion10, 1f); }
    public void UIButtonPressed() { PlayAt(bleep2, 1f); }

    /// <summary>
    /// Music maps NO_MUSIC, Level1, Level2, BossFight2, BossFight10 and GameOver; BossMusic maps
    /// REPAIR_MUSIC, BossFight2, BossFight5 and BossFight10. A choice without a case in the method
    /// called gives a null clip.
    /// </summary>
    public enum AvailableMusic
    {
        NO_MUSIC,
        REPAIR_MUSIC,
        Level1,
        Level2,
        BossFight2,
        BossFight5,
        BossFight10,
        GameOver,
    };

    MusicController mc;
    /// <summary>
    /// Ends any waiting boss track before fading to the new clip; a null clip fades the music out
    /// and starts nothing.
    /// </summary>
    public void Music(AvailableMusic music_choice)
    {
        if (mc == null)
            mc = audioSourceContainer.GetComponent<MusicController>();

        AudioClip new_music = null;
        switch (music_choice)
        {
            case AvailableMusic.NO_MUSIC:
                break;
            case AvailableMusic.Level1: 
                new_music = (AudioClip)Resources.Load("MusicNOYJ" + "/" + "Level1");
                break;
            case AvailableMusic.Level2:
                new_music = (AudioClip)Resources.Load("MusicNOYJ" + "/" + "Level5v1Permaloopable");
                break;
            case AvailableMusic.BossFight2:
                new_music = (AudioClip)Resources.Load("MusicNOYJ" + "/" + "BossFight2Permaloopable");
                break;
            case AvailableMusic.GameOver:
                new_music = (AudioClip)Resources.Load("MusicNOYJ" + "/" + "GameOver");
                break;
            case AvailableMusic.BossFight10:
                new_music = (AudioClip)Resources.Load("MusicNOYJ" + "/" + "BossFight10Permaloopable");
                break;
        };

        Debug.Log("PLAY MUSIC: " + new_music);

        mc.EndBossMusic();
        mc.Play(new_music);
    }

    /// <summary>
    /// MusicController pauses the main track and loops this clip until EndBossMusic; immediate
    /// skips fading the main track and pauses it at once.
    /// </summary>
    public void BossMusic(AvailableMusic music_choice, bool immediate = false)
    {
        if (mc == null)
            mc = audioSourceContainer.GetComponent<MusicController>();

        AudioClip new_music = null;
        switch (music_choice)
        {
            case AvailableMusic.REPAIR_MUSIC:
                new_music = (AudioClip)Resources.Load("MusicNOYJ" + "/" + "RepairScreen");
                break;
            case AvailableMusic.BossFight2:
                new_music = (AudioClip)Resources.Load("MusicNOYJ" + "/" + "BossFight2Permaloopable");
                break;
            case AvailableMusic.BossFight5:
                new_music = (AudioClip)Resources.Load("MusicNOYJ" + "/" + "BossFight5Permaloopable");
                break;
            case AvailableMusic.BossFight10:
                new_music = (AudioClip)Resources.Load("MusicNOYJ" + "/" + "BossFight10Permaloopable");
                break;
        };

        Debug.Log("PLAY BOSS: " + new_music);

        mc.PlayBossMusic(new_music, immediate);
    }

    public void EndBossMusic()
    {
        Debug.Log("END BOSS.");

        // mc is set only by Music or BossMusic, so one of them has to run before this.
        mc.EndBossMusic();
    }
}

using UnityEngine;
using System.Collections;

/// <summary>
/// Background music of a scene. It plays random Songs one after another, or a race's special song
/// on repeat, and outlives a level load so it can fade out over the loading screen. The newest
/// player replaces the old one: each scene brings its own.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class MusicPlayer : MonoBehaviour
{
    public static MusicPlayer instance;

    public AudioClip[] Songs = new AudioClip[0];
    public bool PlayOnStart = true;
    public float FadeTime = 1f;

    AudioSource source;
    float volume;
    bool special;
    bool stopped = true;
    int lastSong = -1;

    void Awake()
    {
        if (instance && instance != this)
            Destroy(instance.gameObject);
        instance = this;
        DontDestroyOnLoad(gameObject);
        source = GetComponent<AudioSource>();
        volume = source.volume;
    }

    void Start()
    {
        // A race may already have asked for its special song.
        if (PlayOnStart && stopped)
            PlayRandom();
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    void Update()
    {
        // A paused listener makes the source report not playing, which is not the end of a song.
        if (stopped || AudioListener.pause || source.isPlaying)
            return;
        if (special)
            source.Play();
        else
            PlayRandom();
    }

    /// <summary>
    /// Fades the music out over FadeTime unscaled seconds, e.g. when a level starts loading. Does
    /// nothing without a player.
    /// </summary>
    public static void fadeOut()
    {
        if (instance)
            instance.StartCoroutine(instance.FadeOut());
    }

    IEnumerator FadeOut()
    {
        float start = source.volume;
        for (float t = 0; t < FadeTime; t += Time.unscaledDeltaTime)
        {
            source.volume = Mathf.Lerp(start, 0, t / FadeTime);
            yield return null;
        }
        Stop();
    }

    /// <summary>
    /// Null-safe form of SetRandom.
    /// </summary>
    public static void setRandom()
    {
        if (instance)
            instance.SetRandom();
    }

    /// <summary>
    /// Leaves the special song: it ends as it is, then random songs follow.
    /// </summary>
    public void SetRandom()
    {
        special = false;
    }

    public void Stop()
    {
        StopAllCoroutines();
        stopped = true;
        source.Stop();
    }

    public void PlayRandom()
    {
        special = false;
        if (Songs.Length == 0)
            return;
        // A different song from the last one whenever there is a choice.
        int song = Random.Range(0, Songs.Length);
        if (song == lastSong && Songs.Length > 1)
            song = (song + 1) % Songs.Length;
        lastSong = song;
        Play(Songs[song]);
    }

    /// <summary>
    /// Plays the named clip from Resources on repeat, e.g. a race's own song.
    /// </summary>
    public void PlaySpecial(string song)
    {
        AudioClip clip = Resources.Load<AudioClip>(song);
        if (!clip)
        {
            PlayRandom();
            return;
        }
        special = true;
        Play(clip);
    }

    void Play(AudioClip clip)
    {
        StopAllCoroutines();
        stopped = false;
        source.volume = volume;
        source.clip = clip;
        source.Play();
    }
}

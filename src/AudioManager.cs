/*
 * Runs the game's audio from one persistent instance. Start loads the gameplay and music mixers,
 * applies the volumes saved in PlayerPrefs, and builds a fixed pool of 3D sources for positional
 * one-shots. PlayClipAtPoint moves a source from the passive list to the active list, and Update
 * moves finished ones back, so together the two lists hold every pooled source. UI clicks play
 * through a single 2D source that is created when first needed. The static members use the
 * instance and mixers set in Start, so they must not be called before Start has run.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first manager to reach Start; any later copy destroys itself.
    /// </summary>
    public static AudioManager instance;
	private static AudioMixer m_master;
    private static AudioMixer m_music;

	public static AudioMixer Master { get { return m_master; } }
	public static AudioMixer Music { get { return m_music; } }

	/// <summary>
	/// A pooled source is in exactly one of these lists, and both lists together hold MaxSources
	/// entries.
	/// </summary>
	private static List<AudioSource> ActiveSources = new List<AudioSource>();
	private static List<AudioSource> PassiveSources = new List<AudioSource>();

    public const int MaxSources = 10;
    [Header("Crash Sounds")]
	public AudioClip[] SmallCrashSounds;
	public AudioClip[] MediumCrashSounds, LargeCrashSounds, GlassCrashSounds;
	public AudioClip TirePop;
    [Header("Turbo Sounds")]
    public AudioClip BlowoffSmall;
    public AudioClip BlowoffLarge, Turbo;
    [Header("Nitro and Exhaust Sounds")]
    public AudioClip Backfire, NitroBlast, NitroSustain;
    [Header("UI Sounds")]
    public AudioClip ButtonLow;
    public AudioClip ButtonMedium, ButtonHigh;

    protected AudioSource ButtonPresses;

    public static bool CanPlayClips = true;
    private static bool mute = false;

    public static void PlayButtonPress(ButtonSounds.ButtonType SoundType)
    {
        instance.ButtonPress(SoundType);
    }

    public static void PlayCustom(AudioClip audioClip)
    {
        instance.PressCustom(audioClip);
    }

    public void PressCustom(AudioClip audioClip)
    {
        InitializeButtons();
        ButtonPresses.clip = audioClip;
        ButtonPresses.Play();
    }

    /// <summary>
    /// Creates the UI source only once. It ignores listener pause and listener volume and has
    /// spatialBlend 0, so button clicks stay audible and unpositioned while the game is paused.
    /// </summary>
    void InitializeButtons()
    {
        if (!ButtonPresses)
        {
            ButtonPresses = instance.gameObject.AddComponent<AudioSource>();
            ButtonPresses.ignoreListenerPause		= true;
            ButtonPresses.ignoreListenerVolume		= true;
            ButtonPresses.spatialBlend = 0.0f;
            ButtonPresses.playOnAwake = false;
        }
    }

	/// <summary>
	/// After a scene load, unpauses the listener and reapplies the saved master and music volumes.
	/// </summary>
	void OnLevelWasLoaded()
	{
		AudioListener.pause = false;
		SetMasterVolume(PlayerPrefs.GetFloat("Master Volume", 1.0f));
		SetMusicVolume(PlayerPrefs.GetFloat("Music Volume", 1.0f));
		AudioListener.volume = 1.0f;
	}

	public void ButtonPress(ButtonSounds.ButtonType SoundType)
	{
		InitializeButtons();
		switch (SoundType)
		{
			case ButtonSounds.ButtonType.Low:
				ButtonPresses.clip = ButtonLow;
				break;
            case ButtonSounds.ButtonType.Medium:
                ButtonPresses.clip = ButtonMedium;
				break;
			case ButtonSounds.ButtonType.High:
                ButtonPresses.clip = ButtonHigh;
				break;
			// Exclude, Custom and any other value play nothing here; Custom clips go through
			// PressCustom instead.
			default:
				return;
		}
		ButtonPresses.Play();
	}

    /// <summary>
    /// Unmuting restores the saved master volume.
    /// </summary>
    public static bool Mute
    {
        get { return mute; }
        set
        {
            mute = value;
            if (value) 
            {
                // -1000 dB silences the gameplay mixer without touching the saved volume, so
                // unmuting can restore it.
                m_master.SetFloat("Gameplay Volume", -1000f);
            }
            else
            {
                SetMasterVolume(PlayerPrefs.GetFloat("Master Volume", 1.0f));
            }
        }
    }

	void Start()
	{
		// A manager arriving in a reloaded scene is destroyed, so the mixers and the pool are set
		// up only once.
		if (instance)
		{
			Destroy(this.gameObject);
			return;
		}	
		instance = this;
		DontDestroyOnLoad(this.gameObject);

		m_master = Resources.Load("Gameplay") as AudioMixer;
        m_music = Resources.Load("Music") as AudioMixer;

		SetMasterVolume(PlayerPrefs.GetFloat("Master Volume", 1.0f));
		SetMusicVolume(PlayerPrefs.GetFloat("Music Volume", 1.0f));

		for(int a = 0; a < MaxSources; a++)
		{
			GameObject g = new GameObject();
            g.name = "AudioSource" + a;
			g.SetActive (false);
			AudioSource source = g.AddComponent<AudioSource>();
			// Each pooled source is routed to the first mixer group matching "GameSounds".
			source.outputAudioMixerGroup = m_master.FindMatchingGroups("GameSounds") [0];
            source.spatialBlend = 1.0f;
            source.playOnAwake = false;
            source.rolloffMode = AudioRolloffMode.Logarithmic;
            source.maxDistance = 500;
            source.minDistance = 10;
			PassiveSources.Add(source);
			DontDestroyOnLoad(source.gameObject);
			source.transform.parent = transform;
		}
	}

    public static AudioMixerGroup GetMasterGroups()
    {
        return m_master.FindMatchingGroups("GameSounds") [0];
    }

	public static void SetMasterVolume(float volume)
	{
        // Maps a slider value of 0..1 to -50..0 dB, and Lerp clamps the input. A value of 0.5
        // gives -25 dB; 0 gives -50, which the next check replaces with -1000 for full silence.
        // The raw 0..1 value is saved, not the decibels.
        float maxVolume = Mathf.Lerp(-50.0f, 0, volume);
		if (maxVolume <= -50.0f)
			maxVolume = -1000;
        m_master.SetFloat("Gameplay Volume", maxVolume);
        PlayerPrefs.SetFloat("Master Volume", volume);
        PlayerPrefs.Save();
	}

    public static void SetMusicVolume(float volume)
    {
        float maxVolume = Mathf.Lerp(-50.0f, 0, volume);
        if (maxVolume <= -50.0f)
            maxVolume = -1000;
        m_music.SetFloat("Music Volume", maxVolume);
        PlayerPrefs.SetFloat("Music Volume", volume);
        PlayerPrefs.Save();
    }

	void Update()
	{
        if (AudioListener.pause)
			return;
        if (PauseMenuHandler.isPaused)
			return;
		
		// Iterates backwards because RemoveAt shifts later items. A finished source is
		// deactivated, parented back to the manager and returned to the passive list.
		for (int a = ActiveSources.Count - 1; a > -1; a--)
		{
			if (!ActiveSources[a].isPlaying)
			{
				ActiveSources[a].gameObject.SetActive(false);
				ActiveSources[a].transform.parent = transform;
				PassiveSources.Add(ActiveSources[a]);
				ActiveSources.RemoveAt(a);
			}
		}
	}
	
	public static AudioSource PlayClipAtPoint(AudioClip clip, Vector3 point, float volume, float distance)
	{
		if (!CanPlayClips)
			return null;

        // Returns null when clips are disabled or all pooled sources are busy, so callers must
        // check for null. The returned source still belongs to the pool and is reclaimed once it
        // stops playing.
        if (PassiveSources.Count > 0)
		{
			AudioSource source = PassiveSources[0];
			PassiveSources.Remove(source);
            ActiveSources.Add(source);
            source.transform.position = point;
			source.volume = volume;
			// maxDistance is set on every call; minDistance and logarithmic rolloff keep the
			// values from Start.
			source.maxDistance = distance;
			source.clip = clip;
			source.gameObject.SetActive(true);
			source.Play();
			return source;
		}

		return null;
	}

	public static AudioSource PlayClipAtPoint(AudioClip clip, Transform point, float volume, float distance)
	{
		return PlayClipAtPoint(clip, point.position, volume, distance);
	}
}

/*
 * Binds a UI slider to the master or music volume: it shows the saved value, then sends each
 * change to AudioManager, which applies and saves it.
 */
using UnityEngine;
using UnityEngine.UI;
[RequireComponent(typeof(Slider))]
public class AudioSlider : MonoBehaviour {
	private Slider slider;
	public bool isMasterVolume;

	void Awake()
	{
		slider = GetComponent<Slider>();
        if (isMasterVolume)
        {
            slider.value = PlayerPrefs.GetFloat("Master Volume", 1);
        }
        else
        {
            slider.value = PlayerPrefs.GetFloat("Music Volume", 0.75f);
        }
        // The listener is added after the saved value is set, so loading that value does not write
        // it back.
        slider.onValueChanged.AddListener(delegate (float a) { Method(); });
    }

    void Method()
    {
        if (isMasterVolume)
        {
            AudioManager.SetMasterVolume(slider.value);
        }
        else
        {
            AudioManager.SetMusicVolume(slider.value);
        }
    }
}

/*
 * Plays a click sound for the Button on the same object, through an onClick listener added in
 * Start that forwards to AudioManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonSounds : MonoBehaviour 
{
	[HideInInspector]
	public enum ButtonType
	{
		Low,
		Medium,
		High,
		/// <summary>
		/// Exclude reaches AudioManager but plays nothing there; Custom plays CustomSound instead.
		/// </summary>
		Exclude,
        Custom
	}
    
    private Button		 	button;
    public ButtonType	 	buttonType;
    public AudioClip        CustomSound;
    private bool		 	needsInitialization = true;

	void Start()
	{
        InitializeButtonSounds();
	}

    /// <summary>
    /// Each call adds another listener, so calling it again after Start makes one click play twice.
    /// </summary>
    public void InitializeButtonSounds()
    {
        button = GetComponent<Button>();
        button.onClick.AddListener(() => {Press();});
    }

    void Press()
    {
        if (buttonType == ButtonType.Custom)
        {
            AudioManager.PlayCustom(CustomSound);
        }
        else AudioManager.PlayButtonPress(buttonType);
    }

	void OnDestroy()
	{
		if (this.button)
			this.button.onClick.RemoveListener(() => {Press();});
	}
}

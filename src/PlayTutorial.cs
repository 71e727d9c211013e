/*
 * Hides this button unless the player is in the garage and owns car 0 or 1; Play loads the
 * tutorial through InitializeGame.
 */
using UnityEngine;

public class PlayTutorial : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
		if (!ArrayPrefs.GetBool("In Garage", true))
		{
			gameObject.SetActive(false);
		}
		if (!ArrayPrefs.GetBool("OwnsCar0", false) && !ArrayPrefs.GetBool("OwnsCar1", false))
		{
			gameObject.SetActive(false);
		}
	}

	public void Play()
	{
		var li = FindObjectOfType<InitializeGame>();
		li.LoadTutorial();
	}
}

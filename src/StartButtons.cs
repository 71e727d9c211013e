/*
 * When not starting from the garage, hides the button and relabels the text Resume.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartButtons : MonoBehaviour {
    public GameObject button;
    public Text text;

	// Use this for initialization
	void Start () {
	    if (!ArrayPrefs.GetBool("In Garage", true))
        {
            button.SetActive(false);
            text.text = "Resume";
        }
	}
}

/*
 * Shows a racer's current place as an ordinal label every frame and plays the text animation only
 * when the place changes. With isPlayer set, the tracked progress is re-read from
 * RaceProgress.player each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class GetPosition : MonoBehaviour {

    public Text text;
    public RaceProgress raceProgress;
    public AnimateText animateText;
    public bool isPlayer;

    int lastPosition = 1;

	// Update is called once per frame
	void Update () {
        if (isPlayer)
            raceProgress = RaceProgress.player;

        int position = RaceProgress.GetPosition(raceProgress);
        switch (position)
        {
            case 1:
                text.text = "1st";
                break;
            case 2:
                text.text = "2nd";
                break;
            case 3:
                text.text = "3rd";
                break;
            default:
                // Every place from 4 up gets the "th" suffix, e.g. 4 gives "4th".
                text.text = position + "th";
                break;
        }
        if(animateText && lastPosition != position)
        {
            animateText.Animate(text.text);
        }
        lastPosition = position;
    }
}

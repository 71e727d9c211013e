/*
 * Passes a fast-forward request from the cutscene UI to the running race initializer.
 */
using UnityEngine;

public class CutsceneCanvas : MonoBehaviour {

	public void FastForward()
    {
        RaceInitializer.instance.FastForward();
    }
}

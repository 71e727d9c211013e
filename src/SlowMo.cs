/*
 * When the player's position is inside this box, the time scale is set until the accumulated time
 * passes the limit, then normal speed is restored. The collider is disabled and serves only as a
 * volume.
 */
using UnityEngine;

public class SlowMo : MonoBehaviour {
    public float time;
    public float timeScale;

    private BoxCollider b;
    private bool On;
    private float currTime;
	// Use this for initialization
	void Start () {

        b = GetComponent<BoxCollider>();
        b.enabled = false;
	}

    void FixedUpdate()
    {
        if (b.PointInOABB(CarPhysics.PlayerTransform.position))
            On = true;
        if (!On)
            return;

        Time.timeScale = timeScale;
        currTime += Time.deltaTime;
        if (currTime > time)
        {
            On = false;
            Time.timeScale = 1;
        }
            
    }
}

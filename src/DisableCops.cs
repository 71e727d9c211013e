/*
 * Each physics step forces the handbrake on any listed cop car whose position lies inside this
 * object's box. The collider is disabled at start, so it serves only as a volume for the
 * containment test.
 */
using UnityEngine;

public class DisableCops : MonoBehaviour {
    private BoxCollider b;
	// Use this for initialization
	void Start () {
        b = GetComponent<BoxCollider>();
        b.enabled = false;
	}

    void FixedUpdate()
    {
        for (int i = 0; i < ChaseAI.AllCops.Count; i++)
        {
            if (ChaseAI.AllCops[i] && b.PointInOABBExcludeY(ChaseAI.AllCops[i].transform.position))
                ChaseAI.AllCops[i].GetComponent<CarPhysics>().OverrideHandbrake = true;
        }
    }
}

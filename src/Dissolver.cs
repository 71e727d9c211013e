/*
 * Animates the material's _Cutoff from 0 to 1 and back, holding at 1 between.
 */
using UnityEngine;

public class Dissolver : MonoBehaviour
{
    void Update()
    {
        // PingPong spans 0 to 1.6 at half speed and the clamp caps it at 1. The value holds at 1
        // for about 2.4 s of each 6.4 s cycle.
        GetComponent<Renderer>().material.SetFloat("_Cutoff", Mathf.Clamp01(Mathf.PingPong(Time.time * 0.5f, 1.6f)));
    }
}

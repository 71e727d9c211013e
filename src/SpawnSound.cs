/*
 * Plays the assigned AudioSource each time this object is enabled.
 */
using UnityEngine;

public class SpawnSound : MonoBehaviour
{
    public AudioSource source;

    private void OnEnable()
    {
        source.Play();
    }
}
